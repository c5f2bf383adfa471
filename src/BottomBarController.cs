/*
 * Drives the hangar's bottom bar for the selected mech: its power rating, level, damage and
 * durability readouts, the detail/preview/upgrade buttons, and the countdown of a running vehicle
 * upgrade. SetupMechStatus stores the mech and refreshes the stats, and the Update loop and every
 * button handler after it read that stored mech. OnEnable subscribes to the player's
 * upgrade-success events, which re-run SetupMechStatus and show the level-up modal. Toggling the
 * detail panel is blocked until both managed panels report, through their state-entry callbacks,
 * that they have finished entering a state. While the part is upgrading, Update rescales the
 * progress bar and the speed-up cost each time the remaining time changes.
 */
using System;
using System.Text;
using Mech.Data;
using uGUIPanelManager;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;

public class BottomBarController : MonoBehaviour
{
    [SerializeField] private Text prText = default;
    [SerializeField] private Text lvText = default;
    [SerializeField] private ProgressBarAnimation gunCapAnimationBar = default;
    [SerializeField] private RealNumberTextAnimation damageTextAnimation = default;
    [SerializeField] private RealNumberTextAnimation durabilityTextAnimation = default;
    [SerializeField] private GameObject upgradeSpeedup = default;
    [SerializeField] private Button detailBtn = default;
    [SerializeField] private Button previewBtn = default;
    [SerializeField] private Button upgradeVehicleBtn = default;
    [SerializeField] private Button upgradeVehicleSpeedupBtn = default;
    [SerializeField] private Progressbar progressbar = default;
    [SerializeField] private Text speedupCostText = default;
    [SerializeField] private Text upgradeRemainTimeText = default;

    private string strZero = "0";
    private TimeSpan upgradeTimeSpan;
    /// <summary>
    /// A value of -1 means the upgrade duration has not been loaded yet, so the next Update that
    /// sees an upgrade running calls SetUpgradeTime.
    /// </summary>
    private int totalUpgradeTime = -1;
    private PlayerMech currentMech;
    private UpgradePartData upgradeData;
    private uGUIManagedPanel inventoryPanelManager;
    private uGUIManagedPanel detailPanelManager;
    private StringBuilder upgradeStrBuilder;
    private SwitchColor upgradeVehicleBtnColor;
    private bool isGunCapOutOfRange;
    private bool isDetailState;
    private bool inventoryReady;
    private bool detailReady;
    private string strTime;
    /// <summary>
    /// Remaining time shown on the last refresh, so Update redraws only when it changes.
    /// </summary>
    private long lastRemainTime;
    /// <summary>
    /// Cached by Update and later compared with the player's gems in SpeedUpUpgrade.
    /// </summary>
    private int speedUpCost;

    private void Start()
    {
        // Both panel managers are looked up once here, and SwitchDetailPanel reads their
        // GameObject names and active state.
        inventoryPanelManager = UIController.Instance.HangarScreen.InventoryManager.GetComponent<uGUIManagedPanel>();
        detailPanelManager = UIController.Instance.HangarScreen.VehicleDetailPanel.GetComponent<uGUIManagedPanel>();

        // A state-entry callback on either state transform sets the matching ready flag again,
        // which unlocks SwitchDetailPanel.
        inventoryPanelManager.stateTransform[0].callAfterEnterState.AddListener(this.CheckInventoryState);
        inventoryPanelManager.stateTransform[1].callAfterEnterState.AddListener(this.CheckInventoryState);
        detailPanelManager.stateTransform[0].callAfterEnterState.AddListener(this.CheckDetailState);
        detailPanelManager.stateTransform[1].callAfterEnterState.AddListener(this.CheckDetailState);

        detailBtn.onClick.AddListener(this.SwitchDetailPanel);
        previewBtn.onClick.AddListener(this.ClickPreviewBtn);
        upgradeVehicleBtn.onClick.AddListener(this.ClickUpgradeVehicle);
        upgradeVehicleSpeedupBtn.onClick.AddListener(this.SpeedUpUpgrade);
    }

