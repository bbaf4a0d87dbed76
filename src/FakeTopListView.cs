/*
 * Shows one level's own score and stars in a window that slides in from off screen and offers a
 * social login. Init fills in the score and stars, then waits for the actual-size event. That
 * event records the shown position and picks an off-screen one, and the show and hide tweens move
 * the window between the two. Login runs through the static SocialManager events, an optional
 * first-login reward window and a GameStartUp component. The loginStarted flag blocks both
 * repeated logins and Close until the login ends.
 */
using System;
using UnityEngine;
using GameAnalyticsSDK;

public class FakeTopListView : ViewController
{
    public UILabel Score;
    public UISprite[] stars;

    public UIWidget window;
    [NonSerialized]
    public int LevelID = 1;

    /// <summary>
    /// Raised once when the login sequence finishes and then cleared; the events image below
    /// carries its subscribers from one view to another.
    /// </summary>
    public event Action OnLogged;

    protected Vector3 orgPos = Vector3.zero;
    protected Vector3 targetPos = Vector3.zero;
    /// <summary>
    /// True from the start of a login until it fails or completes; while it is set, Login and Close
    /// both return early.
    /// </summary>
    private bool loginStarted = false;

    #region ViewController implementation

    public override void Init()
    {
        base.Init();
        ProcessBackButton = false;
        LevelInfo levelInfo = PlayerController.Instance.GetLevelInfoRaw(LevelID);

        int score = 0;
        // With no level info the score stays 0, so no stars are shown and the score label is
        // hidden. stars must have at least starsCount entries.
        if (levelInfo != null)
        {
            score = levelInfo.score;
            for (int i = 0; i < levelInfo.starsCount; i++)
            {
                stars[i].gameObject.SetActive(true);
            }
        }
        if (score != 0)
        {
            Score.text = levelInfo.score.ToString();
        }
        else
        {
            Score.gameObject.SetActive(false);
        }

        OnActualSizeInit += FakeTopListView_OnActualSizeInit;
    }

    void FakeTopListView_OnActualSizeInit (ViewController obj)
    {
        // Unsubscribes itself so the layout below runs only for the first actual-size event.
        OnActualSizeInit -= FakeTopListView_OnActualSizeInit;
        orgPos = window.transform.localPosition;

        // Replacing the anchors with empty anchor points keeps them from setting the window's
        // position, so the tweens can move it.
        window.leftAnchor = new UIRect.AnchorPoint();
        window.rightAnchor = new UIRect.AnchorPoint();
        window.topAnchor = new UIRect.AnchorPoint();
        window.bottomAnchor = new UIRect.AnchorPoint();

        if(Layout != WindowsManager.DeviceScreenOrientation.Portrait)
        {
            // Off screen to the right: with a width of 1280, a pixel size adjustment of 1 and a
            // 400-wide window, x is 640 + 200 = 840.
            targetPos = new Vector3(Mathf.RoundToInt(Screen.width * InstancesManager.WindowsManager.UIRoot.pixelSizeAdjustment / 2.0f + window.width / 2.0f), window.transform.localPosition.y, window.transform.localPosition.z);
        } 
        else
        {
            // Off screen below: with a height of 1920 and a 600-high window, y is -(960 + 300) =
            // -1260.
            targetPos = new Vector3(window.transform.localPosition.x, -Mathf.RoundToInt(Screen.height / 2.0f + window.height / 2.0f), window.transform.localPosition.z);
        }

        // Unless the view shows immediately, it starts at the off-screen spot so ShowAnimation
        // slides it in to orgPos.
        if(!immediateShowing)
        {
            window.transform.localPosition = targetPos;
        }
    }

    public override ViewTransientData GetTransientData()
    {
        return new ViewTransientData(this, new FakeTopListEventsImage(this));
    }

    #endregion

    #region Animations implementaion

    protected override void ShowAnimation()
    {
        LeanTween.moveLocal(window.gameObject, orgPos, ShowTime).setEase(LeanTweenType.easeOutExpo).setOnComplete(() =>
                             {
            window.MakePixelPerfect();
            OnShown();
        }
        );
    }

    protected override void HideAnimation()
    {
        LeanTween.moveLocal(window.gameObject, targetPos, ShowTime).setEase(LeanTweenType.easeInExpo).setOnComplete(OnHidden);
    }

