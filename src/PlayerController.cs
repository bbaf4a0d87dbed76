/*
 * Runs the player-side game logic behind one lazily created instance: lives that recover on a
 * timer, a separate infinite-lives timer, applying store purchases and rewards, the daily bonus
 * streak, level blockers, social gifts and the local notifications scheduled on pause. The
 * constructor loads the player model and the saved progress, history and popup data from
 * CurrentGameState, creating and registering any that are missing. It then credits lives earned
 * while the game was closed and subscribes to pause, quit and social events. The shared state is
 * playerInfo, together with the lifeTimer and infiniteLivesTimer fields, which are null whenever
 * no such timer is running. Life counting depends on PlayerInfo.PreviousLifeTimerStartTime, which
 * StartLifeTimer and OnPause set and CalcFinishedLifeTimerParameters reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerController
{
    /// <summary>
    /// Runs on the first read of Instance, so CurrentGameState must already hold the player model
    /// and data storage by then.
    /// </summary>
    protected PlayerController()
    {
        // Every later member reads playerInfo, so a missing model at this path, or one of another
        // type, leaves it null and the next line throws.
        playerInfo = CurrentGameState.Instance.GetModel(PlayerInfoModel.Path) as PlayerInfoModel;
        playerInfo.OnLivesCountChanged += playerInfo_OnLivesCountChanged;
        // A saved link named "Life" means a recovery timer was still running when the state was
        // saved; CreateLifeTimer registers timers under this name.
        lifeTimer = playerInfo.GetLinkedTimer("Life");
        if (lifeTimer == null)
        {
            int livesRecovered;
            float delta;
            // With no running timer, lives earned while the game was closed are credited from the
            // stored start time. For example, with a 600 s recovery time and 1400 s elapsed, this
            // gives 2 lives and 400 s left on the next timer.
            this.CalcFinishedLifeTimerParameters(out livesRecovered, out delta);
            IncrementLifes(livesRecovered);
            // At or above the maximum no timer is started, and lifeTimer stays null.
            if (playerInfo.LivesCount < playerInfo.Settings.MaxLivesCount)
            {
                StartLifeTimer(delta);
            }
        }
        else
        {
            // The restored timer keeps its own remaining time, so only the handlers need
            // attaching.
            LinkTimerEvents();
        }
        // An infinite-lives timer restored from the save keeps running, and only its handlers are
        // attached here.
        infiniteLivesTimer = playerInfo.GetLinkedTimer(PlayerInfoModel.InfinityLivesTimerName);
        if (infiniteLivesTimer != null)
        {
            LinkInfiniteLivesTimerEvents();
        }
        newElementsPopups = CurrentGameState.Instance.GetModel<NewElementsPopupsModel>("Tutorials.NewElementsPopups");
        replicPopups = CurrentGameState.Instance.GetModel<ReplicPopupsModel>("Tutorials.ReplicPopups");
        // Each of the three storages below follows a get-or-create pattern: a new instance is
        // added to GenericDataStorage under its type name, so later lookups by that name return
        // the same object.
        levelsProgress = CurrentGameState.Instance.GenericDataStorage.GetData<LevelsInfoStorage>(LevelsInfoStorage.DataTypeName);
        if (levelsProgress == null)
        {
            levelsProgress = new LevelsInfoStorage();
            CurrentGameState.Instance.GenericDataStorage.AddData(LevelsInfoStorage.DataTypeName, levelsProgress);
        }
        transactionsHistory = CurrentGameState.Instance.GenericDataStorage.GetData<TransactionsHistoryData>(TransactionsHistoryData.DataTypeName);
        if (transactionsHistory == null)
        {
            transactionsHistory = new TransactionsHistoryData();
            CurrentGameState.Instance.GenericDataStorage.AddData(TransactionsHistoryData.DataTypeName, transactionsHistory);
        }
        giftsRequestsHistory = CurrentGameState.Instance.GenericDataStorage.GetData<RequestsHistory>(RequestsHistory.DataTypeName);
        if (giftsRequestsHistory == null)
        {
            giftsRequestsHistory = new RequestsHistory();
            CurrentGameState.Instance.GenericDataStorage.AddData(RequestsHistory.DataTypeName, giftsRequestsHistory);
        }
        // When already logged in, the social profile is stored once under "PlayerInfo" and the
        // push user ID is set right away. Otherwise the static social events set the ID after
        // loading finishes and clear it on logout.
        if (InstancesManager.SocialManager.Logged)
        {
            SocialManager.Friend me = CurrentGameState.Instance.GenericDataStorage.GetData<SocialManager.Friend>("PlayerInfo");
            if (me == null)
            {
                CurrentGameState.Instance.GenericDataStorage.AddData("PlayerInfo", InstancesManager.SocialManager.Me);
            }
            InstancesManager.PushManager.SetUserID(InstancesManager.SocialManager.Me.ID);
        }
        else
        {
            SocialManager.OnLoadingCompleted += SocialManager_OnLoadingCompleted;
            SocialManager.OnLogout += SocialManager_OnLogout;
        }
        // Quitting is treated the same as pausing, so notifications are scheduled on both.
        InstancesManager.OnPause += OnPause;
        InstancesManager.OnQuit += delegate
        {
            OnPause(true);
        };
        // Called with false at startup, this only cancels notifications left from the previous
        // session.
        OnPause(false);
    }

    public static event Action<string, ProductsManager.ProductIdentity> OnTransactionComplete;

    /// <summary>
    /// Raised before the finished timer's lives are credited.
    /// </summary>
    public event Action OnLifeTimerFinished;

    /// <summary>
    /// Forwarded from the life timer, which ticks every 1000 ms as set in CreateLifeTimer.
    /// </summary>
    public event Action<Timer> OnLifeTimerTick;

    public event Action<Timer> OnInfiniteLivesTimerTick;

    /// <summary>
    /// The argument is true when a new infinite-lives timer starts or the current one expires, and
    /// false when ApplyInfiniteLives extends a running timer.
    /// </summary>
    public event Action<bool> OnInfiniteLivesModeChanged;

    public event Action OnGiftsApplied;

    public event Action OnGiftsWereSent;

    /// <summary>
    /// Creates the controller on first access; every static helper below goes through this
    /// property.
    /// </summary>
    public static PlayerController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new PlayerController();
            }
            return instance;
        }
    }

    public PlayerInfoModel PlayerInfo
    {
        get
        {
            return playerInfo;
        }
    }

    public LevelsInfoStorage LevelsProgress
    {
        get
        {
            return levelsProgress;
        }
    }

    public TransactionsHistoryData TransactionsHistory
    {
        get
        {
            return transactionsHistory;
        }
    }

    public RequestsHistory GiftsRequestsHistory
    {
        get
        {
            return giftsRequestsHistory;
        }
    }

    public NewElementsPopupsModel NewElementsPopups
    {
        get
        {
            return newElementsPopups;
        }
    }

    public ReplicPopupsModel ReplicPopups
    {
        get
        {
            return replicPopups;
        }
    }

    /// <summary>
    /// After social loading completes, the push user ID is set to the logged-in player's ID.
    /// </summary>
    private void SocialManager_OnLoadingCompleted(bool obj)
    {
        InstancesManager.PushManager.SetUserID(InstancesManager.SocialManager.Me.ID);
    }

    private void SocialManager_OnLogout()
    {
        InstancesManager.PushManager.SetUserID(null);
    }

    /// <summary>
    /// Pausing ends the first session and, during a game with lives pending decrease and no life
    /// timer, stamps the current time as the life-timer start. Both pause and resume cancel all
    /// pending local notifications. Only a pause with notifications enabled schedules the four
    /// below again under fixed IDs 1 to 4, so after a resume none are left pending.
    /// </summary>
    private void OnPause(bool pause)
    {

        if (pause)
        {
            PlayerInfo.FirstSession = false;
            // The stamp makes the next constructor measure offline recovery from this moment.
            if (MPGame.inst != null && playerInfo.ShouldDecreaseLives && lifeTimer == null)
            {
                this.SetPreviousLifeTimerTimestamp();
            }
        }


        InstancesManager.PushManager.CancelAllNotifications();
        if (pause && SettingsModel.Instance.NotificationEnabled)
        {
            this.CreatePush_Live(1);
            this.CreatePush_DailyBonus(2);
            this.CreatePush_LongInactive(3);
            this.CreatePush_LevelUnlocked(4);
            return;
        }
    }
    

    /// <summary>
    /// Schedules the notice for when lives are full again: the current timer's remaining time plus
    /// one full recovery for each further missing life. With max 5, 2 lives, 600 s recovery and 120
    /// s remaining, this gives 120 + (5 - 3) * 600 = 1320 s. Nothing is sent at full lives or
    /// without a running timer.
    /// </summary>
    private void CreatePush_Live(int id)
    {
        if (playerInfo.LivesCount < playerInfo.Settings.MaxLivesCount)
        {
            if (lifeTimer != null)
            {
                float time = (float)(playerInfo.Settings.MaxLivesCount - (playerInfo.LivesCount + 1)) * playerInfo.Settings.LifeRecoveryTime;
                InstancesManager.PushManager.SendNotification(id, (float)Mathf.RoundToInt(lifeTimer.RemainingTimeSec + time), InstancesManager.Settings.productName, LocalizationManager.GetLocalizedString("ID_Text_Push_Live", true), Color.grey, false, string.Empty, true, true, "app_icon");
            }
        }
    }

    private void CreatePush_DailyBonus(int id)
    {
        DateTime now = DateTime.Now;
        DateTime tomorrow = now.AddDays(1.0);
        // Always targets 11:28 local time on the next calendar day, even if today's 11:28 is still
        // ahead. For example, from 20:00 the delay is 15 h 28 min = 55680 s.
        tomorrow = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, 11, 28, 0);
        TimeSpan rest = tomorrow - now;
        InstancesManager.PushManager.SendNotification(id, (float)((long)rest.TotalSeconds), InstancesManager.Settings.productName, LocalizationManager.GetLocalizedString("ID_Text_Push_DailyBonus", true), Color.grey, false, string.Empty, true, true, "app_icon");
    }

    private void CreatePush_LongInactive(int id)
    {
        // 172800 s is 48 hours. The message key gets a random numeric suffix, and this notice uses
        // its own sound file where the others pass an empty string.
        InstancesManager.PushManager.SendNotification(id, 172800f, InstancesManager.Settings.productName, LocalizationManager.GetLocalizedString("ID_Text_Push_LongInactive_" + Randomizer.GetRandValue(1, 6), true), Color.grey, true, "notification.wav", true, true, "app_icon");
    }

    /// <summary>
    /// Sent only when the highest reached level has an Active blocker whose timer still exists, and
    /// it fires when that timer would end.
    /// </summary>
    private void CreatePush_LevelUnlocked(int id)
    {
        LevelInfo maxLevelInfo = this.GetLevelInfo(PlayerInfo.MaxLevelNumber);
        if (maxLevelInfo != null)
        {
            if (maxLevelInfo.curLockTimerState == LevelInfo.ChestState.Active)
            {
                GameLevelModel levelModel = GameController.Instance.GetLevel(PlayerInfo.MaxLevelNumber, true);
                if (levelModel != null)
                {
                    Timer timer = BaseGameController.Instance.GetTimer(levelModel.BlockerTimerName);
                    if (timer != null)
                    {
                        InstancesManager.PushManager.SendNotification(id, (float)((long)timer.RemainingTimeSec), InstancesManager.Settings.productName, LocalizationManager.GetLocalizedString("ID_Text_Push_LevelTimerUnlock", true), Color.grey, false, string.Empty, true, true, "app_icon");
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Guarded so repeated calls do not start parallel minute counters; the flag stays set for the
    /// controller's lifetime.
    /// </summary>
    public void InitDiligentAchieve()
    {
        if (achieveDiligentInited)
        {
            return;
        }
        achieveDiligentInited = true;
        AchievementsController.Instance.DoForAllAchieves<AchieveMaxValueWithCounterData>(AchievementTypes.Diligent, delegate (AchieveMaxValueWithCounterData e)
        {
            e.InitValue();
        });
        StartAchieveDiligentTimer();
    }

    private void StartAchieveDiligentTimer()
    {
        // A fresh 60 s timer per round, flagged DontSave, so each expiry counts one minute of play
        // for every Diligent achievement.
        Timer timer = new Timer("AchieveDiligent", 60f)
        {
            DontSave = true
        };
        timer.OnTimerFinished += AchieveDiligentTimer_OnTimerFinished;
        timer.Start();
    }

    private void AchieveDiligentTimer_OnTimerFinished(Timer timer)
    {
        // The finished timer is detached before a new one is created, so each Timer object holds
        // this handler only once.
        timer.OnTimerFinished -= AchieveDiligentTimer_OnTimerFinished;
        AchievementsController.Instance.DoForAllAchieves<AchieveMaxValueWithCounterData>(AchievementTypes.Diligent, delegate (AchieveMaxValueWithCounterData e)
        {
            e.AddValue(1).TryShowNextAchieve();
        });
        StartAchieveDiligentTimer();
    }

    /// <summary>
    /// Keeps the life timer in step with the count: reaching the maximum stops it with callback
    /// true, and dropping below it starts a full interval if none is running. Every change also
    /// saves the player.
    /// </summary>
    private void playerInfo_OnLivesCountChanged()
    {
        if (playerInfo.LivesCount >= playerInfo.Settings.MaxLivesCount)
        {
            StopLifeTimer(true);
        }
        else
        {
            if (lifeTimer == null)
            {
                StartLifeTimer(playerInfo.Settings.LifeRecoveryTime);
            }
        }
        InstancesManager.PlayersManager.SaveCurrentPlayer();
    }

    /// <summary>
    /// Crystals and lives are set through their own properties, and every other type goes to the
    /// model's bonus store. The player is saved after each call.
    /// </summary>
    public void AddBonus(BonusType bonusType, int count)
    {
        if (bonusType == BonusType.Crystals)
        {
            PlayerInfo.Crystals += count;
        }
        else if (bonusType == BonusType.Life)
        {
            PlayerInfo.LivesCount += count;
        }
        else
        {
            PlayerInfo.AddBonus(bonusType, count);
        }
        InstancesManager.PlayersManager.SaveCurrentPlayer();
    }

    /// <summary>
    /// Rolls the level's permanent and temporary rewards and returns the granted amount per bonus
    /// type, also turning each one into a drop. A null model returns an empty dictionary and adds
    /// no drops.
    /// </summary>
    public Dictionary<BonusType, int> AddLevelRandomRewards(GameLevelModel model, int limit)
    {
        Dictionary<BonusType, int> addedBonuses = new Dictionary<BonusType, int>();
        if (model != null)
        {
            List<GameLevelModel.RewardItem> rewards = new List<GameLevelModel.RewardItem>();
            rewards.AddRange(model.Rewards);
            rewards.AddRange(model.TempRewards);
            // Temporary rewards are consumed on every call, whether or not any of them wins its
            // roll.
            model.TempRewards.Clear();
            // Visiting rewards in random order keeps the type limit from always favoring the first
            // entries in the list.
            int[] randomOrder = Randomizer.CreateRandomOrder(0, rewards.Count);
            LevelInfo levelInfo = GetLevelInfo(GameController.Instance.GetLevelNumber(model));
            for (int i = 0; i < randomOrder.Length; i++)
            {
                GameLevelModel.RewardItem rewardItem = rewards[randomOrder[i]];
                if (rewardItem.OnlyOnce && levelInfo.acquiredRewards.Contains(rewardItem.ItemType))
                {
                    continue;
                }
                // A reward wins when a roll in [0, 1] does not exceed its Probability, so 1 always
                // wins and 0 only wins on an exact zero roll.
                float randValue = Randomizer.GetRandValue(0f, 1f);
                if (randValue <= rewardItem.Probability)
                {
                    if (!addedBonuses.ContainsKey(rewardItem.ItemType))
                    {
                        // limit caps distinct bonus types, not items. With limit 1 and winning
                        // rewards A, B, A in that order, B is skipped but the second A still adds
                        // to A's count.
                        if (addedBonuses.Count >= limit)
                        {
                            continue;
                        }
                        addedBonuses[rewardItem.ItemType] = 0;
                    }
                    addedBonuses[rewardItem.ItemType] += rewardItem.Count;
                }
            }
            // Recording the granted types is what makes OnlyOnce rewards skip this level on later
            // calls.
            foreach (KeyValuePair<BonusType, int> pair in addedBonuses)
            {
                if (!levelInfo.acquiredRewards.Contains(pair.Key))
                {
                    levelInfo.acquiredRewards.Add(pair.Key);
                }
            }
        }
        foreach (KeyValuePair<BonusType, int> item in addedBonuses)
        {
            DropData drop = DropController.Instance.AddDrop(item.Key, item.Value);
            drop.ResourceOrigin = ResourceAnalytics.ItemType.LevelReward;
            // The drop's origin ID is the current level's file name, set only when a level model
            // is loaded.
            if (MPGame.inst.CurrentLevelModel != null)
            {
                drop.ResourceOriginID = MPGame.inst.CurrentLevelModel.fileName;
            }
        }
        return addedBonuses;
    }

    public LevelInfo GetLevelInfoRaw()
    {
        return this.GetLevelInfoRaw(playerInfo.CurrentLevelNumber);
    }

    /// <summary>
    /// Returns null for a level number with no model; otherwise it reads the raw entry from
    /// levelsProgress. IsLevelStillLocked treats a null raw entry as still locked.
    /// </summary>
    public LevelInfo GetLevelInfoRaw(int levelNumber)
    {
        GameLevelModel levelModel = GameController.Instance.GetLevel(levelNumber, true);
        if (levelModel != null)
        {
            return levelsProgress.GetLevelInfoRaw(levelNumber);
        }
        return null;
    }

    public LevelInfo GetLevelInfoRaw(GameLevelModel model)
    {
        return this.GetLevelInfoRaw(GameController.Instance.GetLevelNumber(model));
    }

    /// <summary>
    /// Same null guard as GetLevelInfoRaw, but it reads through levelsProgress.GetLevelInfo rather
    /// than the raw accessor.
    /// </summary>
    public LevelInfo GetLevelInfo(int levelNumber)
    {
        GameLevelModel levelModel = GameController.Instance.GetLevel(levelNumber, true);
        if (levelModel != null)
        {
            return levelsProgress.GetLevelInfo(levelNumber);
        }
        return null;
    }

    public LevelInfo GetLevelInfo()
    {
        return this.GetLevelInfo(playerInfo.CurrentLevelNumber);
    }

    public LevelInfo GetLevelInfo(GameLevelModel model)
    {
        return this.GetLevelInfo(GameController.Instance.GetLevelNumber(model));
    }


    private void lifeTimer_OnTick(Timer timer)
    {
        if (OnLifeTimerTick != null)
        {
            OnLifeTimerTick(timer);
        }
    }

    /// <summary>
    /// The lives are recomputed from the stored start time, not just incremented by one. With 600 s
    /// recovery, a timer started by StartLifeTimer(250) had its start stamped 350 s back, so at its
    /// end 600 s have elapsed, giving 1 life and a new full 600 s interval.
    /// </summary>
    private void lifeTimer_OnTimerFinished(Timer timer)
    {
        if (OnLifeTimerFinished != null)
        {
            OnLifeTimerFinished();
        }
        int livesRecovered;
        float delta;
        this.CalcFinishedLifeTimerParameters(out livesRecovered, out delta);
        IncrementLifes(livesRecovered);
        if (playerInfo.LivesCount < playerInfo.Settings.MaxLivesCount)
        {
            // lifeTimer still refers to the finished timer here, so CreateLifeTimer's
            // StopLifeTimer(false) releases it before the replacement starts.
            StartLifeTimer(delta);
        }
    }

    /// <summary>
    /// The field is cleared even when no timer exists, and callback is passed to Timer.Stop
    /// unchanged.
    /// </summary>
    public void StopLifeTimer(bool callback)
    {
        if (lifeTimer != null)
        {
            lifeTimer.Stop(callback);
        }
        lifeTimer = null;
    }

    protected void SetPreviousLifeTimerTimestamp()
    {
        // CurSystemTime is in milliseconds: the code divides it by 1000 for seconds and multiplies
        // it by 10000 for DateTime ticks.
        this.PlayerInfo.PreviousLifeTimerStartTime = Timer.CurSystemTime;
    }

    /// <summary>
    /// The stored start is the start of the interval under way, delta seconds before its end, so a
    /// partial interval still earns its life when it ends.
    /// </summary>
    public void StartLifeTimer(float delta)
    {
        this.SetPreviousLifeTimerTimestamp();
        // For example, with 600 s recovery and delta 200, the start moves back (600 - 200) * 1000
        // = 400000 ms.
        this.PlayerInfo.PreviousLifeTimerStartTime -= (long)((playerInfo.Settings.LifeRecoveryTime - delta) * 1000f);
        this.CreateLifeTimer(delta);
    }

    /// <summary>
    /// Any previous life timer is stopped without callback before the replacement is built, so at
    /// most one life timer is referenced here. Handlers are attached before Start. The link
    /// returned by Start is stored only when none exists under "Life", so a restored link is not
    /// added twice.
    /// </summary>
    private void CreateLifeTimer(float duration)
    {
        StopLifeTimer(false);
        lifeTimer = new Timer("Life", duration)
        {
            TickInterval = 1000L,
        };
        LinkTimerEvents();
        TimerLinkData link = lifeTimer.Start();
        if ((PlayerInfo.GetLinkedTimer(lifeTimer.Name) == null) && (link != null))
        {
            PlayerInfo.AddLinkedTimer(link);
        }
    }

    private void LinkTimerEvents()
    {
        lifeTimer.OnTimerFinished += lifeTimer_OnTimerFinished;
        lifeTimer.OnTick += lifeTimer_OnTick;
    }

    private void LinkInfiniteLivesTimerEvents()
    {
        infiniteLivesTimer.OnTimerFinished += this.OnInfiniteLivesTimerFinished;
        infiniteLivesTimer.OnTick += this.OnInfiniteLivesTimerTickInternal;
    }

    /// <summary>
    /// Returns how many whole recovery intervals have passed since the stored start, rounded to
    /// nearest, and the seconds left in the interval after them, clamped to [0, LifeRecoveryTime].
    /// A zero start time means no recorded timer, which gives no lives and a full interval.
    /// </summary>
    private void CalcFinishedLifeTimerParameters(out int lifesRecovered, out float delta)
    {
        if (playerInfo.PreviousLifeTimerStartTime == 0L)
        {
            lifesRecovered = 0;
            delta = playerInfo.Settings.LifeRecoveryTime;
            return;
        }
        long time = Timer.CurSystemTime;
        lifesRecovered = Mathf.RoundToInt((float)(time - playerInfo.PreviousLifeTimerStartTime) / 1000f / playerInfo.Settings.LifeRecoveryTime);
        // Rounding up can credit an interval that has not ended. For example, 1700 s with 600 s
        // recovery gives 3 lives and 600 - (1700 - 1800) = 700, which the clamp below cuts to 600.
        delta = Mathf.Round(playerInfo.Settings.LifeRecoveryTime - ((float)(time - playerInfo.PreviousLifeTimerStartTime) / 1000f - (float)lifesRecovered * playerInfo.Settings.LifeRecoveryTime));
        if (delta < 0.0f)
        {
            delta = 0.0f;
        }
        if (delta > playerInfo.Settings.LifeRecoveryTime)
        {
            delta = playerInfo.Settings.LifeRecoveryTime;
        }
    }

    /// <summary>
    /// Adds lives without passing the maximum and does nothing once the maximum is reached. With
    /// max 5, 3 lives and increment 4, only 2 are added, and analytics reports the applied amount.
    /// </summary>
    protected void IncrementLifes(int increment)
    {
        if (this.playerInfo.LivesCount >= this.playerInfo.Settings.MaxLivesCount)
        {
            return;
        }
        if (this.playerInfo.LivesCount + increment > this.playerInfo.Settings.MaxLivesCount)
        {
            increment = this.playerInfo.Settings.MaxLivesCount - this.playerInfo.LivesCount;
        }
        this.playerInfo.LivesCount += increment;
        ResourceAnalytics.Report(false, ResourceAnalytics.ResourceType.Life, (float)increment, ResourceAnalytics.ItemType.Timer, "Life");
    }

    public Timer GetLifeTimer()
    {
        return lifeTimer;
    }

    public Timer GetInfiniteLivesTimer()
    {
        return infiniteLivesTimer;
    }

    /// <summary>
    /// Opens the purchase confirmation window at once; count 0 is what packs pass.
    /// </summary>
    private void ShowSuccessWindow(int count, PurchaseSucceededView.MessageType type = PurchaseSucceededView.MessageType.Bank)
    {
        InstancesManager.WindowsManager.CreateWindow(new PurchaseSucceededStarter(count, type), null).View.Show();
    }

    /// <summary>
    /// Dispatches on the runtime type of the product's data: crystal item, pack or level blocker.
    /// Null data does nothing. Any other non-null data still turns off level-exit auto ads, which
    /// happens after every dispatch.
    /// </summary>
    public void ApplyProduct(ProductsManager.ProductIdentity product)
    {
        if (product.Data == null)
        {
            return;
        }
        if (product.Data is CrystalShopModel.Item)
        {
            CrystalShopModel.Item item = product.Data as CrystalShopModel.Item;
            this.ApplyCrystals(item);
        }
        else if (product.Data is PackDescription)
        {
            PackDescription pack = product.Data as PackDescription;
            this.ApplyPack(pack);
        }
        else if (product.Data is GameLevelModel)
        {
            GameLevelModel level = product.Data as GameLevelModel;
            this.ApplyBlockerUnlock(level);
        }
        this.PlayerInfo.IsLevelExitAutoAdsEnabled = false;
    }

    protected void ApplyCrystals(CrystalShopModel.Item item)
    {
        // Inside a running game the crystals are added, reported and confirmed in a window;
        // outside one they are shown as a drop through DropController.
        if (MPGame.inst != null)
        {
            this.AddBonus(BonusType.Crystals, item.amount);
            ResourceAnalytics.Report(false, ResourceAnalytics.ResourceType.Crystal, (float)item.amount, ResourceAnalytics.ItemType.Purchase, InstancesManager.FirstSessionAnalyticsPrefix + InstancesManager.LevelsManager.CurLevel.GetName());
            this.ShowSuccessWindow(item.amount, PurchaseSucceededView.MessageType.Bank);
        }
        else
        {
            DropController.Instance.AddAndShowDrop(BonusType.Crystals, item.amount, false, ResourceAnalytics.ItemType.Purchase, item.sku);
        }
        if (item.infinityLivesDuration > 0)
        {
            // infinityLivesDuration is passed unchanged as seconds, while packs convert hours.
            this.ApplyInfiniteLives((float)item.infinityLivesDuration);
        }
    }

    /// <summary>
    /// Grants every item in the pack, directly with one analytics report inside a game, or as one
    /// drop per item outside it.
    /// </summary>
    protected void ApplyPack(PackDescription description)
    {
        if (MPGame.inst != null)
        {
            for (int i = 0; i < description.Items.Count; i++)
            {
                this.AddBonus(description.Items[i].ItemType, description.Items[i].Amount);
            }
            ResourceAnalytics.Report(false, ResourceAnalytics.ResourceType.Bonus, 1f, ResourceAnalytics.ItemType.FeaturedPack, description.Name);
            this.ShowSuccessWindow(0, PurchaseSucceededView.MessageType.Bank);
        }
        else
        {
            for (int j = 0; j < description.Items.Count; j++)
            {
                DropController.Instance.AddAndShowDrop(description.Items[j].ItemType, description.Items[j].Amount, false, ResourceAnalytics.ItemType.FeaturedPack, description.Name);
            }
        }
        if (description.UnlimitedLivesTime > 0)
        {
            // UnlimitedLivesTime is in hours, so 2 becomes 7200 s.
            this.ApplyInfiniteLives((float)(description.UnlimitedLivesTime * 60 * 60));
        }
    }

    protected void ApplyBlockerUnlock(GameLevelModel level)
    {
        // If the unlock window is open, it handles the paid unlock itself. Otherwise the level's
        // blocker is cleared here, with an unlock-key removal first for key-collector blockers.
        UnlockLevelsView wnd = InstancesManager.WindowsManager.GetWindow(WindowsManager.GetFullWindowTypeName(new UnlockLevelsStarter()), 0) as UnlockLevelsView;
        if (wnd != null)
        {
            wnd.UnlockByMoney();
        }
        else
        {
            LevelInfo info = this.GetLevelInfoRaw(level);
            if (info == null)
            {
                return;
            }
            if (level.BlockerModel.AchieveModel.Type == AchievementTypes.KeysCollector)
            {
                ResourceAnalytics.Report(true, BonusType.UnlockKey, (float)this.playerInfo.GetBonusCount(BonusType.UnlockKey), ResourceAnalytics.ItemType.Blocker, level.Name);
                this.playerInfo.RemoveBonus(BonusType.UnlockKey, -1);
            }
            // Cleared is what makes IsLevelStillLocked return false for this level.
            info.curLockTimerState = LevelInfo.ChestState.Cleared;
        }
    }

    /// <summary>
    /// Fills lives to the maximum and runs one infinite-lives timer. Buying while one runs carries
    /// its remaining time into the new one, so 3600 s left plus a 7200 s purchase gives 10800 s.
    /// The old timer is stopped without callback and replaced under the same name, and its link is
    /// added every time.
    /// </summary>
    public void ApplyInfiniteLives(float duration)
    {
        PlayerInfo.LivesCount = PlayerInfo.Settings.MaxLivesCount;

        bool createNewTimer = true;
        if (this.infiniteLivesTimer != null)
        {
            createNewTimer = false;
            duration += this.infiniteLivesTimer.RemainingTimeSec;
            this.infiniteLivesTimer.Stop(false);
        }
        this.infiniteLivesTimer = new Timer(PlayerInfoModel.InfinityLivesTimerName, duration)
        {
            TickInterval = 1000L,
        };
        LinkInfiniteLivesTimerEvents();
        TimerLinkData link = infiniteLivesTimer.Start();
        PlayerInfo.AddLinkedTimer(link);
        if (OnInfiniteLivesModeChanged != null)
        {
            OnInfiniteLivesModeChanged(createNewTimer);
        }
    }

    private void OnInfiniteLivesTimerTickInternal(Timer timer)
    {
        if (OnInfiniteLivesTimerTick != null)
        {
            OnInfiniteLivesTimerTick(timer);
        }
    }

    /// <summary>
    /// Clearing the field first means handlers of the event see infinite mode as off.
    /// </summary>
    private void OnInfiniteLivesTimerFinished(Timer timer)
    {
        this.infiniteLivesTimer = null;
        if (OnInfiniteLivesModeChanged != null)
        {
            OnInfiniteLivesModeChanged(true);
        }
    }

    /// <summary>
    /// Uses the same day test as ShowDailyBonusIfNeeded. Under one full day, a different day of
    /// month counts as 1: 23:00 to 01:00 the next day gives 0 full days but a day difference of 1,
    /// so true. Two or more full days give false.
    /// </summary>
    private bool IsDailyBonusActiveAtDate(DateTime date)
    {
        DateTime previousStartup = new DateTime(PlayerInfo.PreviousStartupTime * 10000L);
        int days = (date - previousStartup).Days;
        if (days < 1)
        {
            days = Mathf.Abs(date.Day - previousStartup.Day);
            if (days >= 1)
            {
                days = 1;
            }
        }
        if (days == 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The first call only stamps the startup time. Later calls compute days since the previous
    /// startup: exactly 1 advances the streak and shows the bonus window, and more than 1 resets
    /// the streak to 0 and clears the bonus overrides. The stamp is then updated and the player
    /// saved. Returns the window, or null when none was shown.
    /// </summary>
    public ViewControllerReference<DailyBonusView> ShowDailyBonusIfNeeded()
    {
        ViewControllerReference<DailyBonusView> wnd = null;
        if (PlayerInfo.PreviousStartupTime == 0L)
        {
            PlayerInfo.PreviousStartupTime = Timer.CurSystemTime;
        }
        else
        {
            DateTime previousStartup = new DateTime(PlayerInfo.PreviousStartupTime * 10000L);
            DateTime now = new DateTime(Timer.CurSystemTime * 10000L);
            int days = (now - previousStartup).Days;
            if (days < 1)
            {
                // Comparing day-of-month also makes month ends count, for example 31st to 1st
                // gives |1 - 31| = 30, which becomes 1.
                days = Mathf.Abs(now.Day - previousStartup.Day);
                if (days >= 1)
                {
                    days = 1;
                }
            }
            else
            {
                // After at least one full day and past level 20, the special offer gets the
                // "#change#" marker once; Contains prevents appending it twice.
                if (PlayerInfo.MaxLevelNumber > 20)
                {
                    if (!PlayerInfo.CurrentSpecialOffer.Contains("#change#"))
                    {
                        PlayerInfo.CurrentSpecialOffer = PlayerInfo.CurrentSpecialOffer + "#change#";
                    }
                }
            }
            if (days == 1)
            {
                // The streak wraps: at the configured maximum day, for example 7, the next day
                // returns to 1.
                if (PlayerInfo.ContinueusStartupSequence < GameController.Instance.DailyBonuses.GetMaxDay())
                {
                    PlayerInfo.ContinueusStartupSequence++;
                }
                else
                {
                    PlayerInfo.ContinueusStartupSequence = 1;
                }
                wnd = InstancesManager.WindowsManager.CreateWindow<DailyBonusView>(new DailyBonusStarter(), null);
                wnd.View.Show();
            }
            if (days > 1)
            {
                PlayerInfo.ContinueusStartupSequence = 0;
                if (GameController.Instance.DailyBonuses.GetDynamicModelData<DailyBonusData>(DailyBonusData.DataTypeName) != null)
                {
                    GameController.Instance.DailyBonuses.GetDynamicModelData<DailyBonusData>(DailyBonusData.DataTypeName).Overrides.Clear();
                }
            }
            PlayerInfo.PreviousStartupTime = Timer.CurSystemTime;
        }
        InstancesManager.PlayersManager.SaveCurrentPlayer();
        return wnd;
    }

    /// <summary>
    /// True only when logged in and the social manager reports answered requests, the ones
    /// ApplyGifts can apply.
    /// </summary>
    public bool HasGifts()
    {
        return InstancesManager.SocialManager.Logged && InstancesManager.SocialManager.HasAnswered();
    }

    public bool HasGiftsRequests()
    {
        return InstancesManager.SocialManager.Logged && InstancesManager.SocialManager.HasRequests();
    }

    public List<SocialManager.GiftRequest> GetRequests()
    {
        return InstancesManager.SocialManager.GetRequests();
    }

    public List<SocialManager.GiftRequest> GetAnswered()
    {
        return InstancesManager.SocialManager.GetAnswered();
    }

    /// <summary>
    /// Sends a request for the given bonus type to the recipients; the result goes to OnAsked,
    /// which then calls ResultCallback. The analytics events below are sent right after the request
    /// call, outside the result handler: one per recipient and one for the whole request, with
    /// level -1 outside a game.
    /// </summary>
    public void AskForGift(List<SocialManager.Friend> recipients, BonusType requestType, Action<List<SocialManager.Friend>, bool> ResultCallback)
    {
        if (!InstancesManager.SocialManager.Logged)
        {
            return;
        }
        BonusShopModel.Item bonus = GameController.Instance.BonusesDatabase.GetBonusByType(requestType);
        InstancesManager.SocialManager.AskItem(recipients, new MagicPetalsGiftRequestData(bonus.type), LocalizationManager.GetLocalizedString("ID_Text_Ask_Message", true), InstancesManager.Settings.productName, delegate (List<SocialManager.Friend> r, bool s)
        {
            this.OnAsked(r, s, ResultCallback);
        });
        int levelNumber = -1;
        if (MPGame.inst != null)
        {
            levelNumber = playerInfo.CurrentLevelNumber;
        }
        for (int i = 0; i < recipients.Count; i++)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "BonusAsked:" + requestType + ":Level" + levelNumber);
        }
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "BonusAskedSingle:" + requestType + ":Level" + levelNumber);
    }

    /// <summary>
    /// On success the recipients are recorded in the request history, the player is saved and each
    /// recipient gets a remote push. ResultCallback receives the result either way.
    /// </summary>
    private void OnAsked(List<SocialManager.Friend> recipients, bool success, Action<List<SocialManager.Friend>, bool> ResultCallback)
    {
        if (success)
        {
            GiftsRequestsHistory.AddUsers(recipients);
            InstancesManager.PlayersManager.SaveCurrentPlayer();
            for (int i = 0; i < recipients.Count; i++)
            {
                InstancesManager.PushManager.SendRemoteNotification(recipients[i].ID, InstancesManager.SocialManager.Me.ImageURL, InstancesManager.Settings.productName, LocalizationManager.GetLocalizedString("ID_Text_Ask_Message", true));
            }
        }
        if (ResultCallback != null)
        {
            ResultCallback(recipients, success);
        }
    }

    /// <summary>
    /// Only answered requests are applied, each granting one of the requested bonus and then
    /// deleted; other entries are left untouched. The save and OnGiftsApplied happen once, and only
    /// if at least one gift was applied.
    /// </summary>
    public void ApplyGifts(List<SocialManager.GiftRequest> gifts)
    {
        if (!HasGifts())
        {
            return;
        }
        bool someGiftApplied = false;
        for (int i = 0; i < gifts.Count; i++)
        {
            SocialManager.GiftRequest gift = gifts[i];
            MagicPetalsGiftRequestData data = gift.Data as MagicPetalsGiftRequestData;
            if (gift.IsAnswer)
            {
                int count = 1;
                // With no map controller the bonus is added and reported directly; on the map it
                // appears as a drop instead.
                if (MapController.Instance == null)
                {
                    AddBonus(data.RequestType, 1);
                    ResourceAnalytics.Report(false, data.RequestType, (float)count, ResourceAnalytics.ItemType.Gift, data.RequestType.ToString());
                }
                else
                {
                    DropController.Instance.AddAndShowDrop(data.RequestType, count, false, ResourceAnalytics.ItemType.Gift, data.RequestType.ToString());
                }
                someGiftApplied = true;
                InstancesManager.SocialManager.DeleteGiftRequestItem(gift);
            }
        }
        if (someGiftApplied)
        {
            InstancesManager.PlayersManager.SaveCurrentPlayer();
            if (OnGiftsApplied != null)
            {
                OnGiftsApplied();
            }
        }
    }

    /// <summary>
    /// Answers the given requests and sends analytics per gift. Each Life gift also advances
    /// KindSoul achievements by one, before OnSent learns whether sending succeeded.
    /// </summary>
    public void SendGifts(List<SocialManager.GiftRequest> gifts, Action<List<SocialManager.Friend>, bool> OnSentCallback)
    {
        if (!InstancesManager.SocialManager.Logged)
        {
            return;
        }
        InstancesManager.SocialManager.Answer(gifts, string.Format(LocalizationManager.GetLocalizedString("ID_Text_Send_Message", true), InstancesManager.SocialManager.Me.Name), InstancesManager.Settings.productName, delegate (List<SocialManager.Friend> r, bool s)
        {
            this.OnSent(r, s, OnSentCallback);
        });
        int levelNumber = -1;
        if (MPGame.inst != null)
        {
            levelNumber = playerInfo.CurrentLevelNumber;
        }
        for (int i = 0; i < gifts.Count; i++)
        {
            MagicPetalsGiftRequestData data = gifts[i].Data as MagicPetalsGiftRequestData;
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "BonusSend:" + data.RequestType + ":Level" + levelNumber);
            if (data.RequestType == BonusType.Life)
            {
                AchievementsController.Instance.DoForAllAchieves<AchieveCounterData>(AchievementTypes.KindSoul, delegate (AchieveCounterData e)
                {
                    e.AddValue(1).TryShowNextAchieve();
                });
            }
        }
    }

    /// <summary>
    /// On success each recipient gets a remote push with the sender's name and OnGiftsWereSent is
    /// raised; onSentForward receives the result either way.
    /// </summary>
    private void OnSent(List<SocialManager.Friend> recipients, bool success, Action<List<SocialManager.Friend>, bool> onSentForward)
    {
        if (success)
        {
            for (int i = 0; i < recipients.Count; i++)
            {
                InstancesManager.PushManager.SendRemoteNotification(recipients[i].ID, InstancesManager.SocialManager.Me.ImageURL, InstancesManager.Settings.productName, string.Format(LocalizationManager.GetLocalizedString("ID_Text_Send_Message", true), InstancesManager.SocialManager.Me.Name));
            }
            if (OnGiftsWereSent != null)
            {
                OnGiftsWereSent();
            }
        }
        if (onSentForward != null)
        {
            onSentForward(recipients, success);
        }
    }

    /// <summary>
    /// Only unanswered requests are deleted. OnGiftsWereSent is still raised when logged in, even
    /// if nothing was removed.
    /// </summary>
    public void RejectGifts(List<SocialManager.GiftRequest> gifts)
    {
        if (!InstancesManager.SocialManager.Logged)
        {
            return;
        }
        for (int i = 0; i < gifts.Count; i++)
        {
            if (!gifts[i].IsAnswer)
            {
                InstancesManager.SocialManager.DeleteGiftRequestItem(gifts[i]);
            }
        }
        if (OnGiftsWereSent != null)
        {
            OnGiftsWereSent();
        }
    }

    public void InviteFriends()
    {
        InviteFriends(null, null);
    }

    public void InviteFriends(List<SocialManager.Friend> recipients, Action<List<string>> onInvited)
    {
        InstancesManager.SocialManager.Invite(recipients, LocalizationManager.GetLocalizedString("ID_Text_Invite_Message", true), delegate (List<string> r)
        {
            this.OnInvited(r, onInvited);
        });
    }

    /// <summary>
    /// A null recipient list skips the callback; otherwise the list is passed to it as received.
    /// </summary>
    private void OnInvited(List<string> recipients, Action<List<string>> onInvited)
    {
        if (recipients == null)
        {
            return;
        }
        for (int i = 0; i < recipients.Count; i++)
        {
            SocialManager.Friend friend = InstancesManager.SocialManager.GetFriendFromAll(recipients[i]);
            if (friend == null)
            {
                continue;
            }
        }
        if (onInvited != null)
        {
            onInvited(recipients);
        }
    }

    /// <summary>
    /// Each popup is shown for the current level unless its public flag is set. This method does
    /// not set those flags, so a caller must set them to stop repeats.
    /// </summary>
    public void ShowCurrentNewElementPopup()
    {
        if (!NewElementsPopupWasShown)
        {
            NewElementsPopupsModel.PopupItem newElementPopup = newElementsPopups.GetPopup(playerInfo.CurrentLevelNumber);
            if (newElementPopup != null)
            {
                MessagesController.Instance.ShowMessage(new NewElementsPopupStarter(newElementPopup.Name));
            }
        }
        if (!ReplicPopupWasShown)
        {
            NewElementsPopupsModel.PopupItem newElementReplic = replicPopups.GetPopup(playerInfo.CurrentLevelNumber);
            if (newElementReplic != null)
            {
                MessagesController.Instance.ShowMessage(new MainCharacterReplicaPopupStarter(newElementReplic.Name, false));
            }
        }
    }

    /// <summary>
    /// Unknown levels and levels whose model is not locked count as unlocked. A locked level with
    /// no raw progress entry counts as locked, and otherwise only the Cleared state unlocks it.
    /// </summary>
    public bool IsLevelStillLocked(int levelNumber)
    {
        GameLevelModel levelModel = GameController.Instance.GetLevel(levelNumber, true);
        if (levelModel == null)
        {
            return false;
        }
        if (!levelModel.IsLocked)
        {
            return false;
        }
        LevelInfo info = this.GetLevelInfoRaw(levelNumber);
        if (info == null)
        {
            return true;
        }
        return info.curLockTimerState != LevelInfo.ChestState.Cleared;
    }

    /// <summary>
    /// Shows the blocker window for a level that is still locked. On the first visit (state Empty)
    /// it starts the blocker timer, taking one unlock key for key-collector blockers when one is
    /// held. On later visits it uses the running timer, and a missing timer is taken to mean the
    /// wait is over, so the level is cleared and null is returned. Also returns null when that
    /// window is already open, in which case any timer started here keeps running.
    /// </summary>
    public ViewControllerReference<UnlockLevelsView> ShowUnlockLevelsWindowIfNeeded(int levelNumber)
    {
        if (this.IsLevelStillLocked(levelNumber))
        {
            LevelInfo info = this.GetLevelInfo(levelNumber);
            GameLevelModel model = GameController.Instance.GetLevel(levelNumber, true);
            Timer levelBlockedTimer = null;
            if (info.curLockTimerState == LevelInfo.ChestState.Empty)
            {
                if (model.BlockerModel.AchieveModel.Type == AchievementTypes.KeysCollector && this.PlayerInfo.GetBonusCount(BonusType.UnlockKey) > 0)
                {
                    ResourceAnalytics.Report(true, BonusType.UnlockKey, (float)this.PlayerInfo.GetBonusCount(BonusType.UnlockKey), ResourceAnalytics.ItemType.Blocker, "Init");
                    this.PlayerInfo.RemoveBonus(BonusType.UnlockKey, -1);
                }

                // UnlockTimeMS is in milliseconds, so 3600000 gives a 3600 s timer.
                levelBlockedTimer = new Timer(model.BlockerTimerName, (float)model.BlockerModel.UnlockTimeMS / 1000f)
                {
                    TickInterval = 1000L
                };
                levelBlockedTimer.Start();
                info.curLockTimerState = LevelInfo.ChestState.Active;
                InstancesManager.PlayersManager.SaveCurrentPlayer();
            }
            else
            {
                levelBlockedTimer = BaseGameController.Instance.GetTimer(model.BlockerTimerName);
                if (levelBlockedTimer == null)
                {
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Blockers:" + model.Name + ":TimerEnded");
                    info.curLockTimerState = LevelInfo.ChestState.Cleared;
                    InstancesManager.PlayersManager.SaveCurrentPlayer();
                    return null;
                }
            }
            UnlockLevelsStarter starter = new UnlockLevelsStarter(model, info, levelBlockedTimer);
            if (!InstancesManager.WindowsManager.HaveWindows(WindowsManager.GetFullWindowTypeName(starter)))
            {
                ViewControllerReference<UnlockLevelsView> unlockView = InstancesManager.WindowsManager.CreateWindow<UnlockLevelsView>(starter, null);
                unlockView.View.Show();
                return unlockView;
            }
        }
        return null;
    }

    /// <summary>
    /// Checks only the highest reached level. The completion window opens when that level is still
    /// locked and its blocker is satisfied: for Empty state, the blocker achievement's current star
    /// is done; otherwise its timer is gone or finished. It does not open while the unlock window
    /// is showing, and this method does not change the level's state.
    /// </summary>
    public ViewControllerReference<UnlockCompleteView> ShowUnlockLevelsCompleteWindowIfNeeded()
    {
        int levelNumber = PlayerInfo.MaxLevelNumber;
        if (!IsLevelStillLocked(levelNumber))
        {
            return null;
        }
        LevelInfo info = this.GetLevelInfo(levelNumber);
        GameLevelModel model = GameController.Instance.GetLevel(levelNumber, true);
        if (info.curLockTimerState == LevelInfo.ChestState.Empty)
        {
            if (!model.BlockerModel.AchieveModel.GetData(true).IsCurrentStarDone())
            {
                return null;
            }
        }
        else
        {
            Timer blockerTimer = BaseGameController.Instance.GetTimer(model.BlockerTimerName);
            if (blockerTimer != null && !blockerTimer.IsFinished)
            {
                return null;
            }
        }
        if (InstancesManager.WindowsManager.GetWindow(WindowsManager.GetFullWindowTypeName(new UnlockLevelsStarter()), 0) != null)
        {
            return null;
        }
        ViewControllerReference<UnlockCompleteView> unlockView = InstancesManager.WindowsManager.CreateWindow<UnlockCompleteView>(new UnlockCompleteStarter(), null);
        unlockView.View.Show();
        return unlockView;
    }

    /// <summary>
    /// Grants one bonus through PlayerInfo.AddBonus directly, so Crystals and Life are not routed
    /// as in AddBonus and no save happens here. setLevelAdsCompleted records the ad against the
    /// current level.
    /// </summary>
    public static void AddFreeBonusForAds(ViewController wnd, BonusType bonusType, bool setLevelAdsCompleted = true)
    {
        ResourceAnalytics.Report(false, ResourceAnalytics.ResourceType.Bonus, 1f, ResourceAnalytics.ItemType.Ads, wnd.GetType().ToString());
        Instance.PlayerInfo.AddBonus(bonusType, 1);
        if (setLevelAdsCompleted)
        {
            GameController.Instance.AdsSettings.AdsCompleted(bonusType, Instance.PlayerInfo.CurrentLevelNumber);
        }
    }

    /// <summary>
    /// Buys one bonus for crystals. It is free while the tutorial target is the first bonus
    /// purchase, and the Crystals type itself is refused. For example, cost 30 with 25 crystals
    /// returns false and changes nothing. On success the bonus is added, the price deducted and the
    /// player saved before analytics.
    /// </summary>
    public static bool BuyBonus(ViewController wnd, BonusShopModel.Item bonus)
    {
        int price = bonus.cost;

        if ((TutorialController.CurrentTarget is FirstBonusBuyTarget))
        {
            price = 0;
        } 

        if (bonus.type != BonusType.Crystals && Instance.PlayerInfo.Crystals >= price)
        {
            Instance.PlayerInfo.AddBonus(bonus.type, 1);
            Instance.PlayerInfo.Crystals -= price;
            InstancesManager.PlayersManager.SaveCurrentPlayer();
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "BonusBought:" + bonus.type + ":" + ResourceAnalytics.GetItemBuyPath(wnd, true), 1f);
            ResourceAnalytics.Report(true, ResourceAnalytics.ResourceType.Crystal, (float)price, ResourceAnalytics.ItemType.BuyBonus, bonus.type.ToString());
            ResourceAnalytics.Report(false, ResourceAnalytics.ResourceType.Bonus, 1f, ResourceAnalytics.ItemType.BuyBonus, wnd.GetType().ToString());
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same rules as BuyBonus, but it grants the pack's Amount at the pack's Price. Its design
    /// event carries the price as its value.
    /// </summary>
    public static bool BuyBonusPack(ViewController wnd, BonusShopModel.Item bonus, BonusShopModel.Item.ItemPack bonusPack)
    {
        int price = bonusPack.Price;
        if ((TutorialController.CurrentTarget is FirstBonusBuyTarget))
        {
            price = 0;
        }
        if (bonus.type != BonusType.Crystals && Instance.PlayerInfo.Crystals >= price)
        {
            Instance.PlayerInfo.AddBonus(bonus.type, bonusPack.Amount);
            Instance.PlayerInfo.Crystals -= price;
            InstancesManager.PlayersManager.SaveCurrentPlayer();
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent(InstancesManager.FirstSessionAnalyticsPrefix + "BonusBoughtPack:" + bonus.type + ":x" + bonusPack.Amount + ":" + ResourceAnalytics.GetItemBuyPath(wnd, true), (float)price);
            ResourceAnalytics.Report(true, ResourceAnalytics.ResourceType.Crystal, (float)price, ResourceAnalytics.ItemType.BuyBonus, bonus.type.ToString());
            ResourceAnalytics.Report(false, ResourceAnalytics.ResourceType.Bonus, (float)bonusPack.Amount, ResourceAnalytics.ItemType.BuyBonus, wnd.GetType().ToString());
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reads the storage from the given state as stored, so it can return null; unlike the
    /// constructor, it never creates one.
    /// </summary>
    public static LevelsInfoStorage GetLevelsStorage(CurrentGameState cgs)
    {
        return cgs.GenericDataStorage.GetData<LevelsInfoStorage>(LevelsInfoStorage.DataTypeName);
    }

    /// <summary>
    /// Set once by InitDiligentAchieve so that its minute counter starts only once.
    /// </summary>
    protected bool achieveDiligentInited;

    protected PlayerInfoModel playerInfo;

    /// <summary>
    /// Null when lives are full or no recovery timer is running; CreateLifeTimer and StopLifeTimer
    /// are the only places that replace it.
    /// </summary>
    protected Timer lifeTimer;

    /// <summary>
    /// Null outside infinite-lives mode; OnInfiniteLivesTimerFinished clears it.
    /// </summary>
    protected Timer infiniteLivesTimer;

    protected LevelsInfoStorage levelsProgress;

    protected TransactionsHistoryData transactionsHistory;

    protected RequestsHistory giftsRequestsHistory;

    protected NewElementsPopupsModel newElementsPopups;

    protected ReplicPopupsModel replicPopups;

    /// <summary>
    /// Read by ShowCurrentNewElementPopup to skip a popup already shown; this class never sets it.
    /// </summary>
    public bool NewElementsPopupWasShown;

    public bool ReplicPopupWasShown;

    /// <summary>
    /// Backing field for Instance, created on the first read of that property.
    /// </summary>
    protected static PlayerController instance = null;
}
