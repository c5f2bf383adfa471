/*
 * Hangar screen that ties the parts layout and inventory panels to the top bar and the tutorial.
 * Open shows both panels and starts PartsLayoutManager.Init. Each manager reports readiness
 * through its InitCB, and once both have done so, the tutorial trigger and the equip animation run
 * once per Open. Lookups for tutorial and upgrade buttons check PartsLayoutManager first and fall
 * back to InventoryManager.
 */
using IxsaNia;
using UnityEngine;
using UnityEngine.UI;

public class HangarScreen : ScreenBase
{
    public struct PanoramicView
    {
        public const string PreviewTag = "PanoramicView";
    }

    public struct HangarMechPreview
    {
        public const string PreviewTag = "HangarMechPreview";
        public const string MechRootPath = "MechRoot";
        public const string CameraPath = "MainCamera";
    }

    public PartsLayoutManager PartsLayoutManager;

    public InventoryManager InventoryManager;

    public ItemDetailPanel ItemDetailPanel;

    public BottomBarController BottomBarController;

    public MaterialDetailPanel MaterialDetailPanel;

    public VehicleDetailPanel VehicleDetailPanel;

    public UpgradeVehicleView UpgradeVehicleView;

    /// <summary>
    /// Set to true by each Open and cleared after the first completed CheckInit, so the tutorial
    /// trigger runs at most once per Open.
    /// </summary>
    private bool CheckTutorial = true;

    private bool checkInv;

    private bool checkParts;

    private void Start()
    {
        // Subscribed once in Start, so the callbacks stay attached across Open and Close.
        PartsLayoutManager.InitCB += CheckPartsLayoutInit;
        InventoryManager.InitCB += CheckInventoryInit;
    }

    public override void Open(params object[] objs)
    {
        UIController.Instance.TopBarController.SetTopBarType(TopBarController.TopBarType.Hangar);
        CheckTutorial = true;
        OpenHangarRoom();
    }

    public override void Close()
    {
        UIController.Instance.TopBarController.SetTopBarType(TopBarController.TopBarType.Default);
    }

    private void OpenHangarRoom()
    {
        // Both readiness flags are reset so CheckInit waits for fresh InitCB calls after this
        // opening.
        checkInv = false;
        checkParts = false;
        uGUIPanelManager.uGUIManager.SetPanelState(PartsLayoutManager.gameObject.name, uGUIPanelManager.PanelState.Show);
        uGUIPanelManager.uGUIManager.SetPanelState(InventoryManager.gameObject.name, uGUIPanelManager.PanelState.Show);
        PartsLayoutManager.Init();
        
    }

    private void CheckPartsLayoutInit()
    {
        checkParts = true;
        CheckInit();
    }
    private void CheckInventoryInit()
    {
        checkInv = true;
        CheckInit();
    }
    private void CheckInit()
    {
        // Proceeds only after both managers have reported since the last Open.
        if (checkInv && checkParts && CheckTutorial)
        {
            UIController.Instance.CallTutorialTrigger(false);
            UIController.Instance.CheckShowEquipAnim();
            CheckTutorial = false;
        }
    }

    public void EnableCanvasGroupOnPartsLayout(bool enable)
    {
        PartsLayoutManager.EnableEquippedAttachmentCanvasGroup(enable);
    }

    public Button GetUpgradingItem()
    {
        Button button = PartsLayoutManager.GetUpgradingWeapon();
        if (button == null)
        {
            button = InventoryManager.GetUpgradingWeapon();
        }
        return button;
    }

    public override Button HelpTutorialSearch(string keyword)
    {
        // Only the InventoryItem keyword is handled. A weapon attachment on the parts layout is
        // preferred, then one in the inventory. If neither exists, the running tutorial is stopped
        // and null is returned.
        if (keyword == "InventoryItem")
        {
            Button genBtn = PartsLayoutManager.GetWeaponAttachment();
            if (genBtn == null)
            {
                genBtn = InventoryManager.GetWeaponAttachment();
            }
            if (genBtn == null)
            {
                if (TutorialController.Instance != null)
                {
                    TutorialController.Instance.Stop();
                }
                return null;
            }
            return genBtn;
        }
        Debug.LogWarning("Invalid Keyword: " + keyword);
        return null;
    }

    protected override void ScreenBackProcess()
    {
        // Back first closes an open vehicle preview. Only when no preview is shown does it act as
        // the top bar's back button.
        if (PartsLayoutManager.IsPreviewVehicle)
        {
            PartsLayoutManager.ClickClosePreviewBtn();
            return;
        }
        UIController.Instance.TopBarController.ClickBackButton();
    }
}
