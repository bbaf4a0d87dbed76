/*
 * Shop window for a single bonus. It fills the fixed purchase slots from either the regular or the
 * discounted pack list, hides the unused slots and shrinks the border by their height. Purchases
 * go through PlayerController. On success the buy buttons are disabled, a grow-and-fade copy of
 * the sprite plays and the window closes; on failure the bank opens. When ad settings allow it for
 * the current level, a free item takes the first slot's place and is granted after a video ad.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BonusShopView : ViewController {
	public UIWidget border;
	public UISprite itemSprite;
	public UILabel itemName;
	public UILabel itemDescription;
	public UISprite askFriendsButton;
	public FreeShopItem freeItem;
	public List<BuyShopItem> items;
	public UIGrid grid;

	[NonSerialized]
	public BonusShopModel.Item model;
	[NonSerialized]
	public bool useExtraPacks = false;
	
	private PlayerInfoModel player;
	private ViewControllerReference<CountersPanelView> countersWindow;
	
	public override void Init()
	{
		base.Init();

		player = PlayerController.Instance.PlayerInfo;
			
		itemDescription.text = model.LocalizedDescription;
		itemSprite.spriteName = BonusHelper.GetBonusSprite(model.type, BonusHelper.BonusSpriteType.UIBuy);
		itemSprite.MakePixelPerfect();

		int emptyPackSpace = 0;
		List<BonusShopModel.Item.ItemPack> operableItems = useExtraPacks ? model.extraItemPacks : model.itemPacks;
		// With no packs, the first slot sells one item at model.cost (its pack is null).
		if (operableItems.Count == 0)
		{
			items[0].Init(this, model);
		}
		else
		{
			items[0].Init(this, model, operableItems[0], GetDiscount(0));
		}

		// Slots past the pack count are hidden and counted for the border shrink below.
		for (int i = 1; i < items.Count; i++)
		{
			if (i < operableItems.Count)
				items[i].Init(this, model, operableItems[i], GetDiscount(i));
			else
			{
				items[i].gameObject.SetActive(false);
				emptyPackSpace++;
			}
				
		}

		if (freeItem != null)
			InitFreeItem();
		
		grid.Reposition();

		if (emptyPackSpace > 0)
		{
			// Example: cellHeight 120 with 2 empty slots removes 240 units. The margin grows by
			// 240 over the border height taken before the shrink.
			int emptyAreaHeight = (int)grid.cellHeight * emptyPackSpace;

			HeightMargin += (float)emptyAreaHeight / border.height;
			border.height -= emptyAreaHeight;
		}
		UpdateLabel();
	}

	private void InitFreeItem()
	{
		bool allow = GameController.Instance.AdsSettings.IsAvailableFreeItemForLevel(model.type, player.CurrentLevelNumber);
		if(allow)
		{
			items[0].gameObject.SetActive(false);
			freeItem.gameObject.SetActive(true);
			freeItem.Init(this);
		}
	}

	private float GetDiscount(int i)
	{
		// Fraction saved against the regular pack at the same index: a regular price of 100 and an
		// extra price of 70 give 0.3, shown as 30%. It is 0 when not using extra packs.
		return useExtraPacks ? (float)(model.itemPacks[i].Price - model.extraItemPacks[i].Price)/(float)model.itemPacks[i].Price : 0;
	}

	public override void Show()
	{
		base.Show();

		countersWindow = InstancesManager.WindowsManager.CreateWindow<CountersPanelView>(this, new CountersPanelStarter());
		countersWindow.View.Show();
	}
	
	protected override void CloseSingle()
	{
		base.CloseSingle();

		if (countersWindow != null && countersWindow.View != null)
		{
			countersWindow.View.AnimatedClose = true;
			countersWindow.View.Close();
		}
	}

	public void OnBuyClick(BonusShopModel.Item.ItemPack itemModel)
	{
		// A null pack means a single item bought at the base cost.
		bool canBuy = itemModel == null ? PlayerController.BuyBonus(this, model) : PlayerController.BuyBonusPack(this, model, itemModel);
		if (canBuy)
		{
			for (int i = 0; i < items.Count; i++)
			{
				// Stops a second purchase while the closing animation plays.
				items[i].buyButton.enabled = false;
			}

			UpdateLabel();

			DisableColliders();

			// Overlay copy at the highest depth: it doubles in size while fading out over 0.5 s,
			// then it is destroyed and the window closes.
			UISprite spriteNew = NGUITools.AddSprite(itemSprite.gameObject, itemSprite.atlas, itemSprite.spriteName, int.MaxValue);
			Tweeners.TweenUISpriteSize(spriteNew, new Vector2(itemSprite.width, itemSprite.height), new Vector2(itemSprite.width * 2, itemSprite.height * 2), 0.5f);
			Tweeners.TweenUIWidgetAlpha(spriteNew, 1, 0, 0.5f).setOnComplete( ()=> {
				Destroy(spriteNew.gameObject);
				Close();
			});
		}
		else
		{
			GameController.ShowBank(this);
		}
	}

	public void OnGetFreeClick()
	{
		if (InstancesManager.AdsManager.IsVideoAdsAvailable)
		{
			// The static ad-ended event is unsubscribed in the handler itself, so each ad shown
			// rewards at most once.
			AdsManager.OnInterstitialAdEnded += OnInterstitialAdEnded;
			InstancesManager.AdsManager.ShowAvailableVideoAd(true, "Boostexchange");
		}
		else
		{
			NoVideoAdsWindowStarter.Show();
		}
	}

	private void OnInterstitialAdEnded(bool res)
	{
		AdsManager.OnInterstitialAdEnded -= OnInterstitialAdEnded;
		if (res)
		{
			PlayerController.AddFreeBonusForAds(this, model.type, true);
			// After the reward, the regular first slot replaces the free item.
			items[0].gameObject.SetActive(true);
			freeItem.gameObject.SetActive(false);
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

	private void UpdateLabel()
	{
		int amount = player.GetBonusCount(model.type);
		string typeDescription = model.LocalizedName;
		// NGUI colour tags; the count appears only when the player owns some, for example "Name
		// x3".
		itemName.text = string.Format("[b7e5ad]{0}" + (amount > 0 ? " [ffffff]x{1}" : string.Empty), typeDescription, amount);
	}
}
