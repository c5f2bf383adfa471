// Stand-in for Master Audio (DarkTonic.MasterAudio), state only: no sound is played. It keeps which
// sound groups exist (the MasterAudioGroup children of the MasterAudio object, as its prefab holds
// them, and those CreateSoundGroup adds) and which groups are playing (MasterAudio.PlayingGroups):
// with no clip lengths, a group counts as playing from a play until StopAllOfSound.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    /// <summary>
    /// Group lookups go through GetGroupInfo, which finds the MasterAudio object lazily, answers
    /// from its cache and scans the object's children again when a name is missing or its group
    /// object is gone. Every play call comes down to Play, which only records the group name.
    /// </summary>
    public class MasterAudio : MonoBehaviour
    {
        static MasterAudio instance;

        /// <summary>Host-facing: the groups played and not stopped since.</summary>
        public static readonly HashSet<string> PlayingGroups = new HashSet<string>();

        [System.NonSerialized]
        readonly Dictionary<string, AudioGroupInfo> groups = new Dictionary<string, AudioGroupInfo>();

        static MasterAudio()
        {
            Host.ResetHooks += () =>
            {
                instance = null;
                PlayingGroups.Clear();
            };
        }

        public static MasterAudio Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<MasterAudio>();
                return instance;
            }
        }

        public static AudioGroupInfo GetGroupInfo(string sType)
        {
            var ma = Instance;
            if (ma == null || sType == null) return null;
            if (ma.groups.TryGetValue(sType, out var info) && info.Group != null) return info;
            ma.ScanGroups();
            return ma.groups.TryGetValue(sType, out info) ? info : null;
        }

        /// <summary>Registers the group children the object holds, keeping the infos already made.</summary>
        void ScanGroups()
        {
            foreach (var key in new List<string>(groups.Keys))
            {
                if (groups[key].Group == null) groups.Remove(key);
            }
            foreach (var group in GetComponentsInChildren<MasterAudioGroup>(true))
            {
                if (groups.ContainsKey(group.name)) continue;
                var info = new AudioGroupInfo { Group = group };
                foreach (var v in group.GetComponentsInChildren<SoundGroupVariation>(true))
                {
                    info.Sources.Add(new AudioInfo { Variation = v });
                }
                groups[group.name] = info;
            }
        }

        public static Transform CreateSoundGroup(DynamicSoundGroup aGroup, string groupName, bool errorOnExisting = true)
        {
            var ma = Instance;
            if (ma == null)
            {
                Debug.LogError("No MasterAudio in the scene: cannot create Sound Group '" + groupName + "'.");
                return null;
            }
            if (GetGroupInfo(groupName) != null)
            {
                if (errorOnExisting) Debug.LogError("Sound Group '" + groupName + "' already exists.");
                return null;
            }
            var go = new GameObject(groupName);
            go.transform.SetParent(ma.transform, false);
            var group = go.AddComponent<MasterAudioGroup>();
            ma.groups[groupName] = new AudioGroupInfo { Group = group };
            return go.transform;
        }

        public static void CreateGroupVariationFromClip(string sType, AudioClip clip, string variationName, float volume = 1f, float pitch = 1f)
        {
            var info = GetGroupInfo(sType);
            if (info == null)
            {
                Debug.LogError("Sound Group '" + sType + "' not found: cannot add variation '" + variationName + "'.");
                return;
            }
            var go = new GameObject(variationName);
            go.transform.SetParent(info.Group.transform, false);
            var variation = go.AddComponent<SoundGroupVariation>();
            variation.clip = clip;
            variation.volume = volume;
            variation.pitch = pitch;
            info.Sources.Add(new AudioInfo { Variation = variation });
        }

        /// <summary>
        /// volumePercentage is ignored in this stub; Master Audio scales the played sound's volume
        /// by it.
        /// </summary>
        public static bool PlaySound(string sType, float volumePercentage = 1f)
        {
            return Play(sType);
        }

        /// <summary>
        /// sourcePosition and volumePercentage are ignored here, unlike Master Audio, which plays
        /// the sound at that position.
        /// </summary>
        public static bool PlaySound3DAtVector3AndForget(string sType, Vector3 sourcePosition, float volumePercentage = 1f)
        {
            return Play(sType);
        }

        /// <summary>
        /// sourceTrans is ignored in this stub; Master Audio keeps the sound following that
        /// transform.
        /// </summary>
        public static bool PlaySound3DFollowTransform(string sType, Transform sourceTrans)
        {
            return Play(sType);
        }

        static bool Play(string sType)
        {
            if (GetGroupInfo(sType) == null)
            {
                Debug.LogWarning("MasterAudio could not find Sound Group '" + sType + "'.");
                return false;
            }
            PlayingGroups.Add(sType);
            return true;
        }

        public static void StopAllOfSound(string sType)
        {
            PlayingGroups.Remove(sType);
        }

        public class AudioGroupInfo
        {
            public MasterAudioGroup Group;
            public readonly List<AudioInfo> Sources = new List<AudioInfo>();
        }

        public class AudioInfo
        {
            public SoundGroupVariation Variation;
        }
    }

    /// <summary>A sound group (a child of the MasterAudio object named as the group).</summary>
    public class MasterAudioGroup : MonoBehaviour
    {
        public enum VariationSequence
        {
            Randomized,
            TopToBottom
        }

        public enum TargetDespawnedBehavior
        {
            None,
            Stop,
            FadeOut
        }

        public enum VariationMode
        {
            Normal,
            LoopedChain,
            Dialog
        }

        public enum LimitMode
        {
            None,
            FrameBased,
            TimeBased
        }

        public VariationSequence curVariationSequence;
        public TargetDespawnedBehavior targetDespawnedBehavior;
        public VariationMode curVariationMode;
        public int retriggerPercentage = 50;
        public LimitMode limitMode;
    }

    /// <summary>One clip of a group (a child of the group's object).</summary>
    public class SoundGroupVariation : MonoBehaviour
    {
        public enum RandomPitchMode
        {
            AddToClipPitch,
            ReplaceClipPitch
        }

        public int weight = 1;
        public bool useRandomPitch;
        public RandomPitchMode randomPitchMode;
        public float randomPitchMin;
        public float randomPitchMax;
        internal AudioClip clip;
        internal float volume = 1f;
        internal float pitch = 1f;
    }

    /// <summary>The template CreateSoundGroup makes a group from.</summary>
    public class DynamicSoundGroup : MonoBehaviour
    {
    }
}
