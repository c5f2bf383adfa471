/*
 * Provides row widgets for an item detail panel, each writing the values it is given into
 * serialized Text and Image fields. ItemDetailDoubleStat forwards left and right values to two
 * ItemDetailStat children. ItemDetailEnhanceStat builds a rich-text enhancement line from the
 * sign, unit, target weapon type and a colour chosen by isBeneficial. ItemDetailLevelPR fills the
 * level and PR header and hides the fire type group when it is empty.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Mech.Data;
using uGUIPanelManager;
using System.Linq;

public class ItemDetailDesc : MonoBehaviour
{
    [SerializeField] private Text description;

    public void SetDescription(string desc)
    {
        description.text = desc;
    }
}

public class ItemDetailDoubleStat : MonoBehaviour
{
    [SerializeField] private ItemDetailStat lStat;
    [SerializeField] private ItemDetailStat rStat;
    [SerializeField] private Image lBg;
    [SerializeField] private Image rBg;

    public void SetBgColor(Color color)
    {
        lBg.color = color;
        rBg.color = color;
    }

    /// <summary>
    /// Each overload passes its arguments unchanged to the matching side. Variants without strUnit
    /// call the unit-less ItemDetailStat method, and enhanceValue defaults to 0.
    /// </summary>
    public void SetLeftIntStat(string title, int value, float enhanceValue = 0)
    {
        lStat.SetIntStat(title, value, enhanceValue);
    }

    public void SetRightIntStat(string title, int value, float enhanceValue = 0)
    {
        rStat.SetIntStat(title, value, enhanceValue);
    }

    public void SetLeftIntStat(string title, int value, string strUnit, float enhanceValue = 0)
    {
        lStat.SetIntStat(title, value, strUnit, enhanceValue);
    }

    public void SetRightIntStat(string title, int value, string strUnit, float enhanceValue = 0)
    {
        rStat.SetIntStat(title, value, strUnit, enhanceValue);
    }

    public void SetLeftFloatStat(string title, float value, float enhanceValue = 0)
    {
        lStat.SetFloatStat(title, value, enhanceValue);
    }

    public void SetRightFloatStat(string title, float value, float enhanceValue = 0)
    {
        rStat.SetFloatStat(title, value, enhanceValue);
    }

    public void SetLeftFloatStat(string title, float value, string strUnit, float enhanceValue = 0)
    {
        lStat.SetFloatStat(title, value, strUnit, enhanceValue);
    }

    public void SetRightFloatStat(string title, float value, string strUnit, float enhanceValue = 0)
    {
        rStat.SetFloatStat(title, value, strUnit, enhanceValue);
    }
}

public class ItemDetailEnhanceStat : MonoBehaviour
{
    [SerializeField] private Text typeTitleText;
    [SerializeField] private Text typeText;
    [SerializeField] private Image icon;

    /// <summary>
    /// These builders persist across calls, so SetEnhanceInfo clears them first by setting Length
    /// to 0.
    /// </summary>
    private StringBuilder typeStrBuilder = new StringBuilder();
    private StringBuilder valueStrBuilder = new StringBuilder();
    private string strValue;
    private string strValueFormat = "{0} {1}";
    private string specifiedSymbol = " ({0})";
    private string additionSymbol = "+";
    private string titleMod = "MOD";
    private string titleBonus = "BONUS MOD";
    private string randomEnhanceType = "RANDOM ENHANCE";
    /// <summary>
    /// Unity rich-text colour tags wrap the value, white when beneficial and red otherwise.
    /// </summary>
    private string strValueColorWhite = "<color=#ffffffff>{0}</color>";
    private string strValueColorRed = "<color=#ff0000ff>{0}</color>";
    public void SetEnhanceInfo(bool isMain, string type, EnhanceAttribute enhance, bool isBeneficial = true)
    {
        icon.sprite = UIController.Instance.GetAttachmentPropertyIcon("enhance");

        // Without this reset, text from the previous call would be prepended to the new line.
        typeStrBuilder.Length = 0;
        valueStrBuilder.Length = 0;
        strValue = string.Empty;

        typeTitleText.text = isMain ? titleMod : titleBonus;

        // Only positive values get "+". Negative values carry their own minus from ToString, and
        // zero gets no sign.
        if (enhance.Value > 0)
        {
            valueStrBuilder.Append(additionSymbol);
        }

        // Trace: Value 10, Percent, TargetType None and beneficial gives "+10%" in the white tag.
        // A non-None target would append " (TARGET)" in upper case before colouring.
        if (enhance.Type == Mech.Data.ValueType.Percent)
        {
            valueStrBuilder.Append(enhance.Value.ToString()).Append("%");
        }
        else
        {
            valueStrBuilder.Append(enhance.Value.ToString());
        }

        if (enhance.TargetType != MechWeaponType.None)
        {
            valueStrBuilder.AppendFormat(specifiedSymbol, enhance.TargetType.ToString().ToUpper());
        }

        if (isBeneficial)
        {
            strValue = string.Format(strValueColorWhite, valueStrBuilder.ToString());
        }
        else
        {
            strValue = string.Format(strValueColorRed, valueStrBuilder.ToString());
        }

        // typeStrBuilder holds only the type, so the result is the type, a space, then the
        // coloured value.
        typeText.text = string.Format(strValueFormat, typeStrBuilder.Append(type).ToString(), strValue);

        gameObject.SetActive(true);
    }

    public void SetRandomInfo()
    {
        // This uses a different icon key, always shows the bonus title, and leaves both builders
        // untouched.
        icon.sprite = UIController.Instance.GetAttachmentPropertyIcon("enhance2");
        typeTitleText.text = titleBonus;
        typeText.text = randomEnhanceType;
        gameObject.SetActive(true);
    }
}

public class ItemDetailLevelPR : MonoBehaviour
{
    [SerializeField] private Text prText;
    [SerializeField] private Image attachmentIcon;
    [SerializeField] private Image gridStyleIcon;
    [SerializeField] private Text attachmentTypeText;
    [SerializeField] private Text fireTypeText;

    public void SetLevelPR(string attachmentType, Sprite icon, Sprite gridIcon, int pr, string fireType)
    {
        prText.text = pr.ToString();
        // The fire type group is hidden only for an exact empty string. A null fireType differs
        // from string.Empty and leaves the group shown.
        fireTypeText.transform.parent.gameObject.SetActive(fireType != string.Empty);
        fireTypeText.text = fireType;
        attachmentIcon.sprite = icon;
        gridStyleIcon.sprite = gridIcon;
        attachmentTypeText.text = attachmentType.ToUpper();
    }
}