    private void OnEnable()
    {
        isDetailState = false;
        inventoryReady = true;
        detailReady = true;
        // Forces the upgrade duration to be read again, in case the vehicle's level changed while
        // the bar was disabled.
        totalUpgradeTime = -1;
        lastRemainTime = 0;

        GameMain.Instance.Player.PlayerUpgrade.OnUpgradeAttachmentSeccess += this.UpgradeAttachmentEvent;
        GameMain.Instance.Player.PlayerUpgrade.OnUpgradeVehicleSeccess += this.UpgradeVehicleEvent;
        // A level-up recorded while the bar was hidden is shown now, then cleared so it is not
        // shown a second time.
        if (GameMain.Instance.Player.PlayerUpgrade.LevelUpData.PlayerPartId > 0)
        {
            UIController.Instance.LevelUpModalView.ShowModal(GameMain.Instance.Player.PlayerUpgrade.LevelUpData.PlayerPartId, 
                GameMain.Instance.Player.PlayerUpgrade.LevelUpData.IsAttachment);
            GameMain.Instance.Player.PlayerUpgrade.ClearLevelUpData();
        }
    }

    private void OnDisable()
    {
        // During application shutdown the game singleton may already be gone, and after a re-login
        // the player has no upgrades yet, so unsubscribing is skipped.
        if (GameMain.Instance != null && GameMain.Instance.Player.PlayerUpgrade != null)
        {
            GameMain.Instance.Player.PlayerUpgrade.OnUpgradeAttachmentSeccess -= this.UpgradeAttachmentEvent;
            GameMain.Instance.Player.PlayerUpgrade.OnUpgradeVehicleSeccess -= this.UpgradeVehicleEvent;
        }
    }

    /// <summary>
    /// Must run before Update or any button handler can do anything, because they all use
    /// currentMech.
    /// </summary>
    public void SetupMechStatus(PlayerMech mech, bool init = false)
    {
        currentMech = mech;
        mech.CalculateVehicleEnhancements();

        // The numeric readouts are refreshed on every call. The animated damage and durability
        // values snap to the new value when init is true and animate toward it otherwise.
        prText.text = MechStatCalculator.Instance.GetMechPR(mech)
            .ToString();
        lvText.text = mech.Vehicle.Level.ToString();

        isGunCapOutOfRange = MechStatCalculator.Instance.IsExceedsTheEnergyLimit(mech);

        // While the item detail panel is open, the upgrade button state is left as it is.
        if (!UIController.Instance.HangarScreen.ItemDetailPanel.gameObject.activeInHierarchy)
        {
            CheckVehicleUpgradeBtn();
        }

        if (init)
        {
            damageTextAnimation.InitNumber(MechStatCalculator.Instance.GetMechDamage(mech));
            // Durability is the truncated enhanced max armor plus the attachment armor. For
            // example, 1234.7 and 300 give 1534.
            durabilityTextAnimation.InitNumber((int)mech.Vehicle.EnhancedProperty.MaxArmor.FinalValue +
                                               MechStatCalculator.Instance.GetMechAttachmentArmor(mech));
        }
        else
        {
            damageTextAnimation.SetNewValue(MechStatCalculator.Instance.GetMechDamage(mech));
            durabilityTextAnimation.SetNewValue((int)mech.Vehicle.EnhancedProperty.MaxArmor.FinalValue +
                                                MechStatCalculator.Instance.GetMechAttachmentArmor(mech));
        }
    }

