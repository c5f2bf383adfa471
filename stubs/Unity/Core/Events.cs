// Stand-in for Unity: UnityAction and UnityEvent. Listeners the host adds through AddPersistentListener
// stand for those set in the inspector and are kept by Instantiate; AddListener's are not.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase : IEngineCopyable
    {
        [NonSerialized] internal List<Delegate> persistent = new List<Delegate>();
        [NonSerialized] internal List<Delegate> runtime = new List<Delegate>();

        public void RemoveAllListeners()
        {
            runtime.Clear();
        }

        protected void Add(Delegate d) { runtime.Add(d); }

        protected void Remove(Delegate d) { runtime.Remove(d); }

        protected void AddPersistent(Delegate d) { persistent.Add(d); }

        protected IEnumerable<Delegate> Calls()
        {
            var all = new List<Delegate>(persistent);
            all.AddRange(runtime);
            return all;
        }

        object IEngineCopyable.CopyForInstantiate(Func<object, object> copy)
        {
            var e = (UnityEventBase)Activator.CreateInstance(GetType());
            foreach (var d in persistent)
            {
                var target = d.Target is Object o ? copy(o) : d.Target;
                e.persistent.Add(target == d.Target ? d : Delegate.CreateDelegate(d.GetType(), target, d.Method));
            }
            return e;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }

        public void RemoveListener(UnityAction call) { Remove(call); }

        /// <summary>Host: a listener as the inspector would set it.</summary>
        public void AddPersistentListener(UnityAction call) { AddPersistent(call); }

        public void Invoke()
        {
            foreach (UnityAction call in Calls()) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }

        /// <summary>Host: a listener as the inspector would set it.</summary>
        public void AddPersistentListener(UnityAction<T0> call) { AddPersistent(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls()) call(arg0);
        }
    }
}
