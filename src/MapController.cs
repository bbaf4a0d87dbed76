using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controller of the map scene. It opens the map overlay and the counters, sets up the level markers,
/// the characters and the drops, and then runs the map's popups one after another: daily bonus,
/// unlock complete, drops, login prompt, special offer and interstitial banner.
/// </summary>
public class MapController : MonoBehaviourEx
{
    public static MapController Instance;

    /// <summary>
    /// The open level-entry window, if any.
    /// </summary>
    public static LevelEntryView entryView;

    /// <summary>
    /// The open treasure-chest window, if any.
    /// </summary>
    public static TreasureChestView treasureView;

    /// <summary>
    /// The open login prompt, if any; level entry waits until it closes.
    /// </summary>
    public static FacebookBaseView fbLoginView;

    public static bool InviteWasShown;
    public static bool rateMeWasShowed;

    /// <summary>
    /// Highest level reached when the map was last left; newer levels get their stars animated.
    /// </summary>
    protected static int lastMaxLevel;

    /// <summary>
    /// Point the relative drops are placed around (the scene camera when not set).
    /// </summary>
    public GameObject dropsCenter;
    public MapCharacter character;
    public MapBadassCharacter badass;

    /// <summary>
    /// Seconds the interstitial banner may take to load before the map gives up on it.
    /// </summary>
    public float bannerWaitTime = 3f;

    [NonSerialized]
    public ViewControllerReference<MapInterfaceView> mainInterface;
    [NonSerialized]
    public ViewControllerReference<CountersPanelView> countersPanel;

    protected List<LevelSelector> levels = new List<LevelSelector>();

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    void Start()
    {
        mainInterface = InstancesManager.WindowsManager.CreateWindow<MapInterfaceView>(new MapInterfaceStarter());
        mainInterface.View.Show();
        countersPanel = InstancesManager.WindowsManager.CreateWindow<CountersPanelView>(new CountersPanelStarter());
        countersPanel.View.Show();

        // Relative drops lie around the scene camera unless the scene names another centre.
        if (dropsCenter == null)
        {
            dropsCenter = InstancesManager.SceneLayersManager.GetLayer(SceneLayer.LayerType.Scene).mainCamera.gameObject;
        }
        DropController.Instance.Init(dropsCenter);
        InitLevels();
        PlayerController.Instance.InitDiligentAchieve();
        InterstitialView.LoadInterstitial();

        StartCoroutine(MapFlow());
    }

    /// <summary>
    /// The marker of a level, or null when the map has none.
    /// </summary>
    public LevelSelector GetLevelSelector(int levelNumber)
    {
        return levels.Find(l => l.levelNumber == levelNumber);
    }

    protected void InitLevels()
    {
        levels.AddRange(FindObjectsOfType<LevelSelector>());
        levels.Sort((a, b) => a.levelNumber.CompareTo(b.levelNumber));
        if (levels.Count == 0)
        {
            return;
        }

        int maxLevel = PlayerController.Instance.PlayerInfo.MaxLevelNumber;
        // Levels finished since the map was last shown get their stars animated in.
        int animateFrom = lastMaxLevel > 0 ? lastMaxLevel : maxLevel;
        lastMaxLevel = maxLevel;

        LevelSelector current = null;
        for (int i = 0; i < levels.Count; i++)
        {
            LevelSelector level = levels[i];
            level.Init();
            if (level.levelNumber < maxLevel)
            {
                level.SetCompleted();
                level.ShowStars(level.levelNumber < animateFrom);
            }
            else if (level.levelNumber == maxLevel)
            {
                level.SetCurrent();
                current = level;
            }
            else
            {
                level.SetUncompleted();
            }
        }
        UpdateLock(maxLevel, false);

        if (current == null)
        {
            current = levels[levels.Count - 1];
        }
        if (character != null)
        {
            character.Init(levels[0]);
            character.SetPosition(current);
            character.ScrollCamera(current, true);
        }
        if (badass != null)
        {
            badass.Init(levels[0]);
            // The villain waits at the first level from the current one whose balls cannot be
            // swapped; if the player has just passed its level it flies on.
            LevelSelector oldStench = FindStenchLevel(animateFrom);
            LevelSelector stench = FindStenchLevel(maxLevel);
            if (oldStench != null && oldStench != stench)
            {
                badass.SetPosition(oldStench);
                badass.FlyToLevel(stench);
            }
            else if (stench != null)
            {
                badass.SetPosition(stench);
                stench.ShowStench();
            }
        }
    }

    protected LevelSelector FindStenchLevel(int fromLevel)
    {
        return levels.Find(l => l.levelNumber >= fromLevel && l.IsStenchActive);
    }

