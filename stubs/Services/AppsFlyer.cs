// Stand-in for the AppsFlyer SDK (the attribution service is not rebuilt): sends nothing; keeps what
// it is given until Host.Reset.
using UnityEngine;

public static class AppsFlyer
{
    /// <summary>What the game set (stand-in only).</summary>
    public static string CustomerUserId { get; private set; }
    public static string AppsFlyerKey { get; private set; }
    public static string AppId { get; private set; }
    public static bool IsInitialized { get; private set; }

    static AppsFlyer()
    {
        Host.ResetHooks += () =>
        {
            CustomerUserId = AppsFlyerKey = AppId = null;
            IsInitialized = false;
        };
    }

    public static void setCustomerUserID(string id)
    {
        CustomerUserId = id;
    }

    public static void setAppsFlyerKey(string key)
    {
        AppsFlyerKey = key;
    }

    public static void setAppID(string appleAppId)
    {
        AppId = appleAppId;
    }

    public static void init(string devKey, string callbackObject)
    {
        AppsFlyerKey = devKey;
        IsInitialized = true;
    }
}
