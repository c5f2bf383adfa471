/*
 * Holds one unequipped part card in the inventory list and turns drags into equip attempts. A tap
 * selects the card. A horizontal drag past createAttachmentDis spawns a DraggingAttachment copy
 * that follows the pointer, raycasts onto the layout and snaps to the nearest candidate grid. On
 * release the copy is either equipped through PartsLayoutManager or destroyed. Drags that spawn no
 * copy are forwarded to the parent ScrollRect so the list still scrolls. Init sets Part and draws
 * the card, and ClearData empties the card for pooling.
 */
using Mech.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UnEquippedAttachment : DraggableAttachment
{
	public Image SelectionImage;

	[SerializeField]
	private Image icon;

	[SerializeField]
	private Image background;

	[SerializeField]
	private Image gridStyleImage;

	[SerializeField]
	private Text nameText;

	[SerializeField]
	private Text levelText;

	[SerializeField]
	private GameObject levelObj;

	[SerializeField]
	private GameObject modObj;

	[SerializeField]
	private GameObject draggingAttachmentPrefab;

	private Sprite orthoImage;

	private GameObject attachmentObj;

	private DraggingAttachment draggingAttachmentComponent;

	private ScrollRect scrollRect;

	private float createAttachmentDis = 5f;

	private bool canScrollRect;

	private void Start()
	{
		mechIndex = UIController.Instance.VehicleId;
		mech = GameMain.Instance.Player.Mechs[mechIndex];
		// Thresholds grow with screen density but never drop below their base values: at 320 dpi,
		// 5 becomes 5*320/40 = 40.
		dragThreshold = Mathf.Max(dragThreshold, (int)((float)dragThreshold * Screen.dpi / 40f));
		createAttachmentDis = Mathf.Max(createAttachmentDis, (int)(createAttachmentDis * Screen.dpi / 40f));
	}

	public void Init(EquippableAttachment attachment)
	{
		Part = attachment;
		InitData();
	}

	public void InitData()
	{
		icon.sprite = UIController.Instance.GetEquipmentSprite(Part.Model);
		if (Part is WeaponAttachment)
		{
			// Weapons always use the first rarity color and show their level. Other parts are
			// colored by Level - 1, so level 1 uses index 0, and they show modObj instead.
			background.color = IxsaNia.Constants.RarityColor.EnhancerRarityColor[0];
		}
		else
		{
			background.color = IxsaNia.Constants.RarityColor.EnhancerRarityColor[Part.Level - 1];
		}
		nameText.text = Part.Name;
		bool isWeapon = Part is WeaponAttachment;
		levelObj.SetActive(isWeapon);
		modObj.SetActive(!isWeapon);
		if (isWeapon)
		{
			levelText.text = Part.Level.ToString();
			CheckUpgradeState();
		}
		gridStyleImage.sprite = UIController.Instance.GetGridStyleSprite(Part.GridStyle);
		base.gameObject.SetActive(true);
	}

	public void ClearData()
	{
		Part = null;
		attachmentObj = null;
		attachmentTransform = null;
		draggingAttachmentComponent = null;
	}

	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
		canScrollRect = false;
		if (scrollRect == null)
		{
			// The ScrollRect is looked up three parents up and cached.
			scrollRect = base.transform.parent.parent.parent.GetComponent<ScrollRect>();
		}
		// Ends any scroll drag already in progress, so a new press starts with scrolling off.
		scrollRect.OnEndDrag(eventData);
	}

	public override void OnPointerUp(PointerEventData pointerEventData)
	{
		if (!isDrag)
		{
			// A release without a drag and without a copy is a tap: it plays the click sound and
			// selects this card.
			if (attachmentObj == null)
			{
				UIController.Instance.AudioControl.ClickBtnAudio();
				UIController.Instance.HangarScreen.InventoryManager.SelectPartCard(SelectionImage);
				base.OnPointerUp(pointerEventData);
			}
			else if (hit.collider == null || !IsEquippable(hit.collider.gameObject))
			{
				UIController.Instance.HangarScreen.PartsLayoutManager.DisplayAllPartsLayout(false, null);
				DestroyObj(attachmentObj);
			}
		}
		currentPointerObj = null;
	}

	public override void OnBeginDrag(PointerEventData eventData)
	{
		base.OnBeginDrag(eventData);
		if (scrollRect == null)
		{
			scrollRect = base.transform.parent.parent.parent.GetComponent<ScrollRect>();
		}
		scrollRect.OnBeginDrag(eventData);
		// Only horizontal movement counts, and only while no item detail is open. While a battle
		// is pending the card only warns.
		if (Mathf.Abs(pointerDragPosition.x - pointerDownPosition.x) > createAttachmentDis && !UIController.Instance.HangarScreen.ItemDetailPanel.IsShowItemDetail())
		{
			if (IsWaitToBattle())
			{
				UIController.Instance.FadeOutModal.ShowWarningMsg("Wait To Battle");
			}
			else
			{
				CreateDraggingAttachment(eventData);
				UIController.Instance.HangarScreen.InventoryManager.SelectPartCard(SelectionImage);
			}
		}
		// With no copy, the gesture becomes a list scroll.
		if (attachmentTransform == null)
		{
			canScrollRect = true;
		}
	}

	public override void OnDrag(PointerEventData eventData)
	{
		pointerDragPosition = eventData.position;
		if (!isDrag)
		{
			// Below the drag threshold nothing happens; once past it, OnBeginDrag is called here
			// directly.
			if (!IsOutDragThreshold())
			{
				return;
			}
			OnBeginDrag(eventData);
		}
		if (canScrollRect)
		{
			scrollRect.OnDrag(eventData);
		}
		if (IsWaitToBattle())
		{
			return;
		}
		if (attachmentTransform != null && RectTransformUtility.ScreenPointToWorldPointInRectangle(attachmentTransform, eventData.position, eventData.pressEventCamera, out globalMousePos))
		{
			dragPosition = globalMousePos + offsetMousePos;
		}
		// While a preview snaps the copy to a grid, it stays there instead of following the
		// pointer.
		if (attachmentTransform != null && !isPreviewState)
		{
			attachmentTransform.position = dragPosition;
		}
		hit = Physics2D.Raycast(dragPosition, Vector3.forward, rayDistance);
		if (hit.transform != null && attachmentTransform != null && CheckEquippableTrigger(hit.collider.gameObject))
		{
			if (potentialEquippableGrids != null)
			{
				previewDistance = Vector3.Distance(equippableGrids.GetShortestGridPos(potentialEquippableGrids, dragPosition), dragPosition);
				// Snaps the preview to the nearest candidate grid when it is within
				// previewDetectDistance, and drops it otherwise.
				if (previewDistance <= previewDetectDistance)
				{
					PreviewLocate(true, equippableGrids.GetShortestGridPos(potentialEquippableGrids, dragPosition));
				}
				else
				{
					PreviewLocate(false, Vector3.zero);
				}
			}
			// The layout is redrawn only when the collider under the pointer changes, because
			// currentPointerObj remembers the last hit.
			if (currentPointerObj != null && currentPointerObj == hit.collider.gameObject)
			{
				return;
			}
			UIController.Instance.HangarScreen.PartsLayoutManager.DisplayAllPartsLayout(true, GetEquippableDict());
		}
		else
		{
			UIController.Instance.HangarScreen.PartsLayoutManager.DisplayAllPartsLayout(false, null);
			PreviewLocate(false, Vector3.zero);
		}
		if (hit.collider == null)
		{
			currentPointerObj = null;
		}
		else
		{
			currentPointerObj = hit.collider.gameObject;
		}
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		scrollRect.OnEndDrag(eventData);
		if (isDrag)
		{
			base.OnEndDrag(eventData);
			UIController.Instance.HangarScreen.InventoryManager.CancelPartCard();
			if (attachmentTransform != null)
			{
				if (hit.collider != null && IsEquippable(hit.collider.gameObject))
				{
					UIController.Instance.HangarScreen.PartsLayoutManager.Equip(currentSide, potentialEquippableGrids, attachmentTransform, Part, OnEquipCB);
				}
				else
				{
					// A failed drop logs any stored error, hides the layouts, turns the gun cap
					// readiness back off for weapons, and destroys the copy.
					if (exoError != null)
					{
						Debug.LogWarning(exoError.Message);
					}
					UIController.Instance.HangarScreen.PartsLayoutManager.DisplayAllPartsLayout(false, null);
					if (Part is WeaponAttachment)
					{
						UIController.Instance.TopBarController.GunCapControl.SetGunCapReady((int)mech.Vehicle.AttachmentsEnergy, false);
					}
					DestroyObj(attachmentObj);
				}
			}
		}
	}

	private void OnEquipCB(Vector3 equipPos)
	{
		// Vector3.zero from Equip means the part was not placed, so the copy is cleaned up the
		// same way as a failed drop.
		if (equipPos == Vector3.zero)
		{
			UIController.Instance.HangarScreen.PartsLayoutManager.DisplayAllPartsLayout(false, null);
			DestroyObj(attachmentObj);
			return;
		}
		if (attachmentObj == null)
		{
			return;
		}
		attachmentObj.transform.SetParent(UIController.Instance.HangarScreen.PartsLayoutManager.EquippedParent);
		attachmentObj.transform.position = equipPos;
		// The placed copy receives the part and accepts raycasts, and the card drops its
		// references, so the next drag creates a new copy while the placed one stays.
		draggingAttachmentComponent.SetEquipPart(Part);
		draggingAttachmentComponent.EnableCanvasRaycast(true);
		attachmentObj = null;
		attachmentTransform = null;
	}

	private void CreateDraggingAttachment(PointerEventData eventData)
	{
		// Only one copy exists at a time; while one is held, further calls do nothing.
		if (!(attachmentObj != null))
		{
			CheckMech();
			attachmentObj = UnityEngine.Object.Instantiate(draggingAttachmentPrefab);
			attachmentTransform = attachmentObj.transform as RectTransform;
			orthoImage = UIController.Instance.GetOrthoSprite(Part.Model);
			draggingAttachmentComponent = attachmentObj.GetComponent<DraggingAttachment>();
			draggingAttachmentComponent.SetAttachment(Part, orthoImage, true);
			// The copy is parented two levels above the inventory manager instead of under this
			// card, and is placed at the pointer plus offsetMousePos.
			attachmentObj.transform.SetParent(UIController.Instance.HangarScreen.InventoryManager.transform.parent.parent);
			attachmentObj.transform.localScale = Vector3.one;
			if (Part is WeaponAttachment)
			{
				UIController.Instance.TopBarController.GunCapControl.SetGunCapReady((int)mech.Vehicle.AttachmentsEnergy, true);
			}
			if (RectTransformUtility.ScreenPointToWorldPointInRectangle(attachmentTransform, eventData.position, eventData.pressEventCamera, out globalMousePos))
			{
				dragPosition = globalMousePos + offsetMousePos;
			}
			attachmentTransform.position = dragPosition;
			ReadyEquipAnim();
		}
	}

	private void DestroyObj(GameObject obj)
	{
		if (obj != null)
		{
			UnityEngine.Object.Destroy(obj);
			obj = null;
		}
	}
}
