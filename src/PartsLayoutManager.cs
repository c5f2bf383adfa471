using System;
using System.Collections.Generic;
using System.Linq;
using Mech;
using Mech.Data;
using uGUIPanelManager;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Parts layout of the hangar for the vehicle selected in UIController. It draws the four equip
/// grids, puts an equipped part (a DraggingAttachment) on the root cell of every part the vehicle
/// carries, and equips and unequips the parts dropped on the grids, on the PlayerMech and on the
/// server. Init also sets up the bottom bar and the inventory, so the hangar gets both init
/// callbacks.
/// </summary>
public class PartsLayoutManager : MonoBehaviour
{
    /// <summary>
    /// Raised at the end of every Init, after the inventory has run its own Init.
    /// </summary>
    public Action InitCB;

    /// <summary>
    /// Holds the equipped parts. A part dropped from the inventory is moved here by its card once
    /// Equip succeeds.
    /// </summary>
    public Transform EquippedParent;

    [SerializeField]
    private EquippableGridControl equippableGridControl;
    [SerializeField]
    private GameObject draggingAttachmentPrefab;
    [SerializeField]
    private CanvasGroup equippedCanvasGroup;
    /// <summary>
    /// Blocks touches on the equipped parts while the vehicle detail or the vehicle upgrade view is
    /// open.
    /// </summary>
    [SerializeField]
    private GameObject equippedCollider;
    /// <summary>
    /// Shown only in the vehicle preview; it holds the button that closes the preview.
    /// </summary>
    [SerializeField]
    private GameObject previewRoot;
    [SerializeField]
    private Button closePreviewBtn;

    private static readonly EquipSide[] sides = { EquipSide.Front, EquipSide.Back, EquipSide.Left, EquipSide.Right };

    private PlayerMech mech;
    private DraggingAttachment selectedPart;
    private GameObject mech3DObj;
    private Transform hangarMechRoot;
    private Transform hangarCamera;
    private Quaternion hangarCameraRotation;
    private GameObject panoramicView;
    private string[] previewHiddenPanels;
    /// <summary>
    /// Filled by CalculateAttachmentEnhancements with the parts whose booster bonus grew.
    /// </summary>
    private List<EquippableAttachment> enhancedParts = new List<EquippableAttachment>();

    public bool IsPreviewVehicle
    {
        get;
        private set;
    }

    private void Start()
    {
        closePreviewBtn.onClick.AddListener(ClickClosePreviewBtn);
    }

    /// <summary>
    /// Rebuilds the layout, the bonuses and the 3D model for UIController.VehicleId, then sets up
    /// the bottom bar, the gun cap and the inventory, and raises InitCB.
    /// </summary>
    public void Init()
    {
        mech = GameMain.Instance.Player.Mechs[UIController.Instance.VehicleId];

        ResetPreview();
        CancelPart();
        EnableEquippedCollider(false);
        EnableEquippedAttachmentCanvasGroup(true);

        SyncGridStates();
        equippableGridControl.SetupGrid(mech);
        ClearEquippedAttachments();
        CalculateAttachmentEnhancements();
        foreach (KeyValuePair<EquipSide, List<EquippableAttachment>> equipped in mech.EquippedAttachments)
        {
            for (int i = 0; i < equipped.Value.Count; i++)
            {
                CreateEquippedAttachment(equipped.Key, equipped.Value[i]);
            }
        }

        SetupHangarMech();
        UIController.Instance.Enable3DRoot(UIController.Mech3DRootEnum.Hangar);

        // The bottom bar calculates the vehicle enhancements, which give the gun cap its maximum,
        // so it runs first.
        UIController.Instance.HangarScreen.BottomBarController.SetupMechStatus(mech, true);
        UIController.Instance.TopBarController.GunCapControl.SetGunCapReady((int)mech.Vehicle.AttachmentsEnergy, false);
        UIController.Instance.HangarScreen.InventoryManager.Init();

        if (InitCB != null)
        {
            InitCB();
        }
    }

