/*
 * Preloads one interstitial banner into a hidden window and shows it on request. LoadInterstitial
 * fetches the banner list once. PreloadBanner then takes the list's first entry, checks its saved
 * show history against the description's limits and day interval, and creates the window. Init
 * hides the window off screen while the content loads, and Banner_OnReady marks the content ready.
 * ShowBannerIfReady brings the window into view, while Cleanup destroys it or defers that until
 * the content is ready. All of this state lives in static fields, so only one preloaded window
 * exists at a time.
 */
using UnityEngine;
using System;
using GameAnalyticsSDK;


public class InterstitialView : ViewController
{
    /// <summary>
    /// Carries the description, its list key and the saved history record into the window created
    /// for them.
    /// </summary>
    public class InterstitialStarter : IWindowStarter
    {
        protected InterstitialDescription description;
        protected InterstitialData.Banner shownBanner;
        protected string descrURL = string.Empty;

        public InterstitialStarter(InterstitialDescription descr, string url, InterstitialData.Banner banner)
        {
            description = descr;
            descrURL = url;
            shownBanner = banner;
        }
        public string GetGroup()
        {
            return "Interstitial";
        }

        public string GetName()
        {
            return "InterstitialWindow";
        }

        public void SetupModels(ViewController viewController)
        {
            (viewController as InterstitialView).description = description;
            (viewController as InterstitialView).descriptionURL = descrURL;
            (viewController as InterstitialView).shownBanner = shownBanner;
        }
    }

    /// <summary>
    /// These static fields are shared by every call; isDataReady means the current window's banner
    /// content has loaded.
    /// </summary>
    protected static InterstitialList bannersList = null;

    protected static bool isListReady = false;
    protected static bool isDataReady = false;

    protected static InterstitialView window = null;
    /// <summary>
    /// Set when Cleanup is asked for before the content has loaded, so that Banner_OnReady can
    /// finish it.
    /// </summary>
    protected static bool shouldDestroyWindow = false;

    public InterstitialUIItem banner;

    protected string descriptionURL = string.Empty;

    protected InterstitialDescription description;

    protected InterstitialData.Banner shownBanner;

