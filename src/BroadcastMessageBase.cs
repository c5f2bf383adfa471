/*
 * Base for message displays: subclasses implement Say, choosing ally or enemy styling, and can use
 * the hex color strings that Awake builds from the two serialized colors.
 */
using UnityEngine;

public abstract class BroadcastMessageBase : MonoBehaviour
{
    [SerializeField]
    protected Color allyColor;
    [SerializeField]
    protected Color enemyColor;

    protected string allyColorHex;
    protected string enemyColorHex;

    public abstract void Say(string message, bool isAlly = false);

    /// <summary>
    /// A subclass that overrides Awake has to call base, or the hex strings stay null. For example,
    /// allyColor (1, 0.5, 0) becomes "#FF7F00", since 0.5 * 255 truncates to 127.
    /// </summary>
    protected virtual void Awake()
    {
        allyColorHex = string.Format("#{0:X2}{1:X2}{2:X2}", ToByte(allyColor.r), ToByte(allyColor.g), ToByte(allyColor.b));
        enemyColorHex = string.Format("#{0:X2}{1:X2}{2:X2}", ToByte(enemyColor.r), ToByte(enemyColor.g), ToByte(enemyColor.b));
    }

    private byte ToByte(float normalizedValue)
    {
        normalizedValue = Mathf.Clamp01(normalizedValue);
        return (byte)(normalizedValue * 255f);
    }
}
