/*
 * Base behaviour for a part icon that the player drags onto the mech's equip sides in the hangar.
 * Pointer-down records the press point; pointer-up opens the item detail for this part, hides the
 * parts layout and may advance the tutorial. During a drag the icon follows the pointer with an
 * upward offset, and a 2D raycast at that point looks for side triggers. CheckEquippableTrigger
 * fills the shared currentSide, potentialEquippableGrids and equippableGrids fields, which the
 * snap preview and IsEquippable then read. Every mech query goes through CheckMech.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Mech.Data;
using IxsaNia;
using UnityEngine.UI;

public class DraggableAttachment : MonoBehaviour, IDragHandler, IEventSystemHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
{
    public enum DragState
    {
        Equipped,
        Dragging,
        Enhanced
    }

    [SerializeField]
    protected GameObject upgradeIconPrefab;
    [SerializeField]
    protected Transform upgradeParent;
    /// <summary>
    /// IsOutDragThreshold compares this value squared. A press at (100,100) and a drag at (103,104)
    /// give 25, which is not above 25, so the pointer is still inside the threshold.
    /// </summary>
    protected int dragThreshold = 5;
    /// <summary>
    /// Panels shown and hidden on pointer-up; an empty name skips that step.
    /// </summary>
    protected string OpenPanelName = "ItemDetail";
    protected string ClosePanelName = "PartsLayout";
    [SerializeField]
    protected TweenCGAlpha tweenCGAlpha;

    protected RectTransform attachmentTransform;
    protected GameObject currentPointerObj;
    protected GameObject upgradeIconObj;
    protected EquipSide currentSide;
    protected PlayerMech mech;
    protected int mechIndex;
    /// <summary>
    /// Every GetEquippableGrids call writes it, so it holds the result for the side queried last.
    /// </summary>
    protected ExoError exoError;
    protected PotentialEquippableGrids potentialEquippableGrids;
    protected EquippableGrids equippableGrids;

    protected Vector3 globalMousePos = Vector3.zero;
    protected Vector3 offsetMousePos = Vector3.zero;
    protected bool isPreviewState;
    protected bool isDrag;
    /// <summary>
    /// Snap range in the drag plane, scaled to screen height in Awake.
    /// </summary>
    protected float previewDetectDistance = 30f;
    protected float previewDistance;
    protected Vector3 dragPosition = Vector3.zero;
    protected int unit = 65;
    protected RaycastHit2D hit;
    protected float rayDistance = 10f;

    protected Color blackColor = new Color(0f, 0f, 0f, 0.78f);
    protected Color greenColor = new Color(0.04f, 0.8f, 0f, 0.78f);
    protected Color enhancedColor = new Color(0.25f, 1f, 0.9f, 1f);

    protected Vector2 pointerDownPosition;
    protected Vector2 pointerDragPosition;

    public EquippableAttachment Part
    {
        get;
        protected set;
    }
    void Awake()
    {
        // Scales against a 1080-pixel screen height. At 720 pixels the ratio is about 0.667, which
        // gives a 100-unit upward offset and a 20-unit snap range.
        var heightOfRatio = Screen.height / 1080f;
        offsetMousePos = new Vector3(0, 150 * heightOfRatio, 0f);
        this.previewDetectDistance *= heightOfRatio;
    }
    public virtual void OnPointerDown(PointerEventData eventData)
    {
        isDrag = false;
        pointerDownPosition = eventData.pressPosition;
    }

    public virtual void OnPointerUp(PointerEventData pointerEventData)
    {
        if (!string.IsNullOrEmpty(OpenPanelName))
        {
            uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(OpenPanelName, uGUIPanelManager.PanelState.Show, true, true, false);
            UIController.Instance.HangarScreen.ItemDetailPanel.SetPartDetail(this);
        }
        if (!string.IsNullOrEmpty(ClosePanelName))
        {
            uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(ClosePanelName, uGUIPanelManager.PanelState.Hide, true, false, true);
        }

        if(TutorialController.Instance != null)
        {
            
            // Lets the tutorial move on when its extra condition accepts this object.
            TutorialController.Instance.CallNextByExtraCondition(this.gameObject,new SelectWeaponExtraProcess(1));
        }
        currentPointerObj = null;
    }
    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        // Turns off the parts layout canvas group for the drag; OnEndDrag turns it back on.
        UIController.Instance.HangarScreen.EnableCanvasGroupOnPartsLayout(false);
        isDrag = true;
        // While matchmaking is in any state other than Idle, the icon is not moved to the pointer
        // here.
        if (!IsWaitToBattle())
        {
            if (attachmentTransform != null)
            {
                // The icon jumps to the pointer without the offset that OnDrag adds.
                if(RectTransformUtility.ScreenPointToWorldPointInRectangle(attachmentTransform, eventData.position, eventData.pressEventCamera, out globalMousePos))
                {
                    attachmentTransform.position = globalMousePos;
                }
            }
        }
    }

    public virtual void OnDrag(PointerEventData eventData)
    {
        // If the pointer cannot be mapped onto the rect's plane, dragPosition keeps its value from
        // the previous frame.
        if(RectTransformUtility.ScreenPointToWorldPointInRectangle(attachmentTransform, eventData.position, eventData.pressEventCamera, out globalMousePos))
        {    
            dragPosition = globalMousePos + offsetMousePos;
        }
        // While snapped, the icon stays on the grid position instead of following the pointer.
        if (!isPreviewState)
        {
            this.attachmentTransform.position = dragPosition;
        }
        // Probes forward from the drag point for a collider within rayDistance; only objects with
        // a side-trigger name count.
        hit = Physics2D.Raycast(dragPosition, Vector3.forward, rayDistance);
        if(hit.collider != null && CheckEquippableTrigger(hit.collider.gameObject))
        {
            if (potentialEquippableGrids != null)
            {
                // Snaps when the nearest allowed grid position is within previewDetectDistance;
                // otherwise it releases the snap.
                previewDistance = Vector3.Distance(equippableGrids.GetShortestGridPos(potentialEquippableGrids, dragPosition), dragPosition);
                if (previewDistance <= previewDetectDistance)
                {
                    PreviewLocate(true, equippableGrids.GetShortestGridPos(potentialEquippableGrids, dragPosition));
                }
                else
                {
                    PreviewLocate(false, Vector3.zero);
                }
            }

            // On later frames over the same collider, the preview flag is cleared and the method
            // returns before the layout refresh. So DisplayAllPartsLayout runs when a new trigger
            // is entered.
            if (currentPointerObj != null && currentPointerObj == hit.collider.gameObject)
            {
                PreviewLocate(false, Vector3.zero);
                return;
            }

            // Shows every side's layout with the grids this part could use there.
            UIController.Instance.HangarScreen.PartsLayoutManager.DisplayAllPartsLayout(true, GetEquippableDict());
        }
        else
        {
            UIController.Instance.HangarScreen.PartsLayoutManager.DisplayAllPartsLayout(false, null);
            PreviewLocate(false, Vector3.zero);
        }

        // Records the collider under the pointer, or null, for the comparison on the next frame.
        if (hit.collider == null)
        {
            currentPointerObj = null;
            return;
        }

        currentPointerObj = hit.collider.gameObject;
    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        UIController.Instance.HangarScreen.EnableCanvasGroupOnPartsLayout(true);
        isDrag = false;
    }

    /// <summary>
    /// Only weapons get an upgrade marker. It is hidden when no upgrade is available, shown again
    /// if it already exists, and otherwise created once at the parent's origin with unit scale.
    /// </summary>
    public virtual void CheckUpgradeState()
    {
        if (!(Part is WeaponAttachment))
        {
            return;
        }
        if (!GameMain.Instance.Player.PlayerUpgrade.CheckPartIsUpgradeState(Part.Id, Part.PlayerPartId))
        {
            if (upgradeIconObj != null)
            {
                upgradeIconObj.SetActive(false);
            }
            return;
        }
        if (upgradeIconObj != null)
        {
            upgradeIconObj.SetActive(true);
            return;
        }
        upgradeIconObj = Instantiate(this.upgradeIconPrefab, this.upgradeParent);
        upgradeIconObj.transform.localPosition = Vector3.zero;
        upgradeIconObj.transform.localScale = Vector3.one;
    }

    protected void ReadyEquipAnim()
    {
        CheckMech();
        // Truncates the current attachment energy and adds one, so 3.7 becomes 4.
        int energy = (int)mech.Vehicle.AttachmentsEnergy + 1;
        if (Part is WeaponAttachment)
        {
            UIController.Instance.TopBarController.GunCapControl.SetGunCapReady(energy, false);
        }
    }
    /// <summary>
    /// Snapping moves the icon to the grid position nearest forcePos. Passing false only clears the
    /// flag, so the next OnDrag resumes following the pointer.
    /// </summary>
    protected void PreviewLocate(bool isPreview, Vector3 forcePos)
    {
        isPreviewState = isPreview;
        if (isPreview)
        {
            if (equippableGrids == null || !isPreviewState)
            {
                return;
            }
            if (attachmentTransform != null)
            {
                this.attachmentTransform.position = equippableGrids.GetShortestGridPos(potentialEquippableGrids, forcePos);
            }
            return;
        }
    }
    /// <summary>
    /// Reloads the cached mech when none is loaded yet or the selected vehicle id differs from mechIndex.
    /// </summary>
    protected void CheckMech()
    {
        if (mech == null || mechIndex != UIController.Instance.VehicleId)
        {
            mechIndex = UIController.Instance.VehicleId;
            mech = GameMain.Instance.Player.Mechs[mechIndex];
        }
    }
    /// <summary>
    /// True only when obj is a side trigger and the mech returned grids for that side.
    /// </summary>
    protected bool IsEquippable(GameObject obj)
    {
        if (CheckEquippableTrigger(obj) && obj != null && this.potentialEquippableGrids != null)
        {
            return true;
        }
        return false;
    }
    protected bool CheckEquippableTrigger(GameObject obj)
    {
        if (obj == null)
        {
            return false;
        }
        CheckMech();
        // The side is chosen by exact GameObject name. The returned potentialEquippableGrids may
        // be null, which GetEquippableDict treats as no grids for that side.
        if (obj.name == "LeftEquippableTrigger")
        {
            currentSide = EquipSide.Left;
            this.potentialEquippableGrids = this.mech.GetEquippableGrids(this.Part, EquipSide.Left, out this.exoError);
            this.equippableGrids = obj.GetComponent<EquippableGrids>();
            return true;
        }
        else if (obj.name == "RightEquippableTrigger")
        {
            currentSide = EquipSide.Right;
            this.potentialEquippableGrids = this.mech.GetEquippableGrids(this.Part, EquipSide.Right, out this.exoError);
            this.equippableGrids = obj.GetComponent<EquippableGrids>();
            return true;
        }
        else if (obj.name == "FrontEquippableTrigger")
        {
            currentSide = EquipSide.Front;
            this.potentialEquippableGrids = this.mech.GetEquippableGrids(this.Part, EquipSide.Front, out this.exoError);
            this.equippableGrids = obj.GetComponent<EquippableGrids>();
            return true;
        }
        else if (obj.name == "BackEquippableTrigger")
        {
            currentSide = EquipSide.Back;
            this.potentialEquippableGrids = this.mech.GetEquippableGrids(this.Part, EquipSide.Back, out this.exoError);
            this.equippableGrids = obj.GetComponent<EquippableGrids>();
            return true;
        }
        else
        {
            // A non-trigger clears only equippableGrids; currentSide and potentialEquippableGrids
            // keep their last values.
            this.equippableGrids = null;
            return false;
        }
    }

    /// <summary>
    /// Queries all four sides and leaves out any side with null grids, so the map can be empty.
    /// </summary>
    protected Dictionary<EquipSide, PotentialEquippableGrids> GetEquippableDict()
    {
        CheckMech();
        Dictionary<EquipSide, PotentialEquippableGrids> dictionary = new Dictionary<EquipSide, PotentialEquippableGrids>();
        PotentialEquippableGrids potentialEquippableGrids = this.mech.GetEquippableGrids(this.Part, EquipSide.Left, out this.exoError);
        if (potentialEquippableGrids != null)
        {
            dictionary.Add(EquipSide.Left, potentialEquippableGrids);
        }
        potentialEquippableGrids = this.mech.GetEquippableGrids(this.Part, EquipSide.Right, out this.exoError);
        if (potentialEquippableGrids != null)
        {
            dictionary.Add(EquipSide.Right, potentialEquippableGrids);
        }
        potentialEquippableGrids = this.mech.GetEquippableGrids(this.Part, EquipSide.Front, out this.exoError);
        if (potentialEquippableGrids != null)
        {
            dictionary.Add(EquipSide.Front, potentialEquippableGrids);
        }
        potentialEquippableGrids = this.mech.GetEquippableGrids(this.Part, EquipSide.Back, out this.exoError);
        if (potentialEquippableGrids != null)
        {
            dictionary.Add(EquipSide.Back, potentialEquippableGrids);
        }
        return dictionary;
    }

    protected bool IsOutDragThreshold()
    {
        if ((pointerDownPosition - pointerDragPosition).sqrMagnitude > dragThreshold* dragThreshold)
        {
            return true;
        }
        return false;
    }

    protected bool IsWaitToBattle()
    {
        // True for any matchmaking status other than Idle.
        return DraraVan.MatchmakingControl.Instance.MatchStatus != DraraVan.MatchmakingStatus.Idle;
    }
}
