using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using Facebook.MiniJSON;
using System.Diagnostics;

/// <summary>
/// Facebook-backed products manager: it loads prices through the Graph API, buys through the canvas
/// pay dialog and polls unresolved payments through paymentsMonitoring.
/// </summary>
public class FBProductsManager : ProductsManager
{
	/// <summary>
	/// Продукт, готовый к использованию (FB).
	/// </summary>
	public class FBProductInfo : ProductInfo
	{
		public FBProductInfo()
			: base()
		{
		}

		public FBProductInfo(float price)
			: base(price)
		{
		}

		public override string GetFormatPrice ()
		{
			// The local price is used only when logged in, since currency data comes from the
			// logged-in user; otherwise the base formatting is used.
			return InstancesManager.SocialManager.Logged? GetFormatPrice(this.LocalPrice) : base.GetFormatPrice ();
		}
	}

	private int waitingForProducts = 0; //при загрузке продуктов. уменьшается с каждым загруженным продуктом. когда достигает нуля то загруженно всё
	protected Dictionary<string, bool> paymentsMonitoring = new Dictionary<string, bool>(); //что за transaction сч имеем, имеется ли результат по нему. если нет, то будем запрошивать его регулярно

	#region implemented abstract members of Manager
	public override bool Init ()
	{
		if (initialized)
			return true;

		base.Init ();
		// Init returns early after the first call, so only one monitor loop is ever started.
		StartCoroutine (MonitorCycle ()); //запуск цикла мониторинга
		initialized = true;
		return true;
	}
	#endregion

	public override void LoadProductsInfo()
	{
		if (productsLoaded)
			return;

		if (!InstancesManager.SocialManager.Logged) //без загрузки продуктов не имеет смысла загружать транзакции
			return;
		// The counter counts issued requests. With an empty store it stays at zero and this method
		// never sets productsLoaded.
		foreach(var product in store.Values)
		{
			LoadProduct (product);
			waitingForProducts++;
		}
	}

	/// <summary>
	/// Загружает информацию о продукте.
	/// </summary>
	/// <param name="product"></param>
	protected void LoadProduct (ProductIdentity product)
	{
		product.OnLoaded += product_OnLoaded;
		FB.API ("\"" + product.ID + "\"", HttpMethod.GET, (IGraphResult res) => {
			OnProductLoaded (res, product);
		}, null); //GET /v2.4/{object_id} { json }
	}

	void product_OnLoaded (ProductsManager.ProductIdentity obj)
	{
		waitingForProducts--;
		// This runs once the counter reaches zero. Monitoring starts only then, because
		// OnPaymentLoaded matches a payment to a product by info.URL, which needs the loaded info.
		if (waitingForProducts <= 0) {
			productsLoaded = true;
			StartMonitoringInitiated (); //теперь, как мы загрузили все продукты, мы можем поставить незавершенные транзакции на мониторинг
			RaiseOnProductsLoaded(true);
		}
	}

	/// <summary>
	/// Загружает информацию о продукте полученную по запросу.
	/// </summary>
	/// <param name="result">Загруженный результат</param>
	/// <param name="identity">Продукт для которого была загружена информация</param>
	protected void OnProductLoaded (IGraphResult result, ProductIdentity identity)
	{
		// Every failure path ends in SetInfo(null), including a Graph error or a missing
		// data.price.amount. Only a found amount returns early with filled info.
		if (result.Error != null) {
			UnityEngine.Debug.Log (result.Error);
		} else {
			var dict = result.ResultDictionary;
			var info = new FBProductInfo ();
			info.CurrencyCode = InstancesManager.SocialManager.Me.CurrencyName;

			if (dict.ContainsKey ("title"))
				info.Name = (string)dict ["title"];
			if (dict.ContainsKey ("description"))
				info.Description = (string)dict ["description"];
			if (dict.ContainsKey ("url"))
				info.URL = (string)dict ["url"];
			if (dict.ContainsKey ("data")) {
				var data_dict = dict ["data"] as Dictionary<string, object>;
				if (data_dict.ContainsKey ("price")) {
					var prices_list = data_dict ["price"] as List<object>;
					if (prices_list != null) {
						// Only the first price entry is read. ExchangeRate and CurrencyCode are
						// taken from the logged-in user at load time.
						var price = prices_list [0] as Dictionary<string, object>;
						if (price.ContainsKey ("amount")) {
							// The amount may arrive as an integer or a floating number, so it goes
							// through Convert.ToSingle rather than a cast.
							info.USDPrice = Convert.ToSingle (price ["amount"]);
							info.ExchangeRate = InstancesManager.SocialManager.Me.CurrencyExchange;
							identity.SetInfo (info);
							return;
						}
					}
				}
			}
		}

		identity.SetInfo (null);
	}

