/*
 * Shows one attachment on the hangar's parts layout as a draggable cell shape with its icon, and
 * moves it between the equipped grids and the inventory. SetAttachment builds the cell images and,
 * for enhancers, the area-buff cells. SetEquipPart caches the equipped side and grid axis, which
 * CheckEquipStateChanged later compares against the part. A drag unequips the part through
 * PartsLayoutManager when it starts. When it ends, the part is either equipped at the hovered
 * grids, with OnEquipCB then placing or destroying this object, or it is unequipped on
 * GameSparksManager and this object is destroyed. Tapping an enhancer toggles its buff area and
 * its enhanced-part markers.
 */
using GameSparks.Core;
using Mech.Data;
using System.Collections.Generic;
using System.Linq;
using IxsaNia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DraggingAttachment : DraggableAttachment
{
    [SerializeField]
    private GameObject gridPrefab;
    [SerializeField]
    private GameObject areaBuffPrefab;
    [SerializeField]
    private GameObject enhancedInfoPrefab;
    [SerializeField]
    private Transform buffParent;
    [SerializeField]
    private Transform gridParent;
    [SerializeField]
    private Transform enhancedInfoParent;
    [SerializeField]
    private Image orthoIcon;

    /// <summary>
    /// One Image per cell of the part's shape. SetAttachment fills it, SetGridColor recolors it,
    /// and ClearGrids empties it together with the child objects.
    /// </summary>
    private List<Image> gridList = new List<Image>();
    /// <summary>
    /// Pool of enhanced-info markers. EnableEnhancedInfo reuses entries by index and instantiates a
    /// new one only when it needs more than already exist, so the pool never shrinks.
    /// </summary>
    private List<EnhancedAnim> enhancedAnims = new List<EnhancedAnim>();
    private UIFXColorRGBControl shinyEffect;
    private EquipSide side;
    private bool isShowAreaBuff = false;
    /// <summary>
    /// Factor applied to the sum of the shape's extreme cell coordinates to place the icon over the
    /// shape.
    /// </summary>
    private float orthoUnit = 31.5f;
    /// <summary>
    /// Side and axis cached by SetEquipPart. CheckEquipStateChanged reports true when the part's
    /// current values differ from these.
    /// </summary>
    private EquipSide lastEquippedSide;
    private GridAxis lastEquippedAxis;
    /// <summary>
    /// Attachments this enhancer has tinted as enhanced, kept so that turning the info off can tint
    /// them back to Equipped.
    /// </summary>
    private List<DraggingAttachment> enhancedDragging;
    private CanvasGroup canvasGroup;

    private void Start()
    {
        // Subscribed here and removed in OnDestroy. The handler reacts only to upgrades of this
        // object's own part.
        GameMain.Instance.Player.PlayerUpgrade.OnUpgradeAttachmentSeccess += UpgradeCompletedEvent;
    }

    private void OnDestroy()
    {
        // Unsubscribing is skipped when PlayerUpgrade is already null at teardown.
        if (GameMain.Instance.Player.PlayerUpgrade != null)
        {
            GameMain.Instance.Player.PlayerUpgrade.OnUpgradeAttachmentSeccess -= UpgradeCompletedEvent;
        }
    }

    public void SetAttachment(EquippableAttachment part, Sprite icon, bool enableAreaBuff = true)
    {
        // When this object is reused for another part, the old cell images are destroyed first so
        // the new shape is not drawn on top of them.
        if (this.gridParent.childCount > 0)
        {
            this.ClearGrids();
        }

        this.SetEquipPart(part);
        this.CheckUpgradeState();
        this.mechIndex = UIController.Instance.VehicleId;
        this.mech = GameMain.Instance.Player.Mechs[this.mechIndex];
        attachmentTransform = this.transform as RectTransform;

        #region CaculateEdgePoint
        // The right-bottom corner takes the largest coordinates. The left-top values start at 0,
        // so they go negative only when a cell lies left of or below the origin cell.
        int rightBottomX = part.Grids.Max(x => x.X);
        int rightBottomY = part.Grids.Max(y => y.Y);
        int leftTopX = 0;
        int leftTopY = 0;

        for (int i = 0; i < part.Grids.Length; i++)
        {
            if (leftTopX > part.Grids[i].X)
            {
                leftTopX = part.Grids[i].X;
            }
            if (leftTopY > part.Grids[i].Y)
            {
                leftTopY = part.Grids[i].Y;
            }

            GameObject go = Instantiate(this.gridPrefab, this.gridParent);
            go.transform.localScale = Vector3.one;
            // Cells are placed relative to the part's origin cell at unit spacing.
            go.transform.localPosition = new Vector3(part.Grids[i].X * unit, part.Grids[i].Y * unit, 0);

            this.gridList.Add(go.GetComponent<Image>());
        }

        this.orthoIcon.sprite = icon;

        this.orthoIcon.color = Color.white;
        this.orthoIcon.SetNativeSize();

        // The icon is offset by the sum of the extreme coordinates times orthoUnit. For cells with
        // X in 0..2 and Y in 0..1, rightBottom is (2,1) and leftTop is (0,0), which gives a
        // position of (63, 31.5).
        this.orthoIcon.transform.localPosition = new Vector3((rightBottomX + leftTopX) * orthoUnit,
                                                              (rightBottomY + leftTopY) * orthoUnit, 0);
        #endregion

        if (this.Part is AttachmentEnhancer)
        {
            // Old buff cells are removed first so a repeated call doesn't stack two buff areas.
            this.ClearBuffGrid();

            // The enableAreaBuff flag drives both the buff area and the enhanced-part markers,
            // which SetEquipPart has just turned off.
            this.EnableAreaBuff(enableAreaBuff);

            this.EnableEnhancedInfo(enableAreaBuff);

            #region BuffGridGeneration
            var buffGridList = ((AttachmentEnhancer)this.Part).EnhanceGrids;
            for (int i = 0; i < buffGridList.Length; i++)
            {
                GameObject go = Instantiate(this.areaBuffPrefab);
                go.transform.SetParent(this.buffParent);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = new Vector3(buffGridList[i].X * unit, buffGridList[i].Y * unit, 0);
            }
            #endregion
        }

        // SetEquipPart ran before the new cell images existed, so its tint reached only an emptied
        // list. This call colors the new cells.
        if (this.Part is WeaponAttachment)
        {
            this.SetGridColor(DragState.Equipped);
        }
    }

    public void SetEquipPart(EquippableAttachment part)
    {
        this.Part = part;
        this.side = part.EquippedSide;

        // The guards only skip assigning an equal value, so after this call both caches match the
        // part.
        if (!this.lastEquippedAxis.Equals(part.EquippedGrid))
        {
            this.lastEquippedAxis = part.EquippedGrid;
        }

        if (this.lastEquippedSide != this.side)
        {
            this.lastEquippedSide = this.side;
        }

        if (this.Part is WeaponAttachment)
        {
            this.SetGridColor(DragState.Equipped);
        }

        // Area Buff
        this.EnableAreaBuff(false);

        // Buff Info
        this.EnableEnhancedInfo(false);
    }

    public void EnableCanvasRaycast(bool enable)
    {
        // The CanvasGroup is fetched on first use and then cached.
        if (this.canvasGroup == null)
        {
            this.canvasGroup = this.gameObject.GetComponent<CanvasGroup>();
        }

        // OnBeginDrag turns raycasts off so pointer hits during a drag pass through this object.
        // OnEquipCB turns them back on once the part is placed.
        this.canvasGroup.interactable = enable;
        this.canvasGroup.blocksRaycasts = enable;
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
    }

    public override void OnPointerUp(PointerEventData pointerEventData)
    {
        // Only a click without a drag is handled here. A released drag is finished in OnEndDrag.
        if (this.isDrag == false)
        {
            // A first tap on an enhancer selects it, raises it above its siblings and sets the
            // area-buff flag. A second tap, or a tap on any other part, cancels the selection and
            // falls through to the base handling.
            if (this.Part is AttachmentEnhancer && this.isShowAreaBuff == false)
            {
                // Enable area buff
                this.isShowAreaBuff = true;
                this.transform.SetAsLastSibling();
                UIController.Instance.HangarScreen.PartsLayoutManager.SelectPart(this);
            }
            else
            {
                // Disable area buff
                this.isShowAreaBuff = false;

                // Cancel the selections of parts, weapons or vehicle
                UIController.Instance.HangarScreen.PartsLayoutManager.CancelPart();

                base.OnPointerUp(pointerEventData);
            }
            UIController.Instance.AudioControl.ClickBtnAudio();
        }
        this.currentPointerObj = null;
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        // base.OnBeginDrag has already run when this check stops the drag. The warning is shown
        // and the part stays equipped.
        if (this.IsWaitToBattle())
        {
            UIController.Instance.FadeOutModal.ShowWarningMsg("Wait To Battle");
            return;
        }
        // Disable Area buff
        this.isShowAreaBuff = false;

        // Cancel the selections of parts, weapons or vehicle
        UIController.Instance.HangarScreen.PartsLayoutManager.CancelPart();
        this.transform.SetAsLastSibling();
        this.EnableAreaBuff(true);
        this.EnableEnhancedInfo(false);

        this.EnableCanvasRaycast(false);

        if (this.Part is WeaponAttachment)
        {
            this.SetGridColor(DragState.Dragging);
        }
        // The part is unequipped as soon as the drag starts, so its own cells are free while a new
        // spot is sought. OnEndDrag must then either re-equip it or remove it.
        UIController.Instance.HangarScreen.PartsLayoutManager.UnEquip(this.side, this.Part);
    }

    public override void OnDrag(PointerEventData eventData)
    {
        // Drag events that arrive before the pointer passes the threshold only record the
        // position. The first event past the threshold starts the drag through OnBeginDrag.
        this.pointerDragPosition = eventData.position;
        if (this.isDrag == false)
        {
            if (!IsOutDragThreshold())
            {
                return;
            }
            this.OnBeginDrag(eventData);
        }

        if (this.IsWaitToBattle())
        {
            return;
        }

        base.OnDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        // Releasing without having passed the drag threshold changes nothing.
        if (this.isDrag == false)
        {
            return;
        }
        base.OnEndDrag(eventData);

        if (this.IsWaitToBattle())
        {
            return;
        }

        // Dropped on an equippable target: PartsLayoutManager.Equip places the part and reports
        // back through OnEquipCB.
        if (this.hit.collider != null && this.IsEquippable(this.hit.collider.gameObject))
        {
            UIController.Instance.HangarScreen.PartsLayoutManager.Equip(this.currentSide,
                                                                        this.potentialEquippableGrids,
                                                                        this.attachmentTransform,
                                                                        this.Part,
                                                                        this.OnEquipCB);
        }
        else
        {
            // Any other drop removes the part from the vehicle. The layout highlight is hidden,
            // the inventory rechecks the part, weapons refresh the top bar gun capacity, the
            // server record is set to EquipSide.None with UnequipAxis, and this object is
            // destroyed.
            if (this.exoError != null)
            {
                Debug.LogWarning(this.exoError.Message);
            }
            UIController.Instance.HangarScreen.PartsLayoutManager.DisplayAllPartsLayout(false);
            UIController.Instance.HangarScreen.InventoryManager.CheckEquippedPart(this.Part.PlayerPartId);

            if (this.Part is WeaponAttachment)
            {
                UIController.Instance.TopBarController.GunCapControl.SetGunCapReady((int)this.mech.Vehicle.AttachmentsEnergy, false);
            }
            GameSparksManager.Instance.UpdAttachment(this.Part.PlayerPartId, this.mech.Vehicle.PlayerPartId, EquipSide.None, IxsaNia.Constants.Attachment.UnequipAxis);

            // DestroyImmediate removes the object at once, but the tutorial check below still runs
            // in this call.
            DestroyImmediate(this.gameObject);

            // Tutorial
            if (TutorialController.Instance != null)
            {
                if (TutorialController.Instance.GetCurrentTutorialName() == TutorialChapter.UpgradeWeapon.ToString())
                {
                    UIController.Instance.CallTutorialTrigger(false);
                }
            }
        }
    }

    public void EnableAreaBuff(bool enable)
    {
        // Only turning the area off resets isShowAreaBuff. Turning it on leaves the flag for
        // OnPointerUp to set.
        this.buffParent.gameObject.SetActive(enable);

        if (enable == false)
        {
            this.isShowAreaBuff = enable;
        }
    }

    public void EnableEnhancedInfo(bool enable)
    {
        // Hiding restores the Equipped tint on every part this enhancer tinted. The list itself is
        // kept until the next enable clears it.
        if (enable == false)
        {
            this.enhancedInfoParent.gameObject.SetActive(false);
            if (this.enhancedDragging != null && this.enhancedDragging.Count > 0)
            {
                for (int i = 0; i < this.enhancedDragging.Count; i++)
                {
                    this.enhancedDragging[i].SetGridColor(DragState.Equipped);
                }
            }
            return;
        }
        // All pooled markers are hidden first so leftovers from a longer earlier list don't stay
        // visible.
        for (int i = 0; i < this.enhancedAnims.Count; i++)
        {
            enhancedAnims[i].gameObject.SetActive(false);
        }

        // Markers are shown only for an equipped enhancer that has at least one enhanced
        // attachment.
        if (enable == true && this.Part.EquippedSide != EquipSide.None && this.Part is AttachmentEnhancer)
        {
            if (((AttachmentEnhancer)this.Part).EnhancedAttachmentList.Count <= 0)
            {
                return;
            }

            int index = 0;
            if (this.enhancedDragging == null)
            {
                this.enhancedDragging = new List<DraggingAttachment>();
            }
            this.enhancedDragging.Clear();

            // The loop runs over an array copy of the entry list.
            var enhancedAttachment = new EnhancedAttachment[((AttachmentEnhancer)this.Part).EnhancedAttachmentList.Count];
            ((AttachmentEnhancer)this.Part).EnhancedAttachmentList.CopyTo(enhancedAttachment);

            for (int i = 0; i < enhancedAttachment.Length; i++)
            {
                bool show = false;
                var enhancedEntry = enhancedAttachment[i];

                // An entry counts as a buff when armor, attack or ammo rises or reload time falls.
                // An entry without any such change gets no marker and no tint.
                if (enhancedEntry.EnhancedValue.Armor > 0 ||
                    enhancedEntry.EnhancedValue.Attack > 0 ||
                    enhancedEntry.EnhancedValue.ReloadTime < 0 ||
                    enhancedEntry.EnhancedValue.Ammo > 0)
                {
                    show = true;
                }

                if (show == true)
                {
                    Transform target = UIController.Instance.HangarScreen.PartsLayoutManager.GetEquippedTransform(enhancedEntry.PlayerPartId);
                    // Enhanced parts with no equipped transform on the layout are skipped and use
                    // no marker slot.
                    if (target == null)
                        continue;

                    DraggingAttachment att = target.GetComponent<DraggingAttachment>();

                    this.enhancedDragging.Add(att);

                    att.SetGridColor(DragState.Enhanced);

                    // index counts the markers shown so far, so a new marker is instantiated only
                    // when index reaches the pool size. For example, with two pooled markers and
                    // three buffs, one marker is added.
                    if (index >= this.enhancedAnims.Count)
                    {
                        GameObject go = Instantiate(this.enhancedInfoPrefab, this.enhancedInfoParent);
                        go.transform.localScale = Vector3.one;
                        EnhancedAnim anim = go.GetComponent<EnhancedAnim>();
                        this.enhancedAnims.Add(anim);
                    }

                    // The marker is placed at the enhanced part's world position.
                    this.enhancedAnims[index].transform.position = target.position;
                    this.enhancedAnims[index].ShowEnhancedInfo(enhancedEntry.EnhancedValue);

                    index++;
                }
            }
            this.enhancedInfoParent.gameObject.SetActive(true);
        }
    }

    public void SetGridColor(DragState state)
    {
        // The alpha tween runs only while a weapon is being dragged. Any other state or part type
        // stops it.
        this.tweenCGAlpha.enabled = (state == DragState.Dragging && this.Part is WeaponAttachment);
        // States other than Equipped, Dragging and Enhanced leave the cell colors unchanged.
        for (int i = 0; i < this.gridList.Count; i++)
        {
            if (state == DragState.Equipped)
            {
                this.gridList[i].color = this.blackColor;
            }
            else if (state == DragState.Dragging)
            {
                this.gridList[i].color = this.greenColor;
            }
            else if (state == DragState.Enhanced)
            {
                this.gridList[i].color = this.enhancedColor;
            }
        }
    }

    public bool CheckEquipStateChanged()
    {
        // Compares the values cached by the last SetEquipPart with the part's current side and
        // grid. A change made to Part elsewhere therefore reads as true until SetEquipPart runs
        // again.
        if (this.lastEquippedSide != this.Part.EquippedSide)
        {
            return true;
        }

        if (!this.lastEquippedAxis.Equals(this.Part.EquippedGrid))
        {
            return true;
        }
        return false;
    }

    public Vector3 GetOrthoIconPos()
    {
        return this.orthoIcon.transform.position;
    }

    public void EnhancedShiny()
    {
        // The color effect is fetched from the icon on first use and then cached.
        if (this.shinyEffect == null)
        {
            this.shinyEffect = this.orthoIcon.GetComponent<UIFXColorRGBControl>();
        }
        this.shinyEffect.Play();
    }

    private void OnEquipCB(Vector3 equipPos)
    {
        // Vector3.zero from Equip means no position was found, so the layout highlight is hidden
        // and this object is removed.
        if (equipPos == Vector3.zero)
        {
            UIController.Instance.HangarScreen.PartsLayoutManager.DisplayAllPartsLayout(false);
            Destroy(this.gameObject);
            return;
        }

        this.transform.position = equipPos;
        // Re-running SetEquipPart moves the cached side and axis to the new spot and resets the
        // buff display.
        this.SetEquipPart(this.Part);
        this.EnableCanvasRaycast(true);
    }

    private void ClearGrids()
    {
        // The list is emptied along with the child objects so SetGridColor no longer touches
        // destroyed images.
        gridList.Clear();
        for (int i = this.gridParent.childCount - 1; i >= 0; i--)
        {
            Destroy(this.gridParent.GetChild(i).gameObject);
        }
    }

    private void ClearBuffGrid()
    {
        int childCount = this.buffParent.childCount;
        if (childCount <= 0)
            return;

        for (int i = childCount - 1; i >= 0; i--)
        {
            Destroy(this.buffParent.GetChild(i).gameObject);
        }
    }
	
    private void UpgradeCompletedEvent(int playerPartId)
    {
        // Upgrade events for other parts are ignored. A matching event hides the upgrade icon.
        if (playerPartId != this.Part.PlayerPartId) return;
        if (this.upgradeIconObj != null) this.upgradeIconObj.SetActive(false);
    }
}
