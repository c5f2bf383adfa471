/*
 * Fills one skill row with an optional icon, a label and a value with its unit, then shows the
 * row; the icon object is hidden when no sprite is passed.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillInfo : MonoBehaviour
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text typeText;
    [SerializeField]
    private Text valueText;

    private string strValue;

    public void Init(string type, float value, string unit, bool addPositiveSymbol, Sprite sprite = null)
    {
        if (sprite == null)
        {
            icon.gameObject.SetActive(false);
        }
        else
        {
            icon.sprite = sprite;
            icon.gameObject.SetActive(true);
        }

        typeText.text = type;

        // The "+" needs both the flag and a positive value, so 2.5 with unit "s" gives "+2.5s",
        // while 0 gives "0s".
        if (addPositiveSymbol && value > 0)
        {
            strValue = "+" + value.ToString() + unit;
        }
        else
        {
            strValue = value.ToString() + unit;
        }
        
        valueText.text = strValue;

        gameObject.SetActive(true);
    }
}