    /// <summary>
    /// Puts the part on the equippable root of side nearest to attachmentTransform. equipCB gets
    /// the world position of that root cell, or Vector3.zero when the equip fails, after which the
    /// caller destroys its copy. A part that was on the layout before this drag was unequipped when
    /// the drag began, so on failure it goes back to the inventory.
    /// </summary>
    public void Equip(EquipSide side, PotentialEquippableGrids potentialGrids, Transform attachmentTransform, EquippableAttachment part, Action<Vector3> equipCB)
    {
        DraggingAttachment dragging = attachmentTransform.GetComponent<DraggingAttachment>();
        // Right now the part is unequipped, so a changed state means it was equipped before.
        bool wasEquipped = dragging != null && dragging.CheckEquipStateChanged();

        EquippableGrids grids = equippableGridControl.GetEquippableGrid(side);
        GridAxis axis = potentialGrids != null ? grids.GetShortestGridAxis(potentialGrids, attachmentTransform.position) : IxsaNia.Constants.Attachment.UnequipAxis;
        IxsaNia.ExoError error = null;
        bool success = false;

        if (axis.X < 0 || axis.Y < 0)
        {
            Debug.LogWarning("No equippable grid on side: " + side);
        }
        else if (!MechStatCalculator.Instance.IsEnoughTheEnergy(mech, part))
        {
            UIController.Instance.FadeOutModal.ShowWarningMsg("Not Enough Gun Cap");
        }
        else if (!mech.Equip(part, axis, side, out error))
        {
            if (error != null)
            {
                Debug.LogWarning(error.Message);
            }
        }
        else
        {
            success = true;
        }

        DisplayAllPartsLayout(false);

        if (!success)
        {
            if (wasEquipped)
            {
                ReturnToInventory(part);
            }
            UIController.Instance.TopBarController.GunCapControl.SetGunCapReady((int)mech.Vehicle.AttachmentsEnergy, false);
            equipCB(Vector3.zero);
            return;
        }

        // Dropping a part back on the cell it came from changes nothing, so the server is told
        // only about real moves.
        if (dragging == null || dragging.CheckEquipStateChanged())
        {
            GameSparksManager.Instance.UpdAttachment(part.PlayerPartId, mech.Vehicle.PlayerPartId, side, axis);
        }

        CalculateAttachmentEnhancements();
        equipCB(grids.GetEquippedPositionByGridAxis(axis));
        // After the callback: the card hands its copy over to EquippedParent in it, and clears
        // it once it leaves the inventory.
        UIController.Instance.HangarScreen.InventoryManager.CheckEquippedPart(part.PlayerPartId);

        // After the callback, so a part dropped from the inventory is already under
        // EquippedParent and shines too when its neighbours boost it.
        for (int i = 0; i < enhancedParts.Count; i++)
        {
            Transform target = GetEquippedTransform(enhancedParts[i].PlayerPartId);
            if (target != null)
            {
                target.GetComponent<DraggingAttachment>().EnhancedShiny();
            }
        }

        RefreshMechStatus(false);
    }

    /// <summary>
    /// Takes the part off the vehicle when its drag begins. The gun cap shows the freed energy as
    /// ready until the drop, where Equip or the return to the inventory sets it again.
    /// </summary>
    public void UnEquip(EquipSide side, EquippableAttachment part)
    {
        IxsaNia.ExoError error;
        if (!mech.Unequip(part, side, out error))
        {
            Debug.LogWarning(error.Message);
            return;
        }

        CalculateAttachmentEnhancements();
        RefreshMechStatus(part is WeaponAttachment);
    }

    /// <summary>
    /// True highlights, on each side found in equippableDict, the cells the dragged part could
    /// cover. False, or a side missing from the dictionary, gives the plain grid.
    /// </summary>
    public void DisplayAllPartsLayout(bool display, Dictionary<EquipSide, PotentialEquippableGrids> equippableDict = null)
    {
        for (int i = 0; i < sides.Length; i++)
        {
            EquippableGrids grids = equippableGridControl.GetEquippableGrid(sides[i]);
            grids.HideEquippable();
            if (display && equippableDict != null && equippableDict.ContainsKey(sides[i]))
            {
                grids.ShowEquippable(equippableDict[sides[i]]);
            }
        }
    }

