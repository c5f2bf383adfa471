// Stand-in for Odin Inspector and Odin Serializer (Sirenix): the inspector attributes the scripts
// carry (no inspector here) and the serialized base classes. What Odin serializes beyond Unity
// (dictionaries, [OdinSerialize] properties) is done by the core's EngineSerialization, which knows
// these classes by the name prefix "Sirenix.OdinInspector.Serialized" and the attribute by the name
// "OdinSerializeAttribute".
using System;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public class SerializedMonoBehaviour : MonoBehaviour
    {
    }

    public class SerializedScriptableObject : ScriptableObject
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ShowOdinSerializedPropertiesInInspectorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ShowInInspectorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class HorizontalGroupAttribute : Attribute
    {
        public float Width;
        public float MinWidth;
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class TableColumnWidthAttribute : Attribute
    {
        public int Width;
        public bool Resizable = true;

        public TableColumnWidthAttribute(int width)
        {
            Width = width;
        }
    }
}

namespace Sirenix.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class OdinSerializeAttribute : Attribute
    {
    }
}
