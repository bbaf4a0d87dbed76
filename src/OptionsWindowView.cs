/*
 * Settings window: music, sound and notification toggles are written to a SettingsModel kept in
 * the current game state, and the player is saved after each change. It also offers leaving the
 * level or the game, and social login or logout. Login subscribes to the social manager's success
 * and failure events, guarded by loginStarted; on success the first-login crystal reward may be
 * shown before LoginFromGame runs. UpdateButtonsState keeps the toggles and login buttons in line
 * with the model and the login state.
 */
using GameAnalyticsSDK;
using System;
using UnityEngine;

public class OptionsWindowView : ViewController
{
    public UIToggle music;
    public UIToggle sound;
    public UIToggle fullscreen;
    public UIToggle notifications;
    public UIGrid buttons;

    public UISprite logoutButton;

    public UISprite loginButton;

    private SettingsModel model;

    [NonSerialized]
    public bool OpenExitLevelWindow = true;

    private bool loginStarted;
    
    public override void Init()
    {
        base.Init();
        
        // Reuse the stored settings or register a new model, so later lookups return this same
        // object.
        model = CurrentGameState.Instance.GetModel(SettingsModel.Path) as SettingsModel;
        
        if(model == null)
        {
            model = new SettingsModel();

            CurrentGameState.Instance.AddModel(SettingsModel.Path, model);
        }

        UpdateButtonsState();
    }

    public override void OnBackButton()
    {
        OnCloseButtonPressed();
    }

    public void OnCloseButtonPressed()
    {
        Close();
    }

    public override void OnBackgroundClick()
    {
        // Background clicks cannot close the window while a login is pending.
        if (loginStarted)
            return;

        base.OnBackgroundClick();
    }

    public void OnExitButtonPressed()
    {
        // The exit-level confirmation appears only when OpenExitLevelWindow is set and lives are
        // not infinite; e.g. with infinite lives the game exits at once.
        if(OpenExitLevelWindow 
            && PlayerController.Instance.PlayerInfo.IsInfiniteLives == false)
        {
            InstancesManager.WindowsManager.CreateWindow(this, new ExitLevelStarter()).View.Show();
        }
        else
        {
            MPGame.inst.ExitGame();
        }
    }
    
    public void OnMusicButtonPressed()
    {
        // Each toggle handler copies the toggle state into the model and saves the player straight
        // away.
        model.MusicEnabled = music.value;
        
        InstancesManager.PlayersManager.SaveCurrentPlayer();
    }
    
    public void OnSoundButtonPressed()
    {
        model.SoundEnabled = sound.value;

        InstancesManager.PlayersManager.SaveCurrentPlayer();
    }

    public void OnNotificationsPressed()
    {
		model.NotificationEnabled = notifications.value;

        InstancesManager.PlayersManager.SaveCurrentPlayer();
    }

    public void OnExitGameButtonPressed()
    {
        InstancesManager.WindowsManager.CreateWindow(new ExitGameStarter()).View.Show();
    }

    public void OnLogoutClicked()
    {
        InstancesManager.SocialManager.Logout();
        UpdateButtonsState();
    }

    public void OnLoginClicked()
    {
        Login();
    }

    public void Login()
    {
        // Guards against double subscription; without internet nothing starts and loginStarted
        // stays false.
        if (loginStarted)
            return;

        if (NoInternetWindowStarter.CheckInternet())
        {
            SocialManager.OnLoginSuccessful += SocialManager_OnLoginSuccessful;
            SocialManager.OnLoginFailed += SocialManager_OnLoginFailed;

            loginStarted = true;
            InstancesManager.SocialManager.Login();
        }
    }

    /// <summary>
    /// On failure the handlers are removed, the buttons refreshed, and a new login may start.
    /// </summary>
    void SocialManager_OnLoginFailed(string obj)
    {
        SocialManager.OnLoginSuccessful -= SocialManager_OnLoginSuccessful;
        SocialManager.OnLoginFailed -= SocialManager_OnLoginFailed;

        UpdateButtonsState();

        loginStarted = false;
    }

    private void SocialManager_OnLoginSuccessful()
    {
        SocialManager.OnLoginSuccessful -= SocialManager_OnLoginSuccessful;
        SocialManager.OnLoginFailed -= SocialManager_OnLoginFailed;

        // The crystal reward is offered once: GotFBLogReward is set only after the reward window
        // hides, which then runs LoginFromGame; otherwise LoginFromGame runs at once.
        if (!PlayerController.Instance.PlayerInfo.GotFBLogReward 
            && InstancesManager.SocialManager.Logged)
        {
            GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "FB:Login:SuccessUI");
            int count = PlayerController.Instance.PlayerInfo.Settings.FirstFBLogReward;

            var rewardWindow = InstancesManager.WindowsManager.CreateWindow
                                    (new GetRewardStarter(BonusType.Crystals,
                                                          count,
                                                          ResourceAnalytics.ItemType.FBLogin,
                                                          "Level" + PlayerController.Instance.PlayerInfo.MaxLevelNumber, false)).View;

            rewardWindow.OnHideWindow += GetRewardWindow_OnHideWindow;

            rewardWindow.Show();
        }
        else
        {
            LoginFromGame();
        }

        UpdateButtonsState();
    }

    void GetRewardWindow_OnHideWindow(ViewController window)
    {
        window.OnHideWindow -= GetRewardWindow_OnHideWindow;

        PlayerController.Instance.PlayerInfo.GotFBLogReward = true;

        LoginFromGame();
    }

    void LoginFromGame()
    {
        // The player is force-saved before a GameStartUp component added to this object handles
        // the login.
        InstancesManager.PlayersManager.ForceSaveCurrentPlayer();
        gameObject.AddComponent<GameStartUp>().LoginFromGame(null);
    }

    /// <summary>
    /// Notifications, login and logout widgets are optional; when present, exactly one of login and
    /// logout is shown, picked by the login state.
    /// </summary>
    private void UpdateButtonsState()
    {
        music.value = model.MusicEnabled;
        sound.value = model.SoundEnabled;
        if (notifications != null)
        {
            notifications.value = model.NotificationEnabled;
        }

        if (InstancesManager.SocialManager.Logged)
        {
            if (loginButton != null)
            { 
                loginButton.gameObject.SetActive(false);
            }
            if (logoutButton != null)
            {
                logoutButton.gameObject.SetActive(true);
            }
        }
        else
        {
            if (loginButton != null)
            {
                loginButton.gameObject.SetActive(true);
            }
            if (logoutButton != null)
            {
                logoutButton.gameObject.SetActive(false);
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Removes the login handlers in case the window is destroyed while a login is pending.
        SocialManager.OnLoginSuccessful -= SocialManager_OnLoginSuccessful;
        SocialManager.OnLoginFailed -= SocialManager_OnLoginFailed;
    }
}
