/*
 * Tests drive the running game through its real controllers: boosters, match series and praise,
 * achievement stars and rewards, and difficulty modes. PlayLevel boots a fresh process the way the
 * start program does and enters a level. The achievement and difficulty tests use GameBoot.Start
 * and GameBoot.Restart instead, so their saved state comes back from the save folder. Each test
 * starts from reset statics, so nothing carries over between tests.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Boosters run in a level, match series, achievements reaching their stars and the difficulty modes.
/// </summary>
public class GameplayTests
{
    /// <summary>
    /// Starts as the start program does (its first scene and scene builders) and enters the level from its entry
    /// window; returns when the level's boards are up and the gun is loaded.
    /// </summary>
    private static void PlayLevel(int level)
    {
        string folder = GameBoot.NewFolder();
        // The engine and all statics are reset before Program.Start, so the level is entered with
        // no state left by an earlier test.
        GameBoot.NewProcess(folder);
        Program.Start(folder);
        // The entry window needs the levels manager, and no level load may be in progress, before
        // its Play button is pressed.
        Assert.True(GameBoot.RunUntil(() => InstancesManager.LevelsManager != null && !LevelsManager.isLevelLoading));
        GameBoot.Open<LevelEntryView>(new LevelEntryStarter(level)).OnPlayClicked();
        // Loading has finished only once the game instance exists and the gun holds a shell; 2000
        // frames is the default limit.
        Assert.True(GameBoot.RunUntil(() => MPGame.inst != null && !LevelsManager.isLevelLoading && Gun.inst.shell != null));
        // Extra frames let the level's popups and HUD settle before the test acts.
        EngineHost.RunFrames(50);
    }

    [Fact]
    public void BoostersRunThroughTheBonusFactoryInALevel()
    {
        PlayLevel(2);
        Dictionary<BonusType, BonusExecutor> hud = new Dictionary<BonusType, BonusExecutor>();
        // Inactive children are included because locked booster buttons may be hidden; if two
        // executors share a type, the later one overwrites the earlier.
        foreach (BonusExecutor executor in MPGame.GameInterface.bonuses.GetComponentsInChildren<BonusExecutor>(true))
            hud[executor.bonusType] = executor;
        Assert.False(hud[BonusType.Bomb].IsLocked);
        Assert.True(hud[BonusType.Laser].IsLocked);

        // None in stock: the button opens the shop instead.
        hud[BonusType.Bomb].Execute();
        Assert.Equal(1, GameBoot.Windows("Game/BonusShopWindow"));
        Assert.IsNotType<Bomb>(Gun.inst.shell);

        GameBoot.Player.AddBonus(BonusType.Bomb, 1);
        hud[BonusType.Bomb].Execute();
        Assert.Equal(0, GameBoot.Player.GetBonusCount(BonusType.Bomb));
        // Loading the bomb into the gun takes frames, so the check polls for up to 100 frames.
        Assert.True(GameBoot.RunUntil(() => Gun.inst.shell is Bomb, 100));

        // An immediate booster runs at once: five more shots.
        int shots = MPGame.inst.shotsCount;
        // An immediate booster takes effect inside Execute, so shotsCount is already raised when
        // Execute returns, with no frame run.
        BonusBall steps = BonusFactory.Inst.Execute(BonusType.AdditionalSteps);
        Assert.True(steps.IsImmediate);
        Assert.Equal(shots + 5, MPGame.inst.shotsCount);
        Assert.Null(BonusFactory.Inst.Execute(BonusType.Crystals));

        // A bonus container's bomb (the factory runs it) loads: a button pressed meanwhile waits, and is usable after.
        GameBoot.Player.AddBonus(BonusType.Hameleon, 1);
        // Calling the factory directly spends no stock, unlike the HUD button.
        BonusFactory.Inst.Execute(BonusType.Bomb);
        hud[BonusType.Hameleon].Execute();
        Assert.False(hud[BonusType.Hameleon].button.isEnabled);
        Assert.True(GameBoot.RunUntil(() => Gun.inst.IsReady, 100));
        Assert.True(hud[BonusType.Hameleon].button.isEnabled);
        GameBoot.AssertNoExceptions();
    }

    [Fact]
    public void MatchSeriesRaisesTheScoreAndStartsAgainAfterFive()
    {
        PlayLevel(1);
        LevelModel.FlowerBallModel flower = new LevelModel.FlowerBallModel { flowerId = 1 };
        List<int> scores = new List<int>();
        // Six matches in a row: the score grows by 5 per match up to 30 (the fifth), then the
        // series restarts at 10.
        for (int i = 0; i < 6; i++)
        {
            MPGame.inst.Match();
            scores.Add(MPGame.inst.GetFutureScore(flower, MPGame.MatchType.Match));
        }
        Assert.Equal(new[] { 10, 15, 20, 25, 30, 10 }, scores);
        MPGame.inst.Match();
        // After a seventh match the series is at its second step, so a dropped flower is worth 25.
        Assert.Equal(25, MPGame.inst.GetFutureScore(flower, MPGame.MatchType.Drop));
        MPGame.inst.NoMatch();
        // A shot with no match resets the series to -1, below the first match's value.
        Assert.Equal(-1, MPGame.inst.seriesCount);

        // The series' praise, cut off by the goal's, is put away and shows again at the next full series.
        GameInterfaceViewController.WOWPhrase[] phrases = MPGame.GameInterface.wowPhrases;
        Assert.True(phrases[1].IsPhraseActive());
        MPGame.GameInterface.ShowWOWPhrase(GameInterfaceViewController.WOWPhraseType.Flowerful);
        EngineHost.RunSeconds(2f);
        Assert.DoesNotContain(phrases, p => p.IsPhraseActive());
        for (int i = 0; i < 5; i++)
            MPGame.inst.Match();
        Assert.True(phrases[1].IsPhraseActive());
        GameBoot.AssertNoExceptions();
    }

    [Fact]
    public void AchievementStarIsAnnouncedOnceAndItsRewardClaimedOnce()
    {
        GameBoot.Start();
        AchievementsController achievements = AchievementsController.Instance;
        List<string> stars = new List<string>();
        achievements.onAchievementStarComplete += (type, star) => stars.Add(type + " " + star);
        // A counter of 9 is below the first star's threshold, so the test expects no announcement
        // and no banner.
        achievements.DoForAllAchieves<AchieveCounterData>(AchievementTypes.Icebreaker, e => e.AddValue(9).TryShowNextAchieve());
        Assert.Empty(stars);
        Assert.Equal(0, GameBoot.Windows("Common/AchievementBanner"));

        // The tenth point reaches the first star; the second TryShowNextAchieve must not announce
        // it again.
        achievements.DoForAllAchieves<AchieveCounterData>(AchievementTypes.Icebreaker, e => e.AddValue(1).TryShowNextAchieve());
        achievements.DoForAllAchieves<AchieveCounterData>(AchievementTypes.Icebreaker, e => e.TryShowNextAchieve());
        Assert.Equal(new[] { "Icebreaker 0" }, stars);
        Assert.Equal(1, GameBoot.Windows("Common/AchievementBanner"));

        AchievementsWindowView window = GameBoot.Open<AchievementsWindowView>(new AchievementsWindowStarter());
        EngineHost.RunFrames(5);
        AchieveItem item = window.GetComponentsInChildren<AchieveItem>()[0];
        Assert.Equal(AchievementTypes.Icebreaker, item.Model.Type);
        Assert.True(item.hasReward);
        item.OnRewardClicked();
        ShareAchieveView share = (ShareAchieveView)InstancesManager.WindowsManager.GetWindow("Facebook/ShareAchieveWindow", 0);
        share.OnRewardButtonClicked();
        // The reference turns null once the window is destroyed, through Unity's overloaded
        // equality for destroyed objects.
        Assert.True(GameBoot.RunUntil(() => share == null, 200));
        // CoreTests show a new player with 100 crystals, so the first Icebreaker star rewards 5.
        Assert.Equal(105, GameBoot.Player.Crystals);
        Assert.False(item.hasReward);
        // A reward already claimed opens no share window.
        item.OnRewardClicked();
        Assert.Equal(0, GameBoot.Windows("Facebook/ShareAchieveWindow"));

        // After the restart the saved data must show the next star (index 1) with a target of 50,
        // while the counter stays at 10.
        GameBoot.Restart();
        AchieveBaseData data = AchievementsController.Instance.GetAchieveData(AchievementTypes.Icebreaker);
        Assert.Equal(1, data.Star);
        Assert.Equal(10, data.GetValue());
        Assert.Equal(50, data.GetSettingsValue());
        Assert.False(data.IsCurrentStarDone());
        GameBoot.AssertNoExceptions();
    }

    [Fact]
    public void DifficultyModeFollowsTheLevelsFailuresAndBoughtHelp()
    {
        GameBoot.Start();
        ChallengeController challenge = ChallengeController.Instance;
        GameBoot.Player.CurrentLevelNumber = 2;
        challenge.InitLevel();
        Assert.Equal(ChallengeController.ChallengeMode.Medium, challenge.challengeMode);

        challenge.CheckChallengeMode(new List<MPGame.LevelTarget>
        {
            new MPGame.LevelFlowerTarget(1, 10) { CurrentCount = 8 },
            new MPGame.LevelFlowerTarget(2, 4) { CurrentCount = 1 }
        });
        // Completion rates are averaged over targets: 8/10 is 80 and 1/4 is 25, which gives 52.5.
        Assert.Equal(52.5f, challenge.AvgCompleteRate);

        // Failed once: the next try gets help; won: back to medium.
        challenge.CompleteLevel(false);
        challenge.InitLevel();
        Assert.Equal(ChallengeController.ChallengeMode.Help, challenge.challengeMode);
        challenge.CompleteLevel(true);
        challenge.InitLevel();
        Assert.Equal(ChallengeController.ChallengeMode.Medium, challenge.challengeMode);

        // Lives bought for crystals give help on the next try only.
        GameBoot.Player.LivesCount = 4;
        // With 4 lives, below the cap, the purchase goes through, and the bought life marks only
        // the next InitLevel for help.
        GameBoot.Open<BuyLifeView>(new BuyLifeStarter()).OnBuyClick();
        challenge.InitLevel();
        Assert.Equal(ChallengeController.ChallengeMode.Help, challenge.challengeMode);
        challenge.InitLevel();
        Assert.Equal(ChallengeController.ChallengeMode.Medium, challenge.challengeMode);

        // Failures are kept with the save.
        challenge.CompleteLevel(false);
        GameBoot.Restart();
        // The current level is set again after the restart, so InitLevel checks the same level 2
        // that failed before the restart.
        GameBoot.Player.CurrentLevelNumber = 2;
        ChallengeController.Instance.InitLevel();
        Assert.Equal(ChallengeController.ChallengeMode.Help, ChallengeController.Instance.challengeMode);

        // A level that offers no medium mode is played in Challenge again and again while it is won.
        GameController.Instance.GetLevel(3).MediumLevelFailCount = 0;
        GameBoot.Player.CurrentLevelNumber = 3;
        // Three wins in a row are checked, so Challenge must hold on every try and not only the
        // first.
        for (int i = 0; i < 3; i++)
        {
            ChallengeController.Instance.InitLevel();
            Assert.Equal(ChallengeController.ChallengeMode.Challenge, ChallengeController.Instance.challengeMode);
            ChallengeController.Instance.CompleteLevel(true);
        }
        GameBoot.AssertNoExceptions();
    }
}
