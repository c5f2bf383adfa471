// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK; the analytics service is not rebuilt): sends
// nothing.
namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType
    {
        Source = 1,
        Sink = 2
    }

    public static class GameAnalytics
    {
        public static void SetCustomId(string customId)
        {
        }

        public static void Initialize()
        {
        }

        public static void NewDesignEvent(string eventName)
        {
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
        }

        /// <summary>
        /// The receipt and signature are dropped here; the real SDK sends them on to have the
        /// purchase validated.
        /// </summary>
        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
        }
    }
}
