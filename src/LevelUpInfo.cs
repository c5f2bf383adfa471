using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fills one stat row of the upgrade preview with a new value and a second text field, and makes
/// the row visible. Init also sets the icon and title, while the other two methods change only the
/// value texts.
/// </summary>
public class LevelUpInfo : MonoBehaviour
{
    [SerializeField]
    private Image propertyIcon;
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text newValueText;
    [SerializeField]
    private Text increaseValueText;

    private string increaseFormat = "+{0}";

    public void Init(Sprite icon, string title, float newValue, float increaseValue)
    {
        propertyIcon.sprite = icon;
        titleText.text = title;
        newValueText.text = newValue.ToString();
        // The gain is shown with a leading plus, e.g. 20 becomes "+20".
        increaseValueText.text = string.Format(increaseFormat, increaseValue.ToString());
        gameObject.SetActive(true);
    }

    public void InitIncreaseValue(float newValue, float increaseValue)
    {
        newValueText.text = newValue.ToString();
        increaseValueText.text = string.Format(increaseFormat, increaseValue.ToString());
        gameObject.SetActive(true);
    }

    public void InitValue(float oldValue, float newValue)
    {
        newValueText.text = newValue.ToString();
        // Unlike the other setters, this writes the old value without a plus sign into the
        // increase field; the modal uses it for the level row.
        increaseValueText.text = oldValue.ToString();
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
