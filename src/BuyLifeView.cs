/*
 * Offers to refill lives to the maximum for crystals. The price is the pack whose index is the
 * number of missing lives minus one. While lives are below the maximum, the view mirrors the life
 * timer and closes itself when the timer finishes, since a life has then come back. Buying reports
 * analytics, deducts crystals and sets lives to the maximum. The timer subscriptions are removed
 * in OnDestroy.
 */
using System;
using GameAnalyticsSDK;
using UnityEngine;

public class BuyLifeView : ViewController {

	public UILabel itemCost;
	public UILabel timer;
	public UILabel multiplier;

	[NonSerialized]
	public BonusShopModel.Item model;
	
	private PlayerInfoModel player;
	private ViewControllerReference<CountersPanelView> countersWindow;
	
	public override void Init()
	{
		base.Init();

		player = PlayerController.Instance.PlayerInfo;
		// Example: maximum 5 and 2 lives give 3 to buy, priced from itemPacks[2].
		int livesToBuy = player.Settings.MaxLivesCount - player.LivesCount;
		multiplier.text = "x" + livesToBuy.ToString();
		itemCost.text = model.itemPacks[livesToBuy - 1].Price.ToString();

		if (player.LivesCount < player.Settings.MaxLivesCount)
		{
			Timer time = PlayerController.Instance.GetLifeTimer();
			// Fills the label at once instead of waiting for the first tick.
			if (time != null)
				Instance_OnLifeTimerTick(time);
			
			PlayerController.Instance.OnLifeTimerTick += Instance_OnLifeTimerTick;
			PlayerController.Instance.OnLifeTimerFinished += Instance_OnLifeTimerFinished;
		}
	}

	public override void Show()
	{
		base.Show();

		countersWindow = InstancesManager.WindowsManager.CreateWindow<CountersPanelView>(this, new CountersPanelStarter(false, true));
		countersWindow.View.Show();
	}

	protected override void CloseSingle()
	{
		// The counters panel is closed only after this window's closed event, and the handler then
		// removes itself.
		OnWindowClosed += HideResourcePanel;
		base.CloseSingle();
	}

	private void HideResourcePanel(ViewController obj)
	{
		OnWindowClosed -= HideResourcePanel;	
		if (countersWindow != null)
			countersWindow.View.Close();
	}
	
	private void Instance_OnLifeTimerFinished()
	{
		Close();
	}

	private void Instance_OnLifeTimerTick(Timer obj)
	{
		timer.text = obj.GetRemainingTimeString(false, true);
	}

	public void OnBuyClick()
	{
		// Recomputed at click time, because lives may have regenerated while the window was open.
		int livesToBuy = player.Settings.MaxLivesCount - player.LivesCount;
		if (player.Crystals >= model.itemPacks[livesToBuy - 1].Price)
		{
			GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "BonusBought:Lives:BuyLifeView", (float)livesToBuy);
			GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "BonusBought:Lives:x" + livesToBuy.ToString() + ":BuyLifeView",  (float)model.itemPacks[livesToBuy - 1].Price);
			ResourceAnalytics.Report(true, ResourceAnalytics.ResourceType.Crystal, model.itemPacks[livesToBuy - 1].Price, ResourceAnalytics.ItemType.BuyLife, "Level" + player.CurrentLevelNumber);
			ResourceAnalytics.Report(false, ResourceAnalytics.ResourceType.Life, livesToBuy, ResourceAnalytics.ItemType.BuyLife, "Level" + player.CurrentLevelNumber);

			// Lives go straight to the maximum, matching the count that was paid for.
			player.Crystals -= model.itemPacks[livesToBuy - 1].Price;
			player.LivesCount = player.Settings.MaxLivesCount;
			ChallengeController.Instance.Help(true);
			Close();
		}
		else
		{
			GameController.ShowBank(this);
		}
		
	}

	public void OnAskFriendClick()
	{
		if (InstancesManager.SocialManager.Logged)
		{
			InstancesManager.WindowsManager.CreateWindow(new AskFriendsStarter(model)).View.Show();
		}
		else
		{
			InstancesManager.WindowsManager.CreateWindow(new FacebookLoginStarter()).View.Show();
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		PlayerController.Instance.OnLifeTimerTick -= Instance_OnLifeTimerTick;
		PlayerController.Instance.OnLifeTimerFinished -= Instance_OnLifeTimerFinished;
	}
}
