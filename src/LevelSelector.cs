/*
 * Drives one level button on the map. It takes its level number from the object's name and shows
 * the label, chest, stars, stench and bubbles from saved level data and the level model. Init must
 * run after Awake, because it reads levelNumber and subscribes the press and release handlers for
 * unlocked levels. Starting a level passes through several gates: open windows, pending drops, the
 * login window, unlock conditions, a rate prompt and an uncleared chest. Each gate either returns
 * or waits for an event and then calls StartGame again.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;
using System.Linq;
public class LevelSelector : MonoBehaviourEx
{
    public static string completedClip = "LevelOpened";
    public static string openingClip = "LevelOpening";
    public static string currentLevelClip = "LevelCurrent";
    public static string uncompletedLevelClip = "LevelUncompleted";
    public static string uncompletedAvatarLevelClip = "LevelUncompletedAvatar";       
    public static string enterLevelClip = "LevelHoverFwd";       
    public static string exitLevelClip = "LevelHoverBwd";
	
	[NonSerialized]public int levelNumber = 1;
	
	public tk2dTextMesh levelNumLabel;
	public tk2dSprite icon;
	public tk2dSprite stars;
	public tk2dSprite avatar;
    public GameObject fakeAvatar;
	public GameObject chest;
    public GameObject stench;
    public Transform stenchPos;
    public GameObject bubbles;
    public Material avatarMaterial;


    protected UnlockAnimation unlockAnimation;
    public UnlockAnimation UnlockAnimation
    {
        get
        {
            return unlockAnimation;
        }
    }
    /// <summary>
    /// avatarExists is set in UpdateInfo when a logged-in player's level data has maxPositions
    /// entries; avatarLoaded stops a later avatar from replacing the first one.
    /// </summary>
    protected bool avatarExists=false;
    protected bool avatarLoaded=false;

    protected bool stenchIsActive = false;

    public bool IsStenchActive
    {
        get
        {
            return stenchIsActive;
        }
    }
    protected bool pulsing = false;


    protected GameObject stenchInst;
    protected override void Awake()
    {
        base.Awake();
        stars.gameObject.SetActive(false);
        unlockAnimation = GetComponent<UnlockAnimation>();
		// The object's name must be an integer, or Int32.Parse throws; a name of "12" gives level
		// 12.
		levelNumber = Int32.Parse(name);

    }
   public void Init()
    {
        // Only levels up to MaxLevelNumber react to input, so locked levels get no handlers.
        if (levelNumber <= PlayerController.Instance.PlayerInfo.MaxLevelNumber)
        {
            InputSink.OnDown += OnDown;
            InputSink.OnUp += OnUp;
            // Release reaches the GameObject overload of StartGame, so sender is non-null there;
            // the parameterless StartGame used by retries passes null.
            InputSink.OnUp += StartGame;
            InputSink.OnUpOutside += OnUp;
        }

        icon.GetComponent<VisibilityTrigger>().OnVisible += OnIconVisible;

        avatar.transform.parent.gameObject.SetActive(false);
        fakeAvatar.SetActive(false);

        
        UpdateInfo();
    }

    void OnUp(GameObject sender)
    {
        LeanTween.cancel(icon.gameObject);
        LeanTween.scale(icon.gameObject, Vector3.one, 0.1f);
    }

    void OnDown(GameObject sender)
    {
        LeanTween.scale(icon.gameObject, Vector3.one*1.25f, 0.1f);
    }
    public void SetCompleted()
    {
    }


    public void SetUncompleted()
    {
    }

    public void SetCurrent()
    {
        // A logged-in player shows their own picture; if Me has no image yet, OnAvatarLoaded
        // returns and neither avatar is shown.
        if (InstancesManager.SocialManager.Logged)
        {
            OnAvatarLoaded(InstancesManager.SocialManager.Me);
        }
        else
        {
            fakeAvatar.SetActive(true);
        }
    }

    public void ShowStench()
    {
        // The stench effect is created once and reused; later calls only reactivate its parent.
        if (stenchInst == null)
        {
            stenchInst = Instantiate(stench);
            stenchInst.transform.parent = stenchPos;
            stenchInst.transform.localPosition = Vector3.zero;
            stenchInst.transform.localScale = Vector3.one;
        }
                       
        stenchPos.gameObject.SetActive(true);
    }

    

    public void ShowStars(bool immediate)
    {
        stars.gameObject.SetActive(true);
        LevelInfo levelInfo = PlayerController.Instance.GetLevelInfoRaw(levelNumber);
        // The sprite name is Map_Star plus the star count, so 2 stars gives Map_Star2 and no saved
        // info gives Map_Star0.
        stars.SetSprite("Map_Star" + (levelInfo != null ? levelInfo.starsCount.ToString() : "0"));
        if (!immediate)
        {
            // A non-immediate display starts at half scale and transparent, then grows with an
            // overshoot and fades in over 0.5 seconds.
            stars.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            stars.SetAlpha(0f);
            LeanTween.scale(stars.gameObject, Vector3.one, 0.5f).setEase(LeanTweenType.easeOutBack);
            Tweeners.TweenSpriteAlpha(stars.gameObject,1f, 0.5f);
        }
    }
    public void UpdateInfo()
    {
        if (levelNumber <= PlayerController.Instance.PlayerInfo.MaxLevelNumber)
        {
            levelNumLabel.text = levelNumber.ToString();
        }
        else
        {
            levelNumLabel.gameObject.SetActive(false);
        }
		// Chests are hidden for levels below MaxLevelNumber and for cleared chests; the current
		// level keeps its chest until it is cleared.
		if (chest!= null && levelNumber < PlayerController.Instance.PlayerInfo.MaxLevelNumber)
        {
			chest.SetActive(false);
		}

        LevelInfo levelInfo = PlayerController.Instance.GetLevelInfoRaw(levelNumber);
        if (levelInfo != null)
        {
			if (chest!= null && levelInfo.curChestState == LevelInfo.ChestState.Cleared)
            {
				chest.SetActive(false);
			}

            // Requiring at least one entry matters because OnIconVisible picks a random element of
            // maxPositions.
            if (InstancesManager.SocialManager.Logged && levelInfo.maxPositions.Count > 0)
            {
                avatarExists = true;
            }
        }

        GameLevelModel currentLevelModel = GameController.Instance.GetLevel(levelNumber, true);
        if (currentLevelModel != null)
        {
            stenchIsActive = currentLevelModel.BallsSwappingDisabled;
            bubbles.SetActive(currentLevelModel.BubbleMode);
            if(currentLevelModel.BubbleMode)
            {
                var skel = bubbles.GetComponent<Spine.Unity.SkeletonAnimation>();
                skel.state.Update(Randomizer.GetRandValue(0f, 30f));
            }
        }
    }


  


    void OnAvatarLoaded(SocialManager.Friend friendAvatar)
    {
        // Only the first avatar that has an image is applied; a missing image leaves the view
        // unchanged.
        if (avatarLoaded)
            return;
        if (friendAvatar.Image == null)
            return;

        fakeAvatar.SetActive(false);
        avatar.transform.parent.gameObject.SetActive(true);

        if (avatar.GetComponent<tk2dSpriteFromTexture>() == null)
        {
            avatar.gameObject.AddComponent<tk2dSpriteFromTexture>();
        }
        avatar.GetComponent<tk2dSpriteFromTexture>().Create(tk2dSpriteCollectionSize.Explicit(384, 768), friendAvatar.UseImage(avatar.gameObject), avatarMaterial, tk2dBaseSprite.Anchor.MiddleCenter);
        avatar.SetAlpha(1f);       
        avatarLoaded = true;
    }

    void OnIconVisible(VisibilityTrigger arg1, bool visible)
    {
        if (!visible)
            return;


        if (InstancesManager.SocialManager.Logged && avatarExists && !avatarLoaded)
        {
            LevelInfo levelInfo = PlayerController.Instance.GetLevelInfoRaw(levelNumber);
            // Picks one friend from maxPositions; avatarExists means the list was non-empty when
            // UpdateInfo ran.
            var randFriend = levelInfo.maxPositions[Randomizer.GetRandValue(0, levelInfo.maxPositions.Count)];

            if (randFriend.Image != null)
            {
                OnAvatarLoaded(randFriend);
            }
            else
            {
                // With no image yet, the download is requested with OnAvatarLoaded as its
                // callback.
                randFriend.GetImage(OnAvatarLoaded);
            }
        }
    }

    public void StartGame()
    {
        // Parameterless entry point used by the retry callbacks; nothing starts once
        // MaxLevelNumber exceeds the storyline's level count.
        if (PlayerController.Instance.PlayerInfo.MaxLevelNumber > GameController.Instance.Storyline.Count)
        {
            return;
        }
        StartGame(null);
    }

    void StartGame(GameObject sender)
    {
        // More than three visible windows block the start unless the login window is open, which
        // is handled below by waiting for it.
        if (InstancesManager.WindowsManager.VisibleViews.Count > 3 && MapController.fbLoginView == null)
        {
            return;
        }
        if (DropController.Instance.HasActiveDrops)
        {
            // The call is retried after drops clear. Removing the handler first keeps repeated
            // blocked attempts to one subscription.
            DropController.OnDropsCleared -= OnDropsCleared;
            DropController.OnDropsCleared += OnDropsCleared;
            return;
        }
        // While the login window exists, the start waits for it to hide, then for it to close, and
        // then retries through OnWindowClosed.
        if (MapController.fbLoginView != null)
        {
            MapController.fbLoginView.OnHideWindow += fbLoginView_OnHideWindow;
            return;
        }
        // The extra gates apply only to the current level: unlock conditions, a one-time rate
        // prompt, an open chest window and an uncleared chest.
        if (levelNumber == PlayerController.Instance.PlayerInfo.MaxLevelNumber)
        {
            ViewControllerReference<UnlockLevelsView> conditionView;
            if (MapController.Instance.OpenUnlockLevelWindowIfNeeded(levelNumber, out conditionView))
            {
                return;
            }
            else if (sender == null && GameController.Instance.AdsSettings.RateMeLevels.Contains(levelNumber) && !PlayerController.Instance.PlayerInfo.WasRated && !MapController.rateMeWasShowed)
            {
                // The static flag is set first, so the prompt appears once while the flag stays
                // set. It shows only on retried starts (sender null), for levels in RateMeLevels,
                // and only if the player has not rated. Closing it retries the start.
                MapController.rateMeWasShowed = true;
                var rateMeView = InstancesManager.WindowsManager.CreateWindow(new RateMeWindowStarter()).View;
                rateMeView.OnWindowClosed += OnWindowClosed;
                rateMeView.Show();
               return;             

            }
            else if (MapController.treasureView != null)
            {
                return;
            }
            LevelInfo levelInfo = PlayerController.Instance.GetLevelInfo(levelNumber);
            // An uncleared chest opens the treasure window instead; its close handler clears
            // treasureView and retries, and clearing the chest fades it out.
            if (chest != null && levelInfo.curChestState != LevelInfo.ChestState.Cleared)
            {

                MapController.treasureView = InstancesManager.WindowsManager.CreateWindow<TreasureChestView>(new TreasureChestStarter(levelInfo, levelNumber)).View;
                MapController.treasureView.OnChestWasCleared += OnChestWasCleared;
                MapController.treasureView.OnWindowClosed += OnTreasureChestViewClosed;
                MapController.treasureView.Show();
                return;
            }
        }
        if (MapController.entryView != null)
        {
            // An entry window that is showing or already visible blocks a second one.
            if (MapController.entryView.State == ViewController.WindowState.Showing || MapController.entryView.State == ViewController.WindowState.Visible)
                return;
        }
        OnUp(sender);
        MapController.entryView = InstancesManager.WindowsManager.CreateWindow<LevelEntryView>(new LevelEntryStarter(levelNumber)).View;
        MapController.entryView.Show();
    }

    void OnDropsCleared()
    {
        // Unsubscribes before retrying, so a retry that is blocked again adds back a single
        // handler.
        DropController.OnDropsCleared -= OnDropsCleared;
        StartGame();
    }
    void fbLoginView_OnHideWindow(ViewController obj)
    {
        // Switches from waiting for the window to hide to waiting for the same window to close.
        obj.OnHideWindow -= fbLoginView_OnHideWindow;
        obj.OnWindowClosed += OnWindowClosed;
    }
    void OnWindowClosed(ViewController obj)
    {
        obj.OnWindowClosed -= OnWindowClosed;
        StartGame();
    }

    void OnTreasureChestViewClosed(ViewController obj)
    {
        obj.OnWindowClosed -= OnTreasureChestViewClosed;
        MapController.treasureView = null;
        StartGame();
    }

    void OnChestWasCleared()
    {
		if (chest != null)
        {
			// Fades the chest sprite out over one second and deactivates the chest when the fade
			// ends.
			Tweeners.TweenSpriteAlpha(chest.GetComponentInChildren<tk2dSprite>(), 0f, 1f).setOnComplete(()=>
			{
				chest.SetActive(false);
			});
		}
	}
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Removes the static drop subscription so a destroyed selector is not called back.
        DropController.OnDropsCleared -= OnDropsCleared;
    }
}
