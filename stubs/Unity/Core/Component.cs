// Stand-in for Unity: Component, Behaviour and MonoBehaviour (coroutines, Invoke), ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;
        // message state kept by Host
        internal bool awoken;
        internal bool started;
        internal bool isOn;

        public GameObject gameObject { get { return owner; } }

        public Transform transform { get { return owner.transform; } }

        public override string name
        {
            get { return owner != null ? owner.name : base.name; }
            set { if (owner != null) owner.name = value; else base.name = value; }
        }

        public bool CompareTag(string tag)
        {
            return owner.CompareTag(tag);
        }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }

        public Component GetComponent(string type) { return owner.GetComponent(type); }

        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }

        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

    }

    public class Behaviour : Component
    {
        bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                Host.Refresh(this);
            }
        }

        internal void SetEnabledSilently(bool value)
        {
            enabledFlag = value;
        }

        public bool isActiveAndEnabled
        {
            get { return enabledFlag && owner != null && owner.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<Invocation> invocations = new List<Invocation>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner == null || !owner.activeInHierarchy || owner.sceneData == null)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            coroutines.Add(co);
            co.Step(Coroutine.Stage.Start);
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (var co in coroutines.ToArray()) co.Stop();
        }

        public void Invoke(string methodName, float time)
        {
            InvokeRepeating(methodName, time, -1f);
        }

        /// <summary>
        /// A repeatRate of 0 or less runs the method once here. Unity throws for such a rate.
        /// </summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            invocations.Add(new Invocation { MethodName = methodName, Due = Time.time + time, Repeat = repeatRate });
        }

        internal void RunInvocations()
        {
            foreach (var inv in invocations.ToArray())
            {
                if (inv.Due > Time.time || !invocations.Contains(inv)) continue;
                if (inv.Repeat > 0f) inv.Due += inv.Repeat;
                else invocations.Remove(inv);
                Messages.Call(this, inv.MethodName, new object[0]);
                if (destroyed) return;
            }
        }

        internal class Invocation
        {
            public string MethodName;
            public float Due;
            public float Repeat;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Messages.Call(so, "Awake", new object[0]);
            Messages.Call(so, "OnEnable", new object[0]);
            return so;
        }
    }
}
