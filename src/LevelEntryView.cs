using System;
using UnityEngine;

/// <summary>
/// Pre-level window: the level's number and stars, the boosters to take along, friends' scores, and
/// Play, which needs a life and goes into the level.
/// </summary>
public class LevelEntryView : ViewController
{
    /// <summary>
    /// Way of LevelsManager from the map into the game scene.
    /// </summary>
    public const string WayToGame = "ToGame";

    public UILabel title;
    public UISprite[] stars;
    public LevelEntryBonusPanel bonusPanel;

    [NonSerialized]
    public int levelNumber = 1;

    /// <summary>
    /// Opened in the game scene after a lost level: Play reloads the level and closing goes back to
    /// the map.
    /// </summary>
    [NonSerialized]
    public bool fromGame;

    private ViewControllerReference<ViewController> topList;
    private bool starting;

    public override void Init()
    {
        base.Init();

        title.text = string.Format(InstancesManager.LocalizationManager.GetLocalizedStringUseID("ID_Text_Window_Caption_Level", true), levelNumber);

        LevelInfo levelInfo = PlayerController.Instance.GetLevelInfoRaw(levelNumber);
        int starsCount = levelInfo != null ? levelInfo.starsCount : 0;
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].gameObject.SetActive(i < starsCount);
        }

        bonusPanel.InitVision();
        bonusPanel.gameObject.SetActive(bonusPanel.Init(levelNumber));

        // Friends' scores for a logged-in player; otherwise a placeholder on tablets.
        if (InstancesManager.SocialManager.Logged)
        {
            topList = InstancesManager.WindowsManager.CreateWindow(new TopListStarter(levelNumber, false, false), null);
        }
        else if (Platformer.IsTablet)
        {
            topList = InstancesManager.WindowsManager.CreateWindow(new FakeTopListStarter(levelNumber), null);
        }
    }

    public override void Show()
    {
        base.Show();
        if (topList != null)
        {
            topList.View.Show();
        }
    }

    protected override void CloseSingle()
    {
        base.CloseSingle();
        if (topList != null && topList.View != null)
        {
            topList.View.Close();
        }
    }

    /// <summary>
    /// Without lives the life shop opens instead.
    /// </summary>
    public void OnPlayClicked()
    {
        if (starting)
        {
            return;
        }
        PlayerInfoModel player = PlayerController.Instance.PlayerInfo;
        if (player.LivesCount <= 0)
        {
            InstancesManager.WindowsManager.CreateWindow(this, new BuyLifeStarter()).View.Show();
            return;
        }
        starting = true;
        player.CurrentLevelNumber = levelNumber;
        if (fromGame)
        {
            InstancesManager.LevelsManager.ReloadLevel();
        }
        else
        {
            InstancesManager.LevelsManager.GoByWay(WayToGame);
        }
    }

    public void OnCloseClicked()
    {
        if (fromGame && MPGame.inst != null)
        {
            MPGame.inst.ExitGame();
        }
        Close();
    }

    public override void OnBackButton()
    {
        OnCloseClicked();
    }

    public override void OnBackgroundClick()
    {
        OnCloseClicked();
    }
}
