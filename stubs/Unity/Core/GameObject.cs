// Stand-in for Unity: GameObject with its components, activity, tags, layers, lookups and messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal bool activeSelfFlag = true;
        /// <summary>The scene the object lives in; null for a prefab or other asset, which gets no messages.</summary>
        internal SceneData sceneData;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            sceneData = Host.SceneForNewObjects;
            var transformType = components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform);
            AddComponentInternal(transformType);
            Host.Register(this);
            foreach (var t in components)
            {
                if (t != transformType) AddComponent(t);
            }
        }

        public Transform transform { get { return transformComponent; } }

        public GameObject gameObject { get { return this; } }

        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted, unlike Unity, which throws when the tag is not defined in the
        /// tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public Scene scene { get { return new Scene(sceneData); } }

        public bool activeSelf { get { return activeSelfFlag; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfFlag) return false;
                var parent = transformComponent.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            Host.RefreshHierarchy(this);
        }

        /// <summary>
        /// This is a plain string comparison, so an undefined tag just gives false, while Unity
        /// reports an error that the tag is not defined.
        /// </summary>
        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform) && !(transformComponent is RectTransform))
            {
                var old = transformComponent;
                var rect = (RectTransform)AddComponentInternal(typeof(RectTransform));
                rect.CopyFrom(old);
                components.Remove(old);
                components.Remove(rect);
                components.Insert(0, rect);
                old.MarkDestroyed();
                return rect;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var t in req.Types)
                {
                    if (t != null && GetComponent(t) == null) AddComponent(t);
                }
            }
            var c = AddComponentInternal(componentType);
            Host.ComponentAdded(c);
            return c;
        }

        internal Component AddComponentInternal(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.owner = this;
            components.Add(c);
            if (c is Transform t) transformComponent = t;
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
        }

        public T[] GetComponents<T>()
        {
            return GetComponents(typeof(T)).Cast<T>().ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            return GetComponentsInChildren(type, includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            CollectInChildren(type, includeInactive, found);
            return found.ToArray();
        }

        void CollectInChildren(Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(GetComponents(type));
            foreach (var child in transformComponent.children.ToArray())
            {
                child.gameObject.CollectInChildren(type, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public Component GetComponentInParent(Type type)
        {
            return GetComponentsInParent(type, false).FirstOrDefault();
        }

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            for (var t = transformComponent; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents(type));
            }
            return found.ToArray();
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var c in components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.destroyed)
                {
                    received |= Messages.Call(mb, methodName, value == null ? new object[0] : new[] { value });
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var root in Host.LiveObjects().Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
                {
                    var child = root.transform.Find(parts[1]);
                    if (child != null && child.gameObject.activeInHierarchy) return child.gameObject;
                }
                return null;
            }
            return Host.LiveObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        /// <summary>
        /// An undefined tag gives an empty array here, while Unity throws a UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Host.LiveObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

}
