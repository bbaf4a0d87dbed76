using System;
using GameAnalyticsSDK;

/// <summary>
/// Shown when the blocker of the highest level is done (its condition met or its timer run out):
/// it clears the lock and says so.
/// </summary>
public class UnlockCompleteView : ViewController
{
    public UILabel title;

    [NonSerialized]
    public int levelNumber;

    public override void Init()
    {
        base.Init();
        title.text = string.Format(InstancesManager.LocalizationManager.GetLocalizedStringUseID("ID_Text_Window_Caption_Level", true), levelNumber);

        LevelInfo info = PlayerController.Instance.GetLevelInfo(levelNumber);
        GameLevelModel model = GameController.Instance.GetLevel(levelNumber, true);
        if (info == null || model == null || info.curLockTimerState == LevelInfo.ChestState.Cleared)
        {
            return;
        }
        if (info.curLockTimerState == LevelInfo.ChestState.Empty)
        {
            // Opened by the condition before any timer ran: the keys it took are spent.
            GameAnalytics.NewDesignEvent("Blockers:" + model.Name + ":ConditionCompleted");
            if (model.BlockerModel.AchieveModel.Type == AchievementTypes.KeysCollector)
            {
                PlayerInfoModel player = PlayerController.Instance.PlayerInfo;
                ResourceAnalytics.Report(true, BonusType.UnlockKey, player.GetBonusCount(BonusType.UnlockKey), ResourceAnalytics.ItemType.Blocker, model.Name);
                player.RemoveBonus(BonusType.UnlockKey, -1);
            }
        }
        else
        {
            GameAnalytics.NewDesignEvent("Blockers:" + model.Name + ":TimerEnded");
        }
        info.curLockTimerState = LevelInfo.ChestState.Cleared;
        InstancesManager.PlayersManager.SaveCurrentPlayer();
    }

    public void OnOkClicked()
    {
        Close();
    }
}
