/*
 * Checks the game's rules, partly on models built in the test and partly on a booted game: ball
 * scores, hex-grid positions, level files read with Newtonsoft type names and the targets derived
 * from them, saved progress, transaction history, bonus counts and their events, booster unlock
 * levels, free items, the daily bonus sequence, and a store purchase that never pays out.
 * LevelJson is a level in the same $type-tagged format, written to disk to take the place of
 * bundled level 1.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules the game rests on: scores, level files and targets, progress, transactions, bonuses and lives,
/// booster availability, free items, the daily bonus and purchases.
/// </summary>
public class RulesTests
{
    /// <summary>
    /// Each $type names a nested LevelModel class, so the lists deserialize into the right ball and
    /// target subclasses. The second ball is Frozen and the target ball holds a Sheep. Only two
    /// probabilities are given, so the padding can be seen.
    /// </summary>
    private const string LevelJson = @"{""balls"":[
 {""$type"":""LevelModel+FixedBallModel, Assembly-CSharp"",""x"":0,""y"":0},
 {""$type"":""LevelModel+FlowerBallModel, Assembly-CSharp"",""x"":1,""y"":0,""flowerId"":1,""lockType"":""Frozen""},
 {""$type"":""LevelModel+FlowerBallModel, Assembly-CSharp"",""x"":-1,""y"":1,""flowerId"":2},
 {""$type"":""LevelModel+TargetBallModel, Assembly-CSharp"",""x"":0,""y"":-2,""flowerId"":6,
  ""ballType"":""BubbleCell7"",""hostageType"":""Sheep""}],
 ""targets"":[{""$type"":""LevelModel+FlowerTargetModel, Assembly-CSharp"",""TargetID"":1,""NeededCount"":2},
  {""$type"":""LevelModel+ScoreTargetModel, Assembly-CSharp"",""NeededCount"":-1},
  {""$type"":""LevelModel+ClearBoardTargetModel, Assembly-CSharp""}],
 ""flowersShotProbability"":[0.5,2],""shellsCount"":12}";

    [Fact]
    public void ScoreDependsOnBallKindActionAndSeries()
    {
        ScoresSettingsModel scores = new ScoresSettingsModel();
        LevelModel.FlowerBallModel flower = new LevelModel.FlowerBallModel();
        // The same flower ball is used throughout, so the differences come only from the action
        // and the series, the last argument.
        Assert.Equal(10, scores.GetScore(flower, MPGame.MatchType.Match, 0));
        Assert.Equal(20, scores.GetScore(flower, MPGame.MatchType.Match, 2));
        Assert.Equal(45, scores.GetScore(flower, MPGame.MatchType.Drop, 3));
        LevelModel.TargetBallModel animal = new LevelModel.TargetBallModel { ballType = TargetBall.BallType.BubbleCell3 };
        Assert.Equal(90, scores.GetScore(animal, MPGame.MatchType.Match, 1));
        // BubbleCell7 is worth 105 = 7 x 15 with no series, the figure the level-target sum below
        // relies on. Fixed balls score nothing.
        Assert.Equal(105, scores.GetAnimalScore(TargetBall.BallType.BubbleCell7, 0));
        Assert.Equal(0, scores.GetScore(new LevelModel.FixedBallModel(), MPGame.MatchType.Match, 2));
    }

    [Fact]
    public void BallPositionsFollowTheHexGridAndProbabilitiesArePadded()
    {
        // The three pairs fit x = 66 times the column, plus 33 on odd rows, and y = 57.156 times
        // the row, an offset hex layout. For (1, 1): 66 + 33 = 99.
        Assert.Equal(new Vector2(99f, 57.156f), LevelModel.BallModel.ModelToBoardPosition(1, 1));
        Assert.Equal(new Vector2(132f, 114.312f), LevelModel.BallModel.ModelToBoardPosition(2, 2));
        Assert.Equal(new Vector2(-33f, -57.156f), LevelModel.BallModel.ModelToBoardPosition(-1, -1));
        // Converting back can give fractional cell coordinates, hence the comparison to 4 decimal
        // places.
        Vector2 back = LevelModel.BallModel.BoardToModelPosition(new Vector2(-33f, -57.156f));
        Assert.Equal(-1f, back.x, 4);
        Assert.Equal(-1f, back.y, 4);
        LevelModel.BallModel ball = new LevelModel.BallModel();
        // Setting position snaps to cell (1, 1), whose centre (99, 57.156) is the closest one to
        // (105, 60).
        ball.position = new Vector2(105f, 60f);
        Assert.Equal(1, ball.x);
        Assert.Equal(1, ball.y);

        LevelModel level = new LevelModel { flowersShotProbability = new List<float> { 0.5f, 2f } };
        // OnDeserialized pads a short probability list with 1s up to five entries. A longer list
        // keeps its length.
        level.OnDeserialized();
        Assert.Equal(new[] { 0.5f, 2f, 1f, 1f, 1f }, level.flowersShotProbability);
        level.flowersShotProbability = new List<float> { 3f, 3f, 3f, 3f, 3f, 3f };
        level.OnDeserialized();
        Assert.Equal(6, level.flowersShotProbability.Count);
    }

    [Fact]
    public void LevelFileIsReadWithItsTypesAndADownloadedFileWins()
    {
        string folder = GameBoot.Start();
        // With no downloaded file, the level comes from the bundled resource. The same instance is
        // returned on the next call, so it is cached.
        LevelModel bundled = LevelController.GetLevelModel(1);
        Assert.Equal("Levels/Level1", bundled.FileName);
        Assert.Same(bundled, LevelController.GetLevelModel(1));

        Directory.CreateDirectory(Path.Combine(folder, "Levels"));
        string file = Path.Combine(folder, "Levels", "Level1.txt");
        // A Levels/LevelN.txt in the data folder takes the place of the bundled level, and
        // FileName records which source was read.
        File.WriteAllText(file, LevelJson);
        LevelModel level = LevelController.GetLevelModel(1);
        Assert.Equal(file, level.FileName);
        Assert.IsType<LevelModel.FixedBallModel>(level.balls[0]);
        Assert.Equal(Ball.LockType.Frozen, level.balls[1].lockType);
        Assert.Equal(TargetBall.HostageType.Sheep, ((LevelModel.TargetBallModel)level.balls[3]).hostageType);
        Assert.Equal(3, level.GetFlowerBallsCount());
        Assert.True(level.HasScoreTarget);
        Assert.Equal(new[] { 0.5f, 2f, 1f, 1f, 1f }, level.flowersShotProbability);
        Assert.Equal(12, level.shellsCount);

        // Targets: the score target of -1 is the balls' worth (3 x 10 + 7 x 15 x 2), the clear-board one the flowers.
        List<MPGame.LevelTarget> targets = new List<MPGame.LevelTarget>();
        // GetLevelTargets fills the list in file order and returns the total ball worth. The
        // ClearBoard target needs the flower ball count of 3.
        Assert.Equal(240, MPGame.GetLevelTargets(level, targets));
        Assert.Equal(new[] { "Flowers", "Score", "ClearBoard" }, targets.ConvertAll(t => t.TargetType.ToString()));
        Assert.Equal(new[] { 2, 240, 3 }, targets.ConvertAll(t => t.NeededCount));

        // Read fresh each time.
        File.WriteAllText(file, LevelJson.Replace("\"shellsCount\":12", "\"shellsCount\":0"));
        Assert.Equal(0, LevelController.GetLevelModel(1).shellsCount);
        // Once the file is deleted, the cached bundled instance comes back.
        File.Delete(file);
        Assert.Same(bundled, LevelController.GetLevelModel(1));
    }

    [Fact]
    public void MaxLevelIsTheHighestScoredOne()
    {
        LevelsInfoStorage storage = new LevelsInfoStorage();
        // -1 means no level has a score yet.
        Assert.Equal(-1, storage.GetMaxLevelNumber());
        storage.GetLevelInfo(2).score = 300;
        // Level 7 is only created, with no score, so it is skipped. Level 4 beats level 2 despite
        // its lower score, because the highest scored level number wins.
        storage.GetLevelInfo(7);
        storage.GetLevelInfo(4).score = 10;
        Assert.Equal(4, storage.GetMaxLevelNumber());
    }

    [Fact]
    public void TransactionsAreKeptOncePerPaymentOrProductAndCleanedUp()
    {
        TransactionsHistoryData history = new TransactionsHistoryData();
        ProductsManager.ProductIdentity crystals = new ProductsManager.ProductIdentity("crystals_50", "c50", true, null);
        ProductsManager.ProductIdentity unlock = new ProductsManager.ProductIdentity("unlock_6", "u6", false, null);
        history.AddTransaction(new TransactionsHistoryData.Transaction("p1", ProductsManager.StatusCompleted, crystals));
        // The repeated p1 is not added. p4 is also dropped, since unlock_6 already has a completed
        // transaction. Both entries with payment id -1 are kept.
        history.AddTransaction(new TransactionsHistoryData.Transaction("p1", ProductsManager.StatusCompleted, crystals));
        history.AddTransaction(new TransactionsHistoryData.Transaction("p2", ProductsManager.StatusInitiated, crystals));
        history.AddTransaction(new TransactionsHistoryData.Transaction("p3", ProductsManager.StatusCompleted, unlock));
        history.AddTransaction(new TransactionsHistoryData.Transaction("p4", ProductsManager.StatusCompleted, unlock));
        history.AddTransaction(new TransactionsHistoryData.Transaction("-1", ProductsManager.StatusFailed, unlock));
        history.AddTransaction(new TransactionsHistoryData.Transaction("-1", ProductsManager.StatusCancelled, crystals));
        Assert.Equal(new[] { "p1", "p2", "p3", "-1", "-1" }, history.Transactions.ConvertAll(t => t.PaymentID));

        // CleanUp drops the completed crystals payment and the failed and cancelled entries. It
        // keeps the initiated crystals transaction and the completed unlock.
        history.CleanUp();
        Assert.Equal(new[] { "p2", "p3" }, history.Transactions.ConvertAll(t => t.PaymentID));
    }

    [Fact]
    public void BonusesAreTakenOnlyWhenThereAreEnough()
    {
        GameBoot.Start();
        PlayerInfoModel player = GameBoot.Player;
        int changes = 0;
        List<BonusType> used = new List<BonusType>();
        player.OnBonusesChanged += () => changes++;
        player.OnBonuseUsed += used.Add;

        // Failing calls change nothing and raise no event. The three changes are the add, the
        // removal of 2 and the one successful use. OnBonuseUsed fires only from UseBonus, never
        // from RemoveBonus.
        Assert.False(player.UseBonus(BonusType.Laser));
        player.AddBonus(BonusType.Laser, 3);
        Assert.False(player.RemoveBonus(BonusType.Laser, 4));
        Assert.Equal(3, player.GetBonusCount(BonusType.Laser));
        Assert.True(player.RemoveBonus(BonusType.Laser, 2));
        Assert.True(player.UseBonus(BonusType.Laser));
        Assert.False(player.UseBonus(BonusType.Laser));
        Assert.Equal(0, player.GetBonusCount(BonusType.Laser));
        Assert.Equal(new[] { BonusType.Laser }, used);
        Assert.Equal(3, changes);

        player.AddBonus(BonusType.Bomb, 4);
        // A count of -1 removes every bonus of that type.
        Assert.True(player.RemoveBonus(BonusType.Bomb, -1));
        Assert.Equal(0, player.GetBonusCount(BonusType.Bomb));
    }

    [Fact]
    public void BoostersAreLockedBelowTheirLevelExceptInEditorLevels()
    {
        BonusShopModel.Item item = new BonusShopModel.Item { availableFromLevel = 5, availableOnStartFromLevel = 3 };
        // AvailableFrom prefers availableOnStartFromLevel and falls back to availableFromLevel
        // when that is -1.
        Assert.Equal(3, item.AvailableFrom);
        item.availableOnStartFromLevel = -1;
        Assert.Equal(5, item.AvailableFrom);

        GameBoot.Start();
        foreach (int level in new[] { 1, 2, 0 })
        {
            // Level 1 locks the two on-start boosters named below, while levels 2 and 0 lock none.
            // The bonus panel is shown in every case. The executors are gathered with the inactive
            // ones included.
            LevelEntryView entry = GameBoot.Open<LevelEntryView>(new LevelEntryStarter(level));
            List<string> locked = new List<string>();
            foreach (LevelEntryBonusExecutor executor in entry.GetComponentsInChildren<LevelEntryBonusExecutor>(true))
                if (executor.IsBonuseDisabled)
                    locked.Add(executor.bonusType.ToString());
            Assert.True(entry.bonusPanel.gameObject.activeSelf);
            Assert.Equal(level == 1 ? new[] { "AdditionalStepsOnStart", "RocketOnStart" } : new string[0], locked);
            entry.Close();
        }
        GameBoot.AssertNoExceptions();
    }

    [Fact]
    public void FreeItemsAreGivenOncePerTypeAndLevelAndFreeCrystalOffersOnce()
    {
        GameBoot.Start();
        AdsSettingsModel ads = GameController.Instance.AdsSettings;
        // Free AdditionalSteps is offered on level 2 but not on level 3. After the ad completes
        // for level 2, that offer is gone, while Bomb on level 3 is untouched, so the record is
        // kept per type and level.
        Assert.True(ads.IsAvailableFreeItemForLevel(BonusType.AdditionalSteps, 2));
        Assert.False(ads.IsAvailableFreeItemForLevel(BonusType.AdditionalSteps, 3));
        ads.AdsCompleted(BonusType.AdditionalSteps, 2);
        Assert.False(ads.IsAvailableFreeItemForLevel(BonusType.AdditionalSteps, 2));
        Assert.True(ads.IsAvailableFreeItemForLevel(BonusType.Bomb, 3));

        FreeCrystalsModel free = GameController.Instance.FreeCrystalsSettings;
        Assert.Equal(new[] { "video1", "community" }, free.GetEnabledItems().ConvertAll(i => i.ID));
        // Both offers are disabled, yet after the restart only community stays off and video1 is
        // offered again. The completed ad record persists.
        free.DisableItem("video1");
        free.DisableItem("community");
        GameBoot.Restart();
        Assert.Equal(new[] { "video1" }, GameController.Instance.FreeCrystalsSettings.GetEnabledItems().ConvertAll(i => i.ID));
        Assert.False(GameController.Instance.AdsSettings.IsAvailableFreeItemForLevel(BonusType.AdditionalSteps, 2));
    }

    [Fact]
    public void DailyBonusCountsConsecutiveDaysOnce()
    {
        GameBoot.Start();
        Assert.Equal(5, GameController.Instance.DailyBonuses.GetMaxDay());
        // The first start gives no bonus but stores the startup time, which later restarts are
        // compared against.
        Assert.Null(PlayerController.Instance.ShowDailyBonusIfNeeded());
        Assert.NotEqual(0L, GameBoot.Player.PreviousStartupTime);

        GameBoot.RestartAfter(86400);
        // One day later the bonus is shown once and the sequence becomes 1. Asking again in the
        // same session neither shows it nor counts it again, and only one window is opened.
        Assert.NotNull(PlayerController.Instance.ShowDailyBonusIfNeeded());
        Assert.Equal(1, GameBoot.Player.ContinueusStartupSequence);
        Assert.Null(PlayerController.Instance.ShowDailyBonusIfNeeded());
        Assert.Equal(1, GameBoot.Player.ContinueusStartupSequence);
        Assert.Equal(1, GameBoot.Windows("DailyBonus/DailyBonusWindow"));

        // From day 5, the maximum, the next consecutive day wraps back to 1.
        GameBoot.Player.ContinueusStartupSequence = 5;
        GameBoot.RestartAfter(86400);
        PlayerController.Instance.ShowDailyBonusIfNeeded();
        Assert.Equal(1, GameBoot.Player.ContinueusStartupSequence);

        // A three-day gap breaks the run: no bonus is shown and the sequence resets to 0.
        GameBoot.RestartAfter(3 * 86400);
        Assert.Null(PlayerController.Instance.ShowDailyBonusIfNeeded());
        Assert.Equal(0, GameBoot.Player.ContinueusStartupSequence);
        GameBoot.AssertNoExceptions();
    }

    [Fact]
    public void StorePurchaseIsNotPaidAndAnUnverifiedReceiptGivesNothing()
    {
        GameBoot.Start();
        ProductsManager store = InstancesManager.ProductsManager;
        List<string> statuses = new List<string>();
        // Each status event is recorded as the status followed by the SKU.
        ProductsManager.OnTransactionComplete += (status, pid, product) => statuses.Add(status + " " + product.SKU);
        store.LoadProductsInfo();
        Assert.True(store.ProductsLoaded);
        ProductsManager.ProductIdentity product = store.GetProduct("crystals_50");
        Assert.IsType<CrystalShopModel.Item>(product.Data);

        // By default the purchase is declined. This gives one Failed event, an analytics log line
        // and no stored transaction.
        store.Buy(product);
        Assert.Equal(new[] { ProductsManager.StatusFailed + " crystals_50" }, statuses);
        Assert.Contains("[GameAnalytics] design: Purchase:crystals_50:Failed:PaymentDeclined", GameBoot.Log);
        Assert.Empty(store.TransactionsHistory.Transactions);

        // Now the store reports success but the receipt is rejected. No further status event is
        // raised, InvalidReceipt is logged, no transaction is completed and the starting 100
        // crystals are unchanged.
        UnityEngine.Purchasing.StandInStore.NextPurchaseSucceeds = true;
        store.Buy(product);
        Assert.Single(statuses);
        Assert.Contains("Purchase:crystals_50:InvalidReceipt", GameBoot.Log);
        Assert.Empty(store.TransactionsHistory.GetCompletedTransactions());
        Assert.Equal(100, GameBoot.Player.Crystals);
        GameBoot.AssertNoExceptions();
    }
}
