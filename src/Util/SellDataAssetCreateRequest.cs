/*
 * Creates a copy of sell data for sellId from bundle sells/sell_N, or from SellDataCache once
 * LoadDataToCache has filled it.
 */
using UnityEngine;

namespace Util {
    public class SellDataAssetCreateRequest : ExoAssetCreateRequest<SellPartData> {
        public SellDataAssetCreateRequest (int sellId, bool isLoadFromBundle = true) {
            string bundleName = "sell_" + sellId;

            //For build inspector controll
            if (isLoadFromBundle) {
                ExoAssetControl.Instance.StartCoroutine (CreateAssetAsync (bundleName, "sells"));
                return;
            }
            CreatedAsset = GameObject.Instantiate (ExoAssetControl.Instance.SellDataCache[bundleName]);
        }
    }
}