    /// <summary>
    /// Selects a booster: its buff area and the bonuses it gives are shown until CancelPart. Only
    /// one part is selected at a time.
    /// </summary>
    public void SelectPart(DraggingAttachment part)
    {
        if (selectedPart != part)
        {
            CancelPart();
        }

        selectedPart = part;
        selectedPart.EnableAreaBuff(true);
        selectedPart.EnableEnhancedInfo(true);
    }

    /// <summary>
    /// Clears the selected booster and the selected inventory card.
    /// </summary>
    public void CancelPart()
    {
        if (selectedPart != null)
        {
            selectedPart.EnableAreaBuff(false);
            selectedPart.EnableEnhancedInfo(false);
        }
        selectedPart = null;

        UIController.Instance.HangarScreen.InventoryManager.CancelPartCard();
    }

    /// <summary>
    /// Returns the equipped part with that id, or null when it is not on the layout.
    /// </summary>
    public Transform GetEquippedTransform(int playerPartId)
    {
        DraggingAttachment attachment = GetEquippedAttachments().Where(x => x.Part.PlayerPartId == playerPartId).FirstOrDefault();
        if (attachment == null)
        {
            return null;
        }
        return attachment.transform;
    }

    public Button GetWeaponAttachment()
    {
        DraggingAttachment attachment = GetEquippedAttachments().Where(x => x.Part is WeaponAttachment).FirstOrDefault();
        if (attachment == null)
        {
            return null;
        }
        return attachment.GetComponent<Button>();
    }

    public Button GetUpgradingWeapon()
    {
        DraggingAttachment attachment = GetEquippedAttachments().Where(x => GameMain.Instance.Player.PlayerUpgrade.CheckPartIsUpgradeState(x.Part.Id, x.Part.PlayerPartId)).FirstOrDefault();
        if (attachment == null)
        {
            return null;
        }
        return attachment.GetComponent<Button>();
    }

    /// <summary>
    /// Turned off while a part is dragged, so the other equipped parts don't catch the pointer.
    /// </summary>
    public void EnableEquippedAttachmentCanvasGroup(bool enable)
    {
        equippedCanvasGroup.blocksRaycasts = enable;
    }

    public void EnableEquippedCollider(bool enable)
    {
        equippedCollider.SetActive(enable);
    }

    /// <summary>
    /// The preview hides every open panel, top bar included, and leaves the vehicle on its own in
    /// the panoramic view. Closing it shows the same panels again, except that the inventory comes
    /// back in place of the vehicle detail, since the bottom bar leaves its detail state when the
    /// preview opens.
    /// </summary>
    public void EnablePreview(bool enable)
    {
        if (enable == IsPreviewVehicle)
        {
            return;
        }
        IsPreviewVehicle = enable;

        if (enable)
        {
            CancelPart();
            previewHiddenPanels = UIController.Instance.CurrentEnableUINames(false);
            for (int i = 0; i < previewHiddenPanels.Length; i++)
            {
                uGUIManager.instance.SetPanelStateInst(previewHiddenPanels[i], PanelState.Hide);
            }

            UIController.Instance.Enable3DRoot(UIController.Mech3DRootEnum.Hangar);
            // Looked up while active and kept, since FindWithTag can't find it once it is turned
            // off.
            if (panoramicView == null)
            {
                panoramicView = GameObject.FindWithTag(HangarScreen.PanoramicView.PreviewTag);
            }
            if (panoramicView != null)
            {
                panoramicView.SetActive(true);
            }
            if (hangarCamera != null)
            {
                hangarCameraRotation = hangarCamera.localRotation;
            }
            previewRoot.SetActive(true);
            return;
        }

        previewRoot.SetActive(false);
        if (panoramicView != null)
        {
            panoramicView.SetActive(false);
        }
        // The panoramic view turns the camera; it is put back where the preview found it.
        if (hangarCamera != null)
        {
            hangarCamera.localRotation = hangarCameraRotation;
        }

        if (previewHiddenPanels == null)
        {
            return;
        }

        string detailPanel = UIController.Instance.HangarScreen.VehicleDetailPanel.gameObject.name;
        string inventoryPanel = UIController.Instance.HangarScreen.InventoryManager.gameObject.name;
        bool showInventory = false;
        for (int i = 0; i < previewHiddenPanels.Length; i++)
        {
            if (previewHiddenPanels[i] == detailPanel)
            {
                showInventory = true;
                continue;
            }
            uGUIManager.instance.SetPanelStateInst(previewHiddenPanels[i], PanelState.Show);
        }
        if (showInventory)
        {
            uGUIManager.instance.SetPanelStateInst(inventoryPanel, PanelState.Show);
        }
        previewHiddenPanels = null;
    }

