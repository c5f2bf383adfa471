// Stand-in for Unity: the reading side of Unity's (and Odin's) serialization, for the JSON asset
// bundles (the format is described in AssetBundle.cs). Newtonsoft.Json reads exactly the fields that
// EngineSerialization.SerializedFields names, by field name, whatever Json.NET attributes the game's
// classes carry for their own JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    internal static class AssetJson
    {
        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static AssetBundle filling;

        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new SerializedFieldsResolver(),
            TypeNameHandling = TypeNameHandling.Auto,
            SerializationBinder = new TypeBinder(),
            ObjectCreationHandling = ObjectCreationHandling.Replace
        });

        /// <summary>Fills the asset's serialized fields from the asset's "data" object.</summary>
        internal static void Populate(AssetBundle bundle, JObject data, object target)
        {
            var was = filling;
            filling = bundle;
            try
            {
                using (var reader = data.CreateReader()) serializer.Populate(reader, target);
            }
            finally
            {
                filling = was;
            }
        }

        /// <summary>The type of that full name in any loaded assembly, else null.</summary>
        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (types)
            {
                if (types.TryGetValue(name, out var known)) return known;
            }
            var type = Type.GetType(name, false);
            if (type == null)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    type = assembly.GetType(name, false);
                    if (type != null) break;
                }
            }
            if (type != null)
            {
                lock (types) types[name] = type;
            }
            return type;
        }

        static object CreateEmpty(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
        }

        sealed class SerializedFieldsResolver : DefaultContractResolver
        {
            readonly AssetReferenceConverter references = new AssetReferenceConverter();

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return EngineSerialization.SerializedFields(objectType).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                var n = member.Name;
                // an auto-property's backing field "<Name>k__BackingField" goes under the property's name
                property.PropertyName = n.StartsWith("<") && n.IndexOf('>') > 1 ? n.Substring(1, n.IndexOf('>') - 1) : n;
                property.Ignored = false;
                property.Readable = true;
                property.Writable = true;
                property.Converter = null;
                property.ValueProvider = new ReflectionValueProvider(member);
                return property;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                var contract = base.CreateContract(objectType);
                if (typeof(Object).IsAssignableFrom(objectType))
                {
                    contract.Converter = references;
                }
                else if (contract is JsonObjectContract obj && !objectType.IsAbstract && !objectType.IsInterface)
                {
                    obj.DefaultCreator = () => CreateEmpty(objectType);
                    obj.DefaultCreatorNonPublic = false;
                    obj.OverrideCreator = null;
                }
                return contract;
            }
        }

        /// <summary>A field of a UnityEngine.Object type: null, or { "$asset": name[, "$bundle": bundle] }.</summary>
        sealed class AssetReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override bool CanWrite { get { return false; } }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                var assetName = (string)(token as JObject)?["$asset"];
                if (assetName == null) return null;
                var bundleName = (string)token["$bundle"];
                var bundle = bundleName == null ? filling : AssetBundle.FindLoaded(bundleName);
                if (bundle == null)
                {
                    Debug.LogWarning("Asset '" + assetName + "' not found: bundle '" + bundleName + "' is not loaded");
                    return null;
                }
                var asset = bundle.LoadAsset(assetName);
                return objectType.IsInstanceOfType(asset) ? asset : null;
            }
        }

        /// <summary>Resolves "$type" names in every loaded assembly; the assembly part may be left out.</summary>
        sealed class TypeBinder : ISerializationBinder
        {
            public Type BindToType(string assemblyName, string typeName)
            {
                return FindType(typeName) ?? throw new JsonSerializationException("Unknown type '" + typeName + "'");
            }

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = serializedType.Assembly.GetName().Name;
                typeName = serializedType.FullName;
            }
        }
    }
}
