/*
 * Gets item data for itemId from bundle items/item_N. When isLoadFromBundle is false it reads from
 * ItemDataCache, taking the cached object itself rather than a copy.
 */
using UnityEngine;

namespace Util {
    public class ItemDataAssetCreateRequest : ExoAssetCreateRequest<Item> {
        public ItemDataAssetCreateRequest (int itemId, bool isLoadFromBundle = true) {
            string bundleName = "item_" + itemId;

            //For build inspector controll
            if (isLoadFromBundle) {
                ExoAssetControl.Instance.StartCoroutine (CreateAssetAsync (bundleName, "items"));
                return;
            }
            // If the key is absent, CreatedAsset stays null and keepWaiting stays true.
            if (ExoAssetControl.Instance.ItemDataCache.ContainsKey (bundleName)) {
                CreatedAsset = ExoAssetControl.Instance.ItemDataCache[bundleName];
            }
        }
    }
}
