// Stand-in for the GameAnalytics Unity SDK (GameAnalyticsSDK): every event is written to the console as one line.
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAProgressionStatus
    {
        Start,
        Complete,
        Fail
    }

    /// <summary>
    /// Sends analytics events; the stand-in logs each one as `[GameAnalytics] kind: ...`.
    /// </summary>
    public class GameAnalytics : MonoBehaviour
    {
        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
            Send("business", currency + " " + amount + " " + itemType + ":" + itemId + " cart=" + cartType);
        }

        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            Send("business", currency + " " + amount + " " + itemType + ":" + itemId + " cart=" + cartType + " receipt=" + receipt + " signature=" + signature);
        }

        public static void NewDesignEvent(string eventName)
        {
            // Any eventName is logged as given. The real SDK checks the event id and drops one
            // that breaks its rules.
            Send("design", eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Send("design", eventName + "=" + eventValue.ToString(CultureInfo.InvariantCulture));
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01)
        {
            Send("progression", progressionStatus + " " + progression01);
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, int score)
        {
            Send("progression", progressionStatus + " " + progression01 + " score=" + score);
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02)
        {
            Send("progression", progressionStatus + " " + progression01 + ":" + progression02);
        }

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, string progression02, int score)
        {
            Send("progression", progressionStatus + " " + progression01 + ":" + progression02 + " score=" + score);
        }

        private static void Send(string kind, string text)
        {
            Debug.Log("[GameAnalytics] " + kind + ": " + text);
        }
    }
}
