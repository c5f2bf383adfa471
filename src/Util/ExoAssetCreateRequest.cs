/*
 * Base for requests that a coroutine can yield on until an asset copy is ready: keepWaiting stays
 * true while CreatedAsset is null. CreateAssetAsync loads the bundle folder/name through
 * ExoAssetControl, then instantiates the asset that bears the bundle's own name.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;

namespace Util {
    public class ExoAssetCreateRequest<T> : CustomYieldInstruction where T : UnityEngine.Object {
        public T CreatedAsset;
        private string extension = "";

        public override bool keepWaiting {
            get {
                return CreatedAsset == null;
            }
        }

        protected IEnumerator CreateAssetAsync (string bundleName, string folder = "") {
            var fullBundleName = bundleName + extension;

            if (!string.IsNullOrEmpty (folder)) {
                fullBundleName = Path.Combine (folder, bundleName + extension);
            }

            yield return ExoAssetControl.Instance.LoadFromFileAsync (fullBundleName);
            CreatedAsset = GameObject.Instantiate (ExoAssetControl.Instance.LoadedAssetBundles[fullBundleName].LoadAsset(bundleName) as T);
        }
    }
}
