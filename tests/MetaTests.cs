using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// What lies around the levels, run from the start as a player reaches it: videos, banners, achievements, the
/// social login and its lists, gifts, invites, drops, options, rate me, the promo, notifications, tutorials, dialogs.
/// </summary>
public class MetaTests
{
    /// <summary>The map is up; the bank's banner that covers it on a first start is closed.</summary>
    private const string OnMap = "wait 100\npress InterstitialWindow OnCloseClicked\n";

    /// <summary>Logs in from the map's options and takes the first-login reward; the map loads again.</summary>
    private const string LogIn = "press MapInterface OnPauseClicked\nwait 30\npress OptionsWindow OnLoginClicked\nwait 60\n"
        + "press GetReward OnGetClicked\nwait 400\n";

    /// <summary>Level 2 entered, its popups closed and its five shots spent onto the board.</summary>
    private const string Level2OutOfShots = "tap 2\nwait 20\npress LevelEntryWindow OnPlayClicked\nwait 300\n"
        + "press BonusUnlockedPopup OnBackgroundClick\nwait 20\npress NewElementBomb OnOKClicked\nwait 20\n"
        + "touch 300 -250\nwait 150\ntouch 0 0\nwait 100\ntouch 60 0\nwait 100\ntouch -60 0\nwait 100\ntouch 0 0\nwait 100\n";

    /// <summary>Level 1's crystal reward, lying on the map as a drop (the save's "Drops").</summary>
    private const string LeftDrop = "{'$type':'Drops, Assembly-CSharp','DropItems':[{'DropType':'Crystals','Count':5,"
        + "'Position':{'x':-100,'y':20,'z':0},'IsRelative':true,'SourcePosition':{'x':-100,'y':20,'z':0},"
        + "'ResourceOrigin':'LevelReward','ResourceOriginID':'Level1'}]}";

    /// <summary>
    /// A save folder as an earlier session left it: a first start that quit, then the save edited (the tutorial's
    /// guided steps done).
    /// </summary>
    private static string EarlierSession(Action<JObject> edit)
    {
        string folder = GameBoot.NewFolder();
        HostSession.Play(folder, "quit");
        string path = Path.Combine(folder, "Saves", "1", "game.sav");
        JObject save = JObject.Parse(File.ReadAllText(path));
        foreach (JValue done in save.SelectToken("root.Nodes.Tutorials").SelectTokens("..Complete"))
            done.Value = true;
        edit(save);
        File.WriteAllText(path, save.ToString());
        return folder;
    }

    private static JObject PlayerInfo(JObject save)
    {
        return (JObject)save["root"]["Nodes"]["Player"]["Nodes"]["PlayerInfo"];
    }

    [Fact]
    public void VideoGivesFiveShotsAndTheExitVideoPlays()
    {
        // Level 2 stands in for a level at MinLevelExitAutoAds (20) and beyond: the storyline has six levels.
        string folder = EarlierSession(s =>
        {
            PlayerInfo(s)["MaxLevelNumber"] = 2;
            s["root"]["Nodes"]["AdsSettings"]["MinLevelExitAutoAds"] = 2;
        });
        string screen = HostSession.Play(folder, OnMap + Level2OutOfShots + "press OutOfShotsWindow OnGetFreeClick\nwait 30\nshow\n"
            + "touch 0 0\nwait 100\npress GameInterface OnPauseButtonClicked\nwait 30\npress OptionsWindow OnExitButtonPressed\nwait 30\n"
            + "press ExitLevelWindow OnQuitClick\nwait 400\nshow\n");

        Assert.Contains("[Ads] rewarded video \"Replaylevel\": watched", GameBoot.Log);
        Assert.Contains("shots 5;", screen);
        Assert.Contains("[Ads] video \"Returntomap\": watched", GameBoot.Log);
        Assert.Contains("scene Map", screen.Substring(screen.LastIndexOf("> show")));
    }

