using UnityEngine;

/// <summary>
/// A life drop: flies to the life counter of the map.
/// </summary>
public class LifeDropGUIItem : DropGUIItem
{
    protected override Transform GetDestination()
    {
        return Counters != null ? Counters.lifeIcon.transform : null;
    }
}
