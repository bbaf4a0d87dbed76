/*
 * Main map overlay with buttons for options, Facebook login or invite, achievements, platform game
 * services and special offers, plus an inventory bag that slides in from the side while reward
 * drops are on screen. Init sets the achievements alert from achievement progress and sets the
 * login and invite buttons from SocialManager state. It refreshes those buttons on login, logout
 * and successful initialization, and enables each game-service button only for the matching build
 * sub-platform. Drops added through AddDrop are counted, and RemoveDrop slides the bag away when
 * the count reaches zero. ShowInventory slides it back to the position recorded once the view's
 * actual size is known. OnDestroy removes the static and singleton handlers added in Init.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapInterfaceStarter : IWindowStarter
{
    public string GetGroup()
    {
        return "Map";
    }

    public string GetName()
    {
        return "MapInterface";
    }

    public void SetupModels(ViewController viewController)
    {

    }
}

public class MapInterfaceView : ViewController
{
    [Serializable]
    public class GameServiceButton
    {
        public GameObject button;
        /// <summary>
        /// In Init this is compared with Platformer.CurBuildSubPlatform by exact, case-sensitive
        /// string equality.
        /// </summary>
        public string platform = string.Empty;

        public void Init()
        {
            this.button.SetActive(this.platform == Platformer.CurBuildSubPlatform);
        }
    }

    public List<GameServiceButton> gameServices = new List<GameServiceButton>();

    public UIGrid buttonsGrid;

    public GameObject inviteButton;
    public GameObject loginButton;
    public GameObject achieveButton;
    public GameObject achieveAlert;

    public UISprite inventory;
    public UIPanel inventoryBagPanel;
    public UIWidget inventoryTarget;

    /// <summary>
    /// Number of drops currently attached to the view; the bag is hidden when it falls to zero.
    /// </summary>
    private int drops;
    private bool showingInventory;
    /// <summary>
    /// The bag's shown position. Its hidden position is this plus the sprite width on x.
    /// </summary>
    protected Vector3 inventoryOrgPos = Vector3.zero;

    public override void Init()
    {
        base.Init();

        this.achieveButton.SetActive(true);
        this.achieveAlert.SetActive(true);

        AchievementsController.Instance.onAchievementStarComplete += this.OnAchievementStepComplete;

        UpdateAchieveAlert();

        UpdateFacebookButtons();

        SocialManager.OnLoginSuccessful += this.UpdateFacebookButtons;
        SocialManager.OnInitialized += this.OnInitialized;
        SocialManager.OnLogout += this.UpdateFacebookButtons;

        foreach (GameServiceButton btn in this.gameServices)
        {
            btn.Init();
        }

        // The bag's position is recorded only once the view's actual size is known, and the same
        // handler runs again on each device orientation change.
        OnActualSizeInit += MapInterfaceView_OnActualSizeInit;
        WindowsManager.OnDeviceOrientationChanged += OnDeviceOrientationChanged;
    }

    void OnDeviceOrientationChanged ()
    {
        MapInterfaceView_OnActualSizeInit(this);
    }

    void MapInterfaceView_OnActualSizeInit(ViewController obj)
    {
        // The handler detaches itself after its first run, so later runs come only from
        // OnDeviceOrientationChanged.
        OnActualSizeInit -= MapInterfaceView_OnActualSizeInit;

        this.inventoryOrgPos = this.inventory.transform.localPosition;
        // The bag is pushed one sprite width to the right of its shown position, so it starts
        // hidden; ShowInventory moves it back to inventoryOrgPos.
        this.inventory.transform.localPosition += new Vector3(this.inventory.width, 0f, 0f);
    }

    void OnInitialized(bool res)
    {
        if(res)
        {
            UpdateFacebookButtons();
        }
    }

    void UpdateFacebookButtons()
    {
        this.inviteButton.SetActive(InstancesManager.SocialManager.Logged);
        this.loginButton.SetActive(!InstancesManager.SocialManager.Logged);
        // Switching the buttons changes which grid children are active, so the grid is asked to
        // lay them out again.
        this.buttonsGrid.repositionNow = true;
    }

    public void OnPauseClicked()
    {
        ViewController mapOptionsView = InstancesManager.WindowsManager.CreateWindow(new MapOptionsWindowStarter()).View;
        mapOptionsView.Show();
    }

    public void OnFacebookLoginClicked()
    {
        InstancesManager.WindowsManager.CreateWindow(new FacebookLoginStarter()).View.Show();
    }

    public void OnInviteClicked()
    {
        // The method stops when CheckInternet returns false, and no analytics event is sent in
        // that case.
        if(!NoInternetWindowStarter.CheckInternet())
        {
            return;
        }

        // The in-game invite window is used when the social manager allows it; otherwise
        // PlayerController.InviteFriends handles the invite.
        if(InstancesManager.SocialManager.CanInvite)
        {
            InstancesManager.WindowsManager.CreateWindow(new InviteFriendsStarter()).View.Show();
        }
        else
        {
            PlayerController.Instance.InviteFriends();
        }

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "Invite:Map");
    }

    public override void OnBackButton()
    {
        InstancesManager.WindowsManager.CreateWindow(new ExitGameStarter()).View.Show();
    }

    public void OnAchievementsClicked()
    {
        ViewController achieveWindow = InstancesManager.WindowsManager.CreateWindow(new AchievementsWindowStarter()).View;
        // The alert is recalculated when the achievements window hides. The handler removes
        // itself, so each window triggers the recalculation once.
        achieveWindow.OnHideWindow += this.AchieveWindow_OnHideWindow;
        achieveWindow.Show();
    }

    public void OnGameServiceClicked()
    {
        InstancesManager.AchievementsManager.ShowAchievementsUI();
    }

    public void OnSpecialOffersClicked()
    {
        if(NoInternetWindowStarter.CheckInternet())
        {
            InstancesManager.WindowsManager.CreateWindow(new SpecialOfferStarter()).View.Show();
        }
    }

    private void AchieveWindow_OnHideWindow(ViewController window)
    {
        window.OnHideWindow -= this.AchieveWindow_OnHideWindow;
        UpdateAchieveAlert();
    }

    private void OnAchievementStepComplete(AchievementTypes arg1, int arg2)
    {
        UpdateAchieveAlert();
    }

    public void UpdateAchieveAlert()
    {
        // The loop scans all achievement settings and stops at the first one whose current star
        // index lies inside its star list and reports done. The bound check comes first, so an
        // achievement past its last star is never asked IsCurrentStarDone; for example, with three
        // stars and Star = 3 the achievement is skipped.
        bool anyStarDone = false;
        List<AchievementsSettingsBaseModel> settings = AchievementsController.Instance.GetAllSettings();
        for(int i = 0; i < settings.Count; i++)
        {
            AchieveBaseData data = settings[i].GetData();
            if(data.Settings.AchieveStars.Count > data.Star && data.IsCurrentStarDone())
            {
                anyStarDone = true;
                break;
            }
        }

        this.achieveAlert.SetActive(anyStarDone);
        // The running alert tween is cancelled and the scale reset before the alert animates
        // again, so a hidden alert keeps normal size and a shown one restarts the loop from scale
        // 1.
        LeanTween.cancel(this.achieveAlert.gameObject);
        this.achieveAlert.gameObject.transform.localScale = Vector3.one;
        if(anyStarDone)
        {
            this.AnimateAlertFirst();
        }
    }

    /// <summary>
    /// AnimateAlertFirst and AnimateAlertSecond start each other on completion, so the
    /// squash-and-stretch loops until UpdateAchieveAlert cancels it.
    /// </summary>
    public void AnimateAlertFirst()
    {
        LeanTween.scale(this.achieveAlert.gameObject, new Vector3(0.8f, 1.2f, 1f), 0.2f).setEase(LeanTweenType.easeOutBack).setOvershoot(5f).setOnComplete(AnimateAlertSecond);
    }

    public void AnimateAlertSecond()
    {
        LeanTween.scale(this.achieveAlert.gameObject, new Vector3(1.05f, 1, 1f), 0.5f).setEase(LeanTweenType.easeOutElastic).setOvershoot(5f).setOnComplete(AnimateAlertFirst);
    }

    public void AddDrop(DropGUIItem drop)
    {
        drop.transform.parent = this.transform;
        drop.transform.localPosition = Vector3.zero;
        drop.transform.localScale = Vector3.one;

        NGUITools.PushBack(drop.gameObject);

        // AddDrop only counts the drop; sliding the bag in is left to ShowInventory.
        this.drops++;
    }

    public void RemoveDrop(DropGUIItem drop)
    {
        // A null drop is ignored and does not change the count.
        if(drop != null)
        {
            LeanTween.cancel(drop.gameObject);
            NGUITools.Destroy(drop.gameObject);
            this.drops--;

            // At zero the bag slides out and the count is clamped to zero, so extra removals
            // cannot drive it negative.
            if(this.drops <= 0)
            {
                HideInventory();
                this.drops = 0;
            }
        }
    }

    public void ShowInventory()
    {
        // This guard keeps repeated calls from restarting the slide-in tween.
        if(this.showingInventory)
            return;

        LeanTween.moveLocal(this.inventory.gameObject, this.inventoryOrgPos, 0.25f);
        this.showingInventory = true;
    }

    public void TouchInventory()
    {
        // A short bounce: the bag moves 20 units down and back in 0.1 s legs.
        LeanTween.moveLocalY(this.inventory.gameObject, this.inventory.transform.localPosition.y - 20f, 0.1f).setLoopPingPong().setRepeat(2);
    }

    public void HideInventory()
    {
        // This is not guarded by showingInventory, so each call starts the slide-out. easeInBack
        // pulls the bag back slightly before it moves away.
        LeanTween.moveLocal(this.inventory.gameObject, this.inventoryOrgPos + new Vector3(this.inventory.width, 0f, 0f), 0.25f).setEase(LeanTweenType.easeInBack);
        this.showingInventory = false;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        WindowsManager.OnDeviceOrientationChanged -= OnDeviceOrientationChanged;
        AchievementsController.Instance.onAchievementStarComplete -= this.OnAchievementStepComplete;
        SocialManager.OnLoginSuccessful -= this.UpdateFacebookButtons;
        SocialManager.OnInitialized -= this.OnInitialized;
        SocialManager.OnLogout -= this.UpdateFacebookButtons;
    }
}
