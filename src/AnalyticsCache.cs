/*
 * Static level start/end numbers and times, each starting at -1.
 */
using UnityEngine;

public static class AnalyticsCache
{
    public static int StartLevel = -1;
    public static int EndLevel = -1;

    public static float LevelStartTime = -1f;
    public static float LevelEndTime = -1f;
}