	/// <summary>
	/// Запрашивает состояние платежей из монитора transaction'ов. Просто взводит флаг, так
	/// как подпрограмма должна запускать выполнение запросов 1 раз за цикл.
	/// </summary>
	protected IEnumerator MonitorCycle()
	{
		//для начала подождем обозначенное время, чтобы загрузить продукты (их загрузка может занять время)
		yield return new WaitForSeconds(10.0f);

		// The loop polls every 10 seconds. A payment with flag false gets a request and is set to
		// true. OnPaymentLoaded sets it back to false when the reply arrives, so each payment has
		// at most one request in flight.
		while (true)
		{
			if (paymentsMonitoring.Count > 0) {
				// Flags are collected first and set after the loop, because writing to the
				// dictionary while enumerating it throws InvalidOperationException.
				List<string> to_monitor = new List<string> ();
				foreach (var payment in paymentsMonitoring) {
					if (!payment.Value) {
						CheckPayment (payment.Key);
						to_monitor.Add (payment.Key);
					}
				}

				//кладем транзакции в очередь на ожидание, так как они ожидают результата их запроса
				for (int i = 0; i < to_monitor.Count; i++)
					paymentsMonitoring [to_monitor [i]] = true;
			}

			yield return new WaitForSeconds(10.0f); //запросы по обработке запущены, и можно подождать 10 секунд до следующих запросов
		}
	}

	/// <summary>
	/// Запуск мониторинга для всех initiated транзакций.
	/// </summary>
	public void StartMonitoringInitiated()
	{
		var initiated = TransactionsHistory.GetInitiatedTransactions();
		UnityEngine.Debug.Log("Initiated transactions: " + initiated.Count);
		foreach (var transaction in initiated)
			StartMonitoring(transaction.PaymentID);
	}

	/// <summary>
	/// Включить транзакцию в поток мониторинга.
	/// </summary>
	/// <param name="paymentID">Payment I.</param>
	public void StartMonitoring(string paymentID)
	{
		//избегаем повторения transactions
		if (paymentsMonitoring.ContainsKey (paymentID))
			return;

		paymentsMonitoring.Add (paymentID, false);
	}

	/// <summary>
	/// Выключить транзакцию из потока мониторинга.
	/// </summary>
	/// <param name="paymentID">Payment I.</param>
	public void StopMonitoring(string paymentID)
	{
		// Removing a payment during an in-flight request is harmless: OnPaymentLoaded checks
		// ContainsKey before resetting the flag.
		if (paymentsMonitoring.ContainsKey (paymentID))
			paymentsMonitoring.Remove (paymentID);
	}

	/// <summary>
	/// Запускает проверку платежа в корутине; по ее завершении вызывается обработка загруженной
	/// информации о платеже.
	/// </summary>
	public override void CheckPayment(string paymentID)
	{
		StartCoroutine (CheckPaymentCoroutine (paymentID));
	}

	/// <summary>
	/// Запускает проверку платежа (в корутине).
	/// </summary>
	private IEnumerator CheckPaymentCoroutine(string paymentID)
	{
		// The payment ID is encrypted and sent as URL-safe base64 after paymentsURL. The reply is
		// base64 of an encrypted JSON string.
		var encrypted = CryptLib.EncryptStringToBytes (paymentID);

		var www = new WWW (InstancesManager.Settings.paymentsURL + CryptLib.Base64Encode_Url(encrypted));
		yield return www;

		string data = string.Empty;
		if(string.IsNullOrEmpty(www.error))
			data = CryptLib.DecryptStringFromBytes(Convert.FromBase64String(www.text));

		// This is called even on error, so the flag is reset and the payment is requested again
		// next cycle.
		OnPaymentLoaded (data, www.error, paymentID);
	}

