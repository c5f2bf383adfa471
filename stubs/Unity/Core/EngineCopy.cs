// Stand-in for Unity: what Unity serializes (public and [SerializeField] fields of serializable types;
// Odin's serialized classes also keep dictionaries and [OdinSerialize] properties; the stand-ins keep
// all their fields but [NonSerialized] ones), and Instantiate built on it: a copy of the serialized
// fields of every object of a hierarchy, with the references inside it pointed at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>A stand-in value that copies itself on Instantiate (UnityEvent keeps only its persistent listeners).</summary>
    internal interface IEngineCopyable
    {
        object CopyForInstantiate(Func<object, object> copy);
    }

    internal static class EngineSerialization
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly HashSet<Type> engineBases = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(RectTransform)
        };

        internal static bool IsStandIn(Type t)
        {
            return t.Assembly == typeof(Object).Assembly;
        }

        internal static bool IsOdin(Type t)
        {
            for (; t != null; t = t.BaseType)
            {
                if (t.FullName != null && t.FullName.StartsWith("Sirenix.OdinInspector.Serialized")) return true;
            }
            return false;
        }

        /// <summary>The fields Unity would serialize for an object of this type.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            bool odin = IsOdin(type);
            var fields = new List<FieldInfo>();
            for (var t = type; t != null && !engineBases.Contains(t) && t != typeof(object); t = t.BaseType)
            {
                var props = t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(p => p.GetCustomAttributes(true).Any(a => a.GetType().Name == "OdinSerializeAttribute"))
                    .Select(p => "<" + p.Name + ">k__BackingField").ToList();
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral) continue;
                    if (IsStandIn(t))
                    {
                        fields.Add(f);
                        continue;
                    }
                    if (f.IsInitOnly) continue;
                    // Fields marked only with [SerializeReference] are skipped here, and
                    // interface-typed fields are rejected below, while Unity serializes such
                    // fields by reference.
                    bool marked = f.IsPublic || f.IsDefined(typeof(SerializeField), true)
                        || f.GetCustomAttributes(true).Any(a => a.GetType().Name == "OdinSerializeAttribute");
                    if (odin && props.Contains(f.Name)) marked = true;
                    if (!marked) continue;
                    if (odin ? !typeof(Delegate).IsAssignableFrom(f.FieldType) : IsSerializable(f.FieldType)) fields.Add(f);
                }
            }
            var result = fields.ToArray();
            fieldCache[type] = result;
            return result;
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType) return false;
            if (IsStandIn(t) && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }
    }

    internal static class EngineCopy
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (srcGo == null)
            {
                var asset = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = asset;
                CopyFields(original, asset, map);
                asset.name = original.name + "(Clone)";
                if (asset is ScriptableObject)
                {
                    Messages.Call(asset, "Awake");
                    Messages.Call(asset, "OnEnable");
                }
                return asset;
            }
            GameObject copy;
            Host.BeginBuild();
            try
            {
                copy = CopyTree(srcGo, map);
                copy.name = srcGo.name + "(Clone)";
                foreach (var pair in map.ToArray())
                {
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
                }
                if (parent != null)
                {
                    copy.transform.SetParent(parent, false);
                    if (worldPositionStays)
                    {
                        copy.transform.position = srcGo.transform.position;
                        copy.transform.rotation = srcGo.transform.rotation;
                    }
                }
                else
                {
                    copy.transform.localPosition = srcGo.transform.position;
                    copy.transform.localRotation = srcGo.transform.rotation;
                }
                if (position.HasValue)
                {
                    copy.transform.position = position.Value;
                    copy.transform.rotation = rotation.Value;
                }
                foreach (var value in map.Values)
                {
                    if (value is Component c && !(c is Transform)) Host.ComponentAdded(c);
                }
            }
            finally
            {
                Host.EndBuild();
            }
            return original is GameObject ? copy : (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            go.layer = src.layer;
            go.tag = src.tag;
            go.activeSelfFlag = src.activeSelfFlag;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            if (src.transform is RectTransform sr)
            {
                var r = (RectTransform)go.transform;
                r.pivot = sr.pivot;
                r.sizeDelta = sr.sizeDelta;
            }
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = go.AddComponentInternal(c.GetType());
                if (c is Behaviour b) ((Behaviour)nc).SetEnabledSilently(b.enabled);
                map[c] = nc;
            }
            foreach (var child in src.transform.children)
            {
                var cc = CopyTree(child.gameObject, map);
                cc.transform.SetParent(go.transform, false);
            }
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in EngineSerialization.SerializedFields(src.GetType()))
            {
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            // A null value stays null in the copy, whereas Unity's own serializer fills a null
            // field of a serializable plain class with a new default instance.
            if (v == null) return null;
            var t = v.GetType();
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || v is Delegate || v is Type) return v;
            if (t.IsValueType)
            {
                if (EngineSerialization.IsStandIn(t)) return v;
                var boxed = RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, boxed, map);
                return boxed;
            }
            // An object reached twice through map gets one shared copy, whereas Unity's own
            // serializer, outside [SerializeReference], gives each field of a plain class its own
            // copy.
            if (map.TryGetValue(v, out var done)) return done;
            if (v is IEngineCopyable ec)
            {
                var c = ec.CopyForInstantiate(x => CopyValue(x, map));
                map[v] = c;
                return c;
            }
            if (v is Array arr)
            {
                var lengths = Enumerable.Range(0, arr.Rank).Select(arr.GetLength).ToArray();
                var na = Array.CreateInstance(t.GetElementType(), lengths);
                map[v] = na;
                var index = new int[arr.Rank];
                for (int i = 0; i < arr.Length; i++)
                {
                    int rest = i;
                    for (int d = arr.Rank - 1; d >= 0; d--)
                    {
                        index[d] = rest % lengths[d];
                        rest /= lengths[d];
                    }
                    na.SetValue(CopyValue(arr.GetValue(index), map), index);
                }
                return na;
            }
            if (v is IDictionary dict)
            {
                var comparer = t.GetProperty("Comparer")?.GetValue(v);
                var nd = (IDictionary)(comparer != null ? Activator.CreateInstance(t, comparer) : Activator.CreateInstance(t));
                map[v] = nd;
                foreach (DictionaryEntry e in dict) nd[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
                return nd;
            }
            if (v is IList list && t.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var item in list) nl.Add(CopyValue(item, map));
                return nl;
            }
            object copy;
            try
            {
                copy = Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                copy = RuntimeHelpers.GetUninitializedObject(t);
            }
            map[v] = copy;
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
