/*
 * Keeps one persistent loader that opens asset bundles from the local streaming assets folder, or
 * from Unity's download cache when that cache holds the version the manifest names, and fills
 * typed data dictionaries from them. Awake reads the local manifest. CheckForUpdates can then swap
 * in the server manifest and pre-download changed bundles into the cache. LoadDataToCache loads
 * every bundle the manifest lists and sorts each asset into a dictionary by its folder. The
 * create-request classes either read those dictionaries or call LoadFromFileAsync, whose shared
 * LoadedAssetBundles and PendingAssetBundles let concurrent loads of one name reuse a single
 * request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;

namespace Util {
    public class ExoAssetControl : MonoBehaviour {
        public static ExoAssetControl Instance;

        /// <summary>
        /// Bundle names compare case-insensitively here, while the file path itself is built from
        /// the lower-cased name.
        /// </summary>
        public Dictionary<string, AssetBundle> LoadedAssetBundles = new Dictionary<string, AssetBundle> (System.StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds in-flight file loads so a second caller waits on the same request; entries stay
        /// until UnloadLoadedAssetbundles clears them.
        /// </summary>
        public Dictionary<string, AssetBundleCreateRequest> PendingAssetBundles = new Dictionary<string, AssetBundleCreateRequest> (System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Data caches are filled by LoadDataToCache and keyed by the file part of the bundle name;
        /// for example, bundle vehicles/vehicle_3 is stored under vehicle_3.
        /// </summary>
        public Dictionary<string, Mech.Data.MechVehicle> VehicleDataCache = new Dictionary<string, Mech.Data.MechVehicle> ();
        public Dictionary<string, Mech.Data.EquippableAttachment> AttachmentDataCache = new Dictionary<string, Mech.Data.EquippableAttachment> ();
        public Dictionary<string, Mech.Data.VehicleSkillSettins> SkillDataCache = new Dictionary<string, Mech.Data.VehicleSkillSettins> ();
        public Dictionary<string, Item> ItemDataCache = new Dictionary<string, Item> ();
        public Dictionary<string, CraftRequirement> CraftDataCache = new Dictionary<string, CraftRequirement> ();
        public Dictionary<string, SellPartData> SellDataCache = new Dictionary<string, SellPartData> ();
        public Dictionary<string, Mech.Data.UpgradePartData> UpgradeDataCache = new Dictionary<string, Mech.Data.UpgradePartData> ();
        public Dictionary<string, BehaviorDesigner.Runtime.ExternalBehavior> AIStyleDataCache = new Dictionary<string, BehaviorDesigner.Runtime.ExternalBehavior>();
        public Dictionary<string, UnityEngine.U2D.SpriteAtlas> SpriteAtlasCache = new Dictionary<string, UnityEngine.U2D.SpriteAtlas> ();
        public Dictionary<string, Mech.Data.GunSpec> GunSpecDataCache = new Dictionary<string, Mech.Data.GunSpec>();
        
        /// <summary>
        /// True when the saved manifest CRC matches the server's, and also when the CRC could not
        /// be fetched.
        /// </summary>
        public bool IsUpdateToDate { get; private set; }
        public bool IsDataCached { get; private set; }

        /// <summary>
        /// cachedDataCount counts finished top-level loads from LoadFromFileAsync; LoadDataToCache
        /// waits until it reaches goalCacheDataCount.
        /// </summary>
        private int cachedDataCount;
        private int goalCacheDataCount;
        private AssetBundleManifest manifest;

        /// <summary>
        /// CRC text read from the server by CheckManifestUpdateToDate, written to PlayerPrefs only
        /// after an update pass with no failed download.
        /// </summary>
        private string latestManifestCrc = string.Empty;

        /// <summary>
        /// Set by DownloadAssetBundle when a request fails, so CheckForUpdates keeps the stored CRC.
        /// </summary>
        private bool hasDownloadFailed;


        private void Awake () {
            // Only the first instance is kept; later copies destroy their GameObject and return
            // before reading the manifest.
            if (Instance == null) {
                Instance = this;
            } else if (Instance != this) {
                Destroy (this.gameObject);
                return;
            }
            DontDestroyOnLoad (this.gameObject);

            // The manifest comes from its own bundle, which is then unloaded with false so the
            // loaded manifest object stays usable.
            var bundle = AssetBundle.LoadFromFile (IxsaNia.Constants.AssetBundleManifestPath);
            manifest = bundle.LoadAsset<AssetBundleManifest> ("AssetBundleManifest");
            bundle.Unload (false);
        }

        /// <summary>
        /// Synced loading
        /// </summary>
        /// <param name="bundleName"> won't include android in it</param>
        /// <returns>the desired asset bundle</returns>
        public AssetBundle LoadFromFile (string bundleName) {
            AssetBundle loadedBundle;
            // A miss leaves loadedBundle null, which falls through to loading from disk.
            LoadedAssetBundles.TryGetValue (bundleName, out loadedBundle);

            if (loadedBundle != null) {
                return loadedBundle;
            }

            // Dependencies load first through this same method, so they are in LoadedAssetBundles
            // before the bundle that needs them.
            LoadDependencies (bundleName);
            loadedBundle = AssetBundle.LoadFromFile (System.IO.Path.Combine (Application.streamingAssetsPath, Path.Combine ("android", bundleName.ToLower ())));
            LoadedAssetBundles.Add (bundleName, loadedBundle);
            return loadedBundle;
        }

        /// <summary>
        /// Asynced loading
        /// <para>Will keep track of pending AssetBundles</para>
        /// </summary>
        /// <param name="bundleName">won't include android in it</param>
        /// <param name="isCountLoaded">should count all the asset which had been loaded</param>
        public IEnumerator LoadFromFileAsync (string bundleName, bool isCountLoaded = true) {
            // If Unity's cache holds the version the manifest names, the bundle comes from that
            // cache rather than streaming assets. If the download fails, the name is still missing
            // and loading falls back to the local file below.
            if (!LoadedAssetBundles.ContainsKey (bundleName) && IsCached (bundleName, manifest.GetAssetBundleHash (bundleName))) {
                yield return StartCoroutine (DownloadAssetBundle (bundleName, manifest.GetAssetBundleHash (bundleName), isAddToPool: true));

                if (LoadedAssetBundles.ContainsKey (bundleName)) {
                    yield return StartCoroutine (LoadDependenciesAsync (bundleName));

                    if (isCountLoaded) {
                        cachedDataCount++;
                    }

                    yield break;
                }
            }

            // Already loaded: count it and stop without walking the dependencies again.
            if (LoadedAssetBundles.ContainsKey (bundleName)) {
                if (isCountLoaded) {
                    cachedDataCount++;
                }

                yield break;
            }

            // Another coroutine started this load, so this one waits on that request instead of
            // opening the file a second time; that coroutine is the one that adds the bundle to
            // LoadedAssetBundles.
            if (PendingAssetBundles.ContainsKey (bundleName)) {
                while (!PendingAssetBundles[bundleName].isDone) {
                    yield return null;
                }
            } else {
                var bundleRequest = AssetBundle.LoadFromFileAsync (System.IO.Path.Combine (Application.streamingAssetsPath, Path.Combine ("android", bundleName.ToLower ())));
                PendingAssetBundles.Add (bundleName, bundleRequest);
                yield return bundleRequest;
                LoadedAssetBundles.Add (bundleName, bundleRequest.assetBundle);
            }

            // Dependencies load with isCountLoaded false, so only the bundle that was asked for
            // moves cachedDataCount.
            yield return StartCoroutine (LoadDependenciesAsync (bundleName));

            if (isCountLoaded) {
                cachedDataCount++;
            }
        }

        IEnumerator LoadDependenciesAsync (string bundleName) {
            var dependencies = manifest.GetAllDependencies (bundleName);
            for (int i = 0, len = dependencies.Length; i < len; i++) {

                yield return StartCoroutine (LoadFromFileAsync (dependencies[i], isCountLoaded: false));
            }
        }

        void LoadDependencies (string bundleName) {
            var dependencies = manifest.GetAllDependencies (bundleName);
            for (int i = 0, len = dependencies.Length; i < len; i++) {
                LoadFromFile (dependencies[i]);
            }
        }

        /// <summary>
        /// Unload(false) frees the bundle data but leaves assets already taken from the bundles
        /// alive; clearing both dictionaries makes later calls open the files again.
        /// </summary>
        public void UnloadLoadedAssetbundles () {
            foreach (var bundle in LoadedAssetBundles.Values) {
                bundle.Unload (false);
            }

            Resources.UnloadUnusedAssets ();
            LoadedAssetBundles.Clear ();
            PendingAssetBundles.Clear ();
        }

        public IEnumerator CheckForUpdates () {
            // Compares the server CRC text with the saved one; a match or a failed fetch ends the
            // check with nothing downloaded.
            yield return CheckManifestUpdateToDate ();

            if (IsUpdateToDate) {
                yield break;
            }

            AssetBundle cloudAssetBundle; 
            // The server's manifest bundle is named android and sits at the root of the bundle
            // URL; a failed request ends the check here with the manifest unchanged.
            using (var request = UnityEngine.Networking.UnityWebRequestAssetBundle.GetAssetBundle (Path.Combine (IxsaNia.Constants.Server.AssetBundleUrl, "android"))) {
                yield return request.SendWebRequest ();
                
                if (request.isNetworkError || request.isHttpError) {
                    yield break;
                }
                
                cloudAssetBundle = UnityEngine.Networking.DownloadHandlerAssetBundle.GetContent (request);
                request.Dispose();
            }
            
            var latestManifest = cloudAssetBundle.LoadAsset<UnityEngine.AssetBundleManifest> ("AssetBundleManifest");

            var latestManifestNames = latestManifest.GetAllAssetBundles ();
            var latestManifestNamesListCount = latestManifestNames.Length;
            var currentManifestNamesListCount = manifest.GetAllAssetBundles ().Length;

            // Reset before the loop so that only failures from this pass keep the stored CRC
            // unchanged.
            hasDownloadFailed = false;
            for (int i = 0; i < latestManifestNamesListCount; i++) {
                var newHash = latestManifest.GetAssetBundleHash (latestManifestNames[i]);
                var currentHash = manifest.GetAssetBundleHash (latestManifestNames[i]);

                // A bundle is downloaded only when its new hash is not cached and either its index
                // is past the end of the local manifest's list or its hash changed. For example,
                // with 10 local and 12 server names, indexes 10 and 11 qualify whenever they are
                // uncached.
                if (!IsCached (latestManifestNames[i], newHash)) {
                    if (i >= currentManifestNamesListCount || (newHash != currentHash)) {

                        Debug.Log ("New asset update found: " + latestManifestNames[i]);
                        // isAddToPool is false, so this only fills Unity's cache;
                        // LoadFromFileAsync later finds the bundle through IsCached.
                        yield return StartCoroutine (DownloadAssetBundle (latestManifestNames[i], newHash));
                    }
                }
            }

            // From here on, hashes and dependency lists come from the server manifest, even if
            // some downloads failed.
            manifest = latestManifest;

            cloudAssetBundle.Unload (false);

            // Saving the CRC only after a clean pass means a failed download makes the next check
            // see a mismatch and try again.
            if (!hasDownloadFailed) {
                PlayerPrefs.SetString ("AssetBundleManifestCRC", latestManifestCrc);
            }

            Resources.UnloadUnusedAssets ();
        }

        public IEnumerator LoadDataToCache () {
            // Every bundle load is started at once; the counter, not the coroutines, signals when
            // all of them have finished.
            var bundleList = manifest.GetAllAssetBundles ();
            goalCacheDataCount = bundleList.Length;
            cachedDataCount = 0;

            for (int i = 0; i < goalCacheDataCount; i++) {
                StartCoroutine (LoadFromFileAsync (bundleList[i]));
            }

            while (cachedDataCount < goalCacheDataCount) {
                yield return null;
            }

            for (int i = 0; i < goalCacheDataCount; i++) {
                // Names are expected as folder/file. The folder picks the dictionary and the file
                // part is both the key and the asset name; for example, items/item_5 stores asset
                // item_5 under item_5.
                var split = bundleList[i].Split ('/');
                var folder = split[0];
                var fileName = split[1];

                switch (folder) {
                    case "vehicles":
                        VehicleDataCache[fileName] = LoadedAssetBundles[bundleList[i]].LoadAsset<Mech.Data.MechVehicle>(fileName);
                        break;
                    case "attachments_data":
                        AttachmentDataCache[fileName] = LoadedAssetBundles[bundleList[i]].LoadAsset<Mech.Data.EquippableAttachment>(fileName);
                        break;
                    case "skill":
                        SkillDataCache[fileName] = LoadedAssetBundles[bundleList[i]].LoadAsset<Mech.Data.VehicleSkillSettins> (fileName);
                        break;
                    case "items":
                        ItemDataCache[fileName] = LoadedAssetBundles[bundleList[i]].LoadAsset<Item> (fileName);
                        break;
                    case "craft":
                        CraftDataCache[fileName] = LoadedAssetBundles[bundleList[i]].LoadAsset<CraftRequirement>(fileName);
                        break;
                    case "sells":
                        SellDataCache[fileName] = LoadedAssetBundles[bundleList[i]].LoadAsset<SellPartData>(fileName);
                        break;
                    case "upgrades":
                        UpgradeDataCache[fileName] = LoadedAssetBundles[bundleList[i]].LoadAsset<Mech.Data.UpgradePartData>(fileName);
                        break;
                    case "ai_styles":
                        AIStyleDataCache[fileName] = LoadedAssetBundles[bundleList[i]].LoadAsset<BehaviorDesigner.Runtime.ExternalBehavior>(fileName);
                        break;
                    case "spriteatlas":
                        SpriteAtlasCache[fileName] = LoadedAssetBundles[bundleList[i]].LoadAsset<UnityEngine.U2D.SpriteAtlas>(fileName);
                        break;
                    case "gun_spec":
                        GunSpecDataCache[fileName] = LoadedAssetBundles[bundleList[i]].LoadAsset<Mech.Data.GunSpec>(fileName);
                        break;
                    // An unknown folder is logged and skipped, and its bundle stays loaded.
                    default:
                        Debug.LogError ("can not find data folder: " + folder);
                        break;
                }
            }

            // Set only after the asset of every listed bundle has been read.
            IsDataCached = true;
        }

        private IEnumerator CheckManifestUpdateToDate () {
            using (var request = UnityWebRequest.Get (Path.Combine (IxsaNia.Constants.Server.AssetBundleUrl, "crc.txt"))) {
                yield return request.SendWebRequest ();

                // A failed fetch counts as up to date, so CheckForUpdates makes no further
                // requests.
                if (request.isNetworkError || request.isHttpError) {
                    IsUpdateToDate = true;
                    
                    yield break;
                }

                latestManifestCrc = request.downloadHandler.text;
                request.Dispose();
            }

            // With no saved CRC, the empty default differs from any non-empty server text, so the
            // first run goes on to compare every bundle.
            var currentManifestCrc = PlayerPrefs.GetString ("AssetBundleManifestCRC", string.Empty);

            IsUpdateToDate = latestManifestCrc == currentManifestCrc;
        }

        /// <summary>
        /// With isAddToPool the downloaded bundle goes into LoadedAssetBundles. Otherwise the
        /// download only fills Unity's cache for later use. A name already present is not added
        /// again.
        /// </summary>
        private IEnumerator DownloadAssetBundle (string bundleName, Hash128 hash, bool isAddToPool = false) {
            var fullPath = Path.Combine (IxsaNia.Constants.Server.AssetBundleUrl, bundleName);

            // Passing the hash makes Unity store the download in its cache under this URL and
            // version, which IsCached checks with the same URL.
            using (var request = UnityWebRequestAssetBundle.GetAssetBundle (fullPath, hash)) {
                yield return request.SendWebRequest ();

                // The failure is logged and flagged so CheckForUpdates keeps the old CRC; the name
                // stays absent from LoadedAssetBundles.
                if (request.isNetworkError || request.isHttpError) {
                    Debug.Log (request.error);
                    hasDownloadFailed = true;

                    yield break;
                }

                if (isAddToPool && !LoadedAssetBundles.ContainsKey (bundleName)) {
                    LoadedAssetBundles.Add (bundleName, DownloadHandlerAssetBundle.GetContent(request));
                }

                request.Dispose();
            }
        }

        /// <summary>
        /// Builds the same server URL as DownloadAssetBundle, so both refer to one cache entry per
        /// name and hash.
        /// </summary>
        private bool IsCached (string bundleName, Hash128 hash) {
            var fullPath = Path.Combine (IxsaNia.Constants.Server.AssetBundleUrl, bundleName);
            return Caching.IsVersionCached (fullPath, hash);
        }
    }
}