    private void Update()
    {
        if (this.currentMech == null)
        {
            return;
        }

        // The countdown UI is only driven while this vehicle part is in an upgrading state.
        if (!GameMain.Instance.Player.PlayerUpgrade.CheckPartIsUpgradeState(currentMech.Vehicle.Id, currentMech.Vehicle.PlayerPartId))
        {
            return;
        }

        if (totalUpgradeTime == -1)
        {
            SetUpgradeTime();
        }

        var remainTime = (long) UpgradeCounter.Instance.GetRemainTime(currentMech.Vehicle.PlayerPartId);
        if (this.lastRemainTime == remainTime)
        {
            return;
        }
        this.lastRemainTime = remainTime;

        int doneTime = (int)(totalUpgradeTime - remainTime);
        // The bar is filled with the elapsed time plus one. For example, a total of 600 with 450
        // remaining gives 150 elapsed and a value of 151. When the remaining time reaches 0, the
        // bar is set to exactly the total below.
        progressbar.Value = doneTime + 1;

        strTime = UpgradeCounter.Instance.GetUpgradeRemainTimeString(currentMech.Vehicle.PlayerPartId, 2);
        if (upgradeStrBuilder == null)
        {
            upgradeStrBuilder = new StringBuilder();
        }

        upgradeStrBuilder.Length = 0;
        upgradeStrBuilder.Append(strTime);

        speedUpCost = UpgradeCounter.Instance.GetSpeedUpUpgradeCost(currentMech.Vehicle.PlayerPartId);
        // A cost of 0 shows strZero, and a negative cost shows "FREE".
        if (speedUpCost >= 0)
        {
            speedupCostText.text = speedUpCost.ToString();
            speedupCostText.text = speedUpCost > 0 ? speedUpCost.ToString() : strZero;
        }
        else
        {
            speedupCostText.text = "FREE";
        }

        upgradeRemainTimeText.text = upgradeStrBuilder.ToString();

        if (remainTime <= 0)
        {
            progressbar.Value = this.totalUpgradeTime;
        }
    }

    /// <summary>
    /// Clicks are ignored while either panel is still moving into a state. inventoryReady is only
    /// cleared when the inventory panel is active, and detailReady is always cleared, so each
    /// cleared flag waits for its own state-entry callback.
    /// </summary>
    public void SwitchDetailPanel()
    {
        if (!inventoryReady || !detailReady)
            return;

        isDetailState = !isDetailState;
        if (inventoryPanelManager.gameObject.activeInHierarchy)
        {
            inventoryReady = false;
        }
        detailReady = false;

        this.CheckVehicleUpgradeBtn();
        if (isDetailState)
        {
            if (TutorialController.Instance != null)
            {
                TutorialController.Instance.Close();
            }
            // The detail panel is initialised with the current mech before it is shown, and the
            // inventory is hidden at the same moment.
            UIController.Instance.HangarScreen.VehicleDetailPanel.Init(currentMech);
            uGUIManager.instance.SetPanelStateInst(this.inventoryPanelManager.gameObject.name, PanelState.Hide);
            uGUIManager.instance.SetPanelStateInst(this.detailPanelManager.gameObject.name, PanelState.Show);
        }
        else
        {
            UIController.Instance.CallTutorialTrigger(false);
            uGUIManager.instance.SetPanelStateInst(this.inventoryPanelManager.gameObject.name, PanelState.Show);
            uGUIManager.instance.SetPanelStateInst(this.detailPanelManager.gameObject.name, PanelState.Hide);
        }
        // Colliders on equipped parts are enabled only while the detail view is showing.
        UIController.Instance.HangarScreen.PartsLayoutManager.EnableEquippedCollider(isDetailState);
    }

    /// <summary>
    /// Disabling just hides the button. Enabling also shows it, but it is left non-interactive and
    /// switched to its off colour while matchmaking is not idle.
    /// </summary>
    public void EnableUpgradeButton(bool enable)
    {
        if (enable)
        {
            if (upgradeVehicleBtnColor == null)
            {
                // The SwitchColor component is fetched lazily on the first enable and reused after
                // that.
                upgradeVehicleBtnColor = upgradeVehicleBtn.GetComponent<SwitchColor>();
            }
            var isInMatchMaking = DraraVan.MatchmakingControl.Instance.MatchStatus !=
                                  DraraVan.MatchmakingStatus.Idle;
            upgradeVehicleBtn.enabled = !isInMatchMaking;
            if (isInMatchMaking)
            {
                upgradeVehicleBtnColor.SwitchOff();
            }
            else
            {
                upgradeVehicleBtnColor.SwitchOn();
            }
        }
        upgradeVehicleBtn.gameObject.SetActive(enable);
    }

    /// <summary>
    /// While an upgrade is running, the upgrade button is hidden and the speed-up group is shown.
    /// Otherwise the upgrade button appears only if the vehicle is below MaxLevel and the player
    /// has an empty upgrade slot.
    /// </summary>
    public void CheckVehicleUpgradeBtn()
    {
        if (GameMain.Instance.Player.PlayerUpgrade.CheckPartIsUpgradeState(currentMech.Vehicle.Id, currentMech.Vehicle.PlayerPartId))
        {
            this.EnableUpgradeButton(false);
            this.upgradeSpeedup.SetActive(true);
            return;
        }

        this.upgradeSpeedup.SetActive(false);

        var reachedLevelCap = currentMech.Vehicle.Level >= currentMech.Vehicle.MaxLevel;
        var noEmptyUpgradeSlot = GameMain.Instance.Player.PlayerUpgrade.CheckEmptyUpgradeSlot() == false;

        this.EnableUpgradeButton(!(reachedLevelCap || noEmptyUpgradeSlot));
    }

