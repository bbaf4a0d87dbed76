/*
 * Keeps a serializable list of purchase transactions with lookups by payment ID, SKU and status.
 * Only the list is persisted, because serialization is opt-in. AddTransaction drops duplicates:
 * non-consumable entries are matched by SKU and consumable entries by payment ID. CleanUp removes
 * completed consumables and any failed or cancelled entries, leaving completed non-consumables and
 * initiated ones.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using UnityEngine;


[JsonObject(MemberSerialization.OptIn)]
public class TransactionsHistoryData
{
	public static string DataTypeName = "TransactionsHistoryData";

	[JsonObject]
	public class Transaction
	{
		public bool Consumable;
		public object Data;

		public string PaymentID = string.Empty;
		public string Status = string.Empty;
		public string SKU = string.Empty;

		public Transaction()
		{
		}

		/// <summary>
		/// The product must be non-null. Its SKU, Consumable flag and Data are taken at creation
		/// time.
		/// </summary>
		public Transaction(string paymentID, string status, ProductsManager.ProductIdentity product)
		{
			PaymentID = paymentID;
			Status = status;
			SKU = product.SKU;
			Consumable = product.Consumable;
			Data = product.Data;
		}

		[JsonIgnore]
		public bool IsCompleted
		{
			get
			{
				return Status == ProductsManager.StatusCompleted;
			}
		}

		public override string ToString()
		{
			return SKU + ", ID:" + PaymentID + ", Consumable:" + Consumable + ", Status:" + Status;
		}
	}
	
	[JsonProperty]
	protected List<Transaction> transactions = new List<Transaction>();
	public List<Transaction> Transactions
	{
		get
		{
			return transactions;
		}
	}
	
	public void Log()
	{
		Debug.Log("*** Transactions ***");
		for(int i = 0; i < transactions.Count; i++)
		{
			Debug.Log(transactions[i].ToString());
		}
		Debug.Log("*** Transactions ***");
	}
	
	public void CleanUp()
	{
		// Completed non-consumable transactions survive cleanup, so ownership of unlocks stays on
		// record.
		transactions.RemoveAll(t => (t.IsCompleted && t.Consumable)
			|| t.Status == ProductsManager.StatusFailed 
			|| t.Status == ProductsManager.StatusCancelled);
	}
	
	public void AddTransaction(Transaction transaction)
	{
		// A payment ID of "-1" skips both duplicate checks, so such entries are always appended.
		if(transaction.PaymentID != "-1")
		{
			if(!transaction.Consumable)
			{
				for(int i = 0; i < transactions.Count; i++)
				{
					// Any existing entry with the same SKU blocks the add, whatever that entry's
					// status.
					if(transactions[i].SKU == transaction.SKU)
						return;
				}
			}
			else
			{
				for(int i = 0; i < transactions.Count; i++)
				{
					if(transactions[i].PaymentID == transaction.PaymentID)
						return;
				}
			}
		}
		
		transactions.Add(transaction);
	}
	
	public Transaction GetTransaction(string paymentID)
	{
		for(int i = 0; i < transactions.Count; i++)
		{
			// Returns the first match only. RemoveTransaction, by contrast, deletes every entry
			// with that payment ID.
			if(transactions[i].PaymentID == paymentID)
				return transactions[i];
		}

		return null;
	}

	public Transaction GetTransactionBySKU(string sku)
	{
		for(int i = 0; i < transactions.Count; i++)
		{
			if(transactions[i].SKU == sku)
				return transactions[i];
		}
		
		return null;
	}
	
	public List<Transaction> GetInitiatedTransactions()
	{
		List<Transaction> result = new List<Transaction>();
		for(int i = 0; i < transactions.Count; i++)
		{
			if(transactions[i].Status == ProductsManager.StatusInitiated)
				result.Add(transactions[i]);
		}
		
		return result;
	}
	
	public List<Transaction> GetCompletedTransactions()
	{
		List<Transaction> result = new List<Transaction>();
		for(int i = 0; i < transactions.Count; i++)
		{
			if(transactions[i].IsCompleted)
				result.Add(transactions[i]);
		}
		
		return result;
	}
	
	public void RemoveTransaction(string pid)
	{
		transactions.RemoveAll(t => t.PaymentID == pid);
	}

}
