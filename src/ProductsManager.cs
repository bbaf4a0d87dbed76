/*
 * Serves as the shared store layer: a catalog of products keyed by SKU, a persisted transaction
 * history, and static events that report catalog loading and finished transactions. Init fetches
 * or creates the history in the game's data storage and prunes it. InitStore must run before
 * AddProduct, GetProduct or GetProductByID, because the catalog dictionary is null until then.
 * Platform subclasses override the virtual load, buy and restore hooks and report results through
 * AddNewTransaction, which records the transaction and then raises OnTransactionComplete.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

public class ProductsManager : MonoBehaviour, ICoreManager
{
	public static event Action<bool> OnProductsLoaded;
	public static event Action<string, string, ProductIdentity> OnTransactionComplete; // status, pid, product

	public static string StatusFailed = "failed";
	public static string StatusCompleted = "completed";
	public static string StatusInitiated = "initiated";
	public static string StatusCancelled = "cancelled";

	public class ProductIdentity
	{
		public ProductInfo info;
		public object Data;
		
		public string SKU = string.Empty;
		public string ID = string.Empty;
		public bool Consumable = true;
		
		public ProductIdentity()
		{
			
		}
		
		public ProductIdentity(string sku, string id)
		{
			SKU = sku;
			ID = id;
		}

		public ProductIdentity(string sku, string id, bool consumable, object data):this(sku, id)
		{
			Data = data;
			Consumable = consumable;
		}
		
		public event Action<ProductIdentity> OnLoaded;
		
		/// <summary>
		/// Listeners fire once and are then dropped, so a later SetInfo call notifies only handlers
		/// subscribed after the previous call.
		/// </summary>
		public void SetInfo(ProductInfo inf)
		{
			info = inf;
			if(OnLoaded != null)
				OnLoaded(this);
			OnLoaded = null;
		}
	}

	[JsonObject]
	public class ProductInfo
	{
		public string Name = string.Empty;
		public string Description = string.Empty;
		public string URL = string.Empty;
		public float USDPrice = 1f; // number is a price in USD currency
		public float ExchangeRate = 1f;
		public string CurrencyCode = "USD";
		
		public ProductInfo()
		{
			
		}
		
		public ProductInfo(float price)
		{
			USDPrice = price;
		}

		[JsonIgnore]
		public LocalizationManager.CurrencyData CurrencyData
		{
			get
			{
				// The currency code is upper-cased before lookup, so "usd" and "USD" find the same
				// entry. Unknown codes fall back to CurrencyData.Empty.
				return LocalizationManager.CurrencyDataTable.ContainsKey(CurrencyCode.ToUpperInvariant()) ? 
					LocalizationManager.CurrencyDataTable[CurrencyCode.ToUpperInvariant()] : LocalizationManager.CurrencyData.Empty;
			}
		}
		
		[JsonIgnore]
		public virtual float LocalPrice
		{
			get
			{
				// With USDPrice 2 and ExchangeRate 1.5, this gives a local price of 3.
				return USDPrice * ExchangeRate;
			}
		}
		
		public virtual string GetFormatPrice()
		{
			return GetFormatPrice(LocalPrice);
		}
		
		public virtual string GetFormatPrice(float price)
		{
			// The pre flag puts the symbol before the number. For symbol S and price 4.5, the
			// result is "S 4.50" when pre is set and "4.50 S" otherwise.
			return string.Format(CurrencyData.pre ? "{0} {1:0.00}" : "{1:0.00} {0}", CurrencyData.symbol, price);
		}
	}

	protected Dictionary<string, ProductIdentity> store;
	protected bool initialized = false;
	protected bool productsLoaded = false;

	
	public bool ProductsLoaded
	{
		get
		{
			return productsLoaded;
		}
	}
	
	protected TransactionsHistoryData transactionsHistory = null;
	public TransactionsHistoryData TransactionsHistory
	{
		get
		{
			return transactionsHistory;
		}
	}
	
	/// <summary>
	/// Repeated calls return true without reloading, so the history is fetched and pruned only once
	/// per instance.
	/// </summary>
	public virtual bool Init()
	{
		if(initialized)
			return true;
		
		Debug.Log("Init");

		transactionsHistory = CurrentGameState.Instance.GenericDataStorage.GetData<TransactionsHistoryData>(TransactionsHistoryData.DataTypeName);
		if(transactionsHistory == null)
		{
			transactionsHistory = new TransactionsHistoryData();
			// The new history is registered in storage, so later additions to it live in that
			// stored object.
			CurrentGameState.Instance.GenericDataStorage.AddData(TransactionsHistoryData.DataTypeName, transactionsHistory);
		}
		
		TransactionsHistory.CleanUp();
		TransactionsHistory.Log();
		
		initialized = true;
		
		return true;
	}

	public virtual void LoadProductsInfo()
	{
		
	}
	
	// routines for purchase
	public virtual void Buy(ProductIdentity product)
	{
		
	}
	
	//Purchase Verification 
	public virtual void CheckPayment(string paymentID)
	{
		
	}
	
	public virtual void RestorePurchases(Action<bool> OnComplete)
	{

	}

	public void InitStore()
	{
		// The old dictionary is emptied before it is replaced, so anything still holding a
		// reference to it also sees no products.
		if(store != null)
			store.Clear();

		store = new Dictionary<string, ProductIdentity>();
		// Resetting the flag lets a subclass's LoadProductsInfo run again for the new catalog.
		productsLoaded = false;
	}	
	
	public void AddProduct(ProductIdentity product)
	{
		// A duplicate SKU is ignored, so the first product added under that SKU is kept.
		if(store.ContainsKey(product.SKU))
			return;
		
		store.Add(product.SKU, product);
	}
	
	public ProductIdentity GetProduct(string sku)
	{
		if(store.ContainsKey(sku))
			return store[sku];
		
		return null;
	}
	
	public ProductIdentity GetProductByID(string id)
	{
		// This is a linear scan, so if several products share an ID, the first one in dictionary
		// order is returned.
		foreach(var item in store.Values)
		{
			if(item.ID == id)
				return item;
		}
		
		return null;
	}


	protected void RaiseOnProductsLoaded(bool res)
	{
		if(OnProductsLoaded != null)
			OnProductsLoaded(res);
	}
	
	protected void RaiseOnTransactionComplete(string status, string pid, ProductIdentity product)
	{
		if(OnTransactionComplete != null)
			OnTransactionComplete(status, pid, product);
	}
	
	protected virtual void AddNewTransaction(string status, string pid, ProductIdentity product, bool process = true)
	{
		TransactionsHistoryData.Transaction tr = new TransactionsHistoryData.Transaction(pid, status, product);
		// Failed and cancelled transactions are never stored, but they are still reported through
		// the event when process is true.
		if(status != StatusFailed && status != StatusCancelled)
		{
			TransactionsHistory.AddTransaction(tr);
		}
		
		if(process)
		{
			ProcessNewTransaction(tr, product);
		}
	}
	
	protected virtual void ProcessNewTransaction(TransactionsHistoryData.Transaction transaction, ProductIdentity product)
	{
		RaiseOnTransactionComplete(transaction.Status, transaction.PaymentID, product);
	}

	public static bool IsInAppsAvailable()
	{
		// Only the editor and tablets report in-app purchases as available; every other device
		// gets false.
		if(Application.isEditor)
			return true;
		if(Platformer.IsTablet) 
			return true;
		return false;
	}
}
