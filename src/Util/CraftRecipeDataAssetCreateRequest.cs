/*
 * Creates a copy of the craft requirement for craftId. For example, 7 loads the bundle
 * craft/craft_requirement_7, or reads craft_requirement_7 from CraftDataCache once LoadDataToCache
 * has filled it.
 */
using UnityEngine;

namespace Util {
    public class CraftRecipeDataAssetCreateRequest : ExoAssetCreateRequest<CraftRequirement> {
        public CraftRecipeDataAssetCreateRequest (int craftId, bool isLoadFromBundle = true) {
            string bundleName = "craft_requirement_" + craftId;

            //For build inspector controll
            if (isLoadFromBundle) {
                ExoAssetControl.Instance.StartCoroutine (CreateAssetAsync (bundleName, "craft"));
                return;
            }
            CreatedAsset = GameObject.Instantiate (ExoAssetControl.Instance.CraftDataCache[bundleName]);
        }
    }
}
