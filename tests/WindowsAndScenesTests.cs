using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Windows opened by their starters (J13, J17), scene changes under the loading view, and the tutorial's stages
/// run on the map in their order (J31).
/// </summary>
public class WindowsAndScenesTests
{
    private static readonly List<string> sceneLog = new List<string>();

    /// <summary>
    /// Registers the first scene (GameStartUp, as the start does) and stand-in map and game scenes that only note
    /// that they were built; the map holds the tutorial's executer and a target per stage.
    /// </summary>
    private static void StartFromFirstScene(string folder, System.Action subscribe = null)
    {
        SceneManager.RegisterSceneBuilder("Start", () => new GameObject("GameStartUp").AddComponent<GameStartUp>());
        SceneManager.RegisterSceneBuilder("Map", () =>
        {
            sceneLog.Add("built Map");
            new GameObject("Tutorial").AddComponent<TutorialControllerExecuter>();
            foreach (string stage in new[] { "Welcome", "Aim", "Swap", "FirstBonusBuy" })
            {
                // Set up inactive, as a scene's object has its fields before Awake.
                GameObject target = new GameObject(stage);
                target.SetActive(false);
                TutorialTarget component = stage == "FirstBonusBuy" ? target.AddComponent<FirstBonusBuyTarget>() : target.AddComponent<TutorialTarget>();
                component.Name = stage;
                target.SetActive(true);
            }
        });
        SceneManager.RegisterSceneBuilder("Game", () => sceneLog.Add("built Game"));
        sceneLog.Clear();
        GameBoot.NewProcess(folder);
        if (subscribe != null)
            subscribe();
        SceneManager.LoadScene("Start");
        Assert.True(GameBoot.RunUntil(() => InstancesManager.LevelsManager != null && !LevelsManager.isLevelLoading));
    }

    private static string CurrentStage
    {
        get { return TutorialController.CurrentTarget == null ? null : TutorialController.CurrentTarget.Name; }
    }

    [Fact]
    public void SceneChangeRaisesTheLevelEventsInOrder()
    {
        float blockUntil = -1f;
        StartFromFirstScene(GameBoot.NewFolder(), () =>
        {
            LevelsManager.OnLevelStartEnding += () => sceneLog.Add("start ending");
            LevelsManager.OnLevelEnding += () => sceneLog.Add("ending");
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
                blockUntil = -1f;
            };
        });
        Assert.Equal(new[] { "preload", "built Map", "loaded Map", "fade hidden" }, sceneLog);
        Assert.Equal("Map", InstancesManager.LevelsManager.CurLevel.GetName());

        sceneLog.Clear();
        ViewController box = MessageBox.ShowMessageBox("leaves with the map");
        InstancesManager.LevelsManager.GoByWay(LevelEntryView.WayToGame);
        InstancesManager.LevelsManager.GoByWay("ToEditor");
        Assert.True(LevelsManager.isLevelLoading);
        Assert.True(GameBoot.RunUntil(() => !LevelsManager.isLevelLoading));

