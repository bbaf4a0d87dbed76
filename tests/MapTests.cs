using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The map and its windows played from the start: each test gives a player's commands to the started game and
/// checks what they lead to. Where a test needs an earlier session's progress, a first session leaves the save and
/// it is edited as that progress (or time passing) would leave it.
/// </summary>
public class MapTests
{
    /// <summary>
    /// A save folder after a first short session, its player edited (PlayerInfo, and the whole save); the tutorial's
    /// guided steps are done.
    /// </summary>
    private static string Prepared(Action<JObject, JObject> edit)
    {
        // The first session only has to create and write the save; its quit makes the file final
        // before it is edited.
        string folder = GameBoot.NewFolder();
        HostSession.Play(folder, "wait 100\nquit");
        // The path is read after the session has run, so it points at the save that session wrote.
        string path = GameBoot.SavePath;
        JObject save = JObject.Parse(File.ReadAllText(path));
        // The recursive "..Complete" query marks every tutorial step done at any depth, so no
        // guided step opens during the tested session.
        foreach (JValue done in save.SelectToken("root.Nodes.Tutorials").SelectTokens("..Complete"))
            done.Value = true;
        // The edit sees the PlayerInfo node and the whole save, and it runs before the file is
        // written back, so its changes are what the next session loads.
        edit((JObject)save.SelectToken("root.Nodes.Player.Nodes.PlayerInfo"), save);
        File.WriteAllText(path, save.ToString());
        return folder;
    }

    private static JObject Level(int stars, string chest = "Empty")
    {
        // Score is 100 per star, so Level(3) gives score 300 with starsCount 3; the chest and lock
        // timer default to the "Empty" state unless a chest state is passed.
        return new JObject { ["score"] = 100 * stars, ["starsCount"] = stars, ["acquiredRewards"] = new JArray(),
            ["curChestState"] = chest, ["curLockTimerState"] = "Empty" };
    }

    private static PlayerInfoModel Player
    {
        get { return GameBoot.Player; }
    }

    private static LevelSelector Marker(int number)
    {
        // First throws when no marker with that number exists in the loaded scene, so this works
        // only while the map is shown.
        return UnityEngine.Object.FindObjectsOfType<LevelSelector>().First(l => l.levelNumber == number);
    }

    /// <summary>
    /// The part of the screen output after the n-th "> show" (from 1).
    /// </summary>
    private static string Shown(string screen, int n)
    {
        // parts[0] is the output before the first show, so n counts from 1.
        string[] parts = screen.Split("> show");
        // Cutting at the next "\n> " drops the following commands' echoes; for "show\npress
        // X\nshow", Shown(s, 1) holds only the first show's lines.
        return parts[n].Split("\n> ")[0];
    }

