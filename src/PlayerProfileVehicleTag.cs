/*
 * Labels one vehicle in the profile preview. Init hands the world target and canvas to the
 * ConvertToScreenUI base, then fills the name, level and power texts.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerProfileVehicleTag : ConvertToScreenUI
{
    [SerializeField]
    private Text nameText;

    [SerializeField]
    private Text levelText;

    [SerializeField]
    private Text powerText;

    public void Init(Transform target, RectTransform canvasRect, string name, int level, int power)
    {
        Target = target;
        CanvasRect = canvasRect;

        nameText.text = name;
        levelText.text = level.ToString();
        // Power reads through powerFormat, so 1250 shows as "POWER 1250".
        powerText.text = string.Format(powerFormat, power.ToString());
    }

    private string powerFormat = "POWER {0}";
}
