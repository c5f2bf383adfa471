// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK; the analytics service is not rebuilt): sends
// nothing; keeps the events it is given in GameAnalytics.Events, in order, until Host.Reset.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType
    {
        Source = 1,
        Sink = 2
    }

    public static class GameAnalytics
    {
        /// <summary>An event the game gave (stand-in only): its kind ("Design", "Resource", "Business") and arguments as given.</summary>
        public sealed class SentEvent
        {
            public string Kind;
            public object[] Args;
        }

        /// <summary>Every event given, in order (stand-in only).</summary>
        public static readonly List<SentEvent> Events = new List<SentEvent>();
        /// <summary>What SetCustomId and Initialize were given (stand-in only).</summary>
        public static string CustomId { get; private set; }
        public static bool IsInitialized { get; private set; }

        static GameAnalytics()
        {
            Host.ResetHooks += () =>
            {
                Events.Clear();
                CustomId = null;
                IsInitialized = false;
            };
        }

        static void Keep(string kind, params object[] args)
        {
            Events.Add(new SentEvent { Kind = kind, Args = args });
        }

        public static void SetCustomId(string customId)
        {
            CustomId = customId;
        }

        public static void Initialize()
        {
            IsInitialized = true;
        }

        public static void NewDesignEvent(string eventName)
        {
            Keep("Design", eventName);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Keep("Design", eventName, eventValue);
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Keep("Resource", flowType, currency, amount, itemType, itemId);
        }

        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            Keep("Business", currency, amount, itemType, itemId, cartType, receipt, signature);
        }
    }
}