    /// <summary>
    /// The store code's step once a receipt has passed validation (MobileProductsManager.ProcessPurchase): the
    /// running store adds the completed transaction and raises it. The stand-in's validator accepts no receipt.
    /// </summary>
    private static void CompleteTransaction(string sku)
    {
        ProductsManager store = InstancesManager.ProductsManager;
        // The non-public method is found by name through reflection, and the transaction is added
        // with the completed status and order id "order." + sku, as a validated receipt would add
        // it.
        typeof(ProductsManager).GetMethod("AddNewTransaction", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(store, new object[] { ProductsManager.StatusCompleted, "order." + sku, store.GetProduct(sku), true });
    }

    [Fact]
    public void LoadingViewCoversTheSceneChangeThenHides()
    {
        // The show five frames after Play catches the loading view while the Map scene is still
        // up; the show after 300 more frames sees the Game scene with the view gone.
        string screen = HostSession.Play("wait 100\ntap 1\nwait 20\ntap 1\nwait 20\npress LevelEntryWindow OnPlayClicked\nwait 5\nshow\nwait 300\nshow");

        Assert.Contains("scene Map", Shown(screen, 1));
        Assert.Contains("window Common/Loading", Shown(screen, 1));
        Assert.Contains("scene Game", Shown(screen, 2));
        Assert.DoesNotContain("Common/Loading", Shown(screen, 2));
    }

    [Fact]
    public void MapWindowButtonsOpenOptionsInviteAndExit()
    {
        string screen = HostSession.Play("wait 100\npress MapInterface OnGameServiceClicked\npress MapInterface OnPauseClicked\nwait 20\nshow\nback\nwait 20\n"
            + "press MapInterface OnFacebookLoginClicked\nwait 20\npress LoginWindow OnLoginClicked\nwait 50\npress GetReward OnGetClicked\nwait 200\n"
            + "press MapInterface OnInviteClicked\nwait 20\nshow\nback\nwait 20\nback\nwait 20\nshow");

        // The "back" after each show closes the window it opened, so the next button press acts on
        // the bare map.
        Assert.Contains("window Map/OptionsWindow", Shown(screen, 1));
        MapInterfaceView view = UnityEngine.Object.FindObjectOfType<MapInterfaceView>();
        Assert.True(view.inviteButton.activeSelf);
        // The build's game-services button (Google Play Games on Android) opens the platform's achievements screen.
        Assert.True(view.gameServices.Single(s => s.platform == "GooglePlay").button.activeSelf);
        Assert.Contains("Social.ShowAchievementsUI", GameBoot.Log);
        Assert.Contains("window Facebook/InviteFriends: nameText \"Dee Invitable\"", Shown(screen, 2));
        Assert.Contains("window Map/ExitGame", Shown(screen, 3));
    }

    [Fact]
    public void MarkersShowStarsStenchAndBubblesAndOpenTheEntryWindow()
    {
        string folder = Prepared((player, save) =>
        {
            player["MaxLevelNumber"] = 3;
            JObject levels = (JObject)save.SelectToken("$..LevelsInfoStorage.Levels");
            levels["1"] = Level(3);
            levels["2"] = Level(1);
        });
        string screen = HostSession.Play(folder, "wait 100\ntap 1\nwait 20\nshow");

        // Level 1 was saved with 3 stars and level 2 with 1, so their markers show the Map_Star3
        // and Map_Star1 sprites.
        Assert.Equal(new[] { "Map_Star3", "Map_Star1" }, new[] { 1, 2 }.Select(n => Marker(n).stars.CurrentSprite.name));
        Assert.True(Marker(3).IsStenchActive && Marker(3).stenchPos.gameObject.activeSelf && Marker(3).stenchPos.childCount == 1);
        Assert.True(Marker(5).bubbles.activeSelf && !Marker(4).bubbles.activeSelf);
        Assert.Contains("window Game/LevelEntryWindow: title \"Level 1\"", Shown(screen, 1));
    }

    [Fact]
    public void OwnedBoosterIsPickedOnEntryAndFiresAsTheLevelStarts()
    {
        string folder = Prepared((player, save) =>
        {
            // With MaxLevelNumber 2 the player can enter level 2, and the one owned booster is the
            // one picked on the entry window.
            player["MaxLevelNumber"] = 2;
            player["bonuses"]["AdditionalStepsOnStart"] = 1;
        });
        string screen = HostSession.Play(folder, "wait 100\ntap 2\nwait 20\npress LevelEntryWindow OnPlayClicked\nwait 300\n"
            + "press BonusUnlockedPopup OnBackgroundClick\nwait 20\npress NewElementBomb OnOKClicked\nwait 200\nshow");

        Assert.Contains("Sink AdditionalStepsOnStart 1 UseBonus:BeforeLevel2", GameBoot.Log);
        Assert.Equal(0, Player.GetBonusCount(BonusType.AdditionalStepsOnStart));
        // Level 2 starts with 5 shots; the booster's extra 5 give the 10 seen here, and its count
        // drops from 1 to 0.
        Assert.Contains("level: score 0, stars 0, shots 10;", Shown(screen, 1));
    }

    [Fact]
    public void BlockedLevelIsUnlockedForCrystals()
    {
        string folder = Prepared((player, save) => player["MaxLevelNumber"] = 6);
        string screen = HostSession.Play(folder, "wait 100\ntap 6\nwait 20\nshow\npress UnlockLevelsWindow OnUnlockClicked\nwait 100\ntap 6\nwait 20\nshow");

        // The unlock costs 30 crystals, so 100 falls to 70 and the level's lock timer is saved as
        // Cleared.
        Assert.Contains("window Map/UnlockLevelsWindow: timerText \"01:00\", unlockButtonText \"Unlock for 30\"", Shown(screen, 1));
        Assert.Equal(70, Player.Crystals);
        Assert.Equal(LevelInfo.ChestState.Cleared, PlayerController.Instance.GetLevelInfoRaw(6).curLockTimerState);
        Assert.Contains("window Game/LevelEntryWindow: title \"Level 6\"", Shown(screen, 2));
    }

    [Fact]
    public void TreasureChestGivesCrystalsOnce()
    {
        string folder = Prepared((player, save) => player["MaxLevelNumber"] = 5);
        string screen = HostSession.Play(folder, "wait 100\ntap 5\nwait 20\nshow\npress TreasureChestWindow OnChestClicked closedChests1\nwait 100\n"
            + "press TreasureChestWindow OnGetClicked\nwait 250\npress LevelEntryWindow OnCloseClicked\nwait 50\ntap 5\nwait 20\nshow");

        Assert.Contains("window Map/TreasureChestWindow", Shown(screen, 1));
        // The chest's crystals vary, so only the gain over the starting 100 is bounded, between 30
        // and 120.
        Assert.InRange(Player.Crystals - 100, 30, 120);
        // Cleared state means a second tap on the marker opens the entry window, not the chest.
        Assert.Equal(LevelInfo.ChestState.Cleared, PlayerController.Instance.GetLevelInfoRaw(5).curChestState);
        Assert.Contains("window Game/LevelEntryWindow: title \"Level 5\"", Shown(screen, 2));
    }

    [Fact]
    public void DailyBonusOnANewDayContinuesTheStreak()
    {
        string folder = Prepared((player, save) =>
        {
            // Moving the last start back exactly one day in milliseconds makes this start the next
            // day, so the streak of 2 continues to 3.
            player["PreviousStartupTime"] = (long)player["PreviousStartupTime"] - 24L * 3600 * 1000;
            player["ContinueusStartupSequence"] = 2;
        });
        string screen = HostSession.Play(folder, "wait 100\nshow\npress DailyBonusWindow OnGetClicked\nwait 250");

        Assert.Contains("window DailyBonus/DailyBonusWindow", Shown(screen, 1));
        Assert.Equal(3, Player.ContinueusStartupSequence);
        // The day's reward takes the starting 100 crystals to 110.
        Assert.Equal(110, Player.Crystals);
    }

    [Fact]
    public void LivesAreBoughtForCrystalsAndTheBankOpensWhenShort()
    {
        string folder = Prepared((player, save) =>
        {
            player["livesCount"] = 2;
            player["currency"]["currency"] = 25;
        });
        // With 25 crystals the purchase cannot be paid, so the crystal shop opens instead; the
        // quit writes the save before it is edited below.
        string screen = HostSession.Play(folder, "wait 100\npress CountersPanel OnAddLifes\nwait 20\npress BuyLifeWindow OnBuyClick\nwait 50\nshow\nquit");
        Assert.Contains("window CrystalShop/CrystalShopWindow", Shown(screen, 1));

        JObject save = JObject.Parse(File.ReadAllText(GameBoot.SavePath));
        // Only after the first session has quit is the balance raised to 100, so the second
        // session loads it.
        save.SelectToken("root.Nodes.Player.Nodes.PlayerInfo.currency")["currency"] = 100;
        File.WriteAllText(GameBoot.SavePath, save.ToString());
        HostSession.Play(folder, "wait 100\npress CountersPanel OnAddLifes\nwait 20\npress BuyLifeWindow OnBuyClick\nwait 50");
        Assert.Equal(5, Player.LivesCount);
        // Lives go from 2 to 5 for 27 crystals, leaving 73 of the 100.
        Assert.Equal(73, Player.Crystals);
    }

    [Fact]
    public void BankShowsPricesRefusesAnUnpaidPurchaseAndCreditsACompletedOne()
    {
        string screen = HostSession.Play("screen 768 1024\nwait 100\npress CountersPanel OnAddCrystals\nwait 50\n"
            + "press CrystalShopWindow OnBuyButton items1\nwait 20\nshow");

        Assert.Contains("[UnityIAP] purchase crystals_120: declined", GameBoot.Log);
        Assert.Contains("Purchase:crystals_120:Failed:PaymentDeclined", GameBoot.Log);
        Assert.Contains("countLabel \"120\", costLabel \"$ 1.99\"", Shown(screen, 1));
        Assert.Equal(100, Player.Crystals);

        CompleteTransaction("crystals_120");
        // The completed transaction credits crystals_120's 120 to the 100 held, giving 220;
        // RunUntil waits frames until that happens.
        Assert.True(GameBoot.RunUntil(() => Player.Crystals == 220));
        // Running 200 more frames with a condition that never holds checks the purchase is
        // credited only once and the shop window closes.
        GameBoot.RunUntil(() => false, 200);
        Assert.Equal(220, Player.Crystals);
        Assert.Equal(0, GameBoot.Windows("CrystalShop/CrystalShopWindow"));
        // A completed purchase turns off the automatic video on leaving a level, which the
        // declined one in the next test leaves on.
        Assert.False(Player.IsLevelExitAutoAdsEnabled);
    }

    [Fact]
    public void StoreLoadsTheProductsAndReportsTheDeclinedPurchaseAsFailed()
    {
        HostSession.Play("screen 768 1024\nwait 100\npress CountersPanel OnAddCrystals\nwait 50\npress CrystalShopWindow OnBuyButton items3\nwait 20");

        ProductsManager store = InstancesManager.ProductsManager;
        // Every one of the four crystal SKUs must have store info loaded before the shop can show
        // its prices.
        Assert.True(store.ProductsLoaded && new[] { "crystals_50", "crystals_120", "crystals_300", "crystals_800" }.All(sku => store.GetProduct(sku).info != null));
        Assert.Contains("OnPurchaseFailed: crystals_800", GameBoot.Log);
        Assert.DoesNotContain(store.TransactionsHistory.Transactions, t => t.Status == ProductsManager.StatusCompleted);
        Assert.True(Player.IsLevelExitAutoAdsEnabled);
    }

    [Fact]
    public void SpecialOfferAndMorePacksArePricedRefusedAndACompletedPackApplied()
    {
        string screen = HostSession.Play("screen 768 1024\nwait 100\npress MapInterface OnSpecialOffersClicked\nwait 50\nshow\n"
            + "press SpecialOfferWindow OnClick BuyButton\nwait 20\npress SpecialOfferWindow OnPacksClicked\nwait 30\nshow\n"
            + "press PacksView OnClick BuyButton#1\nwait 20");

        Assert.Contains("window CrystalShop/SpecialOfferWindow: Title \"Starter pack\", Price \"$ 2.99\"", Shown(screen, 1));
        Assert.Contains("window Shop/PacksView: Title \"Starter pack\", Price \"$ 2.99\", Title \"Booster pack\", Price \"$ 3.99\", "
            + "Title \"Mega pack\", Price \"$ 7.99\"", Shown(screen, 2));
        ProductsManager store = InstancesManager.ProductsManager;
        Assert.Contains(store.TransactionsHistory.Transactions,
            t => t.PaymentID == "-287346" && t.Status == ProductsManager.StatusInitiated && t.SKU == "pack_starter");
        // Splitting the log on the text and subtracting one counts its occurrences, so each pack's
        // decline is logged exactly once.
        Assert.Equal(1, GameBoot.Log.Split("Purchase:pack_starter:Failed:PaymentDeclined").Length - 1);
        Assert.Equal(1, GameBoot.Log.Split("Purchase:pack_booster:Failed:PaymentDeclined").Length - 1);
        // Product Data for a crystal SKU is the shop's item model.
        Assert.IsType<CrystalShopModel.Item>(store.GetProduct("crystals_50").Data);
        Assert.Equal(100, Player.Crystals);
        Assert.Equal(0, Player.GetBonusCount(BonusType.Laser));

        CompleteTransaction("pack_booster");
        // The booster pack grants 3 lasers, 3 magic balls and infinite lives once its transaction
        // completes.
        Assert.True(GameBoot.RunUntil(() => Player.GetBonusCount(BonusType.Laser) == 3 && Player.GetBonusCount(BonusType.MagicBall) == 3));
        Assert.True(Player.IsInfiniteLives);
    }

    [Fact]
    public void BoosterShopGivesOneForAVideoAndSellsForCrystals()
    {
        string folder = Prepared((player, save) => player["MaxLevelNumber"] = 3);
        // Executing the bomb booster with none in stock opens the booster shop, where one comes
        // for a video and one for crystals.
        HostSession.Play(folder, "wait 100\ntap 3\nwait 20\npress LevelEntryWindow OnPlayClicked\nwait 400\npress BonusBomb Execute\nwait 30\n"
            + "press BonusShopWindow OnGetFreeClick freeItem\nwait 30\npress BonusShopWindow OnBuyClick items0\nwait 60");

        Assert.Contains("[Ads] rewarded video \"Boostexchange\": watched", GameBoot.Log);
        Assert.Contains("Source Bonus 1 Ads:BonusShopView", GameBoot.Log);
        Assert.Contains("Sink Crystal 10 BuyBonus:Bomb", GameBoot.Log);
        // The bought bomb costs 10 crystals, taking 100 to 90.
        Assert.Equal(90, Player.Crystals);
    }

    [Fact]
    public void FreeCrystalsForAVideoAndOnceForAVisit()
    {
        HostSession.Play("screen 768 1024\nwait 100\npress CountersPanel OnAddCrystals\nwait 50\npress CrystalShopWindow OnGetFreeClicked freeItem\nwait 50\n"
            + "press FreeCrystalsWindow OnButtonClick Template(Clone)#0\nwait 250\npress CountersPanel OnAddCrystals\nwait 50\n"
            + "press CrystalShopWindow OnGetFreeClicked freeItem\nwait 50\npress FreeCrystalsWindow OnButtonClick Template(Clone)#1\nwait 250");

        Assert.Contains("[Ads] rewarded video \"Shopmenu\": watched", GameBoot.Log);
        Assert.Contains("Application.OpenURL: https://community.mp.studio.example/", GameBoot.Log);
        // The video and the one-time visit together bring 13 crystals to the starting 100.
        Assert.Equal(113, Player.Crystals);
        // After the visit item's single use, only the video item stays enabled.
        Assert.Equal(new[] { "video1" }, GameController.Instance.FreeCrystalsSettings.GetEnabledItems().Select(i => i.ID));
    }
}
