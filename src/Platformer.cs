using UnityEngine;

/// <summary>
/// What kind of device and build the game runs on, read from the build and the screen.
/// </summary>
public static class Platformer
{
    public static bool IsPC
    {
        get
        {
#if UNITY_STANDALONE || UNITY_WEBGL
            return true;
#else
            return false;
#endif
        }
    }

    /// <summary>
    /// Store the build is made for.
    /// </summary>
    public static string CurBuildSubPlatform
    {
        get
        {
#if UNITY_ANDROID
            return "GooglePlay";
#elif UNITY_IOS
            return "AppStore";
#else
            return "Facebook";
#endif
        }
    }

    /// <summary>
    /// A tablet's screen is squarer than a phone's (at most 16:10).
    /// </summary>
    public static bool IsTablet
    {
        get { return !IsPC && LongSide <= ShortSide * 1.6f; }
    }

    /// <summary>
    /// 2 on high-resolution screens, otherwise 1.
    /// </summary>
    public static float CurRetinaScale
    {
        get { return LongSide >= 2048 ? 2f : 1f; }
    }

    /// <summary>
    /// Low-resolution devices get fewer effects.
    /// </summary>
    public static bool IsOptimizationNeeded()
    {
        return !IsPC && LongSide < 960;
    }

    private static int LongSide { get { return Mathf.Max(Screen.width, Screen.height); } }

    private static int ShortSide { get { return Mathf.Min(Screen.width, Screen.height); } }
}
