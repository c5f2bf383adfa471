// Stand-in for Unity: Animator and the legacy Animation, state only (no clips are played). The Animator
// keeps its parameters and, per layer, the state that Play/CrossFade set, whose normalizedTime runs with
// the frames; with no clips, every state lasts one second and has no tag.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public struct AnimatorStateInfo
    {
        readonly int fullPath;
        readonly int shortName;
        readonly float normalized;

        internal AnimatorStateInfo(int fullPathHash, int shortNameHash, float normalizedTime)
        {
            fullPath = fullPathHash;
            shortName = shortNameHash;
            normalized = normalizedTime;
        }

        public int fullPathHash { get { return fullPath; } }

        /// <summary>
        /// tagHash is fixed at 0 in this stub, unlike Unity, where it is the hash of the tag set on
        /// the state in the controller.
        /// </summary>
        public int tagHash { get { return 0; } }

        public float normalizedTime { get { return normalized; } }

        public float length { get { return fullPath == 0 ? 0f : Animator.StateLength; } }

        /// <summary>Host-facing (Unity's API, for tests): whether the state is the named one, by name or "Layer.Name".</summary>
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return fullPath != 0 && (hash == fullPath || hash == shortName);
        }
    }

    public class Animator : Behaviour
    {
        internal const float StateLength = 1f;
        static readonly Dictionary<int, string> hashedNames = new Dictionary<int, string>();

        sealed class LayerState
        {
            public int Current;
            public int CurrentShort;
            public float Time;
            public int Next;
            public int NextShort;
            public float NextTime;
            public float TransitionElapsed;
            public float TransitionDuration;
        }

        [NonSerialized] readonly Dictionary<int, LayerState> layers = new Dictionary<int, LayerState>();
        [NonSerialized] readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<int, int> integers = new Dictionary<int, int>();
        [NonSerialized] readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public bool applyRootMotion { get; set; }

        public AnimatorUpdateMode updateMode { get; set; }

        public float speed { get; set; } = 1f;

        /// <summary>No clip moves the root, so it stays where the object is.</summary>
        public Vector3 rootPosition { get { return transform.position; } }

        /// <summary>Unity's hash of a name: the CRC-32 of its UTF-8 bytes.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            int hash = unchecked((int)~crc);
            lock (hashedNames) hashedNames[hash] = name ?? "";
            return hash;
        }

        public string GetLayerName(int layerIndex)
        {
            // The layer names here come from the index alone, unlike Unity, which reports the
            // names of the layers in the controller.
            return layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex;
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            // A layer of -1 means layer 0 here, unlike Unity, which then plays the first state of
            // that name on any layer; any hash is also accepted, where Unity warns of a state it
            // cannot find.
            int index = Math.Max(layer, 0);
            var state = Layer(index);
            Resolve(index, stateNameHash, out int full, out int shortName);
            if (full != state.Current || !float.IsNegativeInfinity(normalizedTime))
            {
                state.Time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            }
            state.Current = full;
            state.CurrentShort = shortName;
            state.Next = 0;
        }

        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
        {
            if (normalizedTransitionDuration <= 0f)
            {
                Play(stateHashName, layer, float.IsNegativeInfinity(normalizedTimeOffset) ? 0f : normalizedTimeOffset);
                return;
            }
            var state = Layer(Math.Max(layer, 0));
            Resolve(Math.Max(layer, 0), stateHashName, out state.Next, out state.NextShort);
            state.NextTime = float.IsNegativeInfinity(normalizedTimeOffset) ? 0f : normalizedTimeOffset;
            state.TransitionElapsed = 0f;
            state.TransitionDuration = normalizedTransitionDuration * StateLength;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var state = Layer(layerIndex);
            return new AnimatorStateInfo(state.Current, state.CurrentShort, state.Time);
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex)
        {
            var state = Layer(layerIndex);
            return state.Next == 0 ? default(AnimatorStateInfo) : new AnimatorStateInfo(state.Next, state.NextShort, state.NextTime);
        }

        public bool IsInTransition(int layerIndex)
        {
            return Layer(layerIndex).Next != 0;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            layerWeights[layerIndex] = weight;
        }

        public float GetLayerWeight(int layerIndex)
        {
            return layerWeights.TryGetValue(layerIndex, out var w) ? w : (layerIndex == 0 ? 1f : 0f);
        }

        public float GetFloat(int id) { return floats.TryGetValue(id, out var v) ? v : 0f; }

        public void SetFloat(int id, float value) { floats[id] = value; }

        public int GetInteger(int id) { return integers.TryGetValue(id, out var v) ? v : 0; }

        public void SetInteger(int id, int value) { integers[id] = value; }

        public bool GetBool(int id) { return bools.TryGetValue(id, out var v) && v; }

        public void SetBool(int id, bool value) { bools[id] = value; }

        /// <summary>With no state machine running, a trigger stays set until ResetTrigger.</summary>
        public void SetTrigger(int id) { bools[id] = true; }

        public void ResetTrigger(int id) { bools[id] = false; }

        /// <summary>Back to the start: no state playing and the parameters at their defaults.</summary>
        public void Rebind()
        {
            layers.Clear();
            layerWeights.Clear();
            floats.Clear();
            integers.Clear();
            bools.Clear();
        }

        public void StopPlayback()
        {
        }

        /// <summary>
        /// This is an empty body in this stub; in Unity it applies the root motion of the current
        /// animation, and here no clip gives any.
        /// </summary>
        public void ApplyBuiltinRootMotion()
        {
        }

        LayerState Layer(int index)
        {
            if (!layers.TryGetValue(index, out var state))
            {
                state = new LayerState();
                layers[index] = state;
            }
            return state;
        }

        /// <summary>Play and CrossFade take the hash of "Name" or of "Layer.Name"; the state keeps both.</summary>
        void Resolve(int layer, int hash, out int fullPath, out int shortName)
        {
            fullPath = shortName = hash;
            string name;
            lock (hashedNames)
            {
                if (!hashedNames.TryGetValue(hash, out name)) return;
            }
            string prefix = GetLayerName(layer) + ".";
            if (name.StartsWith(prefix, StringComparison.Ordinal)) shortName = StringToHash(name.Substring(prefix.Length));
            else fullPath = StringToHash(prefix + name);
        }

        void Advance(float dt)
        {
            dt *= speed;
            foreach (var state in layers.Values)
            {
                if (state.Current != 0) state.Time += dt / StateLength;
                if (state.Next == 0) continue;
                state.NextTime += dt / StateLength;
                state.TransitionElapsed += dt;
                if (state.TransitionElapsed < state.TransitionDuration) continue;
                state.Current = state.Next;
                state.CurrentShort = state.NextShort;
                state.Time = state.NextTime;
                state.Next = 0;
            }
        }

        void Update()
        {
            if (updateMode != AnimatorUpdateMode.AnimatePhysics)
            {
                Advance(updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
            }
            // Unity hands root motion to a script of the object that has OnAnimatorMove.
            foreach (var c in gameObject.components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.isOn && !mb.destroyed) Messages.Call(mb, "OnAnimatorMove");
            }
        }

        void FixedUpdate()
        {
            if (updateMode == AnimatorUpdateMode.AnimatePhysics) Advance(Time.fixedDeltaTime);
        }
    }

    /// <summary>The legacy Animation component, state only.</summary>
    public class Animation : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        /// <summary>The state of the named clip; with no clips, each name gets a one-second state on first use.</summary>
        public AnimationState this[string name]
        {
            get
            {
                if (!states.TryGetValue(name, out var state))
                {
                    state = new AnimationState();
                    states[name] = state;
                }
                return state;
            }
        }

        public bool Play()
        {
            // Play always gives true in this stub, unlike Unity, which gives false when there is
            // no clip to play.
            return true;
        }

        /// <summary>
        /// Stop is empty here; in Unity it stops all the playing animations and rewinds them.
        /// </summary>
        public void Stop()
        {
        }
    }

    public sealed class AnimationState
    {
        public float speed { get; set; } = 1f;

        public float time { get; set; }

        public float length { get { return 1f; } }
    }
}