    [Fact]
    public void BannerOpensTheBankOnceAndNotAgainAfterTheClick()
    {
        string folder = GameBoot.NewFolder();
        string screen = HostSession.Play(folder, "wait 100\npress InterstitialWindow OnBannerClicked\nwait 30\nshow\n");
        Assert.Contains("window CrystalShop/CrystalShopWindow", screen);
        InterstitialData.Banner banner = ((InterstitialData)GameController.Instance.AdsSettings.GetSafeDynamicModelData(
            InterstitialData.DataTypeName, () => new InterstitialData())).GetBanner("BankBanner");
        Assert.True(banner.Clicked);
        Assert.Equal(1, banner.ShowCount);

        // Clicked once, never shown again.
        Assert.DoesNotContain("Interstitial/InterstitialWindow", HostSession.Play(folder, "wait 200\nshow\n"));
    }

    [Fact]
    public void CollectorStarReachedPaysDoubleAfterTheVideo()
    {
        // 190 crystals held; the promo's 20 take the Collector achievement past its first star (200).
        string folder = EarlierSession(s => PlayerInfo(s)["currency"]["currency"] = 190);
        string screen = HostSession.Play(folder, OnMap + "press GarreTiaButton OnButtonClick\nwait 30\npress GarreTiaWindow OnLikeButtonClick\n"
            + "wait 30\npress GetReward OnGetClicked\nwait 200\npress MapInterface OnAchievementsClicked\nwait 30\n"
            + "type AchievementsWindow filter true\npress AchievementsWindow OnHasRewardFilterClicked\nwait 10\nshow\n"
            + "press Collector OnRewardClicked\nwait 30\npress ShareAchieveWindow OnAdsClicked\nwait 30\n");

        Assert.Contains("description \"Collect 200 crystals\", valueLabel \"210/200\", rewardLabel \"5\"", screen);
        Assert.Contains("[Ads] rewarded video \"Achievement\": watched", GameBoot.Log);
        Assert.Equal(220, GameBoot.Player.Crystals);
        Assert.Equal(1, AchievementsController.Instance.GetAllSettings().Find(a => a.Name == "Collector").GetData().Star);
    }

    [Fact]
    public void SignedInShareGoesToTheFeed()
    {
        // 190 crystals held; the first login's 50 take the Collector achievement past its first star (200).
        string folder = EarlierSession(s => PlayerInfo(s)["currency"]["currency"] = 190);
        HostSession.Play(folder, OnMap + LogIn + "press MapInterface OnAchievementsClicked\nwait 30\ntype AchievementsWindow filter true\n"
            + "press AchievementsWindow OnHasRewardFilterClicked\nwait 10\npress Collector OnRewardClicked\nwait 30\n"
            + "press ShareAchieveWindow OnShareButtonClicked\nwait 30\n");

        Assert.Matches("graph POST me/feed\\?link=.*: ok", GameBoot.Log);
        Assert.Equal(245, GameBoot.Player.Crystals);
    }

    [Fact]
    public void FirstLoginPaysOnceAndIsSaved()
    {
        string folder = GameBoot.NewFolder();
        string screen = HostSession.Play(folder, OnMap + LogIn + "show\npress MapInterface OnPauseClicked\nwait 30\n"
            + "press OptionsWindow OnLoginClicked\nwait 60\nshow\n");

        Assert.Contains("CrystalsCount \"150\"", screen);
        // The second login pays nothing.
        Assert.DoesNotContain("GetReward/GetReward", screen.Substring(screen.LastIndexOf("> show")));
        Assert.Equal(150, GameBoot.Player.Crystals);
        Assert.True((bool)PlayerInfo(JObject.Parse(File.ReadAllText(Path.Combine(folder, "Saves", "1", "game.sav"))))["GotFBLogReward"]);
    }

