using UnityEngine;

/// <summary>
/// The platform's achievements service (Google Play Games, Game Center). This build signs in to
/// none, so its achievements screen cannot open.
/// </summary>
public class AchievementsManager
{
    public void ShowAchievementsUI()
    {
        Debug.Log("[Achievements] no achievements service signed in on " + Platformer.CurBuildSubPlatform);
    }
}
