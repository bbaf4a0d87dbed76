// Stand-in for the Unity engine (UnityEngine): Social, the platform's game services, whose screens are logged.
namespace UnityEngine
{
    /// <summary>
    /// The platform's game services (Google Play Games on Android): no service screen here, so it is logged.
    /// </summary>
    public static class Social
    {
        /// <summary>
        /// Opens the platform's achievements screen.
        /// </summary>
        public static void ShowAchievementsUI()
        {
            Debug.Log("Social.ShowAchievementsUI: the achievements screen opens");
        }
    }
}
