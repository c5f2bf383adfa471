/*
 * Shows an icon and an amount label, with an optional name, for one required item. CheckEnough
 * colours the amount white when there is enough and red when there is not.
 */
using IxsaNia;
using UnityEngine;
using UnityEngine.UI;
using Util;

public class MaterialItem : MonoBehaviour
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Text amountText;
    [SerializeField]
    private Text nameText;
    private Item item;
    private Sprite sprite;
    public void InitRequire(int id, int amount)
    {
        // Without a UIController, the sprite field keeps whatever an earlier call left there.
        if (UIController.Instance != null)
        {
            // Ids below 1000 are treated as currencies and named after the CurrencyType member
            // with that value. Ids of 1000 and above are materials, named from an item asset
            // loaded by id.
            if (id < 1000)
            {
                this.sprite = UIController.Instance.GetCurrencyIcon(id);
            }
            else
            {
                this.sprite = UIController.Instance.GetMaterialsIcon(id.ToString());
            }
        }
        if (this.nameText != null)
        {
            if (id < 1000)
            {
                this.nameText.text = ((CurrencyType)id).ToString();
            }
            else
            {
                this.item = new ItemDataAssetCreateRequest(id, false).CreatedAsset;
                this.nameText.text = this.item.Name;
            }
        }
        this.icon.sprite = this.sprite;
        this.amountText.text = string.Format("x {0}", Constants.AmountToString(amount));
        base.gameObject.SetActive(true);
    }
    public void Init(Sprite sprite, int amount)
    {
        this.icon.sprite = sprite;
        this.amountText.text = string.Format("x {0}", Constants.AmountToString(amount));
        base.gameObject.SetActive(true);
    }
    public void CheckEnough(bool enough)
    {
        this.amountText.color = (enough ? Color.white : Color.red);
    }
}
