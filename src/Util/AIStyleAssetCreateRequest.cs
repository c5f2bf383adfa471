/*
 * Builds a copy of an AI style behavior for the given style number from bundle ai_styles/style_N.
 * When isLoadFromBundle is false it copies from AIStyleDataCache instead, which LoadDataToCache
 * must already have filled.
 */
using BehaviorDesigner.Runtime;
using UnityEngine;

namespace Util {
    public class AIStyleAssetCreateRequest : ExoAssetCreateRequest<ExternalBehavior> {
        public AIStyleAssetCreateRequest (int style, bool isLoadFromBundle = true) {
            string bundleName = "style_" + style;

            //For build inspector controll
            if (isLoadFromBundle) {
                ExoAssetControl.Instance.StartCoroutine (CreateAssetAsync (bundleName, "ai_styles"));
                return;
            }
            CreatedAsset = GameObject.Instantiate (ExoAssetControl.Instance.AIStyleDataCache [bundleName]);
        }
    }
}