    public void ClickClosePreviewBtn()
    {
        EnablePreview(false);
    }

    /// <summary>
    /// Leaves a preview that was still open when the hangar closed, without showing its panels
    /// again: the new Init shows the hangar's own.
    /// </summary>
    private void ResetPreview()
    {
        previewHiddenPanels = null;
        IsPreviewVehicle = false;
        previewRoot.SetActive(false);
        if (panoramicView != null)
        {
            panoramicView.SetActive(false);
        }
    }

    /// <summary>
    /// Equipped parts are found under EquippedParent, inactive ones too since the layout panel is
    /// hidden while a part's detail is open. A part being dragged off the layout is unequipped and
    /// is left out.
    /// </summary>
    private IEnumerable<DraggingAttachment> GetEquippedAttachments()
    {
        return EquippedParent.GetComponentsInChildren<DraggingAttachment>(true)
            .Where(x => x.Part != null && x.Part.EquippedSide != EquipSide.None);
    }

    private void CreateEquippedAttachment(EquipSide side, EquippableAttachment part)
    {
        GameObject obj = Instantiate(draggingAttachmentPrefab, EquippedParent);
        obj.transform.localScale = Vector3.one;
        // Same hook as the inventory cards, so tapping an equipped part counts for the tutorial.
        if (GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.UpgradeWeapon))
        {
            obj.AddComponent<TutorialSendEvent>().Init(TutorialChapter.UpgradeWeapon, "InventoryItem");
        }

