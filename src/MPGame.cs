/*
 * Runs one play session of a level: it loads a level model onto the main board, builds the list of
 * runtime targets, and turns touches into gun aiming and shots. It also counts shots, score and
 * stars, and decides whether the level ends as completed, failed or out of shots. Touch handlers
 * feed OnDown/OnOver/OnUp, which drive the gun. Scoring enters through StartScoreTransaction and
 * AddFlower/AddScore, and the transaction that brings the count back to zero calls
 * CheckLevelCompleted. Awake and Start set the static inst and subscribe to static events, which
 * OnDestroy removes. LoadLevel must run before targets, shot counts or star thresholds mean
 * anything.
 */
using GameAnalyticsSDK;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class MPGame : MonoBehaviourEx
{
    /// <summary>
    /// Static handle assigned in Awake and cleared in OnDestroy. The static Gun property and other
    /// classes reach the running game through it, so it is null before Awake and after destruction.
    /// </summary>
    public static MPGame inst = null;

    #region Enums
    /// <summary>
    /// Passed through GetFutureScore to the score settings, which pick how a removed flower is
    /// scored.
    /// </summary>
    public enum MatchType
    {
        Match = 0,
        Drop = 1
    }
    #endregion

    #region External links members
    public Camera mCamera;
    public Gun gun;
    public GameObject BonusTimeFX;
    public MainCharacter mainCharacter;
    public BadassGuy badass;
    public GameObject boardBackground;
    public GameObject backgrounds;
    public ScreenshotMaker screenshotMaker;
    public ScreenshotMaker additionalInfoScreenshotMaker;
    public BoxCollider2D topBorder;
    public FlowersColorsTable flowersColors;
    #endregion

    #region Singleton
    /// <summary>
    /// Dereferences inst directly, so reading it while no instance exists throws a
    /// NullReferenceException.
    /// </summary>
    public static Gun Gun {
        get
        {
            return inst.gun;
        }
    }

    /// <summary>
    /// Static handle to the interface window created in Start and disposed in OnDestroy. It stays
    /// null when Start skips setup because a level editor instance exists.
    /// </summary>
    protected static ViewControllerReference<GameInterfaceViewController> gameInterface;
    #endregion

    #region Level targets
    /// <summary>
    /// One goal of the running level. IncTargetCount raises CurrentCount when a matching flower is
    /// removed, and CheckLevelCompleted requires every target's IsCompleted to be true.
    /// </summary>
    public class LevelTarget
    {
        public LevelModel.TargetModelType TargetType;
        public int TargetID = -1;
        public int CurrentCount;
        public int NeededCount = -1;

        public LevelTarget() { }

        public LevelTarget(LevelModel.TargetModelType type, int id, int count)
        {
            TargetType = type;
            TargetID = id;
            NeededCount = count;
        }

        /// <summary>
        /// Copies the ID and needed count from the model and marks the target as a flower target.
        /// </summary>
        public LevelTarget(LevelModel.TargetModel model)
        {
            TargetType = LevelModel.TargetModelType.Flowers;
            TargetID = model.TargetID;
            NeededCount = model.NeededCount;
        }

        public virtual bool IsCompleted
        {
            // Example: NeededCount 10 with CurrentCount 10 is complete. With the default
            // NeededCount of -1, a target counts as complete from the start.
            get { return CurrentCount >= NeededCount; }
        }

        public virtual int CompleteRate
        {
            // Integer percentage clamped to 0..100. For example, 3 of 8 gives 300 / 8 = 37. A
            // NeededCount of 0 gives 0, and a negative NeededCount yields a negative quotient that
            // the clamp turns into 0.
            get { return Mathf.Clamp(NeededCount != 0 ? CurrentCount * 100 / NeededCount : 0, 0, 100); }
        }

        /// <summary>
        /// GetTarget returns the first target in list order for which this is true. For a base or
        /// flower target, only an exact ID match qualifies.
        /// </summary>
        public virtual bool IsFlowerGoal(int id)
        {

            return TargetID == id;
        }
    }

    /// <summary>
    /// Behaves like the base target; the constructors only fix the type to Flowers.
    /// </summary>
    public class LevelFlowerTarget : LevelTarget
    {
        public LevelFlowerTarget()
        { 
            TargetType = LevelModel.TargetModelType.Flowers;
        }
        public LevelFlowerTarget(int id, int count)
        {
            TargetType = LevelModel.TargetModelType.Flowers;
            TargetID = id;
            NeededCount = count;
        }

        public LevelFlowerTarget(LevelModel.TargetModel model)
        {
            TargetType = LevelModel.TargetModelType.Flowers;
            TargetID = model.TargetID;
            NeededCount = model.NeededCount;
        }
    }

    /// <summary>
    /// Score goal built by GetLevelTargets. ShotsCount holds the level's shell count at load time.
    /// </summary>
    public class LevelScoreTarget : LevelTarget
    {
        public int ShotsCount;

        public LevelScoreTarget()
        {
            TargetType = LevelModel.TargetModelType.Score;
        }

        public LevelScoreTarget(int count, int shots)
        {
            TargetType = LevelModel.TargetModelType.Score;
            NeededCount = count;
            ShotsCount = shots;
        }

        /// <summary>
        /// Matches every id, so in GetTarget it claims any flower that no earlier target in the
        /// list matched. Its CurrentCount then grows with each of those flowers.
        /// </summary>
        public override bool IsFlowerGoal(int id)
        {
            return true;
        }
    }

    /// <summary>
    /// Completion depends on the live main board rather than on CurrentCount.
    /// </summary>
    public class LevelClearBoardTarget : LevelTarget
    {
        /// <summary>
        /// When set, IsCompleted reports true whatever the board holds.
        /// </summary>
        [NonSerialized]
        public bool cheatCompleted = false;

        public LevelClearBoardTarget()
        {
            TargetType = LevelModel.TargetModelType.ClearBoard;
        }

        public LevelClearBoardTarget(int count)
        {
            TargetType = LevelModel.TargetModelType.ClearBoard;
            NeededCount = count;
        }

        public override bool IsCompleted
        {
            // Reads Board.Main on every call, so the answer follows the board as balls are removed
            // or regenerated.
            get { return cheatCompleted || Board.Main.IsEmpty(); }
        }

        public override int CompleteRate
        {
            get
            {
                // NeededCount is the flower-ball count taken at load. Example: NeededCount 20 with
                // 5 balls left gives 20 - 5 + 1 = 16, then 16 * 100 / 20 = 80. The clamp limits
                // the count, not the percentage.
                int currentCount = Mathf.Clamp(NeededCount - Board.Main.balls.Count + 1, 0, 100);
                return NeededCount != 0 ?  currentCount * 100 / NeededCount : 0;
            }
        }

        public override bool IsFlowerGoal(int id)
        {
            return true;
        }
    }

    /// <summary>
    /// GetLevelTargets appends to this list during LoadLevel.
    /// </summary>
    [NonSerialized]
    public List<LevelTarget> targets = new List<LevelTarget>();
    #endregion
	
	#region Properties
	// Do not use it with multiboards and multilevels
    public Board board
    {
        get
        {
            return Board.Main;
        }
    }

    public LevelModel Level
    {
        get
        {
            return level;
        }
    }

    /// <summary>
    /// Returns null until Start creates the window, and again after OnDestroy disposes it.
    /// </summary>
    public static GameInterfaceViewController GameInterface
    {
        get
        {
            if (gameInterface != null)
                return gameInterface.View;
            return null;
        }
    }
    #endregion

    #region Events
    /// <summary>
    /// Instance events that OnDestroy sets to null. Match, NoMatch, RaiseTargetComplete,
    /// LevelCompleted, LevelOutOfShots, ShowCompletedOnFail, OnTouchEnded and EndScoreTransaction
    /// raise them.
    /// </summary>
    public event Action OnShotFailed;
    public event Action OnShotMatched;
    public event Action OnShotCanceled;
    public event Action OnTargetComplete;
    public event Action OnBasicComplete;
    public event Action OnFullComplete;
    public event Action OnOutOfShots;
    public event Action OnZeroScoreTransactionCount;
    /// <summary>
    /// Raised by LoadLevelOnTheNextFrame two end-of-frame waits after loading. It is static, and
    /// OnDestroy still sets it to null, which drops subscribers belonging to other objects.
    /// </summary>
    public static event Action<LevelModel> OnLevelLoaded;
    #endregion

    #region Game state
    /// <summary>
    /// Created only outside editor mode, initialised from the level model in LoadLevel, and
    /// released in OnDestroy. Editor sessions leave it null, and every use checks for that.
    /// </summary>
    protected PredefinedFlowerOrder predefinedFlowerOrder;

    [NonSerialized] public int score;
    [NonSerialized] public int reward;
    [NonSerialized] public int starsCount;
    [NonSerialized] public int crystalsCount;
    /// <summary>
    /// Remaining shots. A level with zero shells loads with 0 here and infiniteShotsCount set, so
    /// Shoot never decrements.
    /// </summary>
    [NonSerialized] public int shotsCount;
    [NonSerialized] public bool infiniteShotsCount;
    /// <summary>
    /// Score sum from CalcScoreTarget. AddScore multiplies it by the star coefficients to get the
    /// star thresholds, and CheckLevelCompleted uses it as the score for levels without a score
    /// target.
    /// </summary>
    [NonSerialized] public int levelNormalScore;
    /// <summary>
    /// Set by StartBonusTime. While set, OnOver ignores aiming and GetFutureScore gives the flat
    /// remaining-step score.
    /// </summary>
    [NonSerialized] public bool isFlowerRain;
    /// <summary>
    /// Counts every successful Shoot, including infinite ones, and is reported by LogLevelStat.
    /// </summary>
    [NonSerialized] public int shotsConsumed;
    /// <summary>
    /// Set by Action once the player has acted. DecreaseLives and ExitGame charge a life or mark a
    /// loss only when it is true.
    /// </summary>
    [NonSerialized] public bool actionWasDone;
    /// <summary>
    /// Set once all targets are complete, which makes Update return before handling aiming.
    /// </summary>
    [NonSerialized] public bool disableInput;

    [NonSerialized] public float startBonusTime = 15f;
    [NonSerialized] public float bonusTime = 15f;

    /// <summary>
    /// Once StartRegeneration sets it, every NoMatch and NeutralMatch regenerates the board. This
    /// class only ever sets it to true.
    /// </summary>
    private bool isRegeneration;
    /// <summary>
    /// True between StartBonusTime and the interface's hide-bonus-time callback.
    /// OnBoardsDisappeared waits for that callback before starting the gun's flower rain.
    /// </summary>
    private bool isBonusTime;
    private GameObject backInst;
    /// <summary>
    /// Stored best score for this level, taken at load only when it is nonzero. ShowCompletedOnFail
    /// compares it with the new score to report a high score.
    /// </summary>
    private int prevBestScore;
    #endregion

    private LevelModel level;
    private GameLevelModel currentlevelModel;
    private PlayerInfoModel player;

    /// <summary>
    /// Subscribes to touch events here, before Start, so input is handled even in editor sessions.
    /// OnDestroy removes the subscriptions.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        inst = this;
        player = PlayerController.Instance.PlayerInfo;
        isLevelCompleted = false;
        if (!LevelEditor.IsEditorMode)
        {
            predefinedFlowerOrder = new PredefinedFlowerOrder();
        }

        InputManager.OnTouchStarted += OnTouchStarted;
        InputManager.OnTouchEnded += OnTouchEnded;
    }

    /// <summary>
    /// Full game setup runs only when no level editor instance exists. The level is loaded before
    /// the interface window and the character are set up, and the subscriptions made here are
    /// removed in OnDestroy.
    /// </summary>
    void Start()
    {
        if (LevelEditor.inst == null)
        {
            InstancesManager.BatteryManager.CurProfile = BatteryManager.EnergyProfiles.Normal;

            ChallengeController.Instance.InitLevel();
            // A positive level number loads a numbered storyline level. Otherwise the level comes
            // from the stored file name and has no storyline model.
            if (player.CurrentLevelNumber > 0)
            {
                LoadLevel(player.CurrentLevelNumber);
            }
            else
            {
                LoadLevel(player.LevelFileName);
            }

            // Reports one life spent on entering the level. LevelCompleted reports the same item
            // with the first argument false.
            ResourceAnalytics.Report(true, ResourceAnalytics.ResourceType.Life, 1.0f, ResourceAnalytics.ItemType.PlayLevel, "Level" + player.CurrentLevelNumber);

            gameInterface = InstancesManager.WindowsManager.CreateWindow<GameInterfaceViewController>(new GameInterfaceStarter());
            // The window is kept past the level end because OnDestroy destroys it explicitly.
            gameInterface.View.DestroyOnLevelEnd = false;
            gameInterface.View.Show();

            mainCharacter.Init();
            // Taken from the same GameObject; it is null if that component is absent.
            achieveQuickShooter = GetComponent<AchieveQuickShooterTimerController>();

            PlayerController.Instance.OnInfiniteLivesModeChanged += OnInfiniteLivesModeChanged;
            BoardsController.OnBoardsAppeared += OnBoardsAppeared;

            WindowsManager.OnDeviceOrientationChanged += WindowsManager_OnDeviceOrientationChanged;
        }
    }

    /// <summary>
    /// Ignores its argument. A life is owed only if the player has already acted in this level.
    /// </summary>
    void OnInfiniteLivesModeChanged(bool changed)
    {
        player.ShouldDecreaseLives = actionWasDone;
    }

    /// <summary>
    /// Unsubscribes itself, so it runs once per session. The new-element popup shows at once unless
    /// ball swapping is disabled or the level has no storyline model; in those cases it waits for
    /// the intro to finish. Pre-level bonuses start afterwards.
    /// </summary>
    void OnBoardsAppeared()
    {
        BoardsController.OnBoardsAppeared -= OnBoardsAppeared;

        if (CurrentLevelModel != null && !CurrentLevelModel.BallsSwappingDisabled)
        {
            PlayerController.Instance.ShowCurrentNewElementPopup();
        }
        else
        {
            badass.OnIntroCompleted += PlayerController.Instance.ShowCurrentNewElementPopup;
        }

        StartCoroutine(StartExecuteLevelBonuses());
    }

    /// <summary>
    /// Waits until the end of the frame, then runs only the selected bonuses the player could
    /// actually spend. Clearing the list afterwards keeps them from being applied again on the next
    /// level.
    /// </summary>
    IEnumerator StartExecuteLevelBonuses()
    {        
        yield return new WaitForEndOfFrame();

        List<BonusType> bonuses = LevelBonusesData.Instance.bonuses;
        for (int i = 0; i < bonuses.Count; i++)
        {
            if (player.UseBonus(bonuses[i]))
            {
                ResourceAnalytics.Report(true, bonuses[i], 1.0f, ResourceAnalytics.ItemType.UseBonus, "BeforeLevel" + player.CurrentLevelNumber);
                BonusFactory.Inst.Execute(bonuses[i]);
            }
        }

        LevelBonusesData.Instance.Clear();
    }

    /// <summary>
    /// Resolves both the storyline entry and the level model from the same number.
    /// </summary>
    public void LoadLevel(int levelNum)
    {
        var gameLevel = GameController.Instance.GetLevel(levelNum, true);
        var levelModel = LevelController.GetLevelModel(levelNum);

        LoadLevel(gameLevel, levelModel);
    }

    /// <summary>
    /// Passes no storyline entry, so the background stays "Tree", no start analytics are sent, and
    /// CurrentLevelModel is null for the rest of the session.
    /// </summary>
    public void LoadLevel(string levelFileName)
    {
        LoadLevel(null, LevelController.GetLevelModel(levelFileName));
    }

    /// <summary>
    /// Order matters: every board is cleaned before the main board gets the level's types and
    /// content, and shots and targets are set before the gun is initialised. The screenshot, grow
    /// setup and OnLevelLoaded are deferred to a coroutine.
    /// </summary>
    public void LoadLevel(GameLevelModel gameLevel, LevelModel levelModel)
    {
        if (gameLevel != null)
        {
            Debug.Log("Loading level: " + gameLevel.fileName);
        }

        currentlevelModel = gameLevel;
        level = levelModel;

        var boards = BoardsController.GetBoards();
        for(int i = 0; i < boards.Count; i++)   
            boards[i].Clean();
        board.InitTypes(level);
        level.Create();
        board.UpdateTheLargestFieldOfForce();
        board.MakePixelPerfect();

        board.CollisionRotated = level.CollisionRotatedMainBoard;

        // Example: 25 shells give 25 finite shots. Zero shells mean infinite shots, and the
        // Precise achievement can no longer be earned in this level.
        shotsCount = level.shellsCount;
        if (shotsCount == 0)
        {
            achievePrecise = false;
        }
        infiniteShotsCount = shotsCount == 0;

        // Returns the level's base score sum while filling the targets list. hasScoreTarget
        // decides later whether completion keeps the earned score.
        levelNormalScore = GetLevelTargets(levelModel, targets);
        hasScoreTarget = levelModel.HasScoreTarget;

        string bg = "Tree";
        if (gameLevel != null)
        {
            bg = gameLevel.Background;

            // Colons in the first-session prefix become underscores here because the prefix sits
            // inside a colon-separated event name.
            string sessionPrefix = InstancesManager.FirstSessionAnalyticsPrefix.Replace(":", "_");
            var levelInfo = PlayerController.Instance.GetLevelInfoRaw();
            // A restart is reported only when a previous nonzero score exists. That score is also
            // kept for the high-score check.
            if (levelInfo != null && levelInfo.score != 0)
            {
                prevBestScore = levelInfo.score;
                GameAnalytics.NewDesignEvent(sessionPrefix + "Levels:ReStarted:" + gameLevel.Name, player.Crystals);
            }
            GameAnalytics.NewDesignEvent(sessionPrefix + "Levels:Started:" + gameLevel.Name, player.Crystals);

            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, gameLevel.Name);
            // The second progression event, with the session prefix, is sent only when the prefix
            // is not empty.
            if (!String.IsNullOrEmpty(sessionPrefix))
            {
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, sessionPrefix, gameLevel.Name);
            }
        }

        // The background prefab is loaded by name. If it is missing, backInst stays null, and the
        // orientation handler skips fitting.
        if (backgrounds != null)
        {
            var res = LoadableResources.Load<GameObject>(LoadableResources.GameBackgrounds + bg);
            if (res != null)
            {
                backInst = Instantiate(res);
                backInst.transform.parent = backgrounds.transform;
                backInst.transform.localPosition = Vector3.zero;

                // Lighting
                backInst.SetSceneLayerRecursively();
            }
        }
        // Called directly so the background fits the current orientation at load, not only after a
        // change.
        WindowsManager_OnDeviceOrientationChanged();

        // Start and end are set to the same rounded second, so the reported time is zero until
        // LevelCompleted or a failure path sets the end.
        AnalyticsCache.LevelStartTime = Mathf.Round(Time.realtimeSinceStartup);
        AnalyticsCache.LevelEndTime = AnalyticsCache.LevelStartTime;

        if (gun != null)
        {
            // In editor mode this is null, and the flower order is left uninitialised before
            // gun.Init.
            if (predefinedFlowerOrder != null)
            {
                predefinedFlowerOrder.Init(levelModel.predefinedFlowersOrder);
            }
            gun.Init(gameLevel, levelModel);
        }

        // OnDestroy removes this subscription.
        InstancesManager.OnPause += OnPause;

        StartCoroutine(LoadLevelOnTheNextFrame());
    }

    /// <summary>
    /// The first end-of-frame wait lets the frame with the new board render before the screenshot.
    /// The second wait precedes the grow setup, which is skipped in the editor, and the static
    /// OnLevelLoaded notification.
    /// </summary>
    IEnumerator LoadLevelOnTheNextFrame()
    {
        yield return new WaitForEndOfFrame();

        MakeScreenshot();
        yield return new WaitForEndOfFrame();

        if (!LevelEditor.IsEditorMode)
        {
            BoardsController.InitForGrow();
        }

        if (OnLevelLoaded != null)
        {
            OnLevelLoaded(level);
        }
    }

    void OnPause(bool pause)
    {
        // A level loaded by file name has no storyline model, so it has no name to report.
        if (pause && CurrentLevelModel != null)
        {
            string sessionPrefix = InstancesManager.FirstSessionAnalyticsPrefix.Replace(":", "_");
            GameAnalytics.NewDesignEvent(sessionPrefix + "Levels:Hiden:" + CurrentLevelModel.Name, player.Crystals);
        }
    }

    /// <summary>
    /// Does nothing when screenshots are globally disabled or no maker is assigned.
    /// </summary>
    public void MakeScreenshot()
    {
        if (ScreenshotMaker.IsEnabled && screenshotMaker != null)
        {
            screenshotMaker.MakeScreenshot();
        }
    }

    /// <summary>
    /// The cast to ScreenShotAdditionalInfo throws an InvalidCastException if the assigned maker is
    /// another type.
    /// </summary>
    public void MakeAdditionalInfoScreenshot(TopListItem defeatedFriend)
    {
        if (ScreenshotMaker.IsEnabled && additionalInfoScreenshotMaker != null)
        {
            ((ScreenShotAdditionalInfo)additionalInfoScreenshotMaker).defeatedFriend = defeatedFriend;
            additionalInfoScreenshotMaker.MakeScreenshot();
        }
    }

    /// <summary>
    /// Appends one runtime target for each model target. A score target with NeededCount -1 uses
    /// the computed score sum, a clear-board target needs the level's flower-ball count, and other
    /// target types are skipped. The computed sum is returned whatever targets exist.
    /// </summary>
    public static int GetLevelTargets(LevelModel level, List<LevelTarget> targets)
    {
        int scoreTarget = CalcScoreTarget(level);

        for (int i = 0; i < level.targets.Count; i++)
        {
            switch (level.targets[i].TargetType)
            {
                case LevelModel.TargetModelType.Flowers:
                    targets.Add(new LevelFlowerTarget(level.targets[i]));
                    break;
                case LevelModel.TargetModelType.Score:
                    if (level.targets[i].NeededCount == -1)
                    {
                        targets.Add(new LevelScoreTarget(scoreTarget, level.shellsCount));
                    }
                    else
                    {
                        targets.Add(new LevelScoreTarget(level.targets[i].NeededCount, level.shellsCount));
                    }
                    break;
                case LevelModel.TargetModelType.ClearBoard:
                    targets.Add(new LevelClearBoardTarget(level.GetFlowerBallsCount()));
                    break;
            }
        }

        return scoreTarget;
    }

    /// <summary>
    /// Sums base scores over the level model's balls. Example: if the animal score were 50 and the
    /// base match score 10, then 3 target balls and 10 other balls would give 150 + 100 = 250.
    /// </summary>
    public static int CalcScoreTarget(LevelModel level)
    {
        int scoreSum = 0;
        for (int i = 0; i < level.balls.Count; i++)
        {
            if (level.balls[i] is LevelModel.TargetBallModel)
            {
                scoreSum += GameController.Instance.ScoresSettings.GetAnimalScore((level.balls[i] as LevelModel.TargetBallModel).ballType, 1);
            }
            else
            {
                scoreSum += GameController.Instance.ScoresSettings.BaseMatchScore;
            }
        }
        return scoreSum;
    }

    /// <summary>
    /// Applies the same rule as the model overload to the balls currently on a live board.
    /// </summary>
    public static int CalcScoreTarget(Board level)
    {
        int scoreSum = 0;
        for (int i = 0; i < level.balls.Count; i++)
        {
            if (level.balls[i] is TargetBall)
            {
                scoreSum += GameController.Instance.ScoresSettings.GetAnimalScore((level.balls[i] as TargetBall).ballType, 1);
            }
            else
            {
                scoreSum += GameController.Instance.ScoresSettings.BaseMatchScore;
            }
        }
        return scoreSum;
    }

    /// <summary>
    /// First clears the pending-loss flag if the player never acted or already completed the level.
    /// A set flag costs exactly one life and is then cleared, so a second call does nothing.
    /// </summary>
    private void DecreaseLives()
    {
        if (!actionWasDone || isLevelCompleted)
        {
            player.ShouldDecreaseLives = false;
        }

        if (player.ShouldDecreaseLives)
        {
            player.LivesCount--;

            player.ShouldDecreaseLives = false;

            ResourceAnalytics.Report(true, ResourceAnalytics.ResourceType.Life, 1.0f, ResourceAnalytics.ItemType.PlayLevel, "Level" + player.CurrentLevelNumber);
        }
    }

    public void ReplayLevel()
    {
        InstancesManager.LevelsManager.ReloadLevel();
    }

    /// <summary>
    /// Leaving mid-level after acting resets the Invincible streak, may count IronNerves, and
    /// reports the challenge as lost before a life is charged. A logged-in player also gets a
    /// shared-data sync hooked into the next level preload.
    /// </summary>
    public void ExitGame()
    {
        if (actionWasDone && !isLevelCompleted)
        {
            AchievementsController.Instance.DoForAllAchieves<AchieveMaxValueWithCounterData>(AchievementTypes.Invicible, e => e.InitValue());
            if (!achieveIronNerves)
            {
                AchievementsController.Instance.DoForAllAchieves<AchieveCounterData>(AchievementTypes.IronNerves, e => e.AddValue(1));
            }
            ChallengeController.Instance.CompleteLevel(false);
        }

        DecreaseLives();

        if (InstancesManager.SocialManager.Logged)
        {
            LevelsManager.OnPreloadLevelBlocking += LevelsManager_OnPreloadLevelBlocking;
        }

        // An exit ad is shown only if the player has them enabled, the level number is at or above
        // the configured minimum, and a video ad is ready. Otherwise the map is opened straight
        // away.
        if (player.IsLevelExitAutoAdsEnabled &&
            player.CurrentLevelNumber >= GameController.Instance.AdsSettings.MinLevelExitAutoAds &&
            InstancesManager.AdsManager.IsVideoAdsAvailable)
        {
            AdsManager.OnInterstitialAdEnded += OnAdCompleted;
            InstancesManager.AdsManager.ShowAvailableVideoAd(false, "Returntomap");
        }
        else
        {
            OnAdCompleted(false);
        }
    }

    /// <summary>
    /// Ignores the ad result. Removing the handler first keeps later interstitials from reopening
    /// the map.
    /// </summary>
    private void OnAdCompleted(bool res)
    {
        AdsManager.OnInterstitialAdEnded -= OnAdCompleted;
        GoToMap();
    }

    /// <summary>
    /// The exit event is sent with the prefix as it stands, without the colon replacement that
    /// LoadLevel and OnPause apply.
    /// </summary>
    void GoToMap()
    {
        InstancesManager.LevelsManager.GoByWay("ToMap");

        // A level loaded by file name has no storyline model, so it has no name to report.
        if (CurrentLevelModel != null)
        {
            GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "Levels:Exit:" + CurrentLevelModel.Name, player.Crystals);
        }
    }

    public static void StartLevelEditor()
    {
        InstancesManager.LevelsManager.GoByWay("ToEditor");
    }

    /// <summary>
    /// Keeps LevelsManager_OnPreloadLevelBlocking from requesting more than one sync while one is
    /// pending.
    /// </summary>
    private bool isSync = false;
    /// <summary>
    /// Starts the shared sync on its first call and returns 0.1 on every call until OnSynced
    /// unsubscribes it.
    /// </summary>
    float LevelsManager_OnPreloadLevelBlocking()
    {
        if (!isSync)
        {
            InstancesManager.PlayersManager.Players.CurrentPlayer.SyncShared(new SyncAllAlgorithm(OnSynced));
            isSync = true;
        }
        return 0.1f;
    }

    /// <summary>
    /// Unsubscribes and clears the guard whatever the sync result.
    /// </summary>
    void OnSynced(bool res)
    {
        LevelsManager.OnPreloadLevelBlocking -= LevelsManager_OnPreloadLevelBlocking;
        isSync = false;
    }

    /// <summary>
    /// The laser tracer updates even while input is blocked. After that, blocked input, editor mode
    /// and disabled input each end the frame. The first frame that passes those checks starts the
    /// sleep timer, and a held touch aims (except in autoplay) and then steps the gun. Ctrl+Shift+E
    /// opens the editor.
    /// </summary>
    void Update()
    {
        if (LaserTracer.inst != null && LaserTracer.inst.enabled)
        {
            LaserTracer.inst.OnUpdate();
        }

        if (InstancesManager.InputManager.BlockInputManager)
        {
            return;
        }

        if (LevelEditor.IsEditorMode)
        {
            return;
        }

        if (disableInput)
        {
            return;
        }

        if (!sleepTimerStarted)
        {
            StartSleepTimer();
        }

        if (touchStarted)
        {
            if (!LevelEditor.IsAutoPlayMode)
            {
                OnOver(null);
            }
            MoveGun();
        }

        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.E))
        {
            StartLevelEditor();
        }
    }

    /// <summary>
    /// Last pointer position seen while idle. It is used to ignore jitter under one unit before
    /// waking.
    /// </summary>
    private Vector3 prevMouse = Vector2.zero;
    /// <summary>
    /// Turns a screen point into a target gun angle, where 0 points straight up. The sector the
    /// first touch lands in is locked for the gesture: Above aims toward the finger, capped at
    /// maxGunAngle, while Under mirrors the angle through the gun. If maxGunAngle were 70, a finger
    /// up-right at (1,1) gives delta 45 and a target of -45, and a finger down-right at (1,-1)
    /// gives delta 135 and a target of -315, which equals 45.
    /// </summary>
    public void OnOver(GameObject sender, Vector3 pos)
    {
        if (isFlowerRain)
        {
            return;
        }

        if (isSleeping)
        {
            if ((pos - prevMouse).magnitude > 1.0f)
            {
                ResetSleep();
                StartSleepTimer();
            }
            prevMouse = pos;
        }

        AimTracer.inst.TraceUpdate();
        if (gun != null && !gun.IsSwapMode)
        {
            Vector2 mousePos = mCamera.ScreenToWorldPoint(pos);
            Vector2 dist = mousePos - (Vector2)gun.gunTransform.position;
            float gunAngle = Mathf.Atan2(dist.y, dist.x) * Mathf.Rad2Deg - 90.0f; // Because of rotation in Gun.cs
            float deltaAngle = Mathf.DeltaAngle(gunAngle, 0);

            float absDeltaAngle = Mathf.Abs(deltaAngle);
            // Sector boundary: |delta| at most 180 - maxGunAngle counts as above the gun.
            Gun.TouchSector touchSector = (absDeltaAngle <= 180.0f - Gun.maxGunAngle) ? Gun.TouchSector.Above : Gun.TouchSector.Under;

            if (initTouchSector == Gun.TouchSector.NotInit)
            {
                initTouchSector = touchSector;
            }

            bool isCurrentTouchSectorInit = initTouchSector == touchSector;
            // Crossing out of the locked sector straightens the gun once and stops updating the
            // target. Any crossing restarts the interpolation from the current angle.
            bool isIstTouchSectorInitChanged = gun.IsTouchInInitSector != isCurrentTouchSectorInit;
            gun.IsTouchInInitSector = isCurrentTouchSectorInit;
            if (gun.IsTouchInInitSector)
            {
                if (touchSector == Gun.TouchSector.Above)
                {
                    targetAngle = Mathf.Min(absDeltaAngle, Gun.maxGunAngle) * -Mathf.Sign(deltaAngle);
                }
                else
                {
                    targetAngle = (Mathf.Max(absDeltaAngle, 180.0f - Gun.maxGunAngle) * -Mathf.Sign(deltaAngle)) - 180.0f;
                }
            }
            else if (isIstTouchSectorInitChanged)
            {
                gun.MakeStraight();
            }

            if (isIstTouchSectorInitChanged)
            {
                ResetMove();
            }
        }
    }

    /// <summary>
    /// Aims at the tracked finger's current position and counts the frames since OnDown for OnUp's
    /// tap check.
    /// </summary>
    public void OnOver(GameObject sender)
    {
        OnOver(sender, InstancesManager.InputManager.GetFingerPosition(currentFingerID));
        shootFramesCount++;
    }

    /// <summary>
    /// MoveGun needs two frames after ResetMove to reach the target. A touch that got at most one
    /// aiming frame would otherwise fire unrotated, so the rotation is snapped to the target before
    /// the shot.
    /// </summary>
    public void OnUp(GameObject sender)
    {
        if (shootFramesCount <= 1)
        {
            gun.SetRotation(targetAngle);
        }
        gun.Shoot();
        ResetSleep();
        StartSleepTimer();
    }

    /// <summary>
    /// Resets the frame counter and the interpolation so aiming starts from the gun's current
    /// angle.
    /// </summary>
    public void OnDown(GameObject sender)
    {
        shootFramesCount = 0;
        gun.PreShoot();
        ResetSleep();
        StartSleepTimer();
        ResetMove();
    }

    /// <summary>
    /// -1 means no touch is tracked. Only the first finger drives aiming until it lifts.
    /// </summary>
    int currentFingerID = -1;
    private Gun.TouchSector initTouchSector;
    private int shootFramesCount;
    private bool touchStarted;
    private float targetAngle;
    private int curMoveFrame;
    /// <summary>
    /// With 1, MoveGun moves by a fraction of 0 on the first step and 1 on the next, reaching the
    /// target on the second frame.
    /// </summary>
    private const int moveFramesCount = 1;

    /// <summary>
    /// Battery resources are acquired for every touch, including ignored ones, and OnTouchEnded
    /// releases them for every touch. The touch is ignored if a finger is already tracked, if it
    /// starts on the ball-swap sink, or if it is over UI. Otherwise the touch starts aiming and any
    /// tween on the gun is cancelled.
    /// </summary>
    public void OnTouchStarted(int fingerID, Vector2 position, GameObject startedObject)
    {
        InstancesManager.BatteryManager.AcquireResources();

        if (currentFingerID != -1)
        {
            return;
        }

        if (startedObject == gun.swapBallsInputSink.gameObject)
        {
            return;
        }

        if (!InstancesManager.InputManager.IsOverUI)
        {
            touchStarted = true;
            currentFingerID = fingerID;
            gun.ShowTracers();
            initTouchSector = Gun.TouchSector.NotInit;
            OnDown(null);
            LeanTween.cancel(gun.gameObject);
        }
    }

    /// <summary>
    /// Only the tracked finger ends aiming. It fires only if the touch ended off UI, on nothing or
    /// on the Grass layer, inside the screen and inside the locked sector; otherwise OnShotCanceled
    /// is raised. The gun is straightened in both cases.
    /// </summary>
    public void OnTouchEnded(int fingerID, bool outOfScreen, Vector2 position, GameObject lastObject)
    {
        InstancesManager.BatteryManager.ReleaseResources();

        if (!touchStarted)
        {
            return;    
        }

        if (currentFingerID != fingerID)
        {
            return;
        }

        touchStarted = false;
        currentFingerID = -1;

        gun.HideTracers();
        ResetSleep();
        StartSleepTimer();

        if (!InstancesManager.InputManager.IsOverUI &&
            (lastObject == null || lastObject.layer == LayerMask.NameToLayer("Grass")) &&
            !outOfScreen &&
            gun.IsTouchInInitSector)
        {
           OnUp(null);
        }
        else
        {
            if (OnShotCanceled != null)
            {
                OnShotCanceled();
            }
        }
        gun.MakeStraight();
    }

    /// <summary>
    /// Moves only inside the locked sector and stops within 0.01 degrees. Example: from 0 toward
    /// -45, the first call interpolates with 0/1 and leaves 0, the second uses 1/1 and lands on
    /// -45, and then the interpolation resets.
    /// </summary>
    public void MoveGun()
    {
        if (!gun.IsTouchInInitSector)
        {
            return;
        }

        if (Mathf.Abs(Mathf.DeltaAngle(gun.CurRotationAngle, targetAngle)) < 0.01f)
        {
            return;
        }   

        float newAngle = Mathf.LerpAngle(gun.CurRotationAngle, targetAngle, (float)curMoveFrame / moveFramesCount);
        gun.SetRotation(newAngle);
        curMoveFrame++;

        if (Mathf.Abs(Mathf.DeltaAngle(gun.CurRotationAngle, targetAngle)) < 0.01f || curMoveFrame > moveFramesCount)
        {
            ResetMove();
        }
    }

    /// <summary>
    /// Sets the target to the current angle, so MoveGun does nothing until OnOver picks a new
    /// target.
    /// </summary>
    void ResetMove()
    {
        targetAngle = gun.CurRotationAngle;
        curMoveFrame = 0;
    }

    bool isSleeping = false;
    bool sleepTimerStarted = false;
    /// <summary>
    /// Restarts a 40-second idle timer. Touches, shots and movement while asleep call this again,
    /// so sleep comes only after 40 s without input.
    /// </summary>
    public void StartSleepTimer()
    {
        isSleeping = false;
        CancelInvoke("OnSleep");
        Invoke("OnSleep", 40.0f);
        sleepTimerStarted = true;
    }

    /// <summary>
    /// While the character's replica popup is shown, sleep is postponed by restarting the timer.
    /// </summary>
    void OnSleep()
    {
        if (MainCharacterReplicaPopupView.IsActive)
        {
            StartSleepTimer();
            return;
        }

        gun.Sleep();
        mainCharacter.Sleep();
        isSleeping = true;
    }

    /// <summary>
    /// Wakes the gun and the character only if they are asleep.
    /// </summary>
    public void ResetSleep()
    {
        if (!isSleeping)
        {
            return;
        }

        gun.ResetSleep();
        mainCharacter.ResetSleep();
        isSleeping = false;
    }

    /// <summary>
    /// Applies only to storyline bubble-mode levels with a clear-board target. For each ball type
    /// it adds the board count and the two loaded shells, and stops if any type has more than two.
    /// Example: one type-2 ball on the board plus a type-2 shell makes 2, which is not enough. When
    /// no type reaches three, every ball hanging from the fixed ball drops and mounting is
    /// rechecked.
    /// </summary>
    void CheckSpatialBubbleLevelCompletedCondition()
    {
        if (CurrentLevelModel == null) return;
        if (!CurrentLevelModel.BubbleMode) return;
        if (!level.HasClearBoardTarget) return;

        int currentBallsTypeCharge = gun.shell != null ? gun.shell.id : -1;
        int nextBallsTypeCharge = gun.nextShell != null ? gun.nextShell.id : -1;

        // Примечание: по нашему соглашению тип шарика начинается с единицы
        for (int i = 1; i <= FlowerBall.TypesCount; i++)
        {
            int ballsOfTypeInBoardAndGun = board.ballsTypeCount[i].Count;
            ballsOfTypeInBoardAndGun += currentBallsTypeCharge == i ? 1 : 0;
            ballsOfTypeInBoardAndGun += nextBallsTypeCharge == i ? 1 : 0;

            bool thereAreThreeOrMoreBallsOfType = ballsOfTypeInBoardAndGun > 2;
            if (thereAreThreeOrMoreBallsOfType) return;
        }

        // The loop ends only once FlyFromBoard has removed the first entry of fixedBall.next.
        while (board.fixedBall.next.Count > 0)
        {
            Ball prevBall = board.fixedBall.next[0];
            prevBall.FlyFromBoard();
        }

        board.CheckObjectsMount();
    }

    /// <summary>
    /// Called whenever score transactions reach zero. Completion latches: after the flag is set,
    /// the target checks are skipped. The bubble check runs first so balls it drops count toward a
    /// clear-board goal, and an empty targets list counts as complete. If targets are incomplete, a
    /// level with no shots, no transactions and no shells is out of shots, and an emptied
    /// score-target board is failed when no shot remains or regenerated otherwise.
    /// </summary>
    public void CheckLevelCompleted()
    {
        if (!isTargetsCompleted)
        {
            isTargetsCompleted = true;

            CheckSpatialBubbleLevelCompletedCondition();

            for (int i = 0; i < targets.Count; ++i)
            {
                if (!targets[i].IsCompleted)
                {
                    isTargetsCompleted = false;
                    break;
                }
            }

            if (isTargetsCompleted)
            {
                // Levels without a score target are completed at the normal score with one star.
                // Score-target levels keep the score and stars they earned.
                if (starsCount < 1 && !hasScoreTarget)
                {
                    score = levelNormalScore;
                    starsCount = 1;
                    GameInterface.UpdateScore();
                    GameInterface.UpdateStarsCount();
                }
                LevelCompleted();

                // Leftover shots record Dexterous and start bonus time, and finishing on exactly
                // zero finite shots records SharpEye. Infinite-shot levels get neither.
                if (shotsCount > 0)
                {
                    AchievementsController.Instance.DoForAllAchieves<AchieveMaxValueData>(AchievementTypes.Dexterous, e => e.SetMaxValue(shotsCount));
                    StartBonusTime();
                }
                else if (!infiniteShotsCount)
                {
                    AchievementsController.Instance.DoForAllAchieves<AchieveLevelsCounterData>(AchievementTypes.SharpEye, e => e.AddLevel(player.CurrentLevelNumber));
                }

                CloseAdditionalWindows();

                ShrinkBoard();

                GameInterface.StartFlowerRain();
                mainCharacter.StartFlowerRain();
                disableInput = true;
            }
            else
            {
                bool doRecreateBoard = hasScoreTarget && board.IsEmpty();

                if (IsLevelFailed())
                {
                    LevelOutOfShots();
                }
                else if (doRecreateBoard && !IsShootAvailable())
                {
                    LevelFailed();
                    doRecreateBoard = false;
                }

                if (doRecreateBoard)
                {
                    RecreateBoard();
                }
            }
        }

        // Runs on every call after completion. The level state is saved once, and the completed
        // sequence starts on each call made while shots are at zero.
        if (isTargetsCompleted)
        {
            if (!isBoardCleared)
            {
                isBoardCleared = true;

                SaveLevelState();
            }

            if (shotsCount == 0)
            {
                StartCoroutine(ShowCompletedOnFail());
            }
        }
    }

    /// <summary>
    /// Acts only when more than two windows are open. It then closes every window except the game
    /// interface, the achievement banner and the magic-time splash.
    /// </summary>
    private static void CloseAdditionalWindows()
    {
        GameInterface.EnableOptions(false);

        List<ViewController> allWindows = InstancesManager.WindowsManager.GetAllWindows();

        if (allWindows.Count > 2)
        {
            for (int i = 0; i < allWindows.Count; i++)
            {
                if (!(allWindows[i] is GameInterfaceViewController)
                    && !(allWindows[i] is AchievementBannerController)
                    && !(allWindows[i] is MagicTimeSplashViewController))
                {
                    allWindows[i].Close();
                }
            }
        }
    }

    /// <summary>
    /// Runs once per shrink. With shots left, the gun's flower rain starts now, or after bonus time
    /// hides if it is showing. With zero shots nothing starts here.
    /// </summary>
    void OnBoardsDisappeared()
    {
        BoardsController.OnBoardsDisappeared -= OnBoardsDisappeared;

        if (shotsCount != 0)
        {
            if (isBonusTime)
            {
                GameInterface.OnHideBonusTime += StartFlowerRain;
            }
            else
            {
                StartFlowerRain();
            }
        }
    }

    /// <summary>
    /// Turns on regeneration so later missed or neutral shots refill the board too, then refills it
    /// now.
    /// </summary>
    void RecreateBoard()
    {
        StartRegeneration();
        Regen();
    }

    /// <summary>
    /// Removing the handler is harmless when it was not added, so this serves both the direct call
    /// and the bonus-time callback.
    /// </summary>
    void StartFlowerRain()
    {
        GameInterface.OnHideBonusTime -= StartFlowerRain;
        gun.PrepareForFlowerRain();
    }

    /// <summary>
    /// Flower-rain mode blocks aiming and changes scoring to the flat remaining-step value.
    /// Shooting is disabled, and the effect object is skipped on devices that need optimisation.
    /// </summary>
    void StartBonusTime()
    {
        isBonusTime = true;
        isFlowerRain = true;
        GameInterface.OnHideBonusTime += OnHideBonusTime;
        GameInterface.StartBonusTime();
        if (!Platformer.IsOptimizationNeeded())
        {
            BonusTimeFX.SetActive(true);
        }
        Gun.inst.DisableShoot();
        InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "hero_mode");
    }

    void OnHideBonusTime()
    {
        GameInterface.OnHideBonusTime -= OnHideBonusTime;

        isBonusTime = false;
    }

    /// <summary>
    /// Subscribes before growing so the disappearance this shrink causes is received.
    /// </summary>
    void ShrinkBoard()
    {
        BoardsController.OnBoardsDisappeared += OnBoardsDisappeared;
        BoardsController.Grow(BoardGrowEffect.Direction.Shrink);
    }
    
    /// <summary>
    /// In portrait, with a zoomer present, the background fills the screen width and a height
    /// scaled by the landscape content area. Example: a 1920 px screen, content height 1200 and
    /// reference height 1536 give 1920 * 1200 / 1536 = 1500. Otherwise the background fills the
    /// whole screen.
    /// </summary>
    void WindowsManager_OnDeviceOrientationChanged()
    {
        if (backInst != null)
        {
            if (InstancesManager.WindowsManager.CurrentOrientation == WindowsManager.DeviceScreenOrientation.Portrait &&
                CameraZoomer.Instance != null)
            {
                var landscapeSetting = CameraZoomer.Instance.GetOrientation(WindowsManager.DeviceScreenOrientation.Landscape);
                Vector2 cropSceneContentArea = new Vector2(Screen.width, Screen.height * landscapeSetting.ContentArea.y / InstancesManager.Settings.gameReferenceResolution.height);
                backInst.Sprite().MakeFullScreen(cropSceneContentArea);
            }
            else
            {
                backInst.Sprite().MakeFullScreen();
            }
        }
    }

    public bool IsShootAvailable()
    {
        return shotsCount > 0 || infiniteShotsCount;
    }

    /// <summary>
    /// Example: one finite shot left with a normal shell loaded gives false. No loaded shell or a
    /// loaded bonus ball gives true.
    /// </summary>
    public bool IsNextShootAvailable()
    {
        return shotsCount > 1 || infiniteShotsCount || global::Gun.inst.shell == null || global::Gun.inst.shell is BonusBall;
    }

    public bool IsLevelEnd()
    {
        return isLevelCompleted || isLevelFailed;
    }

    /// <summary>
    /// Failure needs no shots left, no pending score transactions, and both gun slots empty, so
    /// flying or scoring balls can still finish the level.
    /// </summary>
    bool IsLevelFailed()
    {
        return !IsShootAvailable() && scoreTransactionCount == 0 && gun.shell == null && gun.nextShell == null;
    }

    /// <summary>
    /// Each flag that survived the level adds the level number to its achievement. Invincible grows
    /// only when the frontier level is beaten.
    /// </summary>
    public void SaveAchievements()
    {
        if (achiveChampion)
        {
            AchievementsController.Instance.DoForAllAchieves<AchieveLevelsCounterData>(AchievementTypes.Champion, e => e.AddLevel(player.CurrentLevelNumber));
        }

        if (achievePrecise)
        {
            AchievementsController.Instance.DoForAllAchieves<AchieveLevelsCounterData>(AchievementTypes.Precise, e => e.AddLevel(player.CurrentLevelNumber));
        }

        if (achieveManOfPrinciple)
        {
            AchievementsController.Instance.DoForAllAchieves<AchieveLevelsCounterData>(AchievementTypes.ManOfPrinciple, e => e.AddLevel(player.CurrentLevelNumber));
        }

        if (player.CurrentLevelNumber == player.MaxLevelNumber)
        {
            AchievementsController.Instance.DoForAllAchieves<AchieveMaxValueWithCounterData>(AchievementTypes.Invicible, e => e.AddValue(1));
        }
    }

    /// <summary>
    /// Runs once per level end. Example: beating level 7 with max level 7 counts a new completion
    /// and raises the max to 8, while replaying level 3 with max 8 leaves the max unchanged. The
    /// state is saved and the challenge reported before isLevelCompleted is set and OnBasicComplete
    /// fires.
    /// </summary>
    public void LevelCompleted()
    {
        if (IsLevelEnd())
    	{
    		return;
    	}

    	SaveAchievements();

        PlayerController.Instance.PlayerInfo.ShouldDecreaseLives = false;
        ResourceAnalytics.Report(false, ResourceAnalytics.ResourceType.Life, 1.0f, ResourceAnalytics.ItemType.PlayLevel, "Level" + player.CurrentLevelNumber);

    	if (player.CurrentLevelNumber == player.MaxLevelNumber)
        {
            PlayerController.Instance.PlayerInfo.NewLevelsCompleted++;
            WizzoController.Instance.TrackAction(global::Wizzo.ACTION.LEVEL_PASSED);
        }
    		
        if (player.CurrentLevelNumber + 1 > player.MaxLevelNumber)
        {
            player.MaxLevelNumber = player.CurrentLevelNumber + 1;
        }

        AnalyticsCache.EndLevel = PlayerController.Instance.PlayerInfo.MaxLevelNumber;
        AnalyticsCache.LevelEndTime = Mathf.Round(Time.realtimeSinceStartup);

        SaveLevelState();
        ChallengeController.Instance.CompleteLevel(true);
        LogLevelStat("BasicComplete", GAProgressionStatus.Complete);

        isLevelCompleted = true;

        if (OnBasicComplete != null)
            OnBasicComplete();
    }

    /// <summary>
    /// Keeps the best score and best star count independently. Example: stored 1200 and 2 stars,
    /// now 900 and 3 stars, gives 1200 and 3. The player is saved only when level info exists, and
    /// null is returned otherwise.
    /// </summary>
    public LevelInfo SaveLevelState()
    {
        LevelInfo result = PlayerController.Instance.GetLevelInfo();
        if (result != null)
        {
            if (result.score < score)
                result.score = score;
            if (result.starsCount < starsCount)
                result.starsCount = starsCount;

            // Сохраняем состояние на мобильнике
            InstancesManager.PlayersManager.SaveCurrentPlayer();
        }
        return result;
    }

    /// <summary>
    /// Nothing is sent when the current number has no storyline level. Each metric goes out in two
    /// name layouts, and the progression event is sent only when a status is passed. Time is the
    /// difference of rounded seconds.
    /// </summary>
    public void LogLevelStat(string eventType, GAProgressionStatus? progress = null)
    {
        GameLevelModel gameLevel = GameController.Instance.GetLevel(player.CurrentLevelNumber, true);

        if (gameLevel != null)
        {
            GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "Levels:" + eventType + "Pure:" + gameLevel.Name);

            GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "Levels:" + eventType + ":stars:" + gameLevel.Name, starsCount);
            GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "Levels:" + eventType + ":shots:" + gameLevel.Name, shotsConsumed);
            GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "Levels:" + eventType + ":shotsUnused:" + gameLevel.Name, shotsCount);
            GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "Levels:" + eventType + ":time:" + gameLevel.Name, AnalyticsCache.LevelEndTime - AnalyticsCache.LevelStartTime);
            GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "Levels:" + eventType + ":" + gameLevel.Name + ":stars", starsCount);
            GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "Levels:" + eventType + ":" + gameLevel.Name + ":shots", shotsConsumed);
            GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "Levels:" + eventType + ":" + gameLevel.Name + ":shotsUnused", shotsCount);
            GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "Levels:" + eventType + ":" + gameLevel.Name + ":time", AnalyticsCache.LevelEndTime - AnalyticsCache.LevelStartTime);

            if (progress != null)
            {
                string sessionPrefix = InstancesManager.FirstSessionAnalyticsPrefix.Replace(":", "_");
                var gamePrograssStatus = progress.Value;
                GameAnalytics.NewProgressionEvent(gamePrograssStatus, gameLevel.Name, score);
                if (!String.IsNullOrEmpty(sessionPrefix))
                {
                    GameAnalytics.NewProgressionEvent(gamePrograssStatus, sessionPrefix, gameLevel.Name, score);
                }
            }
        }
    }

    /// <summary>
    /// Shown at most once per session.
    /// </summary>
    void ShowCompletedWindow()
    {
        if (isFullComplete)
        {
            return;
        }

        GameLevelModel gameLevel = GameController.Instance.GetLevel(player.CurrentLevelNumber, true);

        var vc = InstancesManager.WindowsManager.CreateWindow(new LevelCompletedStarter(gameLevel));
        vc.View.Show();
        isFullComplete = true;
    }

    /// <summary>
    /// Latch set by CheckLevelCompleted when all targets are done. Later checks skip the target
    /// evaluation.
    /// </summary>
    bool isTargetsCompleted = false;
    bool isLevelCompleted = false;
    bool isLevelFailed = false;
    /// <summary>
    /// Lets CheckLevelCompleted save the level state only once after completion.
    /// </summary>
    bool isBoardCleared = false;
    bool isFullComplete = false;
    bool hasScoreTarget = false;

    /// <summary>
    /// Number of scoring operations in flight. Completion and failure checks wait until it returns
    /// to zero.
    /// </summary>
    [NonSerialized]
    public int scoreTransactionCount = 0;
    /// <summary>
    /// Battery resources are acquired only on the 0 to 1 step.
    /// </summary>
    public void StartScoreTransaction()
    {
        if (scoreTransactionCount == 0)
        {
            InstancesManager.BatteryManager.AcquireResources();
        }
        scoreTransactionCount++;
    }

    /// <summary>
    /// An extra end is logged and ignored. On the 1 to 0 step it releases resources, raises
    /// OnZeroScoreTransactionCount and checks completion. AddScore always ends one transaction, so
    /// each scoring call needs a matching start.
    /// </summary>
    public void EndScoreTransaction()
    {
        if (scoreTransactionCount <= 0)
        {
            Debug.LogWarning("scoreTransactionCount < 0");
            return;
        }

        scoreTransactionCount--;
        if (scoreTransactionCount == 0)
        {
            InstancesManager.BatteryManager.ReleaseResources();

            if (OnZeroScoreTransactionCount != null)
                OnZeroScoreTransactionCount();

            CheckLevelCompleted();
        }
    }

    /// <summary>
    /// The end time is recorded even when the level has already ended. Unlike LevelFailed, this
    /// path does not charge a life or report the challenge.
    /// </summary>
    public void LevelOutOfShots()
    {
        AnalyticsCache.LevelEndTime = Mathf.Round(Time.realtimeSinceStartup);

    	if (IsLevelEnd())
    	{
    		return;
    	}

        isLevelFailed = true;
        LogLevelStat("NoShots");

        ShowOutOfShots();

        if (OnOutOfShots != null)
            OnOutOfShots();
    }

    /// <summary>
    /// Records the end, logs a failure progression event, charges a life if one is owed, reports
    /// the lost challenge and then shows the failed window.
    /// </summary>
    public void LevelFailed()
    {
        AnalyticsCache.LevelEndTime = Mathf.Round(Time.realtimeSinceStartup);
        isLevelFailed = true;

        LogLevelStat("Failed", GAProgressionStatus.Fail);

        DecreaseLives();

        ChallengeController.Instance.CompleteLevel(false);

        ShowFailedWindow();
    }

    /// <summary>
    /// A new best score is tracked before saving. The completed window waits until the interface
    /// finishes its score animation, and then the flower rain stops and OnFullComplete fires.
    /// </summary>
    IEnumerator ShowCompletedOnFail()
    {
        var levelInfo = PlayerController.Instance.GetLevelInfo();
        if (prevBestScore < score)
        {
            WizzoController.Instance.TrackAction(global::Wizzo.ACTION.HIGH_SCORE);
        }

        SaveLevelState();
        LogLevelStat("FullComplete");
        while (!GameInterface.ScoreAnimationComplete())
        {
            yield return new WaitForEndOfFrame();
        }
        ShowCompletedWindow();
        GameInterface.StopFlowerRain();
        if (OnFullComplete != null)
            OnFullComplete();
    }

    public void ShowOutOfShots()
    {
        var vc = InstancesManager.WindowsManager.CreateWindow(new OutOfShotsStarter());
        vc.View.Show();
    }

    public void ShowFailedWindow()
    {
        var vc = InstancesManager.WindowsManager.CreateWindow(new LevelFailedStarter());
        vc.View.Show();
    }
    
    /// <summary>
    /// Returns the first target in list order that claims the id, or null.
    /// </summary>
    public LevelTarget GetTarget(int flowerId)
    {
        for (int i = 0; i < targets.Count; ++i)
        {
            if (targets[i].IsFlowerGoal(flowerId))
            {
                return targets[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Non-flower balls score 0. During flower rain every flower scores the flat remaining-step
    /// value; otherwise the score settings use the match type and the current series.
    /// </summary>
    public int GetFutureScore(LevelModel.BallModel model, MatchType actionType)
    {
        if (!(model is LevelModel.FlowerBallModel))
        {
            return 0;
        }

        int addedScore = 0;
        if (isFlowerRain)
        {
            addedScore = GameController.Instance.ScoresSettings.RemainStepScore;
        }
        else
        {
            addedScore = GameController.Instance.ScoresSettings.GetScore(model, actionType, seriesCount);
        }
        return addedScore;
    }

    /// <summary>
    /// Counts the flower toward its target before scoring, so UpdateTargetCounters in AddScore
    /// already shows the new count.
    /// </summary>
    public int AddFlower(LevelModel.BallModel model, MatchType actionType)
    {
        if (!(model is LevelModel.FlowerBallModel))
        { 
            return 0;
        }
        
        IncTargetCount((model as LevelModel.FlowerBallModel).flowerId);
        return AddScore(GetFutureScore(model, actionType));
    }

    /// <summary>
    /// Stars rise by at most one per call. Example: with levelNormalScore 1000 and a first
    /// coefficient of 0.3, going from 250 to 350 gives the first star, while a single jump from 0
    /// to 950 also gives only one star.
    /// </summary>
    public int AddScore(int addedScore)
    {
        if (addedScore != 0)
        {
            score += addedScore;

            GameInterface.UpdateScore();

            if ((starsCount == 0 && score >= Star1Coeff * levelNormalScore) ||
                (starsCount == 1 && score >= Star2Coeff * levelNormalScore) ||
                (starsCount == 2 && score >= Star3Coeff * levelNormalScore))
            {
                ++starsCount;
                GameInterface.UpdateStarsCount();
            }

            GameInterface.UpdateTargetCounters();
        }
        EndScoreTransaction();
        return addedScore;
    }

    /// <summary>
    /// -1 means no streak. Match runs it 0 to maxSeriesCount and then wraps.
    /// </summary>
    [NonSerialized]
    public int seriesCount = -1;
    [NonSerialized]
    public readonly int maxSeriesCount = 4;
    /// <summary>
    /// Consecutive matches, reported as the SuperSniper maximum and cleared by NoMatch.
    /// </summary>
    protected int achieveSuperSniper = 0;

    private void IncTargetCount(int flowerID)
    {
        LevelTarget target = GetTarget(flowerID);
        if (target != null)
            target.CurrentCount++;
    }


    public bool IsFlowerGoal(int flowerID)
    {
        return GetTarget(flowerID) != null;
    }

    /// <summary>
    /// Example: from -1, five matches give 0, 1, 2, 3, 4 and show the phrase at 4. The sixth resets
    /// to -1 and then 0, so the phrase can appear on every fifth consecutive match.
    /// </summary>
    public void Match()
    {
        if (seriesCount == maxSeriesCount)
        {
            seriesCount = -1;
        }

        ++seriesCount;

        ++achieveSuperSniper;
        AchievementsController.Instance.DoForAllAchieves<AchieveMaxValueData>(AchievementTypes.SuperSniper, 
        	e => e.SetMaxValue(achieveSuperSniper).TryShowNextAchieve());

        if (seriesCount == maxSeriesCount)
        {
            // hack for hameleon
            if (GameController.Instance.BonusesDatabase.GetBonusByType(BonusType.Hameleon).availableFromLevel <= PlayerController.Instance.PlayerInfo.CurrentLevelNumber ||
                PlayerController.Instance.PlayerInfo.CurrentLevelNumber < 0)
            {
                GameInterface.ShowWOWPhrase(GameInterfaceViewController.WOWPhraseType.Petallific);
                InstancesManager.AudioManager.PlaySoundInGroup("Sounds", "diamond_app");
            }
        }

        mainCharacter.OnShotMatched();

        if (OnShotMatched != null)
            OnShotMatched();
    }

    /// <summary>
    /// A miss breaks the streak, adds to AntiSniper, clears the SuperSniper run, regenerates the
    /// board if that mode is on, and rules out Champion for this level.
    /// </summary>
    public void NoMatch()
    {
        seriesCount = -1;

    	AchievementsController.Instance.DoForAllAchieves<AchieveCounterData>(AchievementTypes.AntiSniper, e => e.AddValue(1).TryShowNextAchieve());
        achieveSuperSniper = 0;

        if (isRegeneration)
        {
            Regen();
        }

        mainCharacter.OnShotFailed();

        if (OnShotFailed != null)
            OnShotFailed();

        achiveChampion = false;
    }

    public void NeutralMatch()
    {
        if (isRegeneration)
        {
            Regen();   
        }
    }

    public void StartRegeneration()
    {
        isRegeneration = true;
    }

    public void Regen()
    {
        board.Regen(level);
    }

    /// <summary>
    /// Returns false without changes when no shot is available. Example: 3 finite shots become 2
    /// and the counter updates. Infinite levels only raise shotsConsumed.
    /// </summary>
    public bool Shoot()
    {
        if (!IsShootAvailable())
        {
            return false;
        }

        if (!infiniteShotsCount)
        {
            shotsCount--;
        }
        shotsConsumed++;

        if (!infiniteShotsCount)
        {
            gun.UpdateAmmoCount();
        }
        return true;
    }

    /// <summary>
    /// Gives one finite shot back without changing shotsConsumed.
    /// </summary>
    public void RestoreShootCount()
    {
        if (!infiniteShotsCount)
        {
            shotsCount++;
            gun.UpdateAmmoCount();
        }
    }

    /// <summary>
    /// After this call, leaving or failing the level can cost a life through DecreaseLives.
    /// </summary>
    public void Action()
    {
        actionWasDone = true;
        PlayerController.Instance.PlayerInfo.ShouldDecreaseLives = true;
    }

    /// <summary>
    /// The phrase is skipped once all targets are done, but the character reaction and the event
    /// still run.
    /// </summary>
    public void RaiseTargetComplete()
    {
        if (!isTargetsCompleted)
        {
            GameInterface.ShowWOWPhrase(GameInterfaceViewController.WOWPhraseType.Flowerful);
        }

        mainCharacter.OnTargetComplete();

        if (OnTargetComplete != null)
            OnTargetComplete();
    }

    /// <summary>
    /// Adds five finite shots and clears both end flags so play resumes after running out, then
    /// reloads the gun. Infinite levels are left untouched.
    /// </summary>
    public void AddSteps()
    {
        if (infiniteShotsCount)
        {
            return;
        }

        shotsCount += 5;
        gun.UpdateAmmoCount();

        isLevelCompleted = false;
        isLevelFailed = false;
        gun.Clear();
        gun.FirstLoad();
    }

    /// <summary>
    /// Does not clear the end flags. It shows the added count as a label 60 units above the ammo
    /// counter, placed at BoardsController.MinZ - 10, for 1.5.
    /// </summary>
    public void AddSteps(int count)
    {
        if (infiniteShotsCount)
        {
            return;
        }

        shotsCount += count;

        var pos = gun.ammoCounter.transform.position;
        var scoreLabel = EffectsContainer.Instance.CreateScoreLabel(pos + new Vector3(0, 60, 0));
        scoreLabel.gameObject.transform.position = scoreLabel.gameObject.transform.position.Z(BoardsController.MinZ - 10);
        scoreLabel.color = Color.white;
        scoreLabel.score = count;
        scoreLabel.Execute(true, 1.5f);

        gun.ShowAmmoShine();

        gun.UpdateAmmoCount();
    }

    /// <summary>
    /// Example: on a 1920 px high screen with targetsMinPos.y 1500 and the border's screen y 1600,
    /// screen y 960 - 100 = 860 is converted to world space. The camera then moves down by that
    /// point's rounded y.
    /// </summary>
    public void AnchorFieldInPortrait(Vector3 targetsMinPos)
    {
        Camera camera = this.SceneLayer.mainCamera;
        Vector3 topBorderPos = camera.WorldToScreenPoint(topBorder.bounds.min);
        Vector3 offset = camera.ScreenToWorldPoint(new Vector3(0, Screen.height / 2 + (targetsMinPos.y - topBorderPos.y), 0));

        camera.transform.localPosition += new Vector3(0.0f, -Mathf.Round(offset.y), 0.0f);
    }

    #region Bonus
    public void OnBonusActivated(BonusType bonus)
    {
        mainCharacter.OnBonusActivated(bonus);
    }

    public void OnBonusExecuted(BonusType bonus)
    {
    }
    #endregion

    /// <summary>
    /// Clears inst, destroys and disposes the interface window, removes the static subscriptions
    /// and nulls every event, including the static OnLevelLoaded.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        inst = null;
        InstancesManager.OnPause -= OnPause;

        if (gameInterface != null)
        {
            if (gameInterface.View != null)
            {
                gameInterface.View.DestroyWindow(true);
            }
            gameInterface.Dispose();
            gameInterface = null;
        }

        WindowsManager.OnDeviceOrientationChanged -= WindowsManager_OnDeviceOrientationChanged;

        PlayerController.Instance.OnInfiniteLivesModeChanged -= OnInfiniteLivesModeChanged;

        InputManager.OnTouchStarted -= OnTouchStarted;
        InputManager.OnTouchEnded -= OnTouchEnded;

        OnShotFailed = null;
        OnShotMatched = null;
        OnTargetComplete = null;
        OnBasicComplete = null;
        OnFullComplete = null;
        OnOutOfShots = null;
        OnZeroScoreTransactionCount = null;
        OnLevelLoaded = null;

        if (predefinedFlowerOrder != null)
        {
            predefinedFlowerOrder.DeInit();
        }
    }

    public GameLevelModel CurrentLevelModel
    {
        get { return currentlevelModel; }
    }

    public PredefinedFlowerOrder PredefinedFlowerOrder
    {
        get { return predefinedFlowerOrder; }
    }

    /// <summary>
    /// A nonzero per-level coefficient overrides the global star level. Example: 0 in the level
    /// uses the global StarLevel1, while 0.4 uses 0.4.
    /// </summary>
    public float Star1Coeff
    {
        get
        {
            if (level != null)
            {
                return level.star1Coefficient == 0 ?
                    GameController.Instance.ScoresSettings.StarLevel1 : level.star1Coefficient;
            }

            return GameController.Instance.ScoresSettings.StarLevel1;
        }
    }

    public float Star2Coeff
    {
        get
        {
            if (level != null)
            {
                return level.star2Coefficient == 0 ?
                    GameController.Instance.ScoresSettings.StarLevel2 : level.star2Coefficient;
            }

            return GameController.Instance.ScoresSettings.StarLevel2;
        }
    }

    public float Star3Coeff
    {
        get
        {
            if (level != null)
            {
                return level.star3Coefficient == 0 ?
                    GameController.Instance.ScoresSettings.StarLevel3 : level.star3Coefficient;
            }

            return GameController.Instance.ScoresSettings.StarLevel3;
        }
    }

    public bool IsLevelCompleted
    {
        get { return isLevelCompleted; }
    }

    #region Achievements
    /// <summary>
    /// Champion, Precise and ManOfPrinciple start true and are granted in SaveAchievements if
    /// nothing clears them. NoMatch clears Champion, and an infinite-shot load clears Precise.
    /// IronNerves starts false and, while false, lets ExitGame add to the IronNerves counter.
    /// </summary>
    [NonSerialized] public bool achieveIronNerves = false;
    [NonSerialized] public bool achiveChampion = true;
    [NonSerialized] public bool achievePrecise = true;
    [NonSerialized] public bool achieveManOfPrinciple = true;

    [NonSerialized] public AchieveQuickShooterTimerController achieveQuickShooter;
    #endregion
}
