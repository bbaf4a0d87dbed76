using System;
using UnityEngine;

/// <summary>
/// Video ads. There is no ad network in this build: a video can be shown whenever the network is
/// reachable and no other video is playing, and it plays through at once (watched).
/// OnInterstitialAdEnded tells whether the video was watched to the end.
/// </summary>
public class AdsManager
{
    public static Action<bool> OnInterstitialAdEnded;

    private bool playing;

    public bool IsVideoAdsAvailable
    {
        get { return !playing && Application.internetReachability != NetworkReachability.NotReachable; }
    }

    /// <summary>
    /// Plays a video for the placement; rewarded videos pay the caller through OnInterstitialAdEnded.
    /// </summary>
    public void ShowAvailableVideoAd(bool rewarded, string placement)
    {
        bool watched = IsVideoAdsAvailable;
        playing = true;
        Debug.Log("[Ads] " + (rewarded ? "rewarded " : string.Empty) + "video \"" + placement + "\": " + (watched ? "watched" : "not available"));
        playing = false;
        if (OnInterstitialAdEnded != null)
            OnInterstitialAdEnded(watched);
    }
}
