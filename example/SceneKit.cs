using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// What the scene files would hold, put together in code: objects, their components, and the
/// inspector references between them.
/// </summary>
public static class SceneKit
{
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>A new object under parent (or at the root), tagged and with the components given.</summary>
    public static GameObject Obj(string name, Transform parent = null, string tag = null, params Type[] components)
    {
        var go = new GameObject(name, components);
        if (parent != null) go.transform.SetParent(parent, false);
        if (tag != null) go.tag = tag;
        return go;
    }

    /// <summary>A new object holding one component of type T.</summary>
    public static T Make<T>(string name, Transform parent = null, string tag = null) where T : Component
    {
        return Obj(name, parent, tag, typeof(T)).GetComponent<T>();
    }

    /// <summary>A prefab: a UI object with a component of type T, filled, outside every scene (it gets no messages until it is instantiated).</summary>
    public static GameObject Prefab<T>(string name, Action<T> setup = null) where T : Component
    {
        return Host.BuildAsset(() =>
        {
            var go = Obj(name, null, null, typeof(RectTransform), typeof(T));
            Fill(go);
            setup?.Invoke(go.GetComponent<T>());
            return go;
        });
    }

    /// <summary>Adds a component of type T to the object of each named inspector field of target.</summary>
    public static void AddTo<T>(Component target, params string[] fields) where T : Component
    {
        foreach (var field in fields) Get<Component>(target, field).gameObject.AddComponent<T>();
    }

    /// <summary>Sets an inspector field (private ones too) by name.</summary>
    public static void Set(object target, string field, object value)
    {
        FieldOf(target.GetType(), field).SetValue(target, value);
    }

    /// <summary>Reads an inspector field (private ones too) by name.</summary>
    public static T Get<T>(object target, string field)
    {
        return (T)FieldOf(target.GetType(), field).GetValue(target);
    }

    static FieldInfo FieldOf(Type type, string name)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            var f = t.GetField(name, Fields);
            if (f != null) return f;
        }
        throw new MissingFieldException(type.Name, name);
    }

    /// <summary>
    /// Gives every empty inspector field of the game's components under root what the scene would
    /// hold: an object reference gets a child named after the field with the component the field
    /// asks for (a singleton, a class with a static Instance, is the one already in the scene, if
    /// any); a string, array, list or serializable class gets Unity's empty value.
    /// </summary>
    public static void Fill(GameObject root)
    {
        var queue = new Queue<Component>(root.GetComponentsInChildren<Component>(true));
        while (queue.Count > 0)
        {
            var c = queue.Dequeue();
            if (IsEngine(c.GetType())) continue;
            foreach (var f in InspectorFields(c.GetType()))
            {
                var value = f.GetValue(c);
                if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
                {
                    if (f.IsDefined(typeof(HideInInspector), false)) continue;
                    if (!(value is UnityEngine.Object o && o)) f.SetValue(c, ObjectFor(f, c.transform, queue));
                }
                else if (value == null)
                {
                    f.SetValue(c, EmptyValue(f.FieldType, 0));
                }
            }
        }
    }

    /// <summary>What Unity's serializer leaves in a field it holds no data for.</summary>
    static object EmptyValue(Type type, int depth)
    {
        if (type == typeof(string)) return "";
        if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
        if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
        if (type.IsValueType || type.IsAbstract || type.IsGenericType || type.Assembly == typeof(object).Assembly) return null;
        if (!type.IsDefined(typeof(SerializableAttribute), false) || depth > 7) return null;
        if (type.GetConstructor(Type.EmptyTypes) == null) return null;
        var value = Activator.CreateInstance(type);
        foreach (var f in InspectorFields(type, false))
        {
            if (f.GetValue(value) == null) f.SetValue(value, EmptyValue(f.FieldType, depth + 1));
        }
        return value;
    }

    static UnityEngine.Object ObjectFor(FieldInfo f, Transform parent, Queue<Component> queue)
    {
        var type = f.FieldType;
        if (type == typeof(GameObject)) return Obj(f.Name, parent);
        if (type == typeof(Transform)) return Obj(f.Name, parent).transform;
        if (type == typeof(RectTransform)) return Obj(f.Name, parent, null, typeof(RectTransform)).transform;
        if (!typeof(Component).IsAssignableFrom(type)) return Placeholder(type, f.Name);
        if (type.IsAbstract) return null;
        if (parent.gameObject.scene.name != null && type.GetField("Instance", BindingFlags.Static | BindingFlags.Public) != null)
        {
            var existing = Find(type);
            if (existing != null) return existing;
        }
        var go = Obj(f.Name, parent, null, type);
        foreach (var added in go.GetComponents<Component>()) queue.Enqueue(added);
        return go.GetComponent(type);
    }

    /// <summary>Missing art (a clip, a sprite, a material...) is a blank placeholder named after the field; data assets are not made up.</summary>
    static UnityEngine.Object Placeholder(Type type, string name)
    {
        if (type.IsAbstract || typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(TextAsset)) return null;
        if (!IsEngine(type) || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
        var asset = (UnityEngine.Object)Activator.CreateInstance(type, true);
        asset.name = name;
        return asset;
    }

    /// <summary>The first component of that type in the loaded scenes, inactive objects too.</summary>
    public static Component Find(Type type)
    {
        return SceneManager.GetActiveScene().GetRootGameObjects()
            .SelectMany(g => g.GetComponentsInChildren(type, true)).FirstOrDefault();
    }

    static bool IsEngine(Type t)
    {
        return t.Assembly == typeof(GameObject).Assembly;
    }

    /// <summary>The fields Unity would serialize (public or [SerializeField]); objects: references only, else the rest.</summary>
    static IEnumerable<FieldInfo> InspectorFields(Type type, bool all = true)
    {
        for (var t = type; t != null && !IsEngine(t) && t != typeof(object); t = t.BaseType)
        {
            foreach (var f in t.GetFields(Fields))
            {
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                if (all || !typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)) yield return f;
            }
        }
    }
}
