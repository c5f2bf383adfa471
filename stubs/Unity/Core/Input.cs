// Stand-in for Unity: Input reads the touches, keys, axes and mouse position that the host sets
// (Press, SetAxis, SetTouches, mousePosition); presses of a frame are forgotten at its end. The host
// presses no mouse button.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static Touch[] touches = new Touch[0];

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get; set; }
        public static int touchCount { get { return touches.Length; } }

        public static Touch GetTouch(int index) { return touches[index]; }

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

        public static bool GetMouseButtonDown(int button) { return false; }

        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out var v) ? v : 0f; }

        /// <summary>Host: the key goes down in the next frame.</summary>
        public static void Press(KeyCode key) { keysDown.Add(key); }

        /// <summary>Host: an axis holds this value until set again.</summary>
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        /// <summary>Host: the touches of the next frame.</summary>
        public static void SetTouches(params Touch[] value) { touches = value; }

        internal static void EndFrame()
        {
            keysDown.Clear();
            touches = new Touch[0];
        }

        internal static void Reset()
        {
            EndFrame();
            axes.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
