/*
 * Creates a copy of upgrade data for upgradeId from bundle upgrades/upgrade_N, or from
 * UpgradeDataCache once LoadDataToCache has filled it.
 */
using Mech.Data;
using UnityEngine;

namespace Util {
    public class UpgradeDataAssetCreateRequest : ExoAssetCreateRequest<UpgradePartData> {
        public UpgradeDataAssetCreateRequest (int upgradeId, bool isLoadFromBundle = true) {
            string bundleName = "upgrade_" + upgradeId;

            //For build inspector controll
            if (isLoadFromBundle) {
                ExoAssetControl.Instance.StartCoroutine (CreateAssetAsync (bundleName, "upgrades"));
                return;
            }
            CreatedAsset = GameObject.Instantiate (ExoAssetControl.Instance.UpgradeDataCache[bundleName]);
        }
    }
}
