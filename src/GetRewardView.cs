/*
 * Init shows the reward's sprite and count, and OnGetClicked gives it and closes the window. The
 * back button and a background click both go through OnGetClicked, so they give the reward too.
 * With a map loaded the reward is passed to DropController as a drop with its origin; otherwise it
 * goes straight to the player and is reported to ResourceAnalytics here.
 */
using System;

/// <summary>
/// Shows a reward and gives it on Get: as a drop on the map, straight to the player elsewhere.
/// </summary>
public class GetRewardView : ViewController
{
    public UISprite icon;
    public UILabel countLabel;

    [NonSerialized]
    public BonusType rewardType;
    [NonSerialized]
    public int rewardCount;
    [NonSerialized]
    public ResourceAnalytics.ItemType resourceOriginType;
    [NonSerialized]
    public string resourceItemId = string.Empty;

    /// <summary>
    /// Set by the first OnGetClicked, so later calls only close.
    /// </summary>
    protected bool rewardGiven;

    public override void Init()
    {
        base.Init();
        icon.spriteName = BonusHelper.GetBonusSprite(rewardType, BonusHelper.BonusSpriteType.UIList);
        countLabel.text = "x" + rewardCount;
    }

    public void OnGetClicked()
    {
        // A count of zero or less gives nothing, but the window still closes.
        if (!rewardGiven && rewardCount > 0)
        {
            if (MapController.Instance != null)
            {
                DropController.Instance.AddAndShowDrop(rewardType, rewardCount, false, resourceOriginType, resourceItemId);
            }
            else
            {
                PlayerController.Instance.AddBonus(rewardType, rewardCount);
                ResourceAnalytics.Report(false, rewardType, rewardCount, resourceOriginType, resourceItemId);
            }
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
