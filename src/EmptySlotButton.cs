/*
 * Lobby button over an empty battle slot, shown in one of two modes. InitSellSlot sets up purchase
 * mode with a price and an unlock button, and InitSetupVehicle sets up a mode that opens vehicle
 * storage. Both go through SetupState, which sets the Target, CanvasRect and PositionAdjustion
 * values used by ConvertToScreenUI and applies the current matchmaking colors. The OnStateChanged
 * subscription keeps those colors current afterwards. A purchase that passes the status and
 * currency checks asks the server to unlock the slot. OnUnlockSlot then applies the returned slot
 * list, the next price and the balance, logs analytics, and switches the button to setup mode.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using IxsaNia;
using DraraVan;

public class EmptySlotButton : ConvertToScreenUI {

    /// <summary>
    /// Offsets chosen in SetupState: PhonePosition when IsWidescreen() is true, otherwise
    /// PadPosition.
    /// </summary>
    public struct LobbyEmptySlotBtnPosition {
        public static readonly Vector2 PhonePosition = new Vector2(0f, 9f);
        public static readonly Vector2 PadPosition = new Vector2(0f, 6f);
    }

    [SerializeField]
    private Button unLockBtn, SetupMechBtn;
    [SerializeField]
    private Image currencyImage;
    [SerializeField]
    private Text costText;

    /// <summary>
    /// Fetched lazily on the first CheckBtns call, which can come from SetupState before any status
    /// event.
    /// </summary>
    private SwitchColor unLockBtnColor, setupBtnColor;
    private BattleSlotPrice slotPrice;

    private int battleIndex;

    /// <summary>
    /// Shown instead of an amount when the cost is zero or negative.
    /// </summary>
    private string strFree = "FREE";

    void Start() {
        unLockBtn.onClick.AddListener(PurchaseSlot);
        SetupMechBtn.onClick.AddListener(SetupVehicle);

        // Removed again in OnDestroy so a destroyed button stops receiving status changes.
        MatchmakingControl.Instance.OnStateChanged += CheckBtns;
    }

    void OnDestroy() {
        MatchmakingControl.Instance.OnStateChanged -= CheckBtns;
    }

    public void InitSellSlot(Transform target, RectTransform canvasRect, int battleIndex, BattleSlotPrice price) {
        // The tutorial component is added only if missing, so repeated Init calls reuse one
        // component rather than stacking them.
        if (GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.UnlockHangar)) {
            TutorialSendEvent sendEvent = unLockBtn.gameObject.GetComponent<TutorialSendEvent>();
            if (sendEvent == null) {
                sendEvent = unLockBtn.gameObject.AddComponent<TutorialSendEvent>();
            }
            sendEvent.Init(TutorialChapter.UnlockHangar, "EmptySlotBtn");
        }

        SetupState(target, canvasRect, battleIndex, true);
        slotPrice = price;

        // The currency icon is hidden for free slots, but its sprite is still assigned.
        currencyImage.enabled = slotPrice.Cost > 0;
        currencyImage.sprite = UIController.Instance.GetCurrencyIcon((int)slotPrice.Type);

        if (slotPrice.Cost <= 0) {
            costText.text = strFree;
        } else {
            costText.text = IxsaNia.Constants.AmountToString(slotPrice.Cost);
        }
    }

    public void InitSetupVehicle(Transform target, RectTransform canvasRect, int battleIndex) {
        if (GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.BuyVehicle)) {
            TutorialSendEvent sendEvent = SetupMechBtn.gameObject.GetComponent<TutorialSendEvent>();
            if (sendEvent == null) {
                sendEvent = SetupMechBtn.gameObject.AddComponent<TutorialSendEvent>();
            }
            sendEvent.Init(TutorialChapter.BuyVehicle, "AddVehicleBtn");
        }

        SetupState(target, canvasRect, battleIndex, false);

    }

    public Button GetUnLockBtn() {
        return unLockBtn;
    }

    public Button GetSetupVehicleBtn() {
        return SetupMechBtn;
    }

    /// <summary>
    /// Only swaps colors; clicks still reach the handlers, which is why PurchaseSlot and
    /// SetupVehicle check the status again themselves.
    /// </summary>
    private void CheckBtns(MatchmakingStatus status) {
        if (unLockBtnColor == null) {
            unLockBtnColor = unLockBtn.GetComponent<SwitchColor>();
        }

        if (setupBtnColor == null) {
            setupBtnColor = SetupMechBtn.GetComponent<SwitchColor>();
        }

        // Any status other than Idle counts as busy.
        if (status != MatchmakingStatus.Idle) {
            unLockBtnColor.SwitchOff();
            setupBtnColor.SwitchOff();
        } else {
            unLockBtnColor.SwitchOn();
            setupBtnColor.SwitchOn();
        }

    }

    private void SetupState(Transform target, RectTransform canvasRect, int battleIndex, bool isSellSlot) {
        // Applies the present status right away, so the colors are correct without waiting for
        // OnStateChanged.
        CheckBtns(MatchmakingControl.Instance.MatchStatus);

        Target = target;
        CanvasRect = canvasRect;
        PositionAdjustion = UIController.Instance.IsWidescreen() ? LobbyEmptySlotBtnPosition.PhonePosition : LobbyEmptySlotBtnPosition.PadPosition;

        this.battleIndex = battleIndex;

        UpdateState(isSellSlot);

        gameObject.SetActive(true);
    }

    private void UpdateState(bool isSellSlot) {
        // Exactly one of the two buttons is active at a time.
        SetupMechBtn.transform.gameObject.SetActive(!isSellSlot);
        unLockBtn.transform.gameObject.SetActive(isSellSlot);
    }

    private void PurchaseSlot() {
        if (MatchmakingControl.Instance.MatchStatus != MatchmakingStatus.Idle) {
            UIController.Instance.FadeOutModal.ShowWarningMsg("Unable to purchase slot while waiting for the battle");
            return;
        }

        // When the player is short, the shop opens only for Gems or Metal; any other currency type
        // just gets the warning.
        if (GameMain.Instance.Player.IsEnoughCurrency(slotPrice.Type, slotPrice.Cost) == false) {
            if (slotPrice.Type == CurrencyType.Gems) {
                UIController.Instance.ShopView.OpenShopView(ShopView.ShopType.Gems);
            }
            else if (slotPrice.Type == CurrencyType.Metal) {
                UIController.Instance.ShopView.OpenShopView(ShopView.ShopType.Metal);
            }
            
            UIController.Instance.FadeOutModal.ShowWarningMsg("Need More " + slotPrice.Type.ToString());
            return;
        }

        // The server reply arrives in OnUnlockSlot.
        GameSparksManager.Instance.UnlockHangarSlot(OnUnlockSlot);

    }

    private void SetupVehicle() {
        if (MatchmakingControl.Instance.MatchStatus != MatchmakingStatus.Idle) {
            UIController.Instance.FadeOutModal.ShowWarningMsg("Unable to setup vehicle while waiting for the battle");
            return;
        }

        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst("MainButtonsTop", uGUIPanelManager.PanelState.Hide, true, false, true);
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst("MainButtonBattle", uGUIPanelManager.PanelState.Hide, true, false, true);
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst("LobbyPanel", uGUIPanelManager.PanelState.Hide, true, false, true);
        UIController.Instance.OpenScreen(UIController.Instance.VehicleStorage, new object[] { battleIndex });
    }

    private void OnUnlockSlot(GameSparks.Api.Responses.LogEventResponse response) {
        if (response.HasErrors) {
            // On error, the loading count is still released and the button stays in purchase mode.
            UIController.Instance.ModalView.ShowModal(response.Errors.JSON, null);
            ConnectLoadingScreen.Instance.LoadingCompleted();
            return;
        }

        int[] battleList = response.ScriptData.GetIntList("battleList").ToArray();
        GameMain.Instance.Player.SetupBattleMechIds(battleList);

        int nextBattleSlotID = response.ScriptData.GetGSData("hangar_unlock_cost").GetInt("id").Value;
        int nextBattleSlotCost = response.ScriptData.GetGSData("hangar_unlock_cost").GetInt("cost").Value;
        GameMain.Instance.Player.UpdateBattleSlotCost(nextBattleSlotID, nextBattleSlotCost);

        GameSparks.Core.GSData balanceData = response.ScriptData.GetGSData("balance");        

        int newMetal = balanceData.GetInt("Metal").Value;
        int newGems = balanceData.GetInt("Gems").Value;

        // Gives the 1-based position of the first -1 entry, or the list length if there is none;
        // for [5, 8, -1, -1] the loop stops at i = 2, giving 3.
        int unlockBattleSlot = 0;
        for (int i = 0; i < battleList.Length; i++) {
            unlockBattleSlot = i + 1;
            if (battleList[i] == -1) {
                break;
            }
        }

        // The old balance is read from Player before UpdatePlayerBalance receives the new values;
        // for example, 1200 Metal dropping to 700 logs 500. Abs counts a change in either
        // direction.
        int usedAmount = Mathf.Abs(GameMain.Instance.Player.Metal - newMetal);

        if (usedAmount > 0) {
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Metal", usedAmount, "Shop", "BattleSlot_" + unlockBattleSlot);
        }

        usedAmount = Mathf.Abs(GameMain.Instance.Player.Gems - newGems);

        if (usedAmount > 0) {
            GameAnalyticsSDK.GameAnalytics.NewResourceEvent(GameAnalyticsSDK.GAResourceFlowType.Sink, "Gems", usedAmount, "Shop", "BattleSlot_" + unlockBattleSlot);
        }

        GameMain.Instance.Player.UpdatePlayerBalance(newMetal, newGems);

        UIController.Instance.FadeOutModal.ShowMsg("SPACE UNLOCKED!");
        // Switches to setup mode, reusing the Target, CanvasRect and battleIndex stored by the
        // earlier setup.
        InitSetupVehicle(Target, CanvasRect, battleIndex);
        ConnectLoadingScreen.Instance.LoadingCompleted();

        if (GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.UnlockHangar)) {
            // Tutorial progress is reported only while the UnlockHangar chapter is still active.
            GameSparksManager.Instance.TutorialProgress(null, true, TutorialChapter.UnlockHangar.ToString(), 99);
        }

    }
}
