using UnityEngine;

/// <summary>
/// The platform's achievements service (Google Play Games, Game Center), reached through the
/// engine's Social API.
/// </summary>
public class AchievementsManager
{
    public void ShowAchievementsUI()
    {
        Social.ShowAchievementsUI();
    }
}
