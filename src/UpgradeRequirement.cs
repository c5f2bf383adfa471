/*
 * Shows one upgrade cost as an icon and "x amount", with the amount white when the player has
 * enough and red otherwise.
 */
using IxsaNia;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeRequirement : MonoBehaviour
{
    [SerializeField]
    private Image iconImage;
    [SerializeField]
    private Text amountText;

    public void Init(Sprite icon, int cost, bool isEnough)
    {
        iconImage.sprite = icon;
        amountText.text = string.Format("x {0}", Constants.AmountToString(cost));
        UpdateEnough(isEnough);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Can be called on its own to recolour the row without changing the icon or amount.
    /// </summary>
    public void UpdateEnough(bool isEnough)
    {
        amountText.color = isEnough ? Color.white : Color.red;
    }
}
