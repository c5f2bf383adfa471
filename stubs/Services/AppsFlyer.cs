// Stand-in for the AppsFlyer SDK (the attribution service is not rebuilt): sends nothing.
public static class AppsFlyer
{
    public static void setCustomerUserID(string id)
    {
    }

    public static void setAppsFlyerKey(string key)
    {
    }

    public static void setAppID(string appleAppId)
    {
    }

    public static void init(string devKey, string callbackObject)
    {
    }
}
