// Stand-in for the GameAnalytics SDK's GameAnalytics class (an analytics service): the three calls
// the game makes, each logging its event through Debug.Log instead of sending it. Written for this
// project.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01) =>
            Debug.Log("GameAnalytics progression " + progressionStatus + " " + progression01);

        public static void NewProgressionEvent(GAProgressionStatus progressionStatus, string progression01, int score) =>
            Debug.Log("GameAnalytics progression " + progressionStatus + " " + progression01 + " score " + score);

        public static void NewDesignEvent(string eventName, float eventValue) =>
            Debug.Log("GameAnalytics design " + eventName + " " + eventValue);
    }
}