        Assert.Equal(new[] { "start ending", "ending", "preload", "built Game", "loaded Game", "fade hidden" }, sceneLog);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.True(box == null);
        GameBoot.AssertNoExceptions();
    }

    [Fact]
    public void TutorialStagesRunInTheirOrderAndResumeAfterRestart()
    {
        string folder = GameBoot.NewFolder();
        StartFromFirstScene(folder);
        Assert.Equal("Welcome", CurrentStage);
        ViewController message = InstancesManager.WindowsManager.GetWindow("Common/MessageBox", 0);
        Assert.Equal("Welcome to Magic Petals!", ((MessageBoxViewController)message).messageLabel.text);

        TutorialTarget welcome = TutorialController.CurrentTarget;
        welcome.Finish();
        Assert.True(TutorialController.FindByName("Welcome").Complete);
        welcome.LaunchNext();
        Assert.Equal("Aim", CurrentStage);
        TutorialController.CurrentTarget.Finish();
        welcome.LaunchNext();
        Assert.Equal("Swap", CurrentStage);
        Assert.True(GameBoot.RunUntil(() => GameBoot.Windows("Common/MessageBox") == 1, 200));

        // A restart goes on with the first stage not done.
        GameBoot.Quit();
        StartFromFirstScene(folder);
        Assert.Equal("Swap", CurrentStage);
        Assert.Null(GameObject.Find("Welcome").GetComponent<TutorialTarget>());

        // A stage whose following stages are all done counts as done on the map.
        TutorialController.MakeComplete(TutorialController.FindByName("Swap"));
        TutorialController.MakeUnComplete(TutorialController.FindByName("Welcome"));
        GameBoot.Quit();
        StartFromFirstScene(folder);
        Assert.True(TutorialController.FindByName("Welcome").Complete);
        Assert.Equal("FirstBonusBuy", CurrentStage);

        // The first booster bought during its stage is free; the stage then ends and the next one costs.
        BonusShopView shop = GameBoot.Open<BonusShopView>(new BonusShopStarter(BonusType.Bomb, false));
        shop.OnBuyClick(null);
        Assert.Equal(1, GameBoot.Player.GetBonusCount(BonusType.Bomb));
        Assert.Equal(100, GameBoot.Player.Crystals);
        Assert.Null(TutorialController.CurrentTarget);
        Assert.False(TutorialController.IsTutorialActive());
        Assert.True(PlayerController.BuyBonus(shop, shop.model));
        Assert.Equal(90, GameBoot.Player.Crystals);
        GameBoot.AssertNoExceptions();
    }

    [Fact]
    public void BuyLifeWindowPricesTheMissingLivesAndChecksTheBalance()
    {
        GameBoot.Start();
        GameBoot.Player.LivesCount = 2;
        BuyLifeView view = GameBoot.Open<BuyLifeView>(new BuyLifeStarter());
        Assert.Equal(BonusType.Life, view.model.type);
        Assert.Equal("x3", view.multiplier.text);
        Assert.Equal("27", view.itemCost.text);
        Assert.Matches("^(29|30):[0-5][0-9]$", view.timer.text);

        GameBoot.Player.Crystals = 26;
        view.OnBuyClick();
        Assert.Equal(2, GameBoot.Player.LivesCount);
        Assert.Equal(26, GameBoot.Player.Crystals);
        Assert.Equal(1, GameBoot.Windows("CrystalShop/CrystalShopWindow"));

        GameBoot.Player.Crystals = 30;
        view.OnBuyClick();
        Assert.Equal(5, GameBoot.Player.LivesCount);
        Assert.Equal(3, GameBoot.Player.Crystals);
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
        Assert.False(shop.items[0].gameObject.activeSelf);
        shop.OnGetFreeClick();
        Assert.Equal(1, GameBoot.Player.GetBonusCount(BonusType.Bomb));
        Assert.False(shop.freeItem.gameObject.activeSelf);

        shop.OnBuyClick(shop.model.itemPacks[1]);
        Assert.Equal(4, GameBoot.Player.GetBonusCount(BonusType.Bomb));
        Assert.Equal("[b7e5ad]Bomb [ffffff]x4", shop.itemName.text);
        Assert.Equal(73, GameBoot.Player.Crystals);
        Assert.True(GameBoot.RunUntil(() => shop == null, 200));

        GameBoot.Restart();
        GameBoot.Player.CurrentLevelNumber = 3;
        shop = GameBoot.Open<BonusShopView>(new BonusShopStarter(BonusType.Bomb, false));
        Assert.True(shop.items[0].gameObject.activeSelf);
        GameBoot.Player.Crystals = 39;
        shop.OnBuyClick(shop.model.itemPacks[2]);
        Assert.Equal(4, GameBoot.Player.GetBonusCount(BonusType.Bomb));
        Assert.Equal(39, GameBoot.Player.Crystals);
        Assert.Equal(1, GameBoot.Windows("CrystalShop/CrystalShopWindow"));
        GameBoot.AssertNoExceptions();
    }
}
