/*
 * Drives the game through GameBoot restarts to check what survives them: player fields, bonuses
 * and level scores written to Saves/players.dat, lives refilled from the time the game was closed,
 * and timers resumed from the clock. RestartAfter(n) boots again as if n seconds had passed, so
 * remaining times add up across the restarts within a test. Each test ends with
 * AssertNoExceptions.
 */
using System.IO;
using Xunit;

/// <summary>
/// The player's state across restarts, lives coming back over time and saved timers resumed from the system clock.
/// </summary>
public class PersistenceTests
{
    [Fact]
    public void PlayersChangesAreKeptAcrossRestartUnlessSavingIsOff()
    {
        string folder = GameBoot.Start();
        PlayerInfoModel player = GameBoot.Player;
        Assert.Equal(100, player.Crystals);
        player.Crystals = 77;
        player.AddBonus(BonusType.Bomb, 2);
        player.MaxLevelNumber = 3;
        // Level 2 gets a score while MaxLevelNumber is set to 3 by hand. After restart the
        // progress storage reports 2, the highest scored level, so the two values are kept apart.
        PlayerController.Instance.GetLevelInfo(2).score = 1500;
        GameBoot.Restart();

        Assert.True(File.Exists(Path.Combine(folder, "Saves", "players.dat")));
        player = GameBoot.Player;
        Assert.Equal(77, player.Crystals);
        Assert.Equal(2, player.GetBonusCount(BonusType.Bomb));
        Assert.Equal(0, player.GetBonusCount(BonusType.Laser));
        Assert.Equal(3, player.MaxLevelNumber);
        Assert.Equal(1500, PlayerController.Instance.GetLevelInfoRaw(2).score);
        Assert.Equal(2, PlayerController.Instance.LevelsProgress.GetMaxLevelNumber());
        // A restart that loads saved data reads FirstSession as false.
        Assert.False(player.FirstSession);

        // With ShouldSave off, the 5 crystals are never written, so the restart loads the 77 saved
        // earlier.
        InstancesManager.ShouldSave = false;
        GameBoot.Player.Crystals = 5;
        GameBoot.Restart();
        Assert.Equal(77, GameBoot.Player.Crystals);
        GameBoot.AssertNoExceptions();
    }

    [Fact]
    public void LivesComeBackOverTimeUpToTheCap()
    {
        GameBoot.Start();
        CountersPanelView panel = GameBoot.Open<CountersPanelView>(new CountersPanelStarter());
        // Dropping below the cap starts the refill timer at a full interval of about 1800 s.
        GameBoot.Player.LivesCount = 1;
        Timer lifeTimer = PlayerController.Instance.GetLifeTimer();
        Assert.InRange(lifeTimer.RemainingTimeSec, 1795f, 1800f);
        // The counters panel, opened with full lives, counts the refill down and offers lives again.
        UnityEngine.EngineHost.RunSeconds(1.1f);
        // The label is minutes and seconds, and the pattern accepts 29 or 30 minutes depending on
        // how the remaining seconds round.
        Assert.Matches("^(29|30):[0-5][0-9]$", panel.LifeTimerLabel.text);
        Assert.True(panel.addLifesButton.activeSelf);

        // Closed for ten minutes: the running life timer is resumed, no life yet.
        GameBoot.RestartAfter(600);
        Assert.Equal(1, GameBoot.Player.LivesCount);
        Assert.InRange(PlayerController.Instance.GetLifeTimer().RemainingTimeSec, 1195f, 1200f);

        // 4000 s since the timer started: two lives, the third due in 1400 s.
        GameBoot.RestartAfter(3400);
        Assert.Equal(3, GameBoot.Player.LivesCount);
        Assert.InRange(PlayerController.Instance.GetLifeTimer().RemainingTimeSec, 1395f, 1401f);

        // Closed past that third life: it is counted, and the fourth is due a whole interval after it.
        GameBoot.RestartAfter(1500);
        // The third life was due 1400 s after the last restart, so 100 of the 1500 s run into the
        // next interval: 1800 - 100 = 1700 s left.
        Assert.Equal(4, GameBoot.Player.LivesCount);
        Assert.InRange(PlayerController.Instance.GetLifeTimer().RemainingTimeSec, 1695f, 1701f);

        // Ten hours: full, never above the cap, and no timer left running.
        GameBoot.RestartAfter(36000);
        Assert.Equal(5, GameBoot.Player.LivesCount);
        Assert.Null(PlayerController.Instance.GetLifeTimer());
        // Counts set outside 0 to 5 are clamped to that range.
        GameBoot.Player.LivesCount = 9;
        Assert.Equal(5, GameBoot.Player.LivesCount);
        GameBoot.Player.LivesCount = -3;
        Assert.Equal(0, GameBoot.Player.LivesCount);
        GameBoot.AssertNoExceptions();
    }

    [Fact]
    public void LinkedTimerIsResumedFromSystemTimeAfterRestart()
    {
        GameBoot.Start();
        PlayerController.Instance.ApplyInfiniteLives(3600f);
        Assert.True(GameBoot.Player.IsInfiniteLives);
        Timer paused = new Timer("Paused", 500f);
        GameBoot.Player.AddLinkedTimer(paused.Start());
        // The linked timer is paused right after it starts, so it keeps its 500 s through the
        // restart and does not run down with the clock.
        paused.Pause();

        GameBoot.RestartAfter(3000);
        PlayerInfoModel player = GameBoot.Player;
        Assert.True(player.IsInfiniteLives);
        Assert.InRange(PlayerController.Instance.GetInfiniteLivesTimer().RemainingTimeSec, 595f, 600f);
        Assert.Equal(500f, player.GetLinkedTimer("Paused").RemainingTimeSec, 1);
        // While infinite lives are on, the count reads as the cap of 5 whatever is set.
        player.LivesCount = 2;
        Assert.Equal(5, player.LivesCount);

        // 601 s outlasts the 600 s left, so infinite lives end and a set count of 2 holds. The
        // paused linked timer is still kept.
        GameBoot.RestartAfter(601);
        player = GameBoot.Player;
        Assert.False(player.IsInfiniteLives);
        Assert.NotNull(player.GetLinkedTimer("Paused"));
        player.LivesCount = 2;
        Assert.Equal(2, player.LivesCount);
        GameBoot.AssertNoExceptions();
    }

    [Fact]
    public void UnlinkedSavedTimerIsResumedAndGameTimeTimerIsNot()
    {
        GameBoot.Start();
        // Timers without DontSave are resumed from the clock after a restart. DontSave timers are
        // dropped on restart but still run on engine time within the session.
        new Timer("Saved", 100f).Start();
        new Timer("Session", 100f) { DontSave = true }.Start();
        int finished = 0;
        Timer shortOne = new Timer("Short", 0.5f) { DontSave = true };
        shortOne.OnTimerFinished += t => finished++;
        shortOne.Start();
        UnityEngine.EngineHost.RunSeconds(0.6f);
        Assert.Equal(1, finished);
        Assert.True(shortOne.IsFinished);

        GameBoot.RestartAfter(40);
        Assert.InRange(BaseGameController.Instance.GetTimer("Saved").RemainingTimeSec, 55f, 60f);
        Assert.Null(BaseGameController.Instance.GetTimer("Session"));

        GameBoot.RestartAfter(61);
        // 40 + 61 = 101 s is past the 100 s duration, so the timer is gone after this restart.
        Assert.Null(BaseGameController.Instance.GetTimer("Saved"));
        GameBoot.AssertNoExceptions();
    }
}
