/*
 * Rate prompt with back-button handling turned off: Later only closes, while Rate opens
 * reviewLink, marks the player as having rated, then closes.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class RateMeWindowView : ViewController
{
    [NonSerialized]
    public PlayerInfoModel playerInfo;
    [NonSerialized]
    public string reviewLink = string.Empty;
    
    public override void Init()
    {
        base.Init();
        ProcessBackButton = false;
    }
    
    public void OnLaterClicked()
    {
        Close();
    }
    
    public void OnRateClicked()
    {
        Application.OpenURL(reviewLink);

        playerInfo.WasRated = true;

        Close();
    }
}
