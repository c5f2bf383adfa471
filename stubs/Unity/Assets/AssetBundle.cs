// Stand-in for Unity: asset bundles (AssetBundle, AssetBundleCreateRequest, AssetBundleManifest,
// Hash128, Caching), read from plain JSON files instead of Unity's binary archives.
//
// The file format. A bundle is one JSON file at the path Unity's bundle would have, without an
// extension (StreamingAssets/android/vehicles/vehicle_1; the manifest bundle is
// StreamingAssets/android/android). It holds its assets by name:
//
//   { "assets": {
//       "vehicle_1": { "type": "Mech.Data.MechVehicle", "data": { "Id": 1, "Name": "Rhino", ... } },
//       "skill_1_jump": { "type": "DraraVan.JumpSkillData", "data": { ... } } } }
//
// - "type" is the full name of the asset's class (a nested class as Outer+Inner), looked up in every
//   loaded assembly. "data" holds the fields that Unity would serialize for that class
//   (EngineSerialization.SerializedFields, the same fields Instantiate copies), each under its field
//   name, private [SerializeField] fields too; an Odin [OdinSerialize] auto-property goes under the
//   property's name. Fields left out keep the value the class's constructor gives them.
// - Values are read by Newtonsoft.Json as it writes them: enums as names or numbers, dictionaries as
//   objects (enum keys by name), a T[,] as nested arrays [[..],[..]]. A field whose declared class is
//   a base class holding a derived one (Odin's polymorphic fields) names the class first:
//   { "$type": "DraraVan.SniperAbility, IxsaNia", ... } (the assembly part may be left out).
// - A field of a UnityEngine.Object type (an asset, Sprite, GameObject...) is null, unless it names
//   another asset: { "$asset": "skill_1_jump" } in the same bundle, or
//   { "$asset": "skill_1", "$bundle": "skill/skill_1" } in another bundle, which must be loaded by
//   then (as a dependency in the manifest), as Unity needs. (MechVehicle.VehicleSkill and
//   VehicleSkillSettins.SkillDatas are such references.)
// - The manifest bundle holds the asset "AssetBundleManifest":
//   { "type": "UnityEngine.AssetBundleManifest", "data": { "bundles": [
//       { "name": "vehicles/vehicle_1", "hash": "<up to 32 hex digits>", "dependencies": ["skill/skill_1"] },
//       ... ] } }
//   in the order GetAllAssetBundles returns them; "dependencies" lists every bundle the bundle needs
//   (what GetAllDependencies returns); "hash" and "dependencies" may be left out.
// - A sprite atlas is { "type": "UnityEngine.U2D.SpriteAtlas", "data": { "sprites": ["name", ...] } };
//   a text asset { "type": "UnityEngine.TextAsset", "data": { "content": "..." } }.
//
// LoadAsset makes each asset once per bundle (the same object on each call), fills its fields, names
// it, then sends a ScriptableObject Awake and OnEnable, as Unity does when it loads one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();

        readonly string source;
        readonly JObject assets;
        readonly Dictionary<string, Object> made = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        static AssetBundle()
        {
            Host.ResetHooks += () => loaded.Clear();
        }

        AssetBundle(string source, JObject assets)
        {
            this.source = source.Replace('\\', '/');
            this.assets = assets;
            name = Path.GetFileName(this.source);
        }

        /// <summary>Reads a bundle's JSON text (from a file or a download) and counts it as loaded.</summary>
        internal static AssetBundle FromText(string source, string text)
        {
            JObject root;
            using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
            {
                root = JObject.Load(reader);
            }
            var bundle = new AssetBundle(source, root["assets"] as JObject ?? new JObject());
            loaded.Add(bundle);
            return bundle;
        }

        /// <summary>The loaded bundle whose path or URL ends with the bundle name (e.g. "skill/skill_1").</summary>
        internal static AssetBundle FindLoaded(string bundleName)
        {
            var tail = bundleName.Replace('\\', '/');
            return loaded.LastOrDefault(b => b.source.Equals(tail, StringComparison.OrdinalIgnoreCase)
                || b.source.EndsWith("/" + tail, StringComparison.OrdinalIgnoreCase));
        }

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return FromText(path, File.ReadAllText(path));
        }

        /// <summary>Reads the file at once; the request is done when it returns.</summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest();
            request.assetBundle = LoadFromFile(path);
            request.Complete();
            return request;
        }

        public Object LoadAsset(string name)
        {
            if (made.TryGetValue(name, out var done)) return done;
            var entry = assets.Properties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (entry == null || !(entry.Value is JObject body)) return null;
            var typeName = (string)body["type"];
            var type = AssetJson.FindType(typeName);
            if (type == null || !typeof(Object).IsAssignableFrom(type))
            {
                Debug.LogError("AssetBundle " + this.name + ": asset '" + entry.Name + "' has an unknown type '" + typeName + "'");
                return null;
            }
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = entry.Name;
            made[name] = asset;
            if (body["data"] is JObject data) AssetJson.Populate(this, data, asset);
            if (asset is ScriptableObject)
            {
                Messages.Call(asset, "Awake");
                Messages.Call(asset, "OnEnable");
            }
            return asset;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return LoadAsset(name) as T;
        }

        /// <summary>Releases the bundle; with true the assets taken from it are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            loaded.Remove(this);
            if (unloadAllLoadedObjects)
            {
                foreach (var asset in made.Values) asset.MarkDestroyed();
            }
            made.Clear();
            MarkDestroyed();
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleManifest : Object
    {
        [Serializable]
        internal sealed class Entry
        {
            public string name;
            public string hash;
            public string[] dependencies;
        }

        List<Entry> bundles = new List<Entry>();

        Entry Find(string bundleName)
        {
            return bundles.FirstOrDefault(b => string.Equals(b.name, bundleName, StringComparison.OrdinalIgnoreCase));
        }

        public string[] GetAllAssetBundles()
        {
            return bundles.Select(b => b.name).ToArray();
        }

        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            return Hash128.FromHex(Find(assetBundleName)?.hash);
        }

        public string[] GetAllDependencies(string assetBundleName)
        {
            return Find(assetBundleName)?.dependencies?.ToArray() ?? new string[0];
        }
    }

    /// <summary>A 128-bit hash; the manifest writes it as up to 32 hex digits.</summary>
    public struct Hash128
    {
        readonly ulong high;
        readonly ulong low;

        Hash128(ulong high, ulong low)
        {
            this.high = high;
            this.low = low;
        }

        internal static Hash128 FromHex(string hex)
        {
            if (string.IsNullOrEmpty(hex)) return default(Hash128);
            hex = hex.PadRight(32, '0');
            return new Hash128(Convert.ToUInt64(hex.Substring(0, 16), 16), Convert.ToUInt64(hex.Substring(16, 16), 16));
        }

        public override bool Equals(object obj)
        {
            return obj is Hash128 h && h.high == high && h.low == low;
        }

        public override int GetHashCode()
        {
            return (high ^ low).GetHashCode();
        }

        public static bool operator ==(Hash128 a, Hash128 b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Hash128 a, Hash128 b)
        {
            return !a.Equals(b);
        }
    }

    /// <summary>Unity's download cache: holds what UnityWebRequestAssetBundle fetched with a hash.</summary>
    public static class Caching
    {
        static readonly Dictionary<(string, Hash128), byte[]> stored = new Dictionary<(string, Hash128), byte[]>();

        static Caching()
        {
            Host.ResetHooks += () => { lock (stored) stored.Clear(); };
        }

        public static bool IsVersionCached(string url, Hash128 hash)
        {
            lock (stored) return stored.ContainsKey((url, hash));
        }

        internal static void Store(string url, Hash128 hash, byte[] data)
        {
            lock (stored) stored[(url, hash)] = data;
        }

        internal static byte[] Find(string url, Hash128 hash)
        {
            lock (stored) return stored.TryGetValue((url, hash), out var data) ? data : null;
        }
    }
}
