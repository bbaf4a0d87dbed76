/*
 * Gives out free item rewards. A video-ad item shows an ad and rewards only when the ad reports
 * success; other items open their URL and reward at once. Either way the item is then disabled in
 * the model. Rewards go to PlayerController during a game and through DropController otherwise,
 * and the owning window closes. Dispose drops the ad subscription.
 */
using System;
using UnityEngine;

public class FreeCrystalsAdsProvider : IDisposable
{
	protected FreeCrystalsModel.ItemModel curItem;

	protected ViewController container;

	public FreeCrystalsModel Model
	{
		get
		{
			return GameController.Instance.FreeCrystalsSettings;
		}
	}

	public FreeCrystalsAdsProvider(ViewController parent)
	{
		container = parent;
	}

	public void UseItem(FreeCrystalsModel.ItemModel item)
	{
		// Nothing happens without an internet connection.
		if (NoInternetWindowStarter.CheckInternet())
		{
			if (item.URL == FreeCrystalsModel.VideoAdURL)
			{
				if (InstancesManager.AdsManager.IsVideoAdsAvailable)
				{
					AdsManager.OnInterstitialAdEnded += OnInterstitialAdEnded;
					// The item is kept until the ad ends, because the callback gets only a success
					// flag.
					curItem = item;
					InstancesManager.AdsManager.ShowAvailableVideoAd(true, "Shopmenu");
				}
				else
				{
					NoVideoAdsWindowStarter.Show(null);
				}
			}
			else
			{
				Application.OpenURL(item.URL);
				Reward(item);
				Model.DisableItem(item.ID);
			}
		}
	}

	protected void Reward(FreeCrystalsModel.ItemModel item)
	{
		if (MPGame.inst != null)
		{
			PlayerController.Instance.AddBonus(item.ItemType, item.RewardCount);
		}
		else
		{
			DropController.Instance.AddAndShowDrop(item.ItemType, item.RewardCount, false, ResourceAnalytics.ItemType.Unknown, string.Empty);
		}
		if (container != null)
		{
			container.Close();
		}
	}

	private void OnInterstitialAdEnded(bool res)
	{
		AdsManager.OnInterstitialAdEnded -= OnInterstitialAdEnded;
		// The item is disabled even when the ad failed, but rewarded only on success.
		Model.DisableItem(curItem.ID);
		if (res)
		{
			Reward(curItem);
		}
		curItem = null;
	}

	public void Dispose()
	{
		AdsManager.OnInterstitialAdEnded -= OnInterstitialAdEnded;
	}
}
