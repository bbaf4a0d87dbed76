using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// The game's core, run from the start as a player (or a level designer) reaches it: boot, the saved profile,
/// lives, a level's start, shooting, matching and scoring, targets and stars, the level editor and its autoplayer.
/// </summary>
public class CoreTests : IDisposable
{
    /// <summary>
    /// The editor changes the level model it edits, which is the cached one; a new process starts with none cached.
    /// </summary>
    public void Dispose()
    {
        LevelController.CleanUp();
    }

    /// <summary>
    /// From the map into level 1 (the first tap ends the tutorial's welcome): the board is up, the gun loaded, the
    /// new booster's popup shows.
    /// </summary>
    private const string IntoLevel1 = "wait 100\npress InterstitialWindow OnCloseClicked\ntap 1\nwait 20\ntap 1\nwait 20\n"
        + "press LevelEntryWindow OnPlayClicked\nwait 300\n";

    /// <summary>
    /// From level 1 into the level editor (the hotkey, while the level's first popup shows).
    /// </summary>
    private const string IntoEditor = IntoLevel1 + "keys LeftControl LeftShift E\nwait 300\n";

    /// <summary>
    /// In level 1, one shot straight up at the magenta flowers.
    /// </summary>
    private const string ShotInLevel1 = IntoLevel1 + "press BonusUnlockedPopup OnBackgroundClick\nwait 100\ntouch 0 600\nwait 30\ntouch 0 0\n";

    [Fact]
    public void BootHandsTheGamesSettingsToTheFrameworkAndOpensTheMap()
    {
        string screen = HostSession.Play("wait 100\nshow\n");

        MagicPetalsSettings settings = Assert.IsType<MagicPetalsSettings>(InstancesManager.Settings);
        Assert.Equal("Magic Petals", settings.productName);
        Assert.Contains("scene Map", screen);
        Assert.Contains("map: lives 5, crystals 100; levels 1 open, 2 closed", screen);
    }

    [Fact]
    public void ProgressIsKeptAcrossARestartOnTheSameFolder()
    {
        string folder = GameBoot.NewFolder();
        HostSession.Play(folder, ShotInLevel1 + "wait 150\nquit\n");

        string screen = HostSession.Play(folder, "wait 100\nshow\n");
        Assert.True(File.Exists(Path.Combine(folder, "Saves", "players.dat")));
        Assert.Contains("levels 1 done 1 stars, 2 open, 3 closed", screen);
    }

    [Fact]
    public void LifeOfALevelLeftMidwayIsTakenAtTheNextStartAndComesBackOverTime()
    {
        // Infinite lives and the cap are PersistenceTests' (LinkedTimerIsResumed..., LivesComeBackOverTime...).
        string folder = GameBoot.NewFolder();
        HostSession.Play(folder, ShotInLevel1 + "wait 20\nquit\n");

        string screen = HostSession.Play(folder, "wait 100\nshow\n");
        Assert.Contains("map: lives 4,", screen);
        GameBoot.RestartAfter(1800);
        Assert.Equal(5, GameBoot.Player.LivesCount);
    }

    [Fact]
    public void LevelStartsWithItsBoardShotsTargetsAndHud()
    {
        string screen = HostSession.Play(IntoLevel1 + "show\n");

        Assert.Contains("levelNameLabel \"Level 1\"", screen);
        Assert.Contains("level: score 0, stars 0, shots 10; targets Flowers #1 0/3", screen);
        Assert.Contains("board Main: 8 balls: FixedBall x1, FlowerBall_1 x2, FlowerBall_2 x3, FlowerBall_3 x2", screen);
        Assert.Contains("[GameAnalytics] progression: Start Level1", GameBoot.Log);
    }

