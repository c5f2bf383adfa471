// Stand-in for Ultimate Joystick (the on-screen joystick plug-in): the axes of each joystick by its
// name, as the host sets them (there is no touch screen).
using System.Collections.Generic;
using UnityEngine;

public class UltimateJoystick : MonoBehaviour
{
    static readonly Dictionary<string, Vector2> axes = new Dictionary<string, Vector2>();

    static UltimateJoystick()
    {
        Host.ResetHooks += () => axes.Clear();
    }

    /// <summary>Host: where the named joystick's stick is held, each axis from -1 to 1 (0, 0 lets it go).</summary>
    public static void SetAxes(string joystickName, float horizontal, float vertical)
    {
        axes[joystickName] = new Vector2(horizontal, vertical);
    }

    /// <summary>The stick's horizontal axis, -1 to 1; 0 for a joystick never set.</summary>
    public static float GetHorizontalAxis(string joystickName)
    {
        return axes.TryGetValue(joystickName, out var v) ? v.x : 0f;
    }

    /// <summary>The stick's vertical axis, -1 to 1; 0 for a joystick never set.</summary>
    public static float GetVerticalAxis(string joystickName)
    {
        return axes.TryGetValue(joystickName, out var v) ? v.y : 0f;
    }
}
