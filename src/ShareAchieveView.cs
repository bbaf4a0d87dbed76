/*
 * Shows an achievement's sprite, description and stars, and closes with Result telling how the
 * reward is granted: Reward after a share or the plain reward button, DoubleReward after a
 * finished video ad; it stays None otherwise. Sharing needs internet and a logged-in social
 * account; without a login it opens the login window and stays open.
 */
using GameAnalyticsSDK;
using Standard;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ShareAchieveView : FacebookBaseView
{
	public UISprite sprite;
	public UILabel description;
	public List<GameObject> stars;
	public List<GameObject> starsEnabled;
	public UIGrid starsGrid;

	public AchieveBaseData achieveData;

    public Results Result = Results.None;

    public enum Results
    {
        None,
        Reward,
        DoubleReward
    }

	/// <summary>
	/// Kept so the share message reuses the description text.
	/// </summary>
	protected string orgDescription = string.Empty;

	public override void Init()
	{
		base.Init();

		sprite.spriteName = achieveData.Settings.SpriteName;
		sprite.MakePixelPerfect();

		orgDescription = achieveData.Settings.GetAchieveDescription();

		description.text = orgDescription;

		// E.g. with Star 1, enabled stars 0 and 1 are active; Reposition re-lays the grid after
		// the activation changes.
		for(int i = 0; i < stars.Count; i++)
		{
			stars[i].SetActive(i <= achieveData.Settings.AchieveStars.Count);
			starsEnabled[i].SetActive (achieveData.Star >= i);
		}

		starsGrid.Reposition();
	}

    public void OnShareButtonClicked()
    {
		if (NoInternetWindowStarter.CheckInternet() == false)
			return;

		if(InstancesManager.SocialManager.Logged)
		{
			string itemUrl = string.Empty;
			string description = string.Format(LocalizationManager.GetLocalizedString("ID_Text_ShareAchieve_Message"), 
													orgDescription);
			string imageUrl = string.Format("http://mp.studio.example/Achievements/{0}.png", achieveData.Type.ToString());

			InstancesManager.SocialManager.Me.Share("https://apps.facebook.com/magicpetals", 
														InstancesManager.Settings.productName, 
														itemUrl,
														description,
														imageUrl);

			GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "Share:Achievement");

			Result = Results.Reward;
			
			Close();
		}
		else
		{
			InstancesManager.WindowsManager.CreateWindow(new FacebookLoginStarter()).View.Show();
		}
    }

	public void OnRewardButtonClicked()
	{
		Result = Results.Reward;
		
		Close();
	}

	public void OnAdsClicked()
	{
		if(InstancesManager.AdsManager.IsVideoAdsAvailable)
		{
			// Subscribed before the ad starts; OnAdCompleted unsubscribes on any outcome, and only
			// a finished ad closes the window.
			AdsManager.OnInterstitialAdEnded += OnAdCompleted;
			InstancesManager.AdsManager.ShowAvailableVideoAd(true, "Achievement");
		}
		else
		{
			NoVideoAdsWindowStarter.Show();
		}
	}

	private void OnAdCompleted(bool res)
	{
		AdsManager.OnInterstitialAdEnded -= OnAdCompleted;

		if(res)
		{
			Result = Results.DoubleReward;

			Close();
		}
	}
	
}
