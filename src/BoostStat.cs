/*
 * Shows a stat change as a type label followed by a signed value, then shows the row.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoostStat : MonoBehaviour
{
    [SerializeField]
    private Text valueText;

    private string strAdditiveFormat = "{0} +{1}";
    private string strReduceFormat = "{0} {1}";

    private string strValue;

    public void Init(string type, int value)
    {
        // Only positive values get a "+"; 5 gives "type +5", -5 keeps its own minus sign as "type
        // -5", and 0 gives "type 0".
        if (value > 0)
        {
            strValue = string.Format(strAdditiveFormat, type, value.ToString());
        }
        else
        {
            strValue = string.Format(strReduceFormat, type, value.ToString());
        }
        valueText.text = strValue;
        gameObject.SetActive(true);
    }
}
