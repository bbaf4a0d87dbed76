/*
 * Drives the game headlessly through GameBoot and HostSession to check level-change events,
 * tutorial stage order across restarts, and two shop windows. StartFromFirstScene registers scene
 * builders, clears the shared sceneLog, starts a new process, lets the caller subscribe to
 * LevelsManager events, then loads Start and runs until the first level has loaded. Tests then
 * compare sceneLog, window text, save contents and player state against expected values.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Windows opened by their starters, scene changes under the loading view, and the tutorial's stages run in the
/// start's scenes in their order.
/// </summary>
public class WindowsAndScenesTests
{
    /// <summary>
    /// Static and shared by every test; the scene builders and event handlers write to it, so it is
    /// cleared before each phase that is checked.
    /// </summary>
    private static readonly List<string> sceneLog = new List<string>();

    /// <summary>
    /// Registers the first scene (GameStartUp, as the start does) and stand-in map and game scenes that only note
    /// that they were built.
    /// </summary>
    private static void StartFromFirstScene(string folder, System.Action subscribe = null)
    {
        // Only Start builds real game code; the Map and Game builders just log, so the log shows
        // when each scene was built.
        SceneManager.RegisterSceneBuilder("Start", () => new GameObject("GameStartUp").AddComponent<GameStartUp>());
        SceneManager.RegisterSceneBuilder("Map", () => sceneLog.Add("built Map"));
        SceneManager.RegisterSceneBuilder("Game", () => sceneLog.Add("built Game"));
        // Cleared after registering so entries left by an earlier test do not reach this one's
        // assertions.
        sceneLog.Clear();
        GameBoot.NewProcess(folder);
        // Runs after NewProcess and before LoadScene so the handlers are attached in time to see
        // the first load's events.
        if (subscribe != null)
            subscribe();
        SceneManager.LoadScene("Start");
        // RunUntil returns false if the condition never holds, which fails the assert.
        Assert.True(GameBoot.RunUntil(() => InstancesManager.LevelsManager != null && !LevelsManager.isLevelLoading));
    }

    private static string CurrentStage
    {
        // Null when no tutorial stage is current.
        get { return TutorialController.CurrentTarget == null ? null : TutorialController.CurrentTarget.Name; }
    }

    [Fact]
    public void SceneChangeRaisesTheLevelEventsInOrder()
    {
        // Negative means no preload block is pending.
        float blockUntil = -1f;
        StartFromFirstScene(GameBoot.NewFolder(), () =>
        {
            LevelsManager.OnLevelStartEnding += () => sceneLog.Add("start ending");
            LevelsManager.OnLevelEnding += () => sceneLog.Add("ending");
            // The first call sets a deadline 0.5 s ahead and logs "preload"; later calls return
            // the seconds left. Example: a first call at time 2.0 sets 2.5 and returns 0.5, a call
            // at 2.3 returns 0.2, and one at 2.6 returns 0.
            LevelsManager.OnPreloadLevelBlocking += () =>
            {
                if (blockUntil < 0f)
                {
                    blockUntil = Time.time + 0.5f;
                    sceneLog.Add("preload");
                }
                return Mathf.Max(0f, blockUntil - Time.time);
            };
            LevelsManager.OnLevelLoaded += level =>
                sceneLog.Add("loaded " + level.GetName() + (Time.time >= blockUntil ? string.Empty : " early"));
            LevelsManager.OnLevelLoadedAndFadeWasHidden += () =>
            {
                sceneLog.Add("fade hidden");
                // Reset so the next scene change blocks again and logs "preload" once more.
                blockUntil = -1f;
            };
        });
        Assert.Equal(new[] { "preload", "built Map", "loaded Map", "fade hidden" }, sceneLog);
        Assert.Equal("Map", InstancesManager.LevelsManager.CurLevel.GetName());

        sceneLog.Clear();
        ViewController box = MessageBox.ShowMessageBox("leaves with the map");
        // The second way is asked for while the first load runs; the single set of events in the
        // log and the Game scene show that it is not taken.
        InstancesManager.LevelsManager.GoByWay(LevelEntryView.WayToGame);
        InstancesManager.LevelsManager.GoByWay("ToEditor");
        Assert.True(LevelsManager.isLevelLoading);
        Assert.True(GameBoot.RunUntil(() => !LevelsManager.isLevelLoading));

        Assert.Equal(new[] { "start ending", "ending", "preload", "built Game", "loaded Game", "fade hidden" }, sceneLog);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        // Unity's equality makes a destroyed object equal null, so this checks that the box closed
        // with the scene change.
        Assert.True(box == null);
        GameBoot.AssertNoExceptions();
    }

    [Fact]
    public void TutorialStagesRunInTheirOrderAndResumeAfterRestart()
    {
        // The start's own scenes, one session a run: the welcome on level 1's marker, aiming on the gun, swapping on
        // the rabbit, the first booster on the HUD's chameleon.
        const string IntoLevel1 = "wait 100\ntap 1\nwait 20\npress LevelEntryWindow OnPlayClicked\nwait 300\n";
        string folder = GameBoot.NewFolder();
        // Each Play is a separate session on the same folder, so progress carries over through the
        // save; "show" writes the screen to the returned text.
        string screen = HostSession.Play(folder, "wait 100\nshow\n");
        Assert.Equal("Welcome", CurrentStage);
        Assert.Contains("window Common/MessageBox: messageLabel \"Welcome to Magic Petals!\"", screen);

        HostSession.Play(folder, "wait 100\ntap 1\nwait 20\ntap 1\nwait 20\npress LevelEntryWindow OnPlayClicked\nwait 300\n");
        Assert.True(TutorialController.FindByName("Welcome").Complete);
        Assert.Equal("Aim", CurrentStage);

        // A restart goes on with the first stage not done.
        screen = HostSession.Play(folder, "wait 100\nshow\n" + IntoLevel1.Substring(9) + "show\npress BonusUnlockedPopup OnBackgroundClick\nwait 100\ntouch 0 600\nwait 30\ntouch 0 0\nwait 25\n");
        // Split on "> show" puts the text after the first show in [1] and after the second in [2].
        Assert.DoesNotContain("Tutorial/TutorialArrow", screen.Split("> show")[1]);
        Assert.Contains("window Common/MessageBox: messageLabel \"Touch the screen to aim and let go to shoot.\"", screen.Split("> show")[2]);
        Assert.True(TutorialController.FindByName("Aim").Complete);
        Assert.Null(TutorialController.CurrentTarget);
        screen = HostSession.Play(folder, IntoLevel1 + "show\n");
        Assert.Equal("Swap", CurrentStage);
        Assert.Contains("window Common/MessageBox: messageLabel \"Tap the rabbit to swap the two flowers.\"", screen);

        // A stage whose following stages are all done counts as done on the map.
        JObject save = JObject.Parse(File.ReadAllText(GameBoot.SavePath));
        // The token path shows that Swap's record sits under Welcome's node in the save.
        save.SelectToken("root.Nodes.Tutorials.Nodes.Welcome.Nodes.Swap")["Complete"] = true;
        save.SelectToken("root.Nodes.Tutorials.Nodes.Welcome")["Complete"] = false;
        File.WriteAllText(GameBoot.SavePath, save.ToString());

        // The first booster bought during its stage is free; the stage then ends and the next one costs.
        screen = HostSession.Play(folder, IntoLevel1 + "show\npress BonusHameleon Execute\nwait 30\npress BonusShopWindow OnBuyClick items0\nwait 30\n"
            + "show\nwait 30\npress BonusHameleon Execute\nwait 30\npress BonusHameleon Execute\nwait 30\npress BonusShopWindow OnBuyClick items0\nwait 30\n");
        Assert.True(TutorialController.FindByName("Welcome").Complete);
        Assert.Contains("window Common/MessageBox: messageLabel \"Your first booster is free. Try it!\"", screen);
        Assert.False(TutorialController.IsTutorialActive());
        // Two bought (one used between), one paid: 8 crystals.
        Assert.Equal(2, GameBoot.Log.Split("Source Bonus 1 BuyBonus:BonusShopView").Length - 1);
        Assert.Equal(1, GameBoot.Player.GetBonusCount(BonusType.Hameleon));
        Assert.Equal(92, GameBoot.Player.Crystals);
        GameBoot.AssertNoExceptions();
    }

    [Fact]
    public void BuyLifeWindowPricesTheMissingLivesAndChecksTheBalance()
    {
        GameBoot.Start();
        GameBoot.Player.LivesCount = 2;
        BuyLifeView view = GameBoot.Open<BuyLifeView>(new BuyLifeStarter());
        Assert.Equal(BonusType.Life, view.model.type);
        // Two lives held means three are missing: x3, priced 27 in all.
        Assert.Equal("x3", view.multiplier.text);
        Assert.Equal("27", view.itemCost.text);
        Assert.Matches("^(29|30):[0-5][0-9]$", view.timer.text);

        // 26 is one short of 27, so the purchase is refused and the crystal shop opens instead.
        GameBoot.Player.Crystals = 26;
        view.OnBuyClick();
        Assert.Equal(2, GameBoot.Player.LivesCount);
        Assert.Equal(26, GameBoot.Player.Crystals);
        Assert.Equal(1, GameBoot.Windows("CrystalShop/CrystalShopWindow"));

        GameBoot.Player.Crystals = 30;
        view.OnBuyClick();
        // 2 + 3 = 5 lives, and 30 − 27 leaves 3 crystals.
        Assert.Equal(5, GameBoot.Player.LivesCount);
        Assert.Equal(3, GameBoot.Player.Crystals);
        // No life timer once the lives are full.
        Assert.Null(PlayerController.Instance.GetLifeTimer());
        Assert.True(GameBoot.RunUntil(() => view == null));
        GameBoot.AssertNoExceptions();
    }

    [Fact]
    public void BoosterShopSellsPacksForCrystalsAndOneFreeBoosterPerLevelForAnAd()
    {
        GameBoot.Start();
        GameBoot.Player.CurrentLevelNumber = 3;
        BonusShopView shop = GameBoot.Open<BonusShopView>(new BonusShopStarter(BonusType.Bomb, false));
        Assert.True(shop.freeItem.gameObject.activeSelf);
        // At level 3 the free ad item shows first and pack 0 is hidden.
        Assert.False(shop.items[0].gameObject.activeSelf);
        shop.OnGetFreeClick();
        Assert.Equal(1, GameBoot.Player.GetBonusCount(BonusType.Bomb));
        Assert.False(shop.freeItem.gameObject.activeSelf);

        // Pack 1 adds three bombs to the free one, 1 + 3 = 4.
        shop.OnBuyClick(shop.model.itemPacks[1]);
        Assert.Equal(4, GameBoot.Player.GetBonusCount(BonusType.Bomb));
        Assert.Equal("[b7e5ad]Bomb [ffffff]x4", shop.itemName.text);
        Assert.Equal(73, GameBoot.Player.Crystals);
        // The shop closes by itself after a purchase, within 200 steps.
        Assert.True(GameBoot.RunUntil(() => shop == null, 200));

        GameBoot.Restart();
        GameBoot.Player.CurrentLevelNumber = 3;
        shop = GameBoot.Open<BonusShopView>(new BonusShopStarter(BonusType.Bomb, false));
        // After the restart the free item was already used at this level, so pack 0 shows.
        Assert.True(shop.items[0].gameObject.activeSelf);
        GameBoot.Player.Crystals = 39;
        // 39 crystals are too few for pack 2: bombs and crystals stay unchanged and the crystal
        // shop opens.
        shop.OnBuyClick(shop.model.itemPacks[2]);
        Assert.Equal(4, GameBoot.Player.GetBonusCount(BonusType.Bomb));
        Assert.Equal(39, GameBoot.Player.Crystals);
        Assert.Equal(1, GameBoot.Windows("CrystalShop/CrystalShopWindow"));
        GameBoot.AssertNoExceptions();
    }
}
