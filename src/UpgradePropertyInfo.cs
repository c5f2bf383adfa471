/*
 * Shows one stat row of an upgrade preview: an icon looked up by the lower-cased title (title
 * "SPEED" looks up "speed"), the title, the gain as "+{addition}" and the resulting value.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradePropertyInfo : MonoBehaviour
{
    [SerializeField]
    private Image iconImage;
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text additionText;
    [SerializeField]
    private Text resultText;

    private string additionFormat = "+{0}";

    public void Init(string title, float addition, float result)
    {
        iconImage.sprite = UIController.Instance.GetAttachmentPropertyIcon(title.ToLower());
        titleText.text = title;
        additionText.text = string.Format(additionFormat, addition.ToString());
        resultText.text = result.ToString();
        gameObject.SetActive(true);
    }
}