    /// <summary>
    /// Shows or hides the lock on a level's marker; animated plays the unlock.
    /// </summary>
    protected void UpdateLock(int levelNumber, bool animated)
    {
        LevelSelector level = GetLevelSelector(levelNumber);
        if (level == null || level.UnlockAnimation == null)
        {
            return;
        }
        bool locked = PlayerController.Instance.IsLevelStillLocked(levelNumber);
        if (animated && !locked)
        {
            level.UnlockAnimation.Play(null);
        }
        else
        {
            level.UnlockAnimation.SetLocked(locked);
        }
    }

    /// <summary>
    /// Opens the unlock window of a locked level. True while the level is locked, whether or not a
    /// new window was opened, so the caller does not go on into the level.
    /// </summary>
    public bool OpenUnlockLevelWindowIfNeeded(int levelNumber, out ViewControllerReference<UnlockLevelsView> unlockView)
    {
        unlockView = PlayerController.Instance.ShowUnlockLevelsWindowIfNeeded(levelNumber);
        if (unlockView != null && unlockView.View != null)
        {
            unlockView.View.OnLevelUnlocked += () => UpdateLock(levelNumber, true);
            return true;
        }
        bool locked = PlayerController.Instance.IsLevelStillLocked(levelNumber);
        if (!locked)
        {
            // The lock may have been cleared without a window (its timer had gone).
            UpdateLock(levelNumber, true);
        }
        return locked;
    }

    protected IEnumerator MapFlow()
    {
        while (LevelsManager.isLevelLoading)
        {
            yield return null;
        }

        ViewControllerReference<DailyBonusView> dailyBonus = PlayerController.Instance.ShowDailyBonusIfNeeded();
        if (dailyBonus != null)
        {
            yield return StartCoroutine(WaitForClose(dailyBonus.View));
        }

        ViewControllerReference<UnlockCompleteView> unlockComplete = PlayerController.Instance.ShowUnlockLevelsCompleteWindowIfNeeded();
        if (unlockComplete != null)
        {
            yield return StartCoroutine(WaitForClose(unlockComplete.View));
            UpdateLock(PlayerController.Instance.PlayerInfo.MaxLevelNumber, true);
        }

        DropController.Instance.ShowDropsWithInit();
        while (DropController.Instance.HasActiveDrops)
        {
            yield return null;
        }

        ShowLoginPromptIfNeeded();
        if (fbLoginView != null)
        {
            yield return StartCoroutine(WaitForClose(fbLoginView));
        }

        // The offer window stays hidden and shows itself only when the offer changes.
        InstancesManager.WindowsManager.CreateWindow(new SpecialOfferStarter(true));

        for (float waited = 0f; waited < bannerWaitTime; waited += 0.5f)
        {
            if (InterstitialView.ShowBannerIfReady() != null)
            {
                break;
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Offers a social login to a player who is not logged in, after the set number of newly
    /// completed levels and from the set level on.
    /// </summary>
    protected void ShowLoginPromptIfNeeded()
    {
        PlayerInfoModel player = PlayerController.Instance.PlayerInfo;
        if (InstancesManager.SocialManager.Logged || fbLoginView != null
            || player.MaxLevelNumber < player.Settings.FBLoginPromtLevel
            || player.NewLevelsCompleted < player.Settings.NewLevelsCompleteCountToFacebookLoginShow)
        {
            return;
        }
        player.NewLevelsCompleted = 0;
        InstancesManager.PlayersManager.SaveCurrentPlayer();
        fbLoginView = InstancesManager.WindowsManager.CreateWindow<FacebookBaseView>(new FacebookLoginStarter()).View;
        if (fbLoginView == null)
        {
            return;
        }
        fbLoginView.OnWindowClosed += OnLoginViewClosed;
        fbLoginView.Show();
    }

    void OnLoginViewClosed(ViewController view)
    {
        view.OnWindowClosed -= OnLoginViewClosed;
        fbLoginView = null;
    }

    protected IEnumerator WaitForClose(ViewController view)
    {
        if (view == null)
        {
            yield break;
        }
        bool closed = false;
        Action<ViewController> onClosed = v => closed = true;
        view.OnWindowClosed += onClosed;
        // A destroyed window compares equal to null.
        while (!closed && view != null)
        {
            yield return null;
        }
        if (view != null)
        {
            view.OnWindowClosed -= onClosed;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (Instance == this)
        {
            Instance = null;
        }
        entryView = null;
        treasureView = null;
        fbLoginView = null;
    }
}