        DraggingAttachment attachment = obj.GetComponent<DraggingAttachment>();
        attachment.SetAttachment(part, UIController.Instance.GetOrthoSprite(part.Model), false);
        obj.transform.position = equippableGridControl.GetEquippableGrid(side).GetEquippedPositionByGridAxis(part.EquippedGrid);
        attachment.EnableCanvasRaycast(true);
    }

    /// <summary>
    /// Each part is taken out of EquippedParent before its deferred Destroy, so the lookups made
    /// later in the same frame no longer find it.
    /// </summary>
    private void ClearEquippedAttachments()
    {
        DraggingAttachment[] attachments = EquippedParent.GetComponentsInChildren<DraggingAttachment>(true);
        for (int i = 0; i < attachments.Length; i++)
        {
            attachments[i].transform.SetParent(null);
            attachments[i].gameObject.SetActive(false);
            Destroy(attachments[i].gameObject);
        }
    }

    /// <summary>
    /// Same as a drop off the grids: the inventory card comes back and the server is told the part
    /// is unequipped.
    /// </summary>
    private void ReturnToInventory(EquippableAttachment part)
    {
        UIController.Instance.HangarScreen.InventoryManager.CheckEquippedPart(part.PlayerPartId);
        GameSparksManager.Instance.UpdAttachment(part.PlayerPartId, mech.Vehicle.PlayerPartId, EquipSide.None, IxsaNia.Constants.Attachment.UnequipAxis);
    }

    /// <summary>
    /// Refreshes what depends on the equipped parts: the bottom bar numbers, the gun cap and the
    /// 3D model.
    /// </summary>
    private void RefreshMechStatus(bool gunCapReady)
    {
        UIController.Instance.HangarScreen.BottomBarController.SetupMechStatus(mech);
        UIController.Instance.TopBarController.GunCapControl.SetGunCapReady((int)mech.Vehicle.AttachmentsEnergy, gunCapReady);
        SetupHangarMech();
    }

    /// <summary>
    /// Builds the vehicle with its equipped parts under the hangar preview root, replacing the
    /// previous model.
    /// </summary>
    private void SetupHangarMech()
    {
        if (hangarMechRoot == null)
        {
            Transform preview = GameObject.FindWithTag(HangarScreen.HangarMechPreview.PreviewTag).transform;
            hangarMechRoot = preview.Find(HangarScreen.HangarMechPreview.MechRootPath);
            hangarCamera = preview.Find(HangarScreen.HangarMechPreview.CameraPath);
        }

        if (mech3DObj != null)
        {
            Destroy(mech3DObj);
        }

        mech3DObj = Instantiate(DraraVan.VehiclePool.Instance.Pool[mech.Vehicle.Model]);
        mech3DObj.SetActive(true);
        mech3DObj.transform.SetParent(hangarMechRoot);
        mech3DObj.transform.localScale = Vector3.one;
        mech3DObj.transform.localRotation = Quaternion.identity;
        mech3DObj.transform.localPosition = Vector3.zero;

        UIController.Instance.SetupMechAttachment(mech, mech3DObj.GetComponent<IxsaNia.MechArmsSetup>());
    }

    /// <summary>
    /// Loading connects the parts to the vehicle without marking its grid, so the grid is rebuilt
    /// from the equipped parts: their cells are Using and every other working cell is Active. This
    /// keeps Equip from placing a part over one that is already there.
    /// </summary>
    private void SyncGridStates()
    {
        foreach (KeyValuePair<EquipSide, GridState[,]> side in mech.Vehicle.EquippableGrids)
        {
            GridState[,] map = side.Value;
            if (map == null)
            {
                continue;
            }

            int xCount = map.GetLength(0);
            int yCount = map.GetLength(1);
            for (int x = 0; x < xCount; x++)
            {
                for (int y = 0; y < yCount; y++)
                {
                    if (map[x, y] == GridState.Using || map[x, y] == GridState.PendingToUse)
                    {
                        map[x, y] = GridState.Active;
                    }
                }
            }

            List<EquippableAttachment> parts;
            if (!mech.EquippedAttachments.TryGetValue(side.Key, out parts))
            {
                continue;
            }

            for (int i = 0; i < parts.Count; i++)
            {
                for (int j = 0; j < parts[i].Grids.Length; j++)
                {
                    int x = parts[i].EquippedGrid.X + parts[i].Grids[j].X;
                    int y = parts[i].EquippedGrid.Y + parts[i].Grids[j].Y;
                    if (x >= 0 && x < xCount && y >= 0 && y < yCount && map[x, y] != GridState.Inactive)
                    {
                        map[x, y] = GridState.Using;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recalculates the booster bonuses of every equipped part and collects in enhancedParts the
    /// parts whose bonus grew. Each booster's record of what it gives is rebuilt from scratch, so a
    /// booster that moved no longer lists its old neighbours.
    /// </summary>
    private void CalculateAttachmentEnhancements()
    {
        enhancedParts.Clear();

        foreach (KeyValuePair<EquipSide, List<EquippableAttachment>> equipped in mech.EquippedAttachments)
        {
            for (int i = 0; i < equipped.Value.Count; i++)
            {
                AttachmentEnhancer enhancer = equipped.Value[i] as AttachmentEnhancer;
                if (enhancer != null)
                {
                    enhancer.EnhancedAttachmentList.Clear();
                }
            }
        }

        foreach (KeyValuePair<EquipSide, List<EquippableAttachment>> equipped in mech.EquippedAttachments)
        {
            List<AttachmentEnhancer>[,] enhancers = null;
            GridAxis startGrid = default(GridAxis);
            if (mech.Vehicle.IsFullGridMapEnhance)
            {
                enhancers = mech.Vehicle.FullMapAttachmentEnhancements;
                startGrid = mech.Vehicle.FullMapStartGrid[equipped.Key];
            }
            else if (mech.Vehicle.AttachmentEnhancements != null && mech.Vehicle.AttachmentEnhancements.ContainsKey(equipped.Key))
            {
                enhancers = mech.Vehicle.AttachmentEnhancements[equipped.Key];
            }

            for (int i = 0; i < equipped.Value.Count; i++)
            {
                // Only gains count, and for reload time a gain is a shorter time.
                EnhancedValue change = EnhancementCalculator.Cal(equipped.Value[i], enhancers, startGrid);
                if (change.Armor > 0 || change.Attack > 0 || change.ReloadTime < 0 || change.Ammo > 0)
                {
                    enhancedParts.Add(equipped.Value[i]);
                }
            }
        }
    }
}