	/// <summary>
	/// Вызывается по завершению загрузки платежа.
	/// </summary>
	/// <param name="data">Данные.</param>
	/// <param name="paymentID">ID транзации, чей результат был загружен.</param>
	/// <param name="error">Error.</param>
	protected void OnPaymentLoaded(string data, string error, string paymentID)
	{
		if (!String.IsNullOrEmpty (error))
			UnityEngine.Debug.Log (error);
		else {
			var dict = Json.Deserialize (data) as Dictionary<string, object>;

			//проверяем первую транзакцию
			if (dict.ContainsKey ("id")) {
				var id = dict["id"] as string;
				//подтверждаем, что данная информация пришла по запросу на этот платеж (а не просто обновление)
				//проверяем список transaction'ов и привязываем статус, если нашлось
				if (dict.ContainsKey ("items")) {
					var url = (dict ["items"] as List<object>) [0] as Dictionary<string, object>;
					var real_url = url ["product"] as string;
					ProductIdentity product = null;
					// The product stays null when no loaded product has this URL, and null is
					// passed on.
					foreach (var prod in store.Values)
						if (prod.info != null && prod.info.URL == real_url) {
							product = prod;
							break;
						}

					if (dict.ContainsKey ("actions")) {
						var action = (dict ["actions"] as List<object>) [0] as Dictionary<string, object>;
						if (action.ContainsKey ("type") && (string)action ["type"] == "charge") {
							var status = action ["status"] as string;
							OnPaymentStatusRetrieved (id, status, product);
						}
					}
				}
			}
		}

		//еще раз запустим проверку по данной транзакции
		if (paymentsMonitoring.ContainsKey (paymentID)) //проверка необходимо так как за это время игрок мог зайти
			paymentsMonitoring [paymentID] = false;
	}

	/// <summary>
	/// Начать платежный процесс заказом внутриигровой валюты.
	/// </summary>
	public override void Buy(ProductIdentity product)
	{
		// The editor has no canvas payment, so a completed transaction with payment ID "-1" is
		// recorded directly.
		if (Application.isEditor) { 
			AddNewTransaction(StatusCompleted, "-1", product, true);
			return;
		}

		FB.Canvas.Pay (product.info.URL, "purchaseitem", 1 /* quantity */, null,
			null, null, null, /*test_currency*/ null, delegate(IPayResult res){ OnPayCallback(res, product); });
	}

	/// <summary>
	/// Вызывается по завершении платежа.
	/// </summary>
	/// <param name="response">Информация об платеже.</param>
	protected void OnPayCallback(IPayResult result, ProductIdentity product)
	{
		if (result.Error != null) {
			UnityEngine.Debug.Log (result.Error);
			// Errors and results without a status are both recorded as failed with an empty
			// payment ID.
			AddNewTransaction (StatusFailed, string.Empty, product, true);
		} else {
			var dict = result.ResultDictionary;
			if (dict.ContainsKey("status")) {
				// payment_id is turned into a decimal string whatever numeric type the JSON gives.
				var id = Convert.ToInt64 (dict ["payment_id"]).ToString();
				var status = dict["status"] as string;
				UnityEngine.Debug.Log ("Purchase of " + product.info.Name + " completed. " +
					"Status:" + status + " Payment ID: " + id);
				AddNewTransaction (status, id, product, true);
			} else {
				UnityEngine.Debug.Log ("Purchase of " + product.info.Name + ": there is no status key in result.");
				AddNewTransaction (StatusFailed, string.Empty, product, true);
			}
		}
	}

	#region intiated, pending and failed processing

	protected override void ProcessNewTransaction (TransactionsHistoryData.Transaction transaction, ProductIdentity product)
	{
		// Initiated transactions are not reported yet; they are polled until a final status
		// arrives. Every other status is reported at once.
		if (transaction.Status == StatusInitiated) {
			StartMonitoring (transaction.PaymentID);
		} else {
			if(transaction.Status == StatusCompleted) {
				// The price is sent in cents, e.g. USDPrice 1.5 gives 150. The int cast truncates.
				GameAnalyticsSDK.GameAnalytics.NewBusinessEvent(product.info.CurrencyCode, (int)(product.info.USDPrice*100), "InGameCurrency", product.SKU, InstancesManager.FirstSessionAnalyticsPrefix + "Bank");
			}
			RaiseOnTransactionComplete(transaction.Status, transaction.PaymentID, product);
		}
	}

	#endregion

	#region status monitoring

	protected void OnPaymentStatusRetrieved(string id, string status, ProductIdentity product)
	{
		//регистрация была по initiated
		var transaction = TransactionsHistory.GetTransaction (id);
		// This acts only on a transaction still initiated in history whose status has changed.
		// Replies arriving after removal find no transaction.
		if (transaction!=null && transaction.Status == StatusInitiated && status != StatusInitiated) {
			// Only completion raises the event here. Other final statuses just end monitoring.
			if (status == StatusCompleted)
				RaiseOnTransactionComplete(status, transaction.PaymentID, product);

			transaction.Status = status;
			StopMonitoring (transaction.PaymentID);
			TransactionsHistory.RemoveTransaction (transaction.PaymentID);
			// The player is saved last so the removal from history is persisted.
			InstancesManager.PlayersManager.SaveCurrentPlayer ();
		}
	}

	#endregion
}
