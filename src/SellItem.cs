/*
 * Fills one sell-list row with a name, icon and amount, and picks the data source by id range:
 * below 1000 is a currency, below 40000 an equippable attachment, and anything else an item. The
 * row is made visible only after all three fields are set.
 */
using UnityEngine;
using UnityEngine.UI;
using Mech.Data;
using IxsaNia;

public class SellItem : MonoBehaviour
{
	[SerializeField] private Text titleText;
	[SerializeField] private Text amountText;
	[SerializeField] private Image icon;

	public void Init(int id, int amount)
	{
		if (id < 1000)
		{
			// The name is the enum member's name, or just the number if the id has no matching
			// member.
			titleText.text = ((CurrencyType)id).ToString();
			icon.sprite = UIController.Instance.GetCurrencyIcon(id);
		}
		else if (id < 40000)
		{
			EquippableAttachment attachment = new Util.EquippableAttachmentDataAssetCreateRequest(id, false).CreatedAsset;
			titleText.text = attachment.Name;
			icon.sprite = UIController.Instance.GetEquipmentSprite(attachment.Model);
		}
		else
		{
			Item item = new Util.ItemDataAssetCreateRequest(id, false).CreatedAsset;
			titleText.text = item.Name;
			icon.sprite = UIController.Instance.GetMaterialsIcon(id.ToString());
		}

		amountText.text = Constants.AmountToString(amount);
		gameObject.SetActive(true);
	}
}
