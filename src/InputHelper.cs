using UnityEngine;

/// <summary>
/// The device's busy indicator, shown while a store operation runs.
/// </summary>
public static class InputHelper
{
    private static int shown;

    public static void ShowActivityView()
    {
        if (shown++ == 0)
            Debug.Log("[Activity] busy");
    }

    public static void HideActivityView()
    {
        if (shown > 0 && --shown == 0)
            Debug.Log("[Activity] done");
    }
}
