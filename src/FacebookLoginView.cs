using GameAnalyticsSDK;

/// <summary>
/// Social login prompt. The first successful login pays FirstFBLogReward crystals once, then the
/// game logs in again with the social profile.
/// </summary>
public class FacebookLoginView : FacebookBaseView
{
    public UILabel rewardLabel;

    private bool loginStarted;

    public override void Init()
    {
        base.Init();
        PlayerInfoModel player = PlayerController.Instance.PlayerInfo;
        rewardLabel.gameObject.SetActive(!player.GotFBLogReward);
        rewardLabel.text = player.Settings.FirstFBLogReward.ToString();
    }

    public void OnLoginClicked()
    {
        if (loginStarted || !NoInternetWindowStarter.CheckInternet())
        {
            return;
        }
        SocialManager.OnLoginSuccessful += SocialManager_OnLoginSuccessful;
        SocialManager.OnLoginFailed += SocialManager_OnLoginFailed;
        loginStarted = true;
        InstancesManager.SocialManager.Login();
    }

    public void OnCloseClicked()
    {
        Close();
    }

    void SocialManager_OnLoginFailed(string error)
    {
        SocialManager.OnLoginSuccessful -= SocialManager_OnLoginSuccessful;
        SocialManager.OnLoginFailed -= SocialManager_OnLoginFailed;
        loginStarted = false;
    }

    void SocialManager_OnLoginSuccessful()
    {
        SocialManager.OnLoginSuccessful -= SocialManager_OnLoginSuccessful;
        SocialManager.OnLoginFailed -= SocialManager_OnLoginFailed;
        PlayerInfoModel player = PlayerController.Instance.PlayerInfo;
        if (!player.GotFBLogReward && InstancesManager.SocialManager.Logged)
        {
            GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "FB:Login:SuccessUI");
            var rewardWindow = InstancesManager.WindowsManager.CreateWindow(new GetRewardStarter(BonusType.Crystals, player.Settings.FirstFBLogReward, ResourceAnalytics.ItemType.FBLogin, "Level" + player.MaxLevelNumber, false)).View;
            rewardWindow.OnHideWindow += GetRewardWindow_OnHideWindow;
            rewardWindow.Show();
        }
        else
        {
            LoginFromGame();
        }
    }

    /// <summary>
    /// The reward flag is set when the reward window goes, then the login goes on.
    /// </summary>
    void GetRewardWindow_OnHideWindow(ViewController window)
    {
        window.OnHideWindow -= GetRewardWindow_OnHideWindow;
        PlayerController.Instance.PlayerInfo.GotFBLogReward = true;
        LoginFromGame();
    }

    void LoginFromGame()
    {
        InstancesManager.PlayersManager.ForceSaveCurrentPlayer();
        loginStarted = false;
        // The window closes when the start-up login is done (leaving the scene destroys it anyway).
        gameObject.AddComponent<GameStartUp>().LoginFromGame(Close);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        SocialManager.OnLoginSuccessful -= SocialManager_OnLoginSuccessful;
        SocialManager.OnLoginFailed -= SocialManager_OnLoginFailed;
    }
}