    public Button GetSpeedupBtn()
    {
        return this.upgradeVehicleSpeedupBtn;
    }

    /// <summary>
    /// Reads the requirement for the next level (current level plus one) and uses it as both the
    /// total and the bar maximum. If the asset cannot be created, totalUpgradeTime stays at -1, so
    /// Update tries again on the next frame where the remaining time is read.
    /// </summary>
    private void SetUpgradeTime()
    {
        upgradeData = new Util.UpgradeDataAssetCreateRequest(currentMech.Vehicle.Id, false).CreatedAsset;
        if (upgradeData != null)
        {
            var currentLevel = currentMech.Vehicle.Level;
            var upgradeLevel = currentLevel + 1;
            var upgradeTime = upgradeData.UpgradeRequirement[upgradeLevel].Second;
            this.totalUpgradeTime = upgradeTime;
            this.progressbar.Max = upgradeTime;
        }
        else
        {
            Debug.LogWarning("Invalid Attachment Id: " + currentMech.Vehicle.Id);
        }
    }

    private void ClickPreviewBtn()
    {
        // Preview leaves the detail state and disables the equipped colliders before preview mode
        // starts.
        isDetailState = false;
        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.Close();
        }
        UIController.Instance.HangarScreen.PartsLayoutManager.EnableEquippedCollider(isDetailState);
        UIController.Instance.HangarScreen.PartsLayoutManager.EnablePreview(true);
    }

    private void ClickUpgradeVehicle()
    {
        isDetailState = false;
        UIController.Instance.HangarScreen.PartsLayoutManager.EnableEquippedCollider(true);
        UIController.Instance.HangarScreen.UpgradeVehicleView.Init(currentMech.Vehicle);
        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.CallNext(this.upgradeVehicleBtn.gameObject);
        }
        // The upgrade button is hidden once its view opens. CheckVehicleUpgradeBtn shows it again
        // later.
        this.upgradeVehicleBtn.gameObject.SetActive(false);
    }

    private void SpeedUpUpgrade()
    {
        // If the player has fewer gems than the last cost Update computed, the gem shop opens with
        // a warning and no request is sent. A negative (free) cost always passes this check.
        if (GameMain.Instance.Player.Gems < this.speedUpCost)
        {
            UIController.Instance.ShopView.OpenShopView(ShopView.ShopType.Gems);
            UIController.Instance.FadeOutModal.ShowWarningMsg("not enough gems");
            return;
        }

        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.CallNext(this.upgradeVehicleSpeedupBtn.gameObject);
        }
        // The upgrade completion is requested for this part with the speed-up flag set.
        GameSparksManager.Instance.MechWorkDone(this.currentMech.Vehicle.PlayerPartId, true);
    }

    /// <summary>
    /// Resets the timer and refreshes the stats, as for attachment upgrades.
    /// </summary>
    private void UpgradeVehicleEvent(int playerPartId)
    {
        // Clearing the total makes Update load the duration for the next level.
        totalUpgradeTime = -1;
        this.SetupMechStatus(currentMech);
        UIController.Instance.LevelUpModalView.ShowModal(playerPartId, false);
        GameMain.Instance.Player.PlayerUpgrade.ClearLevelUpData();
    }

    /// <summary>
    /// Unlike the vehicle handler, this leaves the vehicle upgrade timer untouched.
    /// </summary>
    private void UpgradeAttachmentEvent(int playerPartId)
    {
        this.SetupMechStatus(currentMech);
        UIController.Instance.LevelUpModalView.ShowModal(playerPartId, true);
        GameMain.Instance.Player.PlayerUpgrade.ClearLevelUpData();
    }

    private void CheckInventoryState()
    {
        inventoryReady = true;
    }

    private void CheckDetailState()
    {
        detailReady = true;
    }
}
