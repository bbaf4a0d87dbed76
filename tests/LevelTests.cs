using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// What a level does, each part played from the start through the host's commands.
/// </summary>
public class LevelTests
{
    private static string template;

    /// <summary>
    /// A save folder as an earlier session leaves it: levels open up to maxLevel, the boosters in stock, the tutorial's
    /// guided steps done, magicBalls shot so far (the MagicBaller achievement's count).
    /// </summary>
    private static string Save(int maxLevel, int boosters = 0, int crystals = 100, int magicBalls = 0)
    {
        if (template == null)
        {
            template = GameBoot.NewFolder();
            HostSession.Play(template, "quit");
        }
        string folder = GameBoot.NewFolder();
        foreach (string file in Directory.GetFiles(template, "*", SearchOption.AllDirectories))
        {
            string copy = folder + file.Substring(template.Length);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        string path = Path.Combine(folder, "Saves", "1", "game.sav");
        JObject save = JObject.Parse(File.ReadAllText(path));
        foreach (JValue done in save.SelectToken("root.Nodes.Tutorials").SelectTokens("..Complete"))
            done.Value = true;
        JObject info = (JObject)save["root"]["Nodes"]["Player"]["Nodes"]["PlayerInfo"];
        info["MaxLevelNumber"] = maxLevel;
        info["currency"]["currency"] = crystals;
        foreach (JProperty bonus in ((JObject)info["bonuses"]).Properties())
            if (bonus.Name != "Crystals" && bonus.Name != "Life" && bonus.Name != "UnlockKey")
                bonus.Value = boosters;
        if (magicBalls > 0)
            save["root"]["Nodes"]["Achievements"]["Nodes"]["MagicBaller"]["DynamicData"]["AchieveData"] = JObject.Parse("{'$type':"
                + "'AchieveCounterData, Assembly-CSharp','Type':'MagicBaller','Value':" + magicBalls + ",'ShownStar':-1,'Name':'AchieveData'}");
        File.WriteAllText(path, save.ToString());
        return folder;
    }

    /// <summary>
    /// The commands that open level N from its marker on the map and play it until the gun is loaded.
    /// </summary>
    private static string Enter(int level)
    {
        return "wait 60\ntap " + level + "\nwait 5\npress LevelEntryWindow OnPlayClicked\nwait 300\n";
    }

    [Fact]
    public void NextShellFollowsWeightsPredefinedOrderAndHelpMode()
    {
        // Level 1 weighs only magenta, though three colours are on the board.
        string[] guns = Guns(HostSession.Play(Save(1), Enter(1) + "show\ntouch 300 -250\nwait 10\nshow\n"));
        Assert.All(guns, g => Assert.Contains("shell FlowerBall_1, next FlowerBall_1", g));
        // Level 2 scripts its first two shells; five shots at most left and no goal progress call for help.
        // (A frame more on the map: unscripted, this seed's weighted pick would give two blue flowers.)
        string screen = HostSession.Play(Save(2), "wait 1\n" + Enter(2) + "show\n");
        Assert.Contains("shell FlowerBall_2, next FlowerBall_3", screen);
        Assert.Equal(ChallengeController.ChallengeMode.Help, ChallengeController.Instance.challengeMode);
    }

    [Fact]
    public void SwapExchangesShellsAndStenchLevelBlocksIt()
    {
        string[] guns = Guns(HostSession.Play(Save(3), Enter(2) + "show\ntap SwapBalls\nwait 20\nshow\n"));
        Assert.Equal(guns[0].Split(',')[1].Replace("shell", "next"), guns[1].Split(',')[2]);
        Assert.Equal(guns[0].Split(',')[2].Replace("next", "shell"), guns[1].Split(',')[1]);
        string screen = HostSession.Play(Save(3), Enter(3) + "show\ntap SwapBalls\nwait 20\nshow\n");
        guns = Guns(screen);
        Assert.EndsWith("swapping blocked", guns[1]);
        Assert.Equal(guns[0], guns[1]);
        Assert.Contains("NewElementsPopups/SwappingMessage", screen);
    }

    [Fact]
    public void LocksGiveWayAsTheirClassesSay()
    {
        string screen = HostSession.Play(Save(2), Enter(2) + "show\ntouch -60 0\nwait 120\nshow\ntouch 60 0\nwait 120\nshow\n");
        string[] locks = screen.Split('\n').Where(l => l.StartsWith("  board Main locks:")).ToArray();
        // The dandelion opens when a shot lands beside it; double ice loses one layer to a match beside it.
        Assert.Equal(new[] { "  board Main locks: Dandelion x1, Frozen x1, FrozenDouble x1", "  board Main locks: Frozen x1, FrozenDouble x1",
            "  board Main locks: Frozen x2" }, locks);
        // Level 4: a match drops the left pieces; the mushroom goal flies to its counter, the bonus container loads its bomb.
        screen = HostSession.Play(Save(4), Enter(4) + "back\nwait 30\ntouch -80 0\nwait 150\nshow\n");
        Assert.True(screen.Contains("Flowers #10 1/1 done") && Gun.inst.shell is Bomb, screen);
        // Level 3: the two free flowers popped first, the spider hanging from them falls and the force field gives way.
        screen = HostSession.Play(Save(3), Enter(3) + "touch 0 0\nwait 150\ntouch 0 0\nwait 150\nshow\n");
        Assert.True(screen.Contains("shots 18;") && !screen.Contains("FieldOfForce"), screen);
    }

    [Fact]
    public void BoostersOnStartAndInLevelEachDoTheirWork()
    {
        string screen = HostSession.Play(Save(6, 5), Enter(5) + "back\nwait 230\nback\nwait 30\nshow\ntouch -60 0\nwait 100\n"
            + "press GameInterface Execute BonusUnfreezeSmall\nwait 30\nshow\npress GameInterface Execute BonusUnfreezeBig\nwait 30\nshow\n"
            + "press GameInterface Execute BonusBomb\nwait 30\ntouch 60 0\nwait 100\npress GameInterface Execute BonusMagicBall\nwait 30\n"
            + "touch -30 0\nwait 100\npress GameInterface Execute BonusLaser\nwait 30\npress GameInterface Execute BonusCarousel\nwait 30\n");
        string[] locks = screen.Split("> show").Select(s => s.Split('\n').FirstOrDefault(l => l.StartsWith("  board Main locks:")) ?? "none").ToArray();
        Assert.True(locks[1] != "none" && locks[2] != locks[1] && locks[3] == "none", string.Join(" / ", locks.Skip(1)));
        Assert.All(new[] { "RocketOnStart 1 UseBonus:BeforeLevel5", "AdditionalStepsOnStart 1 UseBonus:BeforeLevel5", "Bomb 1 UseBonus:Level5",
            "MagicBall 1 UseBonus:Level5", "Laser 1 UseBonus:Level5", "Carousel 1 UseBonus:Level5" }, b => Assert.Contains("Sink " + b, GameBoot.Log));
        Assert.Contains("level: score 90, stars 0,", screen);
        Assert.True(LaserTracer.inst.enabled && Board.Main.ConstantlyRotated && MPGame.inst.shotsCount >= 25);

        // The tenth magic ball's banner opens while the laser and the carousel run; the level is left, the banner closes on
        // the map, and the map's windows still open.
        screen = HostSession.Play(Save(6, 5, magicBalls: 9), Enter(5) + "back\nwait 230\nback\nwait 30\ntouch -60 0\nwait 100\n"
            + "press GameInterface Execute BonusLaser\nwait 30\npress GameInterface Execute BonusCarousel\nwait 10\npress CarouselNotification OnClick\n"
            + "wait 30\npress GameInterface Execute BonusMagicBall\nwait 30\ntouch -30 0\nwait 60\nshow\nback\nwait 20\n"
            + "press ExitLevelWindow OnQuitClick\nwait 1100\npress MapInterface OnPauseClicked\nwait 30\nshow\n");
        Assert.Contains("window Common/AchievementBanner", screen);
        Assert.Contains("window Map/OptionsWindow", screen);
        GameBoot.AssertNoExceptions();
    }

    [Fact]
    public void GoalMetTurnsShotsIntoFlowerRainThenResultWindowAndRewards()
    {
        // A booster's button pressed during the flower rain is disabled: no shop opens.
        string screen = HostSession.Play(Save(1), Enter(1) + "touch 0 0\nwait 300\npress GameInterface Execute BonusHameleon\nwait 700\nshow\n"
            + "press LevelCompletedWindow OnNextButtonPressed\nwait 400\nshow\n");
        Assert.Contains("window Game/LevelCompletedWindow", screen);
        Assert.Contains("shots 0; targets Flowers #1 9/3 done", screen);
        Assert.Equal(3, PlayerController.Instance.GetLevelInfoRaw(1).starsCount);
        Assert.Contains("crystals 105; levels 1 done 3 stars, 2 open", screen);
        Assert.DoesNotContain("BonusShopWindow", screen);
    }

    /// <summary>
    /// Level 2's five shots, none reaching the goal; then the out-of-shots window is open.
    /// </summary>
    private const string FiveShots = "touch 300 -250\nwait 150\ntouch 0 0\nwait 100\ntouch 60 0\nwait 100\ntouch -60 0\nwait 100\ntouch 0 0\nwait 100\n";

    [Fact]
    public void OutOfShotsBuysFiveMoreForCrystalsOrByVideo()
    {
        string screen = HostSession.Play(Save(2), Enter(2) + FiveShots + "show\npress OutOfShotsWindow OnGetFreeClick\nwait 50\nshow\n");
        Assert.Contains("window Game/OutOfShotsWindow", screen);
        Assert.Contains("shots 5;", screen.Substring(screen.IndexOf("OnGetFreeClick")));
        Assert.Contains("[Ads] rewarded video \"Replaylevel\": watched", GameBoot.Log);
        Assert.Equal(ChallengeController.ChallengeMode.Help, ChallengeController.Instance.challengeMode);
    }

    [Fact]
    public void GivingUpFailsTheLevelForALifeAndReplayStartsItAgain()
    {
        string screen = HostSession.Play(Save(2), Enter(2) + FiveShots + "press OutOfShotsWindow OnCancelButtonClicked\nwait 100\nshow\n"
            + "press LevelFailedWindow OnReplayButtonPressed\nwait 30\npress LevelEntryWindow OnPlayClicked\nwait 300\nshow\n");
        Assert.Matches("window Game/LevelFailedWindow: title \"Level 2\", CountLabal \"\\d+/130\"", screen);
        Assert.Contains("level: score 0, stars 0, shots 5; targets Score 0/130", screen.Substring(screen.IndexOf("OnReplayButtonPressed")));
        Assert.Equal(4, GameBoot.Player.LivesCount);
    }

    [Fact]
    public void LeavingMidLevelGoesBackToTheMapForALife()
    {
        string screen = HostSession.Play(Save(2), Enter(2) + "press BonusUnlockedPopup OnBackgroundClick\nwait 20\npress NewElementBomb OnOKClicked\nwait 20\n"
            + "touch 300 -250\nwait 200\nback\nwait 20\npress ExitLevelWindow OnQuitClick\nwait 400\nshow\n");
        Assert.Contains("scene Map", screen);
        Assert.Contains("map: lives 4,", screen);
        Assert.Contains("Levels:Exit:Level2", GameBoot.Log);
    }

    [Fact]
    public void BoardSnapshotAfterLoadAndPhotoSharedFromResultWindow()
    {
        string folder = Save(2);
        // Signed in: the result window ranks the player among the friends with scores for level 2 (stubs/ES2).
        string screen = HostSession.Play(folder, "screen 768 1024\nwait 60\npress MapInterface OnPauseClicked\nwait 30\npress OptionsWindow OnLoginClicked\n"
            + "wait 60\npress GetReward OnGetClicked\nwait 400\n" + Enter(2) + FiveShots + "press OutOfShotsWindow OnGetFreeClick\nwait 50\n"
            + "touch 300 -250\nwait 150\ntouch -300 -250\nwait 150\ntouch 200 -250\nwait 150\ntouch -200 -250\nwait 150\ntouch 250 -250\nwait 950\n"
            + "show\npress LevelCompletedWindow OnMakePhoto\nwait 100\npress MakePhotoWindow OnShareButtonClicked\nwait 10\n");
        Assert.Contains("window Facebook/TopList: nameText \"Ann Friend\", position \"1\", score \"400\", nameText \"Sam Local\", "
            + "playerPosition \"2\", score \"280\", nameText \"Cid Friend\"", screen);
        Assert.True(File.Exists(Path.Combine(folder, "screenshot.png")));
        Assert.Contains("[Android] share image " + Path.Combine(folder, "photo.png"), GameBoot.Log);
        Assert.True(File.Exists(Path.Combine(folder, "photo.png")));
    }

    [Fact]
    public void RecordedTrackReplaysToTheSameBoard()
    {
        string folder = Save(2);
        string played = HostSession.Play(folder, Enter(2) + "press BonusUnlockedPopup OnBackgroundClick\nwait 20\npress NewElementBomb OnOKClicked\nwait 20\n"
            + "touch 300 -250\nwait 150\ntouch 0 0\nwait 100\ntap SwapBalls\nwait 30\ntouch 60 0\nwait 100\nshow\n"
            + "back\nwait 20\npress ExitLevelWindow OnQuitClick\nwait 400\n");
        Assert.True(File.Exists(Path.Combine(folder, "Tracks", "2.txt")));
        string replayed = HostSession.Play(folder, "replay\n" + Enter(2) + "wait 500\nshow\n");
        Assert.Equal(Level(played), Level(replayed));
    }

    /// <summary>
    /// The level's and the main board's lines of the last screen shown.
    /// </summary>
    private static string Level(string screen)
    {
        string last = screen.Substring(screen.LastIndexOf("> show"));
        return string.Join("\n", last.Split('\n').Where(l => l.StartsWith("  level:") || l.StartsWith("  board Main")));
    }

    [Fact]
    public void LevelEventsReachAnalytics()
    {
        HostSession.Play(Save(2), Enter(2) + "press BonusUnlockedPopup OnBackgroundClick\nwait 20\npress NewElementBomb OnOKClicked\nwait 20\nback\nwait 400\n");
        Assert.All(new[] { "design: FirstSession_Levels:Started:Level2=100", "progression: Start Level2", "resource: Sink Life 1 PlayLevel:Level2",
            "design: FirstSession:Levels:Exit:Level2=100" }, e => Assert.Contains("[GameAnalytics] " + e, GameBoot.Log));
    }

    /// <summary>
    /// The gun's lines of the screens shown ("gun: angle A, shell S, next N").
    /// </summary>
    private static string[] Guns(string screen)
    {
        return screen.Split('\n').Where(l => l.StartsWith("  gun:")).ToArray();
    }
}
