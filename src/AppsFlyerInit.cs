/*
 * On start, hands AppsFlyer the player's ID as customer user ID, then the key and app ID, then
 * initializes with a callback object name.
 */
using UnityEngine;
public class AppsFlyerInit : MonoBehaviour
{
    string appsFlyerDevKey = "YOUR_APPSFLYER_DEV_KEY";
    // Start is called before the first frame update
    void Start()
    {
        AppsFlyer.setCustomerUserID(GameMain.Instance.Player.PlayerId.ToString());
        AppsFlyer.setAppsFlyerKey(appsFlyerDevKey);
        AppsFlyer.setAppID("YOUR_APP_ID");
        AppsFlyer.init(appsFlyerDevKey, "AppsFlyerTrackerCallbacks");
    }
}
