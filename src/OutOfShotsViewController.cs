/*
 * Shown when the player runs out of moves. It offers extra steps for their shop price, or for a
 * watched video ad when the ad settings allow one on this level, or ends the level as failed. A
 * counters panel window is created once and kept in the transient data, so a recreated view reuses
 * it; the panel is shown and closed together with this window. Both the purchase and the ad reward
 * end in UseAdditionalSteps, which consumes and executes the bonus, reports it to analytics and
 * closes the window.
 */
using UnityEngine;


public class OutOfShotsViewController : ViewController
{
	public UIWidget						border;
	public TargetsListController		targetCounters;
	public UITable 						targetsTable;
	public UILabel						playFor;
	public UILabel						message;
	public GameObject					playButton;
	public GameObject					getFreeButton;

	[System.NonSerialized]
	public PlayerInfoModel				player;
	[System.NonSerialized]
	public BonusShopModel				bonusShop;
	[System.NonSerialized]
	public bool							BonusWasBought							= false;

	/// <summary>
	/// Reads and writes the panel through transientData, which must already be an
	/// OutOfShotsTransientData; Init creates one before first use.
	/// </summary>
	protected ViewControllerReference<CountersPanelView> resourcesView
	{
		get {return (transientData as OutOfShotsTransientData).resourcesView;}
		set {(transientData as OutOfShotsTransientData).resourcesView = value;}
	}

	/// <summary>
	/// Данные экземпляра для того, что бы можно было взять изображение с предыдущего окна
	/// </summary>
	public class OutOfShotsTransientData : ViewTransientData
	{
		public ViewControllerReference<CountersPanelView>	resourcesView;

		/// <summary>
		/// Copies the panel reference from the previous view's data, so GetTransientData hands the
		/// open panel on and the next Init does not create another.
		/// </summary>
		public OutOfShotsTransientData(ViewTransientData src, ViewController view) : base(view)
		{
			resourcesView					= (src as OutOfShotsTransientData).resourcesView;
		}

		public OutOfShotsTransientData(ViewController src) : base(src)
		{
		}

		public OutOfShotsTransientData(ViewController src, EventsImage events) : base(src, events)
		{
		}
	}

	#region vars

	protected Vector3 orgPosition = Vector3.zero;

	#endregion

	public override void Init()
	{
		base.Init();

		ProcessBackButton = false;
		orgPosition						= border.transform.localPosition;

		int cost						= bonusShop.GetBonusByType(BonusType.AdditionalSteps).cost;
		playFor.text					= string.Format (LocalizationManager.GetLocalizedString ("ID_Text_PlayFor", true), cost);
		message.alpha					= 0;

		OnActualSizeInit				+= OutOfShotsViewController_OnActualSizeInit;
		OnWindowWasShown				+= OutOfShotsViewController_OnWindowWasShown;

		if (transientData == null)
			transientData				= new OutOfShotsTransientData(this);
		if (resourcesView == null)
			resourcesView				= InstancesManager.WindowsManager.CreateWindow<CountersPanelView>(this, new CountersPanelStarter());

		if (getFreeButton != null) 
		{
			InitFreeButton ();
		}
	}

	private void InitFreeButton()
	{
		// The button is only switched on here; when no free item is allowed for this level, it
		// keeps its state from the scene.
		bool freeAvailable								= GameController.Instance.AdsSettings.IsAvailableFreeItemForLevel(BonusType.AdditionalSteps, player.CurrentLevelNumber);
		if (freeAvailable) 
		{
			getFreeButton.gameObject.SetActive			(true);
		}
	}

	public override ViewTransientData GetTransientData()
	{
		return new OutOfShotsTransientData(transientData, this);
	}

	private void OutOfShotsViewController_OnWindowWasShown(ViewController obj)
	{
		targetCounters.MakePixelPerfect	();
		// The message fades in 2 seconds after the window is shown.
		Invoke							("ShowMessage", 2f);
	}

	private void ShowMessage()
	{
		Tweeners.TweenUIWidgetAlpha		(message, 1, 0.5f);
	}

	private void OutOfShotsViewController_OnActualSizeInit(ViewController obj)
	{
		InitTargetCounters				();
		ResetAndUpdateAnchors			();
	}

	public override void Show()
	{
		base.Show						();
		if (resourcesView != null)
			resourcesView.View.Show		();
	}

	protected override void CloseSingle()
	{
		base.CloseSingle				();

		if (resourcesView != null)
{
			resourcesView.View.AnimatedClose	= true;
			resourcesView.View.Close			();
		}
	}

	private void InitTargetCounters()
	{
		targetCounters.Init				(MPGame.inst.targets);
	}

	#region events

	public void OnPlayButtonClicked()
	{
		// A successful purchase uses the steps at once; otherwise the bank opens.
		if (PlayerController.BuyBonus(this, bonusShop.GetBonusByType(BonusType.AdditionalSteps)))
		{
			BonusWasBought			= true;
			UseAdditionalSteps		();
		}
		else
			GameController.ShowBank	(this);

	}

	public void OnCancelButtonClicked()
	{
		Close							();
		MPGame.inst.LevelFailed			();
	}

	#endregion

	protected override void ShowAnimation()
	{
		AnimateScaleShow				(background.gameObject, null);
		AnimateAlpha					(background, 0, background.alpha, null);

		// The border starts just above the top of the screen, at half the screen height plus half
		// its own height, then springs to its saved position in 0.5 s before OnShown.
		border.transform.localPosition	= new Vector3(0, Screen.height / 2f + border.height / 2f, 0);
		LeanTween.moveLocal				(border.gameObject, orgPosition, 0.5f).setEase(LeanTweenType.easeSpring).setOnComplete(OnShown);
	}

	public void OnGetFreeClick()
	{
		if (InstancesManager.AdsManager.IsVideoAdsAvailable)
		{
			AdsManager.OnInterstitialAdEnded			+= OnInterstitialAdEnded;
			InstancesManager.AdsManager.ShowAvailableVideoAd(true, "Replaylevel");
		}
		else
			NoVideoAdsWindowStarter.Show						(null);
	}

	private void OnInterstitialAdEnded(bool res)
	{
		// Unsubscribes first so each ad end is handled once; a false result grants nothing and
		// leaves the window open.
		AdsManager.OnInterstitialAdEnded			-= OnInterstitialAdEnded;
		if (res)
		{
			PlayerController.AddFreeBonusForAds				(this, BonusType.AdditionalSteps, false);
			UseAdditionalSteps								();
		}
	}

	private void UseAdditionalSteps()
	{
		player.UseBonus									(BonusType.AdditionalSteps);
		ResourceAnalytics.Report						(true, ResourceAnalytics.ResourceType.ContinueLevel, 1, ResourceAnalytics.ItemType.PlayLevel, "Level" + player.CurrentLevelNumber);
		BonusFactory.Inst.Execute						(BonusType.AdditionalSteps);
		MPGame.inst.achievePrecise						= false;
		ChallengeController.Instance.Help				(false);
		Close											();
	}
}
