using UnityEngine;

/// <summary>
/// A crystals drop: flies to the crystals counter of the map.
/// </summary>
public class CrystalsDropGUIItem : DropGUIItem
{
    protected override Transform GetDestination()
    {
        return Counters != null ? Counters.crystalIcon.transform : null;
    }
}
