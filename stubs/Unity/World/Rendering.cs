// Stand-in for Unity: renderers, materials, shaders and particle systems, state only (nothing is drawn
// or simulated). As in Unity, reading a renderer's material or materials the first time gives it its
// own copies ("<name> (Instance)") so that changing them leaves the shared ones alone.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            lock (propertyIds)
            {
                if (!propertyIds.TryGetValue(name, out int id))
                {
                    // IDs here count up from 1 in the order names are first asked for; Unity gives
                    // its own values, so only the fact that one name always gets the same ID
                    // carries over.
                    id = propertyIds.Count + 1;
                    propertyIds[name] = id;
                }
                return id;
            }
        }

    }

    public class Material : Object
    {
        Shader materialShader;
        Dictionary<int, Vector2> textureOffsets = new Dictionary<int, Vector2>();

        Material()
        {
        }

        /// <summary>A copy of the source's properties.</summary>
        public Material(Material source)
        {
            materialShader = source.materialShader;
            color = source.color;
            textureOffsets = new Dictionary<int, Vector2>(source.textureOffsets);
            name = source.name;
        }

        public Color color { get; set; } = Color.white;

        public void SetTextureOffset(int nameID, Vector2 value)
        {
            textureOffsets[nameID] = value;
        }
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        [NonSerialized] bool ownsMaterials;

        internal Renderer()
        {
        }

        public bool enabled { get; set; } = true;

        public bool receiveShadows { get; set; } = true;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material material
        {
            get
            {
                OwnMaterials();
                return shared.Length > 0 ? shared[0] : null;
            }
            set
            {
                shared = shared.Length == 0 ? new Material[1] : (Material[])shared.Clone();
                shared[0] = value;
                ownsMaterials = true;
            }
        }

        public Material[] materials
        {
            get
            {
                OwnMaterials();
                return (Material[])shared.Clone();
            }
            set
            {
                shared = value == null ? new Material[0] : (Material[])value.Clone();
                ownsMaterials = true;
            }
        }

        void OwnMaterials()
        {
            if (ownsMaterials) return;
            ownsMaterials = true;
            shared = (Material[])shared.Clone();
            for (int i = 0; i < shared.Length; i++)
            {
                if (shared[i] != null) shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
        /// <summary>
        /// Has an empty body in this stub, unlike Unity, where Clear removes every point the trail
        /// has laid down.
        /// </summary>
        public void Clear()
        {
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            positions[index] = position;
        }
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        float startSizeValue = 1f;

        internal ParticleSystem()
        {
        }

        [field: NonSerialized]
        public float time { get; set; }

        public MainModule main { get { return new MainModule(this); } }

        /// <summary>
        /// Has an empty body in this stub, so nothing changes, unlike Unity, where Stop halts the
        /// system's emission.
        /// </summary>
        public void Stop()
        {
        }

        /// <summary>A view of the system's main settings, as in Unity: setting through it changes the system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve startSize { get { return new MinMaxCurve(system.startSizeValue); } }

            public float startSizeMultiplier
            {
                get { return system.startSizeValue; }
                set { system.startSizeValue = value; }
            }
        }

        public struct MinMaxCurve
        {
            readonly float constantValue;

            internal MinMaxCurve(float constant)
            {
                constantValue = constant;
            }

            public float constant { get { return constantValue; } }
        }
    }
}
