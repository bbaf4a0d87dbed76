using System;
using CoreEngine;
using UnityEngine;

/// <summary>
/// The framework's entry and service locator. Boot() (called by GameStartUp, the first scene's
/// object) takes the game's settings from GameEntry.CreateGameSettings(), creates the managers on
/// one object kept across scenes and initialises them in order: web storage, social (a user already
/// signed in is loaded, so the player's save syncs under their ID), players (which loads the current
/// player's game state), products (registering the store products; a completed transaction is
/// applied to the player), push, ads and the rest.
/// Raises OnUpdate every frame and OnPause / OnQuit from the application.
/// </summary>
public class InstancesManager : MonoBehaviour
{
    public static Action OnUpdate;
    public static Action<bool> OnPause;
    public static Action OnQuit;

    public static Settings Settings { get; private set; }
    public static PlayersManager PlayersManager { get; private set; }
    public static ProductsManager ProductsManager { get; private set; }
    public static PushManager PushManager { get; private set; }
    public static WindowsManager WindowsManager { get; private set; }
    public static LevelsManager LevelsManager { get; private set; }
    public static InputManager InputManager { get; private set; }
    public static AudioManager AudioManager { get; private set; }
    public static BatteryManager BatteryManager { get; private set; }
    public static SceneLayersManager SceneLayersManager { get; private set; }
    public static LocalizationManager LocalizationManager { get; private set; }
    public static SocialManager SocialManager { get; private set; }
    public static AdsManager AdsManager { get; private set; }
    public static AchievementsManager AchievementsManager { get; private set; }

    /// <summary>
    /// When false, quitting does not save the current player.
    /// </summary>
    public static bool ShouldSave = true;

    private static InstancesManager instance;
    private bool quitting;

    /// <summary>
    /// Prefix of analytics event names: "FirstSession:" during the player's first session.
    /// </summary>
    public static string FirstSessionAnalyticsPrefix
    {
        get
        {
            bool first = CurrentGameState.Instance != null && PlayerController.Instance.PlayerInfo.FirstSession;
            return first ? "FirstSession:" : string.Empty;
        }
    }

    /// <summary>
    /// Starts the framework once; later calls return the running instance.
    /// </summary>
    public static InstancesManager Boot()
    {
        if (instance != null)
            return instance;
        Settings = GameEntry.CreateGameSettings();
        var go = new GameObject("InstancesManager");
        DontDestroyOnLoad(go);
        instance = go.AddComponent<InstancesManager>();
        instance.CreateManagers();
        return instance;
    }

    private void CreateManagers()
    {
        LocalizationManager = new LocalizationManager();
        SceneLayersManager = new SceneLayersManager();
        WindowsManager = gameObject.AddComponent<WindowsManager>();
        InputManager = gameObject.AddComponent<InputManager>();
        BatteryManager = new BatteryManager();
        AudioManager = gameObject.AddComponent<AudioManager>();
        gameObject.AddComponent<WebDataProcessor>().Init();
        gameObject.AddComponent<WebDataProcessor>().InitShared();
        SocialManager = gameObject.AddComponent<SocialManager>();
        SocialManager.Init();
        PlayersManager = new PlayersManager();
        InitManager(PlayersManager);
        LoadCurrentPlayer();
        ProductsManager = gameObject.AddComponent<MobileProductsManager>();
        RegisterProducts();
        InitManager(ProductsManager);
        ProductsManager.OnTransactionComplete += ApplyCompletedTransaction;
        PushManager = gameObject.AddComponent<PushManager>();
        InitManager(PushManager);
        AdsManager = new AdsManager();
        AchievementsManager = new AchievementsManager();
        LevelsManager = gameObject.AddComponent<LevelsManager>();
    }

    /// <summary>
    /// Loads the current player's game state, making the first player on a first start.
    /// </summary>
    private static void LoadCurrentPlayer()
    {
        PlayersManager.PlayersData players = PlayersManager.Players;
        if (players.CurrentPlayer == null)
        {
            players.CurrentPlayer = players.GetPlayersCount() > 0 ? players.Players[0] : players.AddPlayer("Player");
            PlayersManager.Save();
        }
        players.CurrentPlayer.Load();
    }

    /// <summary>
    /// Tells the products manager the game's store products: the bank's crystal packs and the
    /// web packs' products (bank items of negative amount, holding no data until a pack is bought),
    /// and the paid level unlocks.
    /// </summary>
    private static void RegisterProducts()
    {
        ProductsManager.InitStore();
        foreach (CrystalShopModel.Item item in GameController.Instance.BankProducts.items)
            ProductsManager.AddProduct(new MagicPetalsProductIdentity(item.sku, item.ID, item));
        foreach (GameLevelModel level in GameController.Instance.Storyline)
        {
            LevelBlockerModel blocker = level.BlockerModel;
            if (blocker != null && blocker.IsRealMoneyUnlock)
                ProductsManager.AddProduct(new ProductsManager.ProductIdentity(blocker.UnlockProductSKU, blocker.UnlockProductSKU, true, level));
        }
    }

    /// <summary>
    /// A transaction the store completed (raised after its receipt passed the check) gives the player the product.
    /// </summary>
    private static void ApplyCompletedTransaction(string status, string pid, ProductsManager.ProductIdentity product)
    {
        if (status == ProductsManager.StatusCompleted)
            PlayerController.Instance.ApplyProduct(product);
    }

    private static void InitManager(ICoreManager manager)
    {
        if (!manager.Init())
            Debug.LogError("InstancesManager: " + manager.GetType().Name + " did not start");
    }

    void Update()
    {
        if (OnUpdate != null)
            OnUpdate();
    }

    void OnApplicationPause(bool paused)
    {
        if (paused && ShouldSave && PlayersManager != null)
            PlayersManager.ForceSaveCurrentPlayer();
        if (OnPause != null)
            OnPause(paused);
    }

    void OnApplicationQuit()
    {
        if (quitting)
            return;
        quitting = true;
        if (OnQuit != null)
            OnQuit();
        if (ShouldSave && PlayersManager != null)
            PlayersManager.ForceSaveCurrentPlayer();
    }

    /// <summary>
    /// Leaves the game: the application quits (OnQuit, then the save unless ShouldSave is off).
    /// </summary>
    public static void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Frees loaded assets no longer used.
    /// </summary>
    public static void UnloadResources()
    {
        GC.Collect();
    }
}
