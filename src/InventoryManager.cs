/*
 * Runs the hangar inventory list, which has two tabs: unequipped attachments and materials. Both
 * kinds of cards are children of partItemRoot and are pooled in separate lists. Switching tabs
 * hides every child and then refills the pool for the current tab. currentType gates attachment
 * changes, so card updates from equip checks or upgrades apply only on the attachment tab. One
 * card highlight at a time is tracked through selectionImage, and the upgrade-success subscription
 * lasts only while the object is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mech.Data;
using uGUIPanelManager;
using UnityEngine;
using UnityEngine.UI;

public class InventoryManager : MonoBehaviour
{
	public enum InventoryType
	{
		Attachment,
		Material
	}

	/// <summary>
	/// Invoked after Init has filled the attachment tab, if a handler is set.
	/// </summary>
	public Action InitCB;

	[SerializeField]
	private Transform partItemRoot;

	[SerializeField]
	private GameObject unequippedPrefab;

	[SerializeField]
	private GameObject itemPrefab;

	[SerializeField]
	private Button attachmentBtn;

	[SerializeField]
	private Button materialBtn;

	[SerializeField]
	private GameObject attachmentOnObj;

	[SerializeField]
	private GameObject materialOnObj;

	[SerializeField]
	private Image attachmentIcon;

	[SerializeField]
	private Image materialIcon;

	[SerializeField]
	private Text attachmentBtnText;

	[SerializeField]
	private Text materialBtnText;

	private EquippableAttachment[] parts;

	private Item[] items;

	private List<UnEquippedAttachment> inventoryAttachmentList = new List<UnEquippedAttachment>();

	private List<InventoryItem> inventoryItemList = new List<InventoryItem>();

	private Image selectionImage;

	private InventoryType currentType;

	private string strItemDetail = "ItemDetail";

	private string strPartsLayout = "PartsLayout";

	private string strMaterialDetail = "MaterialDetail";

	private void OnEnable()
	{
		// Subscribes on enable and unsubscribes in OnDisable, so upgrades refresh cards only while
		// the inventory is active.
		GameMain.Instance.Player.PlayerUpgrade.OnUpgradeAttachmentSeccess += UpgradeCompletedEvent;
	}

	private void OnDisable()
	{
		if (GameMain.Instance.Player.PlayerUpgrade != null)
		{
			GameMain.Instance.Player.PlayerUpgrade.OnUpgradeAttachmentSeccess -= UpgradeCompletedEvent;
		}
		CancelPartCard();
		ClearInventoryItems();
	}

	private void Start()
	{
		attachmentBtn.onClick.AddListener(AttachmentInventory);
		materialBtn.onClick.AddListener(MaterialInventory);
	}

	public void Init()
	{
		// The type is set before SetAttachments because AddAttachment does nothing unless the
		// attachment tab is current.
		currentType = InventoryType.Attachment;
		SetAttachments();
		if (InitCB != null)
		{
			InitCB();
		}
	}

	public void SelectPartCard(Image image)
	{
		// Clears the previous highlight first, so only the newest card is white.
		CancelPartCard();
		selectionImage = image;
		selectionImage.color = UnityEngine.Color.white;
	}

	public void CancelPartCard()
	{
		if (selectionImage != null)
		{
			// The reference is kept after being made transparent, so a later cancel just clears
			// the same image again.
			selectionImage.color = UnityEngine.Color.clear;
		}
	}

	/// <summary>
	/// Grid (-1,-1) means unequipped. A card is added only if the part is unequipped and none is
	/// showing, and removed only if equipped while a card is showing. FirstOrDefault may return
	/// null, and part is used without a check, so the id must exist in InventoryParts.
	/// </summary>
	public void CheckEquippedPart(int playerPartId)
	{
		EquippableAttachment part = GameMain.Instance.Player.InventoryParts.Where((EquippableAttachment x) => x.PlayerPartId == playerPartId).FirstOrDefault();
		// Only cards active in the hierarchy count as showing; a hidden card that holds this part
		// does not block AddAttachment.
		UnEquippedAttachment unEquippedAttachment = inventoryAttachmentList.Where((UnEquippedAttachment x) => x.Part != null && x.Part.PlayerPartId == playerPartId && x.gameObject.activeInHierarchy).FirstOrDefault();
		if (part.EquippedGrid.X == IxsaNia.Constants.Attachment.UnequipAxis.X && part.EquippedGrid.Y == IxsaNia.Constants.Attachment.UnequipAxis.Y && unEquippedAttachment == null)
		{
			AddAttachment(part);
		}
		else if (part.EquippedGrid.X != IxsaNia.Constants.Attachment.UnequipAxis.X && part.EquippedGrid.Y != IxsaNia.Constants.Attachment.UnequipAxis.Y && unEquippedAttachment != null)
		{
			RemoveAttachment(unEquippedAttachment);
		}
	}

	public void RemoveInventoryAttachment(int playerPartId)
	{
		int i = 0;
		for (int count = inventoryAttachmentList.Count; i < count; i++)
		{
			if (inventoryAttachmentList[i].Part == null)
			{
				// Empty cards passed on the way are hidden too. RemoveAttachment only clears and
				// hides a card and never shortens the list, so the cached count stays valid.
				RemoveAttachment(inventoryAttachmentList[i]);
			}
			else if (inventoryAttachmentList[i].Part.PlayerPartId == playerPartId)
			{
				RemoveAttachment(inventoryAttachmentList[i]);
				break;
			}
		}
	}

	/// <summary>
	/// Returns the button of the first card holding a WeaponAttachment, or null if none does;
	/// cleared cards have a null Part and never match.
	/// </summary>
	public Button GetWeaponAttachment()
	{
		int i = 0;
		for (int count = inventoryAttachmentList.Count; i < count; i++)
		{
			if (inventoryAttachmentList[i].Part is WeaponAttachment)
			{
				return inventoryAttachmentList[i].GetComponent<Button>();
			}
		}
		return null;
	}

	public Button GetUpgradingWeapon()
	{
		int i = 0;
		for (int count = inventoryAttachmentList.Count; i < count; i++)
		{
			// Returns the first card whose part PlayerUpgrade reports as upgrading, skipping empty
			// cards.
			if (!(inventoryAttachmentList[i].Part == null) && GameMain.Instance.Player.PlayerUpgrade.CheckPartIsUpgradeState(inventoryAttachmentList[i].Part.Id, inventoryAttachmentList[i].Part.PlayerPartId))
			{
				return inventoryAttachmentList[i].GetComponent<Button>();
			}
		}
		return null;
	}

	private void SetAttachments()
	{
		// Every card of both kinds is hidden and every attachment card is emptied, so the adds
		// below refill empty pooled cards before any new ones are created.
		CheckInventoryState();
		ClearInventoryItems();
		for (int i = 0; i < inventoryAttachmentList.Count; i++)
		{
			inventoryAttachmentList[i].ClearData();
		}
		if (GameMain.Instance.Player.InventoryParts == null)
		{
			return;
		}
		// Only parts at the unequipped grid axis are listed.
		parts = (from x in GameMain.Instance.Player.InventoryParts
			where x.EquippedGrid.X == IxsaNia.Constants.Attachment.UnequipAxis.X && x.EquippedGrid.Y == IxsaNia.Constants.Attachment.UnequipAxis.Y
			select x).ToArray();
		// Sorted by Id, then by PlayerPartId, in ascending order: (3,9), (3,2), (1,5) become
		// (1,5), (3,2), (3,9).
		Array.Sort(parts, delegate(EquippableAttachment x, EquippableAttachment y)
		{
			if (x.Id > y.Id)
			{
				return 1;
			}
			if (x.Id < y.Id)
			{
				return -1;
			}
			return (x.PlayerPartId > y.PlayerPartId) ? 1 : ((x.PlayerPartId < y.PlayerPartId) ? (-1) : 0);
		});
		for (int j = 0; j < parts.Length; j++)
		{
			AddAttachment(parts[j]);
		}
	}

	private void SetMaterials()
	{
		CheckInventoryState();
		ClearInventoryItems();
		if (GameMain.Instance.Player.Items == null)
		{
			return;
		}
		items = GameMain.Instance.Player.Items;
		for (int i = 0; i < items.Length; i++)
		{
			// Grows the item pool only when there are more items than cards; extra cards stay
			// hidden from ClearInventoryItems.
			if (i >= inventoryItemList.Count)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(itemPrefab, partItemRoot);
				gameObject.transform.localScale = Vector3.one;
				InventoryItem component = gameObject.GetComponent<InventoryItem>();
				inventoryItemList.Add(component);
			}
			inventoryItemList[i].Init(items[i]);
		}
	}

	private void AttachmentInventory()
	{
		// Pressing the tab that is already active does nothing, so the list is not rebuilt.
		if (currentType != InventoryType.Attachment)
		{
			CancelPartCard();
			uGUIManager.instance.SetPanelStateInst(strPartsLayout, PanelState.Show, true, false, true);
			uGUIManager.instance.SetPanelStateInst(strMaterialDetail, PanelState.Hide, true, false, true);
			UIController.Instance.HangarScreen.BottomBarController.CheckVehicleUpgradeBtn();
			UIController.Instance.Enable3DRoot(UIController.Mech3DRootEnum.Hangar);
			currentType = InventoryType.Attachment;
			SetAttachments();
		}
	}

	private void MaterialInventory()
	{
		if (currentType != InventoryType.Material)
		{
			CancelPartCard();
			uGUIManager.instance.SetPanelStateInst(strPartsLayout, PanelState.Show, true, false, true);
			uGUIManager.instance.SetPanelStateInst(strItemDetail, PanelState.Hide, true, false, true);
			UIController.Instance.HangarScreen.BottomBarController.CheckVehicleUpgradeBtn();
			UIController.Instance.Enable3DRoot(UIController.Mech3DRootEnum.Hangar);
			currentType = InventoryType.Material;
			SetMaterials();
		}
	}

	private void ClearInventoryItems()
	{
		// Hides children of both prefabs, since item and attachment cards share this root.
		int childCount = partItemRoot.childCount;
		if (childCount <= 0)
		{
			return;
		}
		for (int i = 0; i < childCount; i++)
		{
			partItemRoot.GetChild(i).gameObject.SetActive(false);
		}
	}

	private void AddAttachment(EquippableAttachment attachment)
	{
		if (currentType != InventoryType.Attachment)
		{
			return;
		}
		// First a card that already holds this part is shown again, then an empty pooled card is
		// reused, and only then a new one is instantiated.
		UnEquippedAttachment unEquippedAttachment = inventoryAttachmentList.Where((UnEquippedAttachment x) => x.Part != null && x.Part.PlayerPartId == attachment.PlayerPartId).FirstOrDefault();
		if (unEquippedAttachment != null)
		{
			unEquippedAttachment.gameObject.SetActive(true);
			return;
		}
		unEquippedAttachment = inventoryAttachmentList.Where((UnEquippedAttachment x) => x.Part == null).FirstOrDefault();
		if (unEquippedAttachment != null)
		{
			unEquippedAttachment.Init(attachment);
			return;
		}
		GameObject gameObject = UnityEngine.Object.Instantiate(unequippedPrefab, partItemRoot);
		gameObject.transform.localScale = Vector3.one;
		// New cards get a tutorial event sender while the UpgradeWeapon tutorial chapter is
		// pending.
		if (GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.UpgradeWeapon))
		{
			gameObject.AddComponent<TutorialSendEvent>().Init(TutorialChapter.UpgradeWeapon, "InventoryItem");
		}
		unEquippedAttachment = gameObject.GetComponent<UnEquippedAttachment>();
		unEquippedAttachment.Init(attachment);
		inventoryAttachmentList.Add(unEquippedAttachment);
	}

	private void RemoveAttachment(UnEquippedAttachment attachment)
	{
		if (currentType == InventoryType.Attachment)
		{
			// The card stays in the pool, emptied, for reuse by AddAttachment.
			attachment.ClearData();
			attachment.gameObject.SetActive(false);
		}
	}

	private void CheckInventoryState()
	{
		// The active tab's marker, icon and label turn white; the other tab uses DarkTextColor.
		bool isAttachmentTab = currentType == InventoryType.Attachment;
		attachmentOnObj.SetActive(isAttachmentTab);
		materialOnObj.SetActive(!isAttachmentTab);
		attachmentIcon.color = ((!isAttachmentTab) ? IxsaNia.Constants.Color.DarkTextColor : UnityEngine.Color.white);
		materialIcon.color = ((!isAttachmentTab) ? UnityEngine.Color.white : IxsaNia.Constants.Color.DarkTextColor);
		attachmentBtnText.color = ((!isAttachmentTab) ? IxsaNia.Constants.Color.DarkTextColor : UnityEngine.Color.white);
		materialBtnText.color = ((!isAttachmentTab) ? UnityEngine.Color.white : IxsaNia.Constants.Color.DarkTextColor);
	}

	private void UpgradeCompletedEvent(int playerPartId)
	{
		UnEquippedAttachment unEquippedAttachment = inventoryAttachmentList.Where((UnEquippedAttachment x) => x.Part != null && x.Part.PlayerPartId == playerPartId).FirstOrDefault();
		if (unEquippedAttachment != null)
		{
			// Redraws the card for the upgraded part so it shows new data such as the level.
			unEquippedAttachment.InitData();
		}
	}
}