    [Fact]
    public void AskFriendsForALifeThenTakeTheGiftAndAnswerTheAsk()
    {
        string folder = EarlierSession(s => PlayerInfo(s)["livesCount"] = 3);
        // The player's name has a quote and an accent, which the push to the friend carries as they are.
        File.WriteAllText(Path.Combine(folder, "facebook-user.json"), File.ReadAllText(Path.Combine(AppContext.BaseDirectory,
            "Facebook", "facebook-user.json")).Replace("\"name\": \"Sam Local\"", "\"name\": \"Zoë \\\"Sam\\\" Local\""));
        string screen = HostSession.Play(folder, OnMap + LogIn + "press CountersPanel OnAddLifes\nwait 30\n"
            + "press BuyLifeWindow OnAskFriendClick\nwait 30\npress AskFriends OnCheckAllClicked\n"
            + "press AskFriends OnAskButtonClicked\nwait 30\nshow\n");

        Assert.Contains("window Facebook/RequestWasSentMessage", screen);
        Assert.Contains("[Facebook] app request \"Could you send me a gift?\": 100000000000002,", GameBoot.Log);

        // The gifts inbox (outside the scripts) takes Ann's life as a drop on the map and answers Bob's ask.
        SocialManager social = InstancesManager.SocialManager;
        PlayerController.Instance.ApplyGifts(social.GetAnswered());
        Assert.True(DropController.Instance.HasActiveDrops);
        PlayerController.Instance.SendGifts(social.GetRequests(), null);
        Assert.Matches("app request .*: 100000000000003\\n", GameBoot.Log.Replace("\r", ""));
        string push = GameBoot.Log.Substring(GameBoot.Log.LastIndexOf("[WWW] post https://api.batch.com/"));
        JObject body = JObject.Parse(push.Substring(push.IndexOf('{'), push.IndexOf('\n') - push.IndexOf('{')));
        Assert.Equal("100000000000003", (string)body["recipients"]["custom_ids"][0]);
        Assert.Contains("Zoë \"Sam\" Local", (string)body["message"]["body"]);
        Assert.Empty(social.GetRequests());
    }

    [Fact]
    public void OptionsToggleMusicAndLeavingALevelCostsALife()
    {
        string folder = EarlierSession(s => PlayerInfo(s)["MaxLevelNumber"] = 2);
        string screen = HostSession.Play(folder, OnMap + "press MapInterface OnPauseClicked\nwait 30\ntype OptionsWindow music false\n"
            + "press OptionsWindow OnMusicButtonPressed\npress OptionsWindow OnCloseButtonPressed\nwait 30\n"
            + Level2OutOfShots.Substring(0, Level2OutOfShots.IndexOf("touch 0 0")) + "press GameInterface OnPauseButtonClicked\nwait 30\npress OptionsWindow OnExitButtonPressed\nwait 30\nshow\n"
            + "press ExitLevelWindow OnQuitClick\nwait 400\nshow\npress MapInterface OnPauseClicked\nwait 30\n"
            + "press OptionsWindow OnExitGameButtonPressed\nwait 30\npress ExitGame OnOkClicked\nshow\n");

        Assert.Contains("message \"Leave the level? You will lose a life. Lives: 5\"", screen);
        Assert.Contains("LifesCountLabel \"4\"", screen.Substring(screen.LastIndexOf("> show")));
        // The game quits itself, saving the toggled music.
        Assert.EndsWith("> press ExitGame OnOkClicked\nbye\n", screen.Replace("\r", ""));
        JObject save = JObject.Parse(File.ReadAllText(Path.Combine(folder, "Saves", "1", "game.sav")));
        Assert.False((bool)save["root"]["Nodes"]["Settings"]["Nodes"]["AudioSettings"]["MusicEnabled"]);
    }

