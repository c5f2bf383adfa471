// Stand-in for Unity: messages (Awake, Update, OnTriggerEnter, Photon's callbacks...) found by name on
// the script's class and its bases, private ones too, and called with the arguments they take.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The method of that name taking argCount arguments, else one taking none.</summary>
        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (cache.TryGetValue(key, out var found)) return found;
            MethodInfo best = null;
            for (var t = type; t != null && t != typeof(Object) && best == null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (n == argCount) { best = m; break; }
                    if (n == 0 && best == null) best = m;
                }
            }
            cache[key] = best;
            return best;
        }

        /// <summary>Calls the message if the target has it; true if it had. A message that returns IEnumerator runs as a coroutine.</summary>
        internal static bool Call(object target, string name, params object[] args)
        {
            var m = Find(target.GetType(), name, args.Length);
            if (m == null) return false;
            var pars = m.GetParameters();
            for (int i = 0; i < pars.Length; i++)
            {
                if (args[i] != null && !pars[i].ParameterType.IsInstanceOfType(args[i])) return false;
            }
            try
            {
                var result = m.Invoke(target, pars.Length == 0 ? null : args);
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        /// <summary>Calls the message on every behaviour that is on, in every loaded scene (how Photon reaches its callbacks).</summary>
        internal static void Broadcast(string name, params object[] args)
        {
            foreach (var go in Host.LiveObjects())
            {
                foreach (var c in go.components.ToArray())
                {
                    if (c is MonoBehaviour mb && mb.isOn && !mb.destroyed) Call(mb, name, args);
                }
            }
        }
    }
}