    #endregion

    #region EventHandlers

    public class FakeTopListEventsImage : EventsImage
    {
        protected event Action OnLogged;

        public FakeTopListEventsImage(ViewController src)
            : base(src)
        {
        }

        public override void TakeImage(ViewController src)
        {
            base.TakeImage(src);
            // Copies the source view's OnLogged delegate so RestoreImage can put the same
            // subscribers on the destination view.
            OnLogged = (src as FakeTopListView).OnLogged;
        }

        public override void RestoreImage(ViewController dst)
        {
            base.RestoreImage(dst);
            (dst as FakeTopListView).OnLogged = OnLogged;
        }
    }

    #endregion EventHandlers

    public void OnLoginClicked()
    {
        Login();
    }

    public void Login()
    {
        if(loginStarted)
        {
            return;
        }

        // Without internet nothing happens and loginStarted stays false, so the button can be
        // pressed again.
        if(NoInternetWindowStarter.CheckInternet())
        {
            InstancesManager.WindowsManager.LockOrientation();
            // The handlers are attached before SocialManager.Login is called, so a result raised
            // during that call still reaches them.
            SocialManager.OnLoginSuccessful += SocialManager_OnLoginSuccessful;
            SocialManager.OnLoginFailed += SocialManager_OnLoginFailed;
            loginStarted = true;
            InstancesManager.SocialManager.Login();
        }
    }

    void SocialManager_OnLoginFailed(string obj)
    {
        // On failure the handlers and the flag are reset and the orientation is unlocked, leaving
        // the window open for another try.
        SocialManager.OnLoginSuccessful -= SocialManager_OnLoginSuccessful;
        SocialManager.OnLoginFailed -= SocialManager_OnLoginFailed;
        loginStarted = false;
        InstancesManager.WindowsManager.UnlockOrientation();
    }

    void SocialManager_OnLoginSuccessful()
    {
        SocialManager.OnLoginSuccessful -= SocialManager_OnLoginSuccessful;
        SocialManager.OnLoginFailed -= SocialManager_OnLoginFailed;
        // loginStarted stays set here, so the window cannot close while the reward window or the
        // game login runs. The reward is offered only if it was never granted and the social
        // manager reports a logged-in state.
        if (!PlayerController.Instance.PlayerInfo.GotFBLogReward && InstancesManager.SocialManager.Logged)
        {
            GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "FB:Login:SuccessUI");
            int reward = PlayerController.Instance.PlayerInfo.Settings.FirstFBLogReward;
            var newWindow = InstancesManager.WindowsManager.CreateWindow(new GetRewardStarter(BonusType.Crystals, reward, ResourceAnalytics.ItemType.FBLogin, "Level" + PlayerController.Instance.PlayerInfo.MaxLevelNumber, false)).View;
            newWindow.OnHideWindow += GetRewardWindow_OnHideWindow;
            newWindow.Show();
        }
        else
        {
            LoginFromGame();
        }
    }
    
    void GetRewardWindow_OnHideWindow(ViewController window)
    {
        // The reward is marked as granted only once its window hides; the game login then
        // continues.
        window.OnHideWindow -= GetRewardWindow_OnHideWindow;
        PlayerController.Instance.PlayerInfo.GotFBLogReward = true;
        LoginFromGame();
    }
    
    void LoginFromGame()
    {
        InstancesManager.PlayersManager.ForceSaveCurrentPlayer();
        // OnLoggingCompleted is passed only when an MPGame instance exists; otherwise no callback
        // is given and this view is not closed from here.
        if (MPGame.inst != null)
        {
            gameObject.AddComponent<GameStartUp>().LoginFromGame(OnLoggingCompleted);
        }
        else
        {
            gameObject.AddComponent<GameStartUp>().LoginFromGame(null);
        }
    }

    void OnLoggingCompleted()
    {
        if (OnLogged != null)
        {
            OnLogged();
        }
        // Cleared after the call so subscribers fire only once. loginStarted is reset before Close
        // because Close ignores calls while it is set.
        OnLogged = null;
        loginStarted = false;
        Close();
        InstancesManager.WindowsManager.UnlockOrientation();
    }

    public override void Close()
    {
        if(loginStarted)
        {
            return;
        }
        base.Close();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        OnLogged = null;
    }
}