    [Fact]
    public void TopListRanksThePlayerAmongFriendsBesideTheFailedLevel()
    {
        string folder = EarlierSession(s =>
        {
            PlayerInfo(s)["MaxLevelNumber"] = 2;
            s["genericDataStorage"]["Storage"]["LevelsInfoStorage"] = JObject.Parse("{'$type':'LevelsInfoStorage, Assembly-CSharp',"
                + "'Levels':{'2':{'score':120,'starsCount':1,'acquiredRewards':[],'curChestState':'Empty','curLockTimerState':'Empty'}}}");
        });
        HostSession.Play(folder, OnMap + LogIn);
        // The friends' shared saves (stubs/ES2): Ann's furthest level is 3, where the map shows her avatar.
        LevelSelector marker = UnityEngine.Object.FindObjectsOfType<LevelSelector>().First(l => l.levelNumber == 3);
        Assert.True(marker.avatar.transform.parent.gameObject.activeSelf);
        Assert.Equal("Ann Friend", PlayerController.Instance.GetLevelInfoRaw(3).maxPositions.Single().Name);
        // The friends' shares are only read: the save server keeps the player's own share alone.
        Assert.Equal(new[] { "100000000000001.sav" }, Directory.GetFiles(Path.Combine(folder, "es2web", "mp.savehost.example"),
            "10000000000000*.sav").Select(Path.GetFileName));

        // A start already signed in: Ann (400) and Cid (90) have scores for level 2.
        string screen = HostSession.Play(folder, "wait 100\n" + Level2OutOfShots + "press OutOfShotsWindow OnCancelButtonClicked\nwait 100\nshow\n");
        Assert.Contains("window Facebook/TopList: nameText \"Ann Friend\", position \"1\", score \"400\", nameText \"Sam Local\", "
            + "playerPosition \"2\", score \"120\", nameText \"Cid Friend\", position \"3\", score \"90\"", screen);
        Assert.Contains("window Game/LevelFailedWindow", screen);
    }

    [Fact]
    public void LoginTeaserOnATabletLogsIn()
    {
        string folder = EarlierSession(s => PlayerInfo(s)["MaxLevelNumber"] = 2);
        string screen = HostSession.Play(folder, "screen 768 1024\n" + OnMap + Level2OutOfShots
            + "press OutOfShotsWindow OnCancelButtonClicked\nwait 100\nshow\npress FakeTopList OnLoginClicked\nwait 60\n"
            + "press GetReward OnGetClicked\nwait 100\nshow\n");

        Assert.Contains("window Facebook/FakeTopList", screen);
        Assert.True(InstancesManager.SocialManager.Logged);
        Assert.DoesNotContain("FakeTopList", screen.Substring(screen.LastIndexOf("> show")));
    }

    [Fact]
    public void InviteFriendsFromTheMap()
    {
        HostSession.Play(OnMap + LogIn + "press MapInterface OnInviteClicked\nwait 30\npress InviteFriends OnCheckAllClicked\n"
            + "press InviteFriends OnInviteButtonClicked\nwait 30\n");

        Assert.Contains("[Facebook] app request \"Come and play Magic Petals with me!\": invitable-token-0001,invitable-token-0002", GameBoot.Log);
    }

    [Fact]
    public void RewardLeftOnTheMapFliesToTheCounter()
    {
        // The last session quit while level 1's reward was still lying on the map.
        string folder = EarlierSession(s => s["genericDataStorage"]["Storage"]["Drops"] = JObject.Parse(LeftDrop));
        string screen = HostSession.Play(folder, "wait 70\nshow\nwait 200\nshow\n");

        string[] shows = screen.Split("> show");
        Assert.Contains("window Map/MapInterface: Label \"x5\"", shows[1]);
        Assert.Contains("CrystalsCount \"100\"", shows[1]);
        Assert.Contains("CrystalsCount \"105\"", shows[2]);
        Assert.False(DropController.Instance.HasActiveDrops);
    }

    [Fact]
    public void RateMeOnTheChosenLevelOpensTheStore()
    {
        // A crystal drop left on the map by the last session holds back the tap on level 4 until it lands.
        string folder = EarlierSession(s =>
        {
            PlayerInfo(s)["MaxLevelNumber"] = 4;
            s["genericDataStorage"]["Storage"]["Drops"] = JObject.Parse(LeftDrop);
        });
        string screen = HostSession.Play(folder, OnMap + "tap 4\nwait 300\nshow\npress RateMeWindow OnRateClicked\nwait 60\n");

        Assert.Contains("window RateMe/RateMeWindow", screen);
        Assert.Contains("Application.OpenURL: market://details?id=", GameBoot.Log);
        Assert.True(GameBoot.Player.WasRated);
    }

