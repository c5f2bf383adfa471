// Stand-in for Unity: LayerMask, a bit mask of the 32 layers. In Unity the layer names come from the
// project settings; here the host names them with SetLayerName (Unity's builtin ones are already set).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        static readonly string[] names = new string[32];

        static LayerMask()
        {
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
        }

        int m_Mask;

        public int value
        {
            get => m_Mask;
            set => m_Mask = value;
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>Not a Unity API: names a layer (0 to 31) as the project settings would; null or "" clears it.</summary>
        public static void SetLayerName(int layer, string name)
        {
            if (layer < 0 || layer > 31)
            {
                throw new ArgumentOutOfRangeException(nameof(layer), "Layers are numbered 0 to 31.");
            }
            lock (names)
            {
                names[layer] = string.IsNullOrEmpty(name) ? null : name;
            }
        }

        /// <summary>The layer with this name, or -1 when none has it.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            lock (names)
            {
                return Array.IndexOf(names, layerName);
            }
        }

    }
}