    public static void LoadInterstitial()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return;
        }

        shouldDestroyWindow = false;
        // The list is downloaded once; later calls reuse it and only preload.
        if (!isListReady && bannersList == null)
        {
            bannersList = new InterstitialList();
            bannersList.OnDataReady += BannersList_OnDataReady;
            bannersList.Load("https://banners.example/Interstitial/List.txt", true);
        }
        else
        {
            PreloadBanner();
        }
        // Removing the handler before adding it keeps it subscribed once, however often this runs.
        InstancesManager.OnPause -= InstancesManager_OnPause;
        InstancesManager.OnPause += InstancesManager_OnPause;
	}

	static void InstancesManager_OnPause (bool paused)
	{
		// Pausing after the content has loaded throws away the list, so the next LoadInterstitial
		// downloads it again.
		if (paused && isDataReady)
		{
			isListReady = false;
			isDataReady = false;
			bannersList = null;
		}
	}

    static void BannersList_OnDataReady()
    {
        bannersList.OnDataReady -= BannersList_OnDataReady;
        isListReady = true;
        PreloadBanner();
    }

    protected static void PreloadBanner()
    {
        if (!isListReady)
        {
            return;
        }
        if (bannersList.Urls.Count == 0)
        {
            return;
        }
        var description = bannersList.Urls._First().Value as InterstitialDescription;
        if (description == null)
        {
            return;
        }

        var bannersData = GameController.Instance.AdsSettings.GetSafeDynamicModelData(InterstitialData.DataTypeName, () => new InterstitialData());
        
        var banner = bannersData.GetBanner(description.Name);
        if (banner == null)
        {
            banner = new InterstitialData.Banner() { ID = description.Name };
            bannersData.ShownBanners.Add(banner);
        }

        // A clicked banner, or one already shown MaxShowCount times, is never preloaded again.
        if (!banner.Clicked && banner.ShowCount < description.MaxShowCount)
        {
            // Both times are milliseconds turned into TimeSpans, so Days gives whole-day counts.
            TimeSpan currentTime = new TimeSpan(Timer.CurSystemTime * TimeSpan.TicksPerMillisecond);
            TimeSpan prevShowTime = new TimeSpan(banner.PreviousShowTime * TimeSpan.TicksPerMillisecond);

            // A banner never shown (PreviousShowTime 0, so day 0) always qualifies. Otherwise the
            // day must differ and the gap must be a multiple of ShowInterval: with an interval of
            // 3, a last show on day 100 allows day 103 or 106 but not 104.
            if ((prevShowTime.Days != currentTime.Days && (currentTime.Days - prevShowTime.Days) % description.ShowInterval == 0) || prevShowTime.Days == 0)
            {
                // A window still kept from an earlier preload is destroyed before the new one
                // takes its place.
                if (window != null)
                {
                    window.DestroyWindow(false);
                }
                // The content flag waits for the new window's content (Init may set it at once).
                isDataReady = false;
                // The list's first key goes to the window as descriptionURL for loading the
                // banner.
                window = InstancesManager.WindowsManager.CreateWindow<InterstitialView>(new InterstitialStarter(description, bannersList.Urls._First().Key, banner), null).View;
                window.gameObject.SetActive(true);

                // A level ending destroys the preloaded window whether or not it was shown.
                // Removing the handler before adding it keeps repeated preloads from subscribing
                // twice.
                LevelsManager.OnLevelEnding -= LevelsManager_OnLevelEnding;
                LevelsManager.OnLevelEnding += LevelsManager_OnLevelEnding;
            }
        }
    }

    static void LevelsManager_OnLevelEnding()
    {
        LevelsManager.OnLevelEnding -= LevelsManager_OnLevelEnding;
        Cleanup();
    }

    /// <summary>
    /// Returns null when the content hasn't loaded or nothing is preloaded.
    /// </summary>
    public static InterstitialView ShowBannerIfReady()
    {
        if (isDataReady && window != null)
        {
            window.Show();
            return window;
        }
        return null;
    }

	public static void Cleanup()
	{
		// If the content is still loading, destruction waits for Banner_OnReady; with the content
		// ready but no window, nothing happens.
		if (window != null && isDataReady)
		{
			window.DestroyWindow(false);
			window = null;
            shouldDestroyWindow = false;
		}
        else if (!isDataReady)
        {
            shouldDestroyWindow = true;
        }
	}

    public override void Init()
    {
        base.Init();
        ProcessBackButton = false;
        // The window starts 100000 units to the left, out of view, while its banner loads; Show
        // moves it back.
        transform.localPosition += new Vector3(-100000f, 0, 0);
        banner.OnReady += Banner_OnReady;
        banner.Init(descriptionURL, description);
    }

    public override void Show()
    {
        transform.localPosition += new Vector3(100000f, 0, 0);
        base.Show();

        // Only an actual show counts toward MaxShowCount and the day interval.
        shownBanner.ShowCount++;
        shownBanner.PreviousShowTime = Timer.CurSystemTime;
    }

    void Banner_OnReady(WebUIItem obj)
    {
        obj.OnReady -= Banner_OnReady;
        isDataReady = true;
        if (shouldDestroyWindow)
            Cleanup();
    }

    public void OnBannerClicked()
    {
        shownBanner.Clicked = true;
        // The value "#bank#" opens the in-game bank instead of a web page.
        if (description.URL == "#bank#")
        {
            GameController.ShowBank(this);
        }
        else
        {
            Application.OpenURL(description.URL);
        }

        if (description.RewardCount != 0)
        {
            DropController.Instance.AddAndShowDrop(BonusType.Crystals, description.RewardCount, false, ResourceAnalytics.ItemType.Ads, "Interstitial");
        }

        Close();
    }

    public void OnCloseClicked()
    {
        Close();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        banner.OnReady -= Banner_OnReady;
        LeanTween.delayedCall(0.1f, InstancesManager.UnloadResources);
	}
}
