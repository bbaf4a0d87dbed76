/*
 * Window for a level behind a blocker, where the player either waits for a timer or unlocks early.
 * Callers must set model, modelInfo, timer and playerInfo before Init. Init picks the keys or
 * achievement condition panel, sets the button text and starts listening to the timer. An early
 * unlock stops the timer and unlocks the condition panel. When the timer finishes, the lock state
 * is saved as cleared, the window closes and OnLevelUnlocked is raised once it has closed.
 */
using GameAnalyticsSDK;
using System;
using UnityEngine;

public class UnlockLevelsView : ViewController
{
    public event Action OnLevelUnlocked;

    public UILabel timerMessage;

    public UILabel timerText;

    public UILabel unlockButtonText;

    public UISprite crystalIcon;

    public UnlockLevelsConditionContent keysBlocker;

    public UnlockLevelsConditionContent achieveBlocker;

    protected UnlockLevelsConditionContent conditionContent;


    [NonSerialized]
    public GameLevelModel model;

    [NonSerialized]
    public LevelInfo modelInfo;

    [NonSerialized]
    public Timer timer;

    [NonSerialized]
    public PlayerInfoModel playerInfo;

    protected ViewControllerReference<CountersPanelView> countersWindow;

    protected bool unlockConditionDone = false;

    protected bool unlockWasBought = false;

    public override void Init()
    {
        base.Init();
        ProcessBackButton = false;

        conditionContent = model.BlockerModel.AchieveModel.Type == AchievementTypes.KeysCollector ? keysBlocker : achieveBlocker;
        conditionContent.gameObject.SetActive(true);
        // Init reports whether the blocker condition is already met; if so, the button switches to
        // a free instant unlock.
        unlockConditionDone = conditionContent.Init(model.BlockerModel);

        if (!unlockConditionDone)
        {
            string price = model.BlockerModel.UnlockCost.ToString();
            if (model.BlockerModel.IsRealMoneyUnlock)
            {
                ProductsManager.ProductIdentity prodIdentity = InstancesManager.ProductsManager.GetProduct(model.BlockerModel.UnlockProductSKU);
                // The store-formatted price replaces the crystal cost only when product info is
                // available, and the crystal icon is then hidden.
                if (prodIdentity != null && prodIdentity.info != null)
                {
                    price = prodIdentity.info.GetFormatPrice();
                    crystalIcon.gameObject.SetActive(false);
                }
            }
            unlockButtonText.text = string.Format(LocalizationManager.GetLocalizedString("ID_Text_UnlockLevels_Button_Unlock"), price);
        }
        else
        {
            unlockButtonText.text = LocalizationManager.GetLocalizedString("ID_Text_UnlockLevels_Button_InstantUnlock");
            crystalIcon.gameObject.SetActive(false);
        }

        timer.OnTick += timer_OnTick;
        timer.OnTimerFinished += timer_OnTimerFinished;

        // Fills the countdown label at once instead of waiting for the first tick.
        timer_OnTick(timer);
    }

    public override void Show()
    {
        base.Show();
        // The counters panel lives as long as this window; CloseSingle closes it.
        countersWindow = InstancesManager.WindowsManager.CreateWindow<CountersPanelView>(this, new CountersPanelStarter(), null);
        countersWindow.View.Show();
    }

    protected override void CloseSingle()
    {
        base.CloseSingle();
        countersWindow.View.Close();
    }

    void timer_OnTimerFinished(Timer obj)
    {
        if (unlockConditionDone)
        {
            GameAnalytics.NewDesignEvent("Blockers:" + model.Name + ":ConditionCompleted");

            if (model.BlockerModel.AchieveModel.Type == AchievementTypes.KeysCollector)
            {
                ResourceAnalytics.Report(true, BonusType.UnlockKey, playerInfo.GetBonusCount(BonusType.UnlockKey), ResourceAnalytics.ItemType.Blocker, model.Name);
                playerInfo.RemoveBonus(BonusType.UnlockKey, -1);
            }
        }

        modelInfo.curLockTimerState = LevelInfo.ChestState.Cleared;
        InstancesManager.PlayersManager.SaveCurrentPlayer();

        timer = null;
        Close();
        // OnLevelUnlocked is raised from the window-closed event, not directly here.
        OnWindowClosed += UnlockLevelsView_OnWindowClosed;

        // TimerEnded is only reported when the player did not pay to unlock.
        if (!unlockWasBought)
        {
            GameAnalytics.NewDesignEvent("Blockers:" + model.Name + ":TimerEnded");
        }
    }

    void UnlockLevelsView_OnWindowClosed(ViewController obj)
    {
        if (OnLevelUnlocked != null)
        {
            OnLevelUnlocked();
        }
    }

    void timer_OnTick(Timer obj)
    {
        timerText.text = timer.GetRemainingTimeString();
    }

    void Unlock()
    {
        timer.Stop(true);
        conditionContent.Unlock();
    }

    public void UnlockByMoney()
    {
        unlockWasBought = true;
        Unlock();
    }

    public void OnUnlockClicked()
    {
        if (unlockConditionDone)
        {
            Unlock();
        }
        else if (model.BlockerModel.IsRealMoneyUnlock)
        {
            ProductsManager.ProductIdentity prodIdentity = InstancesManager.ProductsManager.GetProduct(model.BlockerModel.UnlockProductSKU);
            if (prodIdentity != null)
            {
                InstancesManager.ProductsManager.Buy(prodIdentity);
            }
        }
        else if(playerInfo.Crystals >= model.BlockerModel.UnlockCost)
        {
            // Crystals are spent and reported before unlocking, and the bought flag stops the
            // TimerEnded event from being reported.
            playerInfo.Crystals -= model.BlockerModel.UnlockCost;
            ResourceAnalytics.Report(true, ResourceAnalytics.ResourceType.Crystal, model.BlockerModel.UnlockCost, ResourceAnalytics.ItemType.Blocker, model.Name);

            unlockWasBought = true;
            Unlock();
        }
        else
        {
            GameController.ShowBank(this);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Drops all unlock listeners and detaches from the timer if the view still holds it.
        OnLevelUnlocked = null;

        if (timer != null)
        {
            timer.OnTick -= timer_OnTick;
            timer.OnTimerFinished -= timer_OnTimerFinished;
        }
    }
}
