using System.Globalization;
using UnityEngine;

/// <summary>
/// Economy analytics: every gain (source) or spend (sink) of crystals, lives, boosters and level
/// continues, with what it was for. Each report is written to the console as one line, in the
/// form the GameAnalytics events use.
/// </summary>
public static class ResourceAnalytics
{
    public enum ResourceType
    {
        Crystal,
        Life,
        Bonus,
        ContinueLevel
    }

    public enum ItemType
    {
        Unknown,
        Purchase,
        BuyBonus,
        BuyLife,
        UseBonus,
        PlayLevel,
        LevelReward,
        TreasureChest,
        Gift,
        Ads,
        Timer,
        Blocker,
        FBLogin,
        FeaturedPack,
        GarreTia
    }

    public static void Report(bool isSink, ResourceType resource, float amount, ItemType itemType, string itemId)
    {
        Send(isSink, resource.ToString(), amount, itemType, itemId);
    }

    /// <summary>
    /// Crystals and lives are reported as their resource; any other bonus under its own name.
    /// </summary>
    public static void Report(bool isSink, BonusType resource, float amount, ItemType itemType, string itemId)
    {
        string name = resource == BonusType.Crystals ? ResourceType.Crystal.ToString()
            : resource == BonusType.Life ? ResourceType.Life.ToString() : resource.ToString();
        Send(isSink, name, amount, itemType, itemId);
    }

    /// <summary>
    /// Where a purchase was made: the window's type, after the place ("Map" or "Level<N>") when
    /// withPlace is set, e.g. "Level12:BonusShopView".
    /// </summary>
    public static string GetItemBuyPath(ViewController view, bool withPlace)
    {
        string path = view == null ? "Unknown" : view.GetType().Name;
        if (withPlace)
        {
            path = (MPGame.inst != null ? "Level" + PlayerController.Instance.PlayerInfo.CurrentLevelNumber : "Map") + ":" + path;
        }
        return path;
    }

    private static void Send(bool isSink, string resource, float amount, ItemType itemType, string itemId)
    {
        Debug.Log("[GameAnalytics] resource: " + (isSink ? "Sink " : "Source ") + resource + " "
            + amount.ToString(CultureInfo.InvariantCulture) + " " + itemType + ":" + itemId);
    }
}
