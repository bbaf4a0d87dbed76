#if !NO_IAP || UNITY_EDITOR
using System;
using UnityEngine;

using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;

using Newtonsoft.Json;
using GameAnalyticsSDK;

public class MobileProductsManager : ProductsManager, IStoreListener
{
	public class MobileProductInfo : ProductInfo
	{	
		public MobileProductInfo() : base()
		{
		}

		public MobileProductInfo(float price) : base(price)
		{
		}

		public MobileProductInfo(string ID, Product item)
		{
			URL = ID;
			CurrencyCode = item.metadata.isoCurrencyCode;
			Name = item.metadata.localizedTitle;
			Description = item.metadata.localizedDescription;
			USDPrice = (float)item.metadata.localizedPrice;
			ExchangeRate = 1f;
			Debug.Log("Item: " + URL + "\n" + Name + "\n" + Description + "\n" + LocalPrice + "\n" + CurrencyCode);
		}

		#region implemented abstract members of ProductInfo

		public override string GetFormatPrice()
		{
			return GetFormatPrice(USDPrice);
		}
		#endregion
		
	}

	protected IStoreController storeController;
	protected IExtensionProvider extensionProvider;
	protected bool isWaitingForRestore = false;
	protected bool initializationStarted = false;
	
	public delegate void OnPurchaseCompleteDelegate(ProductIdentity prod, string isoCurrencyCode, string transactionID, string receipt, string signature);
	public static event OnPurchaseCompleteDelegate OnPurchaseCompleted;

	
	public bool IsInitialized
	{
		get {
			return (storeController != null && extensionProvider != null);
		}
	}

	public void InitIAP()
	{
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		foreach(var prod in store.Values)
		{
			IDs ids = new IDs();
			string store = string.Empty;
#if UNITY_ANDROID
			store = GooglePlay.Name;
#endif
			ids.Add(prod.ID, store);
			builder.AddProduct(prod.SKU, prod.Consumable?ProductType.Consumable:ProductType.NonConsumable, ids);
		}

		builder.Configure<IGooglePlayConfiguration>().SetPublicKey(InstancesManager.Settings.androidPublicKey);

		UnityPurchasing.Initialize(this, builder);

		initializationStarted = true;
	}

	public override void LoadProductsInfo()
	{
		if(productsLoaded || initializationStarted)
			return;

		InitIAP();
	}

	
	public override void CheckPayment(string paymentID)
	{
	}

	// routines for purchase
	public override void Buy(ProductIdentity product)
	{
		if(!IsInitialized)
			return;

		try
		{	
			Product item = storeController.products.WithID(product.SKU);
			if (item != null && item.availableToPurchase)
			{
				Debug.Log(string.Format("Purchasing product asychronously: '{0}'", item.definition.id));
				InputHelper.ShowActivityView();
				GameAnalytics.NewDesignEvent("Purchase:" + product.SKU + ":Started");
				storeController.InitiatePurchase(item);
			}
			else
			{
				Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
			}
		}
		catch (Exception e)
		{
			Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
		}
	}

	public override void RestorePurchases(Action<bool> OnComplete)
	{
		if(!IsInitialized)
		{
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("IAP initialization failed:" + error);
		productsLoaded = true;
		RaiseOnProductsLoaded(false);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);
		try
		{
			Debug.Log("Validating receipt...");
			IPurchaseReceipt[] result = validator.Validate(e.purchasedProduct.receipt);
			for(int i = 0; i < result.Length; i++)
			{
				if(result[i].productID == e.purchasedProduct.definition.storeSpecificId)
				{
					ProductIdentity product = GetProduct(e.purchasedProduct.definition.id);
					
					AddNewTransaction(StatusCompleted, e.purchasedProduct.transactionID, product, !isWaitingForRestore);	
					
					if(!isWaitingForRestore)
					{
						InputHelper.HideActivityView();
						
						string receipt = string.Empty;
						string signature = string.Empty;
						string payload = string.Empty;
						
						try
						{
							var thisObjectsJson = new System.Collections.Generic.Dictionary<string, object>();
							JsonConvert.PopulateObject(e.purchasedProduct.receipt, thisObjectsJson);
							if(thisObjectsJson != null)
							{
								string Store = (string)thisObjectsJson["Store"];
								payload = (string)thisObjectsJson["Payload"]; //3rd party (ie, Google) store data
								receipt = payload;
								
								var payloadJson = new System.Collections.Generic.Dictionary<string, object>(); //JSON payload (different for each store)
								JsonConvert.PopulateObject(payload, payloadJson);

								receipt = payloadJson.ContainsKey("json") ? payloadJson["json"] as string : string.Empty;
								signature = payloadJson.ContainsKey("signature") ? payloadJson["signature"] as string : string.Empty;
							}
						}
						catch(Exception ex)
						{
							Debug.Log("Failed to parse receipt: " + ex.Message);
						}
						
						if(product.info != null)
						{
							GameAnalytics.NewBusinessEventGooglePlay(e.purchasedProduct.metadata.isoCurrencyCode, Mathf.RoundToInt(product.info.USDPrice * 100), "InGameCurrency", product.SKU, "Bank", receipt, signature);
						}
						
						if(product.info != null)
						{
							GameAnalytics.NewDesignEvent("Purchase:" + product.SKU + ":Completed", product.info.USDPrice);
							
							if(OnPurchaseCompleted != null)
							{
								OnPurchaseCompleted(product, e.purchasedProduct.metadata.isoCurrencyCode, e.purchasedProduct.transactionID, receipt, signature);
							}
						}
					}
					
					return PurchaseProcessingResult.Complete;
				}
			}
		}
		catch (IAPSecurityException ex)
		{
			InputHelper.HideActivityView();

			Debug.Log("Invalid receipt. " + ex.Message);
			ProductIdentity product = GetProduct(e.purchasedProduct.definition.id);
			if(product != null)
			{
				GameAnalytics.NewDesignEvent("Purchase:" + product.SKU + ":InvalidReceipt");
			}
		}

		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
	{
		ProductIdentity product = GetProduct(i.definition.id);
		Debug.Log("OnPurchaseFailed: " + i.definition.id);
		AddNewTransaction(StatusFailed, string.Empty, product, true);

		GameAnalytics.NewDesignEvent("Purchase:" + product.SKU + ":Failed:" + p.ToString());
	
		InputHelper.HideActivityView();
	}
	

	public  void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		this.storeController = controller;
		this.extensionProvider = extensions;
		Debug.Log("OnInitialized");
		foreach(var key in store.Values)
		{
			Product item = storeController.products.WithID(key.SKU);
			if(item != null)
			{
				MobileProductsManager.MobileProductInfo info = new MobileProductsManager.MobileProductInfo(key.ID, item);
				key.SetInfo(info);

				if(!key.Consumable && item.hasReceipt)
				{
					AddNewTransaction(StatusCompleted, item.transactionID, key, false);
				}
			}
		}

		productsLoaded = true;
		RaiseOnProductsLoaded(true);
		
	}
}
#endif