    [Fact]
    public void LikeThePromoForCrystalsOnce()
    {
        string screen = HostSession.Play(OnMap + "press GarreTiaButton OnButtonClick\nwait 30\npress GarreTiaWindow OnLikeButtonClick\nwait 30\n"
            + "show\npress GetReward OnGetClicked\nwait 200\npress GarreTiaButton OnButtonClick\nwait 30\nshow\n");

        Assert.Contains("window GetReward/GetReward: countLabel \"x20\"", screen);
        Assert.Equal(120, GameBoot.Player.Crystals);
        Assert.True(GameBoot.Player.GarreTiaLiked);
        Assert.DoesNotContain("GarreTia/GarreTiaWindow", screen.Substring(screen.LastIndexOf("> show")));
    }

    [Fact]
    public void NotificationsScheduledOnPauseAndPushedToAskedFriends()
    {
        string folder = EarlierSession(s => PlayerInfo(s)["livesCount"] = 3);
        HostSession.Play(folder, OnMap + "pause\nwait 5\nresume\nwait 5\n" + LogIn + "press CountersPanel OnAddLifes\nwait 30\n"
            + "press BuyLifeWindow OnAskFriendClick\nwait 30\npress AskFriends OnCheckAllClicked\npress AskFriends OnAskButtonClicked\nwait 30\n");

        // Two lives to come: the one on its timer and one more period.
        Assert.Matches("notification 1 in 3[56]\\d\\d s: Magic Petals / Your lives are full again", GameBoot.Log);
        Assert.Contains("[Android] cancel all notifications (3)", GameBoot.Log);
        Assert.Contains("Push Data: {\"group_id\":\"Gifts\",\"recipients\":{\"custom_ids\": [\"100000000000002\"]}", GameBoot.Log);
    }

    [Fact]
    public void NewBoosterAndNewElementPopupsOnTheirLevel()
    {
        string folder = EarlierSession(s => PlayerInfo(s)["MaxLevelNumber"] = 2);
        string screen = HostSession.Play(folder, OnMap + "tap 2\nwait 20\npress LevelEntryWindow OnPlayClicked\nwait 300\nshow\n"
            + "press BonusUnlockedPopup OnBackgroundClick\nwait 20\nshow\npress NewElementBomb OnOKClicked\nwait 20\nshow\n");

        string[] shows = screen.Split("> show");
        Assert.Contains("window NewElementsPopups/BonusUnlockedPopup: itemName \"Bomb\"", shows[1]);
        Assert.Contains("window NewElementsPopups/NewElementBomb", shows[2]);
        Assert.DoesNotContain("NewElementsPopups/", shows[3]);
        // Level 3 (swapping off): the magic ball's popup, then the character's line, after the villain's intro.
        folder = EarlierSession(s => PlayerInfo(s)["MaxLevelNumber"] = 3);
        shows = HostSession.Play(folder, OnMap + "tap 3\nwait 20\npress LevelEntryWindow OnPlayClicked\nwait 400\nshow\n"
            + "press BonusUnlockedPopup OnBackgroundClick\nwait 100\nshow\ntouch 0 600\nwait 30\nshow\n").Split("> show");
        Assert.Contains("window NewElementsPopups/BonusUnlockedPopup: itemName \"Magic ball\"", shows[1]);
        Assert.Contains("window NewElementsPopups/MainCharacterReplicaPopup: message \"Phew, what a smell!", shows[2]);
        // The bubble holds the input: the tap that closes it shoots nothing.
        Assert.DoesNotContain("MainCharacterReplicaPopup", shows[3]);
        Assert.Contains("shots 20;", shows[3]);
    }