    [Fact]
    public void ShotBouncesOffTheSideWallAndNoShotIsLeftAfterTheLast()
    {
        // An earlier session opened level 2 (five shots), past the tutorial's guided steps.
        string folder = GameBoot.Start();
        GameBoot.Player.MaxLevelNumber = 2;
        TutorialController.Tutorials.ForEach(stage => stage.Complete = true);
        GameBoot.Quit();

        // The fourth shot is let go over a flower of the board, which takes no touch.
        string screen = HostSession.Play(folder, "wait 100\npress InterstitialWindow OnCloseClicked\ntap 2\nwait 20\n"
            + "press LevelEntryWindow OnPlayClicked\nwait 300\npress BonusUnlockedPopup OnBackgroundClick\nwait 20\n"
            + "touch 300 -250\nwait 12\nshow\nwait 15\nshow\nwait 123\n"
            + "touch 0 0\nwait 100\ntouch 60 0\nwait 100\ntouch -33 143\nwait 100\ntouch 0 0\nwait 100\nshow\ntouch 0 0\nwait 20\nshow\n");

        MatchCollection flying = Regex.Matches(screen, @"flying: FlowerBall_\d at \(-?\d+, -?\d+\) moving \((-?)\d+, \d+\)");
        Assert.Equal(new[] { "", "-" }, new[] { flying[0].Groups[1].Value, flying[1].Groups[1].Value });
        string[] shows = screen.Split("> show");
        Assert.Contains("shots 0;", shows[3]);
        Assert.Contains("window Game/OutOfShotsWindow", shows[4]);
        Assert.Equal(Regex.Match(shows[3], "board Main: .*").Value, Regex.Match(shows[4], "board Main: .*").Value);
        Assert.DoesNotContain("flying:", shows[4]);
    }

    [Fact]
    public void MatchedFlowersPopAndTheOneHangingFromThemDropsForPoints()
    {
        string screen = HostSession.Play(ShotInLevel1 + "wait 40\nshow\n");

        Assert.Contains("board Main: 5 balls: FixedBall x1, FlowerBall_2 x2, FlowerBall_3 x2", screen);
        Assert.Contains("level: score 15,", screen);
    }

    [Fact]
    public void FlowerGoalIsCountedOnTheHudAndTheLevelEndsWithItsStars()
    {
        string screen = HostSession.Play(ShotInLevel1 + "wait 150\nshow\nwait 1000\nshow\n");

        string[] shows = screen.Split("> show");
        Assert.Contains("CountLabal \"3/3\"", shows[1]);
        Assert.Contains("stars 1, shots 9; targets Flowers #1 3/3 done", shows[1]);
        Assert.Contains("window Game/LevelCompletedWindow", shows[2]);
        Assert.Contains("stars 3, shots 0;", shows[2]);
    }

    [Fact]
    public void EditedLevelIsSavedAsAFilePlayedAndLoadedAgain()
    {
        string folder = GameBoot.NewFolder();
        string screen = HostSession.Play(folder, IntoEditor
            + "press Flower5 OnClick\ntouch 132 200\nwait 5\n"
            + "type LevelEditorInterface ShellsCountInput 15\ntype LevelEditorInterface targets.4.neededCount 2\n"
            + "type LevelEditorInterface targets.2.neededCount\n"
            + "press LevelEditorInterface SaveAs\ntype InputBox inputLabel mylevel\npress InputBox OkButtonPress\n"
            + "press LevelEditorInterface Play\nwait 300\nshow\npause\nresume\nkeys LeftControl LeftShift E\nwait 300\nshow\n"
            + "press LevelEditorInterface Play\nwait 300\nback\nwait 400\nshow\n");

        string file = Path.Combine(folder, "Levels", "mylevel.txt");
        Assert.True(File.Exists(file));
        string[] shows = screen.Split("> show");
        Assert.Contains("scene Game", shows[1]);
        // A goal's count left empty is no goal.
        Assert.Contains("shots 15; targets Flowers #1 0/3, Flowers #5 0/2", shows[1]);
        Assert.Contains("FlowerBall_3 x2, FlowerBall_5 x1", shows[1]);
        Assert.Contains("scene LevelEditor", shows[2]);
        Assert.Contains("levelNameLabel \"" + file + "\"", shows[2]);
        // The file's level went to the background and back, and was left for the map.
        Assert.Contains("scene Map", shows[3]);
        Assert.DoesNotContain("error:", screen);
        GameBoot.AssertNoExceptions();
    }

    [Fact]
    public void AutoplayerPlaysTheLevelAndReportsItsShotsBackInTheEditor()
    {
        string screen = HostSession.Play(IntoEditor + "type LevelEditorInterface numPlayInput 1\n"
            + "press LevelEditorInterface AutoPlay\nwait 900\nshow\n");

        Assert.Contains("scene LevelEditor", screen);
        Assert.Equal(new[] { 1f }, LevelEditor.trys);
        Assert.Contains("Average shoots: 1<", GameBoot.Log);
    }
}
