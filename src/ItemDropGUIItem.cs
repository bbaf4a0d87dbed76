using UnityEngine;

/// <summary>
/// A booster drop: the inventory tray slides in, the drop flies into it and the tray shakes.
/// </summary>
public class ItemDropGUIItem : DropGUIItem
{
    protected override Transform GetDestination()
    {
        return MapInterface != null ? MapInterface.inventoryTarget.transform : null;
    }

    protected override void OnFlyStarted()
    {
        if (MapInterface != null)
        {
            MapInterface.ShowInventory();
        }
    }

    protected override void OnFlyEnded()
    {
        if (MapInterface != null)
        {
            MapInterface.TouchInventory();
        }
    }
}