    [Fact]
    public void NewPlayersWelcomeStepPointsAtLevel1AndEndsOnItsTap()
    {
        string screen = HostSession.Play("wait 100\nshow\ntap 1\nwait 20\nshow\n");

        string[] shows = screen.Split("> show");
        Assert.Contains("window Tutorial/TutorialArrow", shows[1]);
        Assert.Contains("window Common/MessageBox: messageLabel \"Welcome to Magic Petals!\"", shows[1]);
        Assert.DoesNotContain("Tutorial/TutorialArrow", shows[2]);
        Assert.True(TutorialController.FindByName("Welcome").Complete);
    }

    [Fact]
    public void NoInternetNoticeAndTheEditorsInputAndMessageBoxes()
    {
        string folder = EarlierSession(s => PlayerInfo(s)["MaxLevelNumber"] = 2);
        string screen = HostSession.Play(folder, OnMap + "network off\npress MapInterface OnInviteClicked\nwait 30\nshow\npress NoInternetWindow Close\n"
            + "network on\n" + Level2OutOfShots.Substring(0, Level2OutOfShots.IndexOf("touch")) + "keys LeftControl LeftShift E\nwait 300\n"
            + "press LevelEditorInterface LoadAs\nwait 30\nshow\ntype InputBox inputLabel 3\npress InputBox OkButtonPress\nwait 300\n"
            + "press LevelEditorInterface OnResetClicked\nwait 30\nshow\n");

        string[] shows = screen.Split("> show");
        Assert.Contains("window Common/NoInternetWindow", shows[1]);
        Assert.DoesNotContain("Facebook/", shows[1]);
        Assert.Contains("window Common/InputBox", shows[2]);
        Assert.Contains("Loading level: Level3", GameBoot.Log);
        Assert.Contains("window Common/MessageBox: messageLabel \"Reset All?\"", shows[3]);

        // A one-button box runs its action once, however often its button is clicked before it closes.
        int runs = 0;
        MessageBoxViewController box = MessageBox.ShowMessageBox("Once?", view => runs++, "OK");
        box.ButtonCenter.SendMessage("OnClick");
        box.ButtonCenter.SendMessage("OnClick");
        Assert.Equal(1, runs);
    }

    [Fact]
    public void TwoDevicesOnOneServerShareTheSignedInPlayersSave()
    {
        string server = GameBoot.NewFolder(), a = GameBoot.NewFolder(), b = GameBoot.NewFolder();
        // A likes the promo (20 crystals) and signs in: the server holds A's save.
        HostSession.Play(a, OnMap + "press GarreTiaButton OnButtonClick\nwait 30\npress GarreTiaWindow OnLikeButtonClick\nwait 30\n"
            + "press GetReward OnGetClicked\nwait 200\n" + LogIn + "quit\n", server);

        // B, new, signs in and shows A's save at once; B then wins level 1 (its reward: 5 crystals).
        string screen = HostSession.Play(b, OnMap + LogIn + "show\ntap 1\nwait 20\ntap 1\nwait 20\npress LevelEntryWindow OnPlayClicked\n"
            + "wait 300\npress BonusUnlockedPopup OnBackgroundClick\nwait 100\ntouch 0 600\nwait 30\ntouch 0 0\nwait 1000\n"
            + "press LevelCompletedWindow OnNextButtonPressed\nwait 400\nquit\n", server);
        Assert.Contains("CrystalsCount \"170\"", screen);

        // The next starts, signed in, sync under the player's ID: B's keeps its win, A's takes it from the server.
        const string Both = "map: lives 5, crystals 175; levels 1 done 3 stars, 2 open";
        Assert.Contains(Both, HostSession.Play(b, "wait 100\nshow\n", server));
        Assert.Contains("[Facebook] init: user 100000000000001 signed in", GameBoot.Log);
        Assert.Contains(Both, HostSession.Play(a, "wait 100\nshow\n", server));
    }
}
