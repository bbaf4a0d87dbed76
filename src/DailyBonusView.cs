using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Daily bonus calendar: one cell per day of the streak, today's reward given on Get. A day with no
/// item type is a surprise: its reward is drawn from the other days' rewards when the day comes and
/// kept in DailyBonusData until the streak breaks.
/// </summary>
public class DailyBonusView : ViewController
{
    public UIGrid grid;
    public BonusItem itemTemplate;

    [NonSerialized]
    public DailyBonusModel model;
    [NonSerialized]
    public PlayerInfoModel player;

    protected DailyBonusModel.BonusDescription todayBonus;
    protected bool rewardGiven;

    public override void Init()
    {
        base.Init();

        DailyBonusData data = model.GetSafeDynamicModelData(DailyBonusData.DataTypeName, () => new DailyBonusData());
        int today = player.ContinueusStartupSequence;
        int maxDay = model.GetMaxDay();
        itemTemplate.gameObject.SetActive(false);

        for (int day = 1; day <= maxDay; day++)
        {
            DailyBonusModel.BonusDescription descr = model.Descriptions.Find(d => d.Day == day);
            if (descr == null)
            {
                continue;
            }
            bool unknown = descr.ItemType == BonusType.None;
            if (unknown && day == today && !data.Overrides.ContainsKey(day))
            {
                data.Overrides[day] = DrawSurprise(day);
            }
            DailyBonusModel.BonusDescription shown = descr;
            if (data.Overrides.ContainsKey(day))
            {
                shown = data.Overrides[day];
                unknown = day >= today;
            }
            if (day == today)
            {
                todayBonus = shown;
            }

            BonusItem.State state = day < today ? BonusItem.State.Acquired : (day == today ? BonusItem.State.Current : BonusItem.State.Locked);
            BonusItem item = Instantiate(itemTemplate);
            item.transform.parent = grid.transform;
            item.transform.localPosition = Vector3.zero;
            item.transform.localScale = Vector3.one;
            item.gameObject.SetActive(true);
            item.Init(this, shown, state, unknown);
        }
        grid.Reposition();
    }

    /// <summary>
    /// A copy of a random known day's reward, for the given day.
    /// </summary>
    protected DailyBonusModel.BonusDescription DrawSurprise(int day)
    {
        List<DailyBonusModel.BonusDescription> known = model.Descriptions.FindAll(d => d.ItemType != BonusType.None);
        DailyBonusModel.BonusDescription result = known.Count > 0
            ? known[Randomizer.GetRandValue(0, known.Count)].Clone() as DailyBonusModel.BonusDescription
            : new DailyBonusModel.BonusDescription();
        result.Day = day;
        return result;
    }

    /// <summary>
    /// Gives today's reward once: as a drop on the map, straight to the player elsewhere.
    /// </summary>
    public void OnGetClicked()
    {
        if (!rewardGiven && todayBonus != null && todayBonus.ItemType != BonusType.None)
        {
            string itemId = "DailyBonus" + todayBonus.Day;
            if (MapController.Instance != null)
            {
                DropController.Instance.AddAndShowDrop(todayBonus.ItemType, todayBonus.Count, false, ResourceAnalytics.ItemType.Unknown, itemId);
            }
            else
            {
                PlayerController.Instance.AddBonus(todayBonus.ItemType, todayBonus.Count);
                ResourceAnalytics.Report(false, todayBonus.ItemType, todayBonus.Count, ResourceAnalytics.ItemType.Unknown, itemId);
            }
            InstancesManager.PlayersManager.SaveCurrentPlayer();
        }
        rewardGiven = true;
        Close();
    }

    public override void OnBackButton()
    {
        OnGetClicked();
    }

    public override void OnBackgroundClick()
    {
        OnGetClicked();
    }
}
