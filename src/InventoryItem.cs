/*
 * Shows one material Item as a list card with its icon, name and amount. Pressing the card shows
 * the MaterialDetail panel, hides PartsLayout, highlights this card through InventoryManager and
 * loads the item into the detail panel.
 */
using uGUIPanelManager;
using UnityEngine;
using UnityEngine.UI;

public class InventoryItem : MonoBehaviour
{
	[SerializeField]
	private Image iconImage;

	[SerializeField]
	private Image selectImage;

	[SerializeField]
	private Text nameText;

	[SerializeField]
	private Text amountText;

	[SerializeField]
	private Button button;

	private string OpenPanelName = "MaterialDetail";

	private string ClosePanelName = "PartsLayout";

	/// <summary>
	/// Rich text with a smaller X before a larger amount; amount 5 renders as X 5 at two sizes.
	/// </summary>
	private string amountFormat = "<size=28>X </size><size=36>{0}</size>";

	private Item currentItem;

	private void Start()
	{
		button.onClick.AddListener(ShowItemDetail);
	}

	public void Init(Item item)
	{
		currentItem = item;
		iconImage.sprite = UIController.Instance.GetMaterialsIcon(item.ID.ToString());
		nameText.text = item.Name;
		amountText.text = string.Format(amountFormat, item.Amount.ToString());
		base.gameObject.SetActive(true);
	}

	/// <summary>
	/// Works like Init(Item) but takes the sprite from the caller instead of looking it up by item
	/// ID.
	/// </summary>
	public void Init(Item item, Sprite icon)
	{
		currentItem = item;
		iconImage.sprite = icon;
		nameText.text = item.Name;
		amountText.text = string.Format(amountFormat, item.Amount.ToString());
		base.gameObject.SetActive(true);
	}

	private void ShowItemDetail()
	{
		uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(OpenPanelName, uGUIPanelManager.PanelState.Show, true, false, false);
		uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(ClosePanelName, uGUIPanelManager.PanelState.Hide, true, false, true);
		UIController.Instance.HangarScreen.InventoryManager.SelectPartCard(selectImage);
		UIController.Instance.HangarScreen.MaterialDetailPanel.Init(currentItem);
	}
}
