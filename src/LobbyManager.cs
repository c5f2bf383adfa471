/*
 * Runs the lobby screen. Open hooks the upgrade events, requests token info and starts a
 * one-frame-delayed setup. Once game data is ready, that setup spawns one 3D model per valid
 * battle id under the mech root, one select button per model and at most one empty-slot
 * placeholder, then derives camera bounds from those children. Horizontal drags move the camera
 * within the bounds, and releasing a drag continues the motion with decaying inertia. Close
 * destroys the spawned models and removes the handlers Open added, so Open and Close are expected
 * to alternate. Upgrade events and the login check restart one shared recommend-upgrade coroutine
 * and queue level-up modals, while token and combat-result callbacks drive the chest and the
 * reward button.
 */
using GameAnalyticsSDK;
using Mech.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IxsaNia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class LobbyManager : ScreenBase, IPointerDownHandler, IDragHandler, IEndDragHandler
{
    #region Field

    public TokenChest TokenChest;
    public RemainTokenReward RemainTokenReward;
    public LobbyTokenAnimControl LobbyTokenAnimControl;

    [SerializeField]
    private UpgradeProgress upgradeProgress;
    [SerializeField]
    private Transform selectBtnRoot;
    [SerializeField]
    private GameObject selectBtnPrefab;
    [SerializeField]
    private GameObject slotBtnPrefab;

    [SerializeField]
    private Button craftButton;
    [SerializeField]
    private Button shopButton;
    [SerializeField]
    private Button battleButton;
    [SerializeField]
    private Button combatResultButton;

    [SerializeField]
    private string strMainButtonsTop;
    [SerializeField]
    private string strMainButtonBattle;


    //Mech
    private Transform mechRoot;
    /// <summary>
    /// Found lazily in DelayInit under the object tagged LobbyMechPreview, shown there and hidden
    /// again in Close.
    /// </summary>
    private Transform lobbyBg;
    /// <summary>
    /// Edit menu currently open, or null. SelectMech keeps at most one open, and DelayInit closes
    /// any left over from the previous visit.
    /// </summary>
    private LobbyVehicleEditMenu currentEditMenu;

    /// <summary>
    /// Buttons are reused by index across opens and never removed, so the list only grows to the
    /// largest battle list seen.
    /// </summary>
    private List<SelectVehicleButton> selectBtns = new List<SelectVehicleButton>();

    /// <summary>
    /// Holds the mech last handled by CreateMech or UpgradeVehicleEvent.
    /// </summary>
    private PlayerMech mech;
    private IxsaNia.MechArmsSetup armsSetup;

    private string vehicleName = string.Empty;

    private RectTransform canvasRect;
    /// <summary>
    /// One shared placeholder button, created on first need and reinitialised on later opens.
    /// </summary>
    private EmptySlotButton emptySlotBtn;

    //Move
    private Vector3 cameraMovementAmount = new Vector3();
    /// <summary>
    /// Cached from the MainCamera tag on the first Open.
    /// </summary>
    private Transform cameraTransform;

    private TimeSpan upgradeTimeSpan;

    /// <summary>
    /// Inertia coroutine; stopped on pointer down and on Close.
    /// </summary>
    private Coroutine moveCoroutine;
    /// <summary>
    /// Handle that keeps a single recommend check running; each restart stops the previous one
    /// first.
    /// </summary>
    private Coroutine checkRecommend;

    /// <summary>
    /// Per-frame multiplier applied to the release speed in InertiaMove.
    /// </summary>
    private float inertiaDecrement = 0.9f;
    /// <summary>
    /// Divisor that converts drag pixels to world units.
    /// </summary>
    private float offsetDrag = 30f;
    /// <summary>
    /// InertiaMove stops once the remaining step is no larger than this in magnitude.
    /// </summary>
    private float inertiaLimit = 0.01f;

    private bool canDrag;
    /// <summary>
    /// Camera target x, clamped to [cameraMinimalX, cameraMaximalX] by both dragging and inertia.
    /// </summary>
    private float movementX;


    /// <summary>
    /// Spacing between slots: slot i sits at local x = -20 * i, so later slots lie further toward
    /// negative x.
    /// </summary>
    private int unitX = -20;
    private int battleMechCount;

    /// <summary>
    /// Integer bounds; CheckCameraMinMaxPos truncates them from world positions.
    /// </summary>
    private int cameraMinimalX;
    private int cameraMaximalX;

    #endregion


    #region Unity Method

    /// <summary>
    /// Button listeners are added before the GameMain null check, so the buttons are wired even
    /// when no GameMain instance exists.
    /// </summary>
    private void Start()
    {
        craftButton.onClick.AddListener(GoToCraft);
        shopButton.onClick.AddListener(OpenShop);
        battleButton.onClick.AddListener(SearchMatch);
        combatResultButton.onClick.AddListener(ReceiveCombatReward);

        if (GameMain.Instance == null)
            return;

        // The league check runs only when no level-up was found.
        if (!GameMain.Instance.Player.CheckLevelUp())
        {
            GameMain.Instance.Player.CheckLeagueUp();
        }

        // The result button stays hidden until the match notification reports success and
        // CheckCambatResultBtn finds pending results.
        combatResultButton.gameObject.SetActive(false);
        GameSparksManager.Instance.MatchNotification(MatchNotificationCallback);
    }

    #endregion


    public override void Open(params object[] objs)
    {
        if (cameraTransform == null)
        {
            cameraTransform = GameObject.FindWithTag("MainCamera").transform;
        }

        if (GameMain.Instance != null)
        {
            // Close removes these handlers. An Open without a matching Close would subscribe them
            // a second time.
            GameMain.Instance.Player.PlayerUpgrade.OnUpgradeAttachmentSeccess += UpgradeAttachmentEvent;
            GameMain.Instance.Player.PlayerUpgrade.OnUpgradeVehicleSeccess += UpgradeVehicleEvent;
        }

        if (UIController.Instance != null)
        {
            UIController.Instance.TopBarController.CheckLeftTopBtnState(true);
        }

        // Stays off until SetupBattleList knows how many objects there are.
        canDrag = false;

        if (!gameObject.activeInHierarchy)
        {
            // Unity cannot start a coroutine on an inactive object, so the screen is activated
            // before DelayInit starts.
            gameObject.SetActive(true);
        }

        // Token data arrives in PlayerTokenCB.
        GameSparksManager.Instance.PlayerTokenInfo(false, PlayerTokenCB);

        StartCoroutine(DelayInit());
    }

    public override void Close()
    {
        // Stops the token fly-in and the pending chest update before the screen goes away.
        LobbyTokenAnimControl.StopUpdateToken();

        DestroyMechObjs();

        if (lobbyBg != null)
        {
            lobbyBg.gameObject.SetActive(false);
        }

        if (GameMain.Instance != null && GameMain.Instance.Player.PlayerUpgrade != null)
        {
            GameMain.Instance.Player.PlayerUpgrade.OnUpgradeAttachmentSeccess -= UpgradeAttachmentEvent;
            GameMain.Instance.Player.PlayerUpgrade.OnUpgradeVehicleSeccess -= UpgradeVehicleEvent;
        }

        if (UIController.Instance != null)
        {
            UIController.Instance.TopBarController.CheckLeftTopBtnState(false);
        }

        if (moveCoroutine != null)
        {
            StopCoroutine(moveCoroutine);
        }
    }

    /// <summary>
    /// frame gap for assets loading
    /// </summary>
    private IEnumerator DelayInit()
    {
        // Seeds the drag position from the current camera x, so the first drag continues from
        // where the camera is.
        cameraMovementAmount = cameraTransform.position;
        movementX = cameraTransform.position.x;

        if (mechRoot == null)
        {
            Transform root = GameObject.FindWithTag("LobbyMechPreview").transform;
            mechRoot = root.Find("MechRoot");
        }

        if (lobbyBg == null)
        {
            Transform root = GameObject.FindWithTag("LobbyMechPreview").transform;
            lobbyBg = root.Find("hangar_BG");
        }

        lobbyBg.gameObject.SetActive(true);

        if (currentEditMenu != null)
        {
            currentEditMenu.SwitchMenu(false, true);
            currentEditMenu = null;
        }


        // The remaining setup runs one frame later.
        yield return null;

        CheckUpgrade();
        StartCoroutine(SetupBattleList());

    }

    public IEnumerator SetupBattleList()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();
        // Polls once per frame until player data has loaded.
        while (!GameMain.Instance.IsDataReady)
        {
            yield return wait;
        }

        battleMechCount = GameMain.Instance.Player.BattleIds.Length;

        int battleId = 0;
        int mechCount = 0;

        for (int i = 0; i < battleMechCount; i++)
        {
            battleId = GameMain.Instance.Player.BattleIds[i];

            // A negative id ends the list; the id that caused the break stays in battleId for the
            // slot check below.
            if (battleId < 0)
                break;

            else if (!GameMain.Instance.Player.Mechs.ContainsKey(battleId))
            {
                Debug.LogWarning("Invalid Battle Id: " + battleId);
                // An unknown id is skipped, but the loop index still advances. Later models keep
                // their position i, which leaves a gap where the skipped one would have been.
                continue;
            }

            PlayerMech Mech = GameMain.Instance.Player.Mechs[battleId];

            GameObject Mech3DObj = GameObject.Instantiate(DraraVan.VehiclePool.Instance.Pool[Mech.Vehicle.Model]);
            CreateMech(Mech3DObj, battleId, i);

            mechCount++;
        }

        // At most one placeholder is added, at position mechCount. CreateEmptyBtn acts only when
        // battleId is -1 or -2.
        if (mechCount < battleMechCount)
        {
            CreateSlot(battleId, mechCount);
            mechCount++;
        }
        else if (emptySlotBtn != null)
        {
            emptySlotBtn.gameObject.SetActive(false);
        }

        // The count includes the placeholder, so the camera bounds cover it.
        CheckCameraMinMaxPos(mechCount);

        // With two or fewer objects CheckCameraMinMaxPos collapses the bounds to one point, so
        // dragging is turned off.
        if (mechCount <= 2)
            canDrag = false;
        else
            canDrag = true;

        yield return new WaitForSeconds(0.1f);

        UIController.Instance.Enable3DRoot(UIController.Mech3DRootEnum.Lobby);
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(strMainButtonsTop, uGUIPanelManager.PanelState.Show);
        CheckBattleBtn();

        // Every child, including the placeholder, is moved to local x 10000 for a frame while its
        // snapshot is taken, then returned. The index counts children in hierarchy order.
        int index = 0;
        if (MechSnapshotControl.Instance != null)
        {
            foreach (Transform mech in mechRoot)
            {
                Vector3 originalPosition = mech.localPosition;
                mech.localPosition = new Vector3(10000, 0, 0);
                yield return null;

                yield return StartCoroutine(MechSnapshotControl.Instance.TakeSnapshot(index, mech));
                mech.localPosition = originalPosition;
                index++;
            }
        }

        UIController.Instance.MechReady();
        UIController.Instance.CallTutorialTrigger(true);
    }

    /// <summary>
    /// Tapping the menu that is already open closes it. Tapping another menu closes the current one
    /// and opens the new one.
    /// </summary>
    public void SelectMech(LobbyVehicleEditMenu editMenu)
    {
        if (currentEditMenu == editMenu)
        {
            editMenu.SwitchMenu(false);
            currentEditMenu = null;
            return;
        }

        if (currentEditMenu != null)
        {
            currentEditMenu.SwitchMenu(false);
        }
        currentEditMenu = editMenu;
        currentEditMenu.SwitchMenu(true);
    }


    #region Touch Event

    public void OnPointerDown(PointerEventData eventData)
    {
        // A new touch stops any running inertia so the camera follows the finger immediately.
        if (moveCoroutine != null)
            StopCoroutine(moveCoroutine);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (canDrag == false)
            return;

        // The camera moves opposite to the finger. For example, a 60-pixel drag to the right
        // lowers x by 2.
        movementX -= eventData.delta.x / offsetDrag;

        if (movementX < cameraMinimalX)
        {
            movementX = cameraMinimalX;
        }
        else if (movementX > cameraMaximalX)
        {
            movementX = cameraMaximalX;
        }

        cameraMovementAmount.Set(movementX, cameraTransform.position.y, cameraTransform.position.z);
        cameraTransform.position = cameraMovementAmount;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (canDrag == false)
            return;

        // The release speed is the last frame's delta converted to world units, e.g. a 30-pixel
        // delta gives 1.
        moveCoroutine = StartCoroutine(InertiaMove(eventData.delta.x / offsetDrag));
    }

    #endregion


    #region Battle Button
    public void CheckBattleBtn()
    {
        // The battle panel shows only while matchmaking is idle; in any other state it is hidden.
        if (DraraVan.MatchmakingControl.Instance.MatchStatus == DraraVan.MatchmakingStatus.Idle)
        {
            uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(strMainButtonBattle, uGUIPanelManager.PanelState.Show);
        }
        else
        {
            uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(strMainButtonBattle, uGUIPanelManager.PanelState.Hide, true, false);
        }
    }
    #endregion


    #region Event
    protected override void ScreenBackProcess()
    {
        // Back from the lobby asks whether to quit the application.
        UIController.Instance.ModalView.ShowModal("Leave Game?", () => Application.Quit(), null);
    }
    #endregion

    #region HelpTutorialTrigger

    /// <summary>
    /// Maps tutorial keywords to live buttons. The two vehicle keywords use the first select
    /// button. An unknown keyword, or a button that does not exist yet, logs a warning and returns
    /// null.
    /// </summary>
    public override Button HelpTutorialSearch(string keyword)
    {
        if (keyword == "EmptySlotBtn")
        {
            if (emptySlotBtn != null)
            {
                return emptySlotBtn.GetUnLockBtn();
            }
        }
        else if (keyword == "AddVehicleBtn")
        {
            if (emptySlotBtn != null)
            {
                return emptySlotBtn.GetSetupVehicleBtn();
            }
        }
        else if (keyword == "VehicleMenu")
        {
            if (selectBtns.Count > 0)
            {
                return selectBtns[0].GetMenuButton();
            }
        }
        else if (keyword == "EquipBtn")
        {
            if (selectBtns.Count > 0)
            {
                return selectBtns[0].GetEquipBtn();
            }
        }

        Debug.LogWarning("Invalid Keyword: " + keyword);

        return null;
    }
    #endregion

    public Transform GetBattleButton()
    {
        return battleButton.transform;
    }

    public void CheckUpgrade()
    {
        // While an upgrade runs, the first slot with DataId > 0 is shown and the method returns
        // early, so no recommend check starts.
        if (GameMain.Instance.Player.PlayerUpgrade.IsUpgrading(PlayerUpgrade.UpgradeType.All))
        {
            upgradeProgress.SetUpgrading(GameMain.Instance.Player.PlayerUpgrade.UpgradeSlotInfo.First(x => x.DataId > 0));
            LobbyTokenAnimControl.CheckLoginUpgrade = true;
            return;
        }
        else
        {
            // A pending level-up is shown once the UI is ready. In that branch the token-animation
            // flag is not set here.
            if (GameMain.Instance.Player.PlayerUpgrade.LevelUpData.PlayerPartId > 0)
            {
                StartCoroutine(DelayShowLevelUpModal(GameMain.Instance.Player.PlayerUpgrade.LevelUpData.PlayerPartId, GameMain.Instance.Player.PlayerUpgrade.LevelUpData.IsAttachment));
            }
            else
            {
                LobbyTokenAnimControl.CheckLoginUpgrade = true;
            }
        }

        if (checkRecommend != null)
        {
            StopCoroutine(checkRecommend);
        }
        // Restarts the recommendation check, replacing any run already in progress.
        checkRecommend = StartCoroutine(CheckRecommendUpgrade());
    }

    private IEnumerator CheckRecommendUpgrade()
    {
        // Waits for the player's recommend computation before reading its result.
        yield return GameMain.Instance.Player.CheckRecommendUpgradePart();

        if (GameMain.Instance.Player.RecommendUpgrade.DataId > 0)
        {
            upgradeProgress.SetRecommend(GameMain.Instance.Player.RecommendUpgrade);
        }
        else
        {
            // With no recommended part (DataId not above 0), the progress widget closes.
            upgradeProgress.Close();
        }

        checkRecommend = null;
    }

    /// <summary>
    /// Each frame the step shrinks by inertiaDecrement. Starting from a release speed of 1, the
    /// steps are 0.9, 0.81, 0.729 and so on, ending after about 43 frames and just under 9 units.
    /// Hitting a bound clamps the position and ends the motion after that frame.
    /// </summary>
    private IEnumerator InertiaMove(float deltaX)
    {
        float x = deltaX * inertiaDecrement;
        bool isBreak = false;

        while ((x > inertiaLimit || x < -inertiaLimit))
        {
            movementX -= x;

            if (movementX < cameraMinimalX)
            {
                movementX = cameraMinimalX;
                isBreak = true;
            }
            else if (movementX > cameraMaximalX)
            {
                movementX = cameraMaximalX;
                isBreak = true;
            }

            cameraMovementAmount.Set(movementX, cameraTransform.position.y, cameraTransform.position.z);
            cameraTransform.position = cameraMovementAmount;

            x *= inertiaDecrement;

            if (isBreak)
                break;

            yield return null;
        }

        moveCoroutine = null;
    }

    private void GoToCraft()
    {
        if (TutorialController.Instance != null)
        {
            // Lets the tutorial advance on the craft button before the screen changes.
            TutorialController.Instance.CallNext(craftButton.gameObject);
        }

        // Hides the lobby 3D root before the craft screen opens.
        UIController.Instance.Enable3DRoot(UIController.Mech3DRootEnum.None);
        UIController.Instance.OpenScreen(UIController.Instance.CraftView);
    }

    private void OpenShop()
    {
        UIController.Instance.ShopView.OpenShopView(ShopView.ShopType.Metal);
    }

    public Button GetUpgradeSpeedupBtn()
    {
        return upgradeProgress.GetSpeedupBtn();
    }

    private void SearchMatch()
    {
        MatchmakingUIControl.Instance.SearchMatch();

        // The first-combat analytics event fires once per device, guarded by the FirstCombat flag
        // in PlayerPrefs.
        if (PlayerPrefs.GetInt("FirstCombat", 0) <= 0)
        {
            GameAnalytics.NewDesignEvent("FirstCombat", 1f);
            PlayerPrefs.SetInt("FirstCombat", 1);
        }
    }

    private void MatchNotificationCallback(bool success)
    {
        if (!success)
            return;

        CheckCambatResultBtn();
    }

    private void PlayerTokenCB(bool success, int chestPrice)
    {
        if (!success)
        {
            TokenChest.gameObject.SetActive(false);
            return;
        }

        // Progress starts without the tokens just received, so the fly-in can add them visually.
        // For example, 50 tokens with 5 just received starts the chest at 45, and
        // LobbyTokenAnimControl later sets it to 50.
        int currentToken = GameMain.Instance.Player.Token - GameMain.Instance.LastReceivedToken;
        TokenChest.SetChestPrice(chestPrice);
        TokenChest.InitTokenProgress(currentToken);

        // The fly-in plays only when tokens were just received.
        if (GameMain.Instance.LastReceivedToken > 0)
            LobbyTokenAnimControl.ShowReceivedTokenAnim();
    }

    private void ReceiveCombatReward()
    {
        // Claims the most recent pending result. The button that triggers this is visible only
        // while combatResultIds is non-empty.
        string eventKey = GameMain.Instance.Player.combatResultIds[GameMain.Instance.Player.combatResultIds.Length - 1];
        GameSparksManager.Instance.EndBattleResult(eventKey, ReceiveCallBack);
    }

    private void ReceiveCallBack(bool success, bool isWaiting, CombatResult result, RewardData[] rewards, TokenInfo tokenInfo)
    {
        // On failure or while the server is still waiting, nothing is updated and the button state
        // is kept.
        if (!success || isWaiting)
        {
            return;
        }

        GameMain.Instance.Player.UpdatePlayerLevelState(result.PlayerInfo.Level, result.PlayerInfo.ExpCurrent, result.PlayerInfo.ExpNext);
        GameMain.Instance.Player.UpdatePlayerRankPoint(result.PlayerInfo.RankPoints);

        CheckCambatResultBtn();

        UIController.Instance.CombatResultModal.Init(rewards, result, tokenInfo);
    }

    private void CheckCambatResultBtn()
    {
        if (GameMain.Instance.Player.combatResultIds != null)
        {
            // Visible only when the array exists and has at least one entry.
            combatResultButton.gameObject.SetActive(GameMain.Instance.Player.combatResultIds.Length > 0);
        }
        else
        {
            combatResultButton.gameObject.SetActive(false);
        }
    }

    #region Create

    private void DestroyMechObjs()
    {
        if (mechRoot == null)
            return;

        // The count is read once. Unity's Destroy takes effect at the end of the frame, so
        // GetChild(i) indices stay valid during the loop.
        int childCount = mechRoot.childCount;

        if (childCount <= 0)
            return;

        for (int i = 0; i < childCount; i++)
        {
            Destroy(mechRoot.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Parents the model at x = unitX * index, e.g. index 2 gives local x -40. It then sets up
    /// attachments and recalculates enhancements before reading power, so the button shows current
    /// stats.
    /// </summary>
    private void CreateMech(GameObject Mech3DObj, int battleId, int index)
    {
        Mech3DObj.SetActive(true);
        Mech3DObj.transform.parent = mechRoot;
        Mech3DObj.transform.localScale = Vector3.one;
        Mech3DObj.transform.localRotation = Quaternion.identity;
        Mech3DObj.transform.localPosition = new Vector3(unitX * index, 0, 0);

        mech = GameMain.Instance.Player.Mechs[battleId];

        armsSetup = Mech3DObj.GetComponent<IxsaNia.MechArmsSetup>();
        UIController.Instance.SetupMechAttachment(mech, armsSetup);

        mech.CalculateVehicleEnhancements();

        // The displayed name comes from the data asset built for the vehicle id.
        var asset = new Util.VehicleDataAssetCreateRequest(mech.Vehicle.Id, false).CreatedAsset;
        vehicleName = asset.Name;
        int vehicleLv = mech.Vehicle.Level;

        int power = MechStatCalculator.Instance.GetMechPR(mech);

        CreateSelectButton(Mech3DObj, vehicleName, vehicleLv, power, battleId, index);
    }

    /// <summary>
    /// Reconfigures the button already at this index, or appends a new one. Only new buttons get
    /// the tutorial event component, and only while that tutorial is pending.
    /// </summary>
    private void CreateSelectButton(GameObject mech, string mechName, int level, int power, int battleId, int index)
    {
        if (canvasRect == null)
        {
            // Cached from the parent's RectTransform and shared with the placeholder button.
            canvasRect = transform.parent.GetComponent<RectTransform>();
        }

        if (index > (selectBtns.Count - 1))
        {
            GameObject obj = Instantiate(selectBtnPrefab);
            obj.transform.SetParent(selectBtnRoot);
            obj.transform.localScale = Vector3.one;

            if (GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.UpgradeVehicle))
            {
                TutorialSendEvent tutorial = obj.AddComponent<TutorialSendEvent>();
                tutorial.Init(TutorialChapter.UpgradeVehicle, "VehicleMenu");
            }

            SelectVehicleButton selectBtn = obj.GetComponent<SelectVehicleButton>();
            selectBtn.SetupButtonInfo(mech.transform, canvasRect, mechName, level, power, battleId, index);
            selectBtns.Add(selectBtn);
        }
        else
        {
            selectBtns[index].SetupButtonInfo(mech.transform, canvasRect, mechName, level, power, battleId, index);
        }
    }

    private void CreateSlot(int battleId, int index)
    {
        // An empty object marks the slot position, so camera bounds and snapshots treat it like a
        // mech.
        GameObject slotMech = new GameObject();
        slotMech.transform.parent = mechRoot;
        slotMech.transform.localScale = Vector3.one;
        slotMech.transform.localRotation = Quaternion.identity;
        slotMech.transform.localPosition = new Vector3(unitX * index, 0, 0);

        CreateEmptyBtn(slotMech.transform, battleId, index);
    }

    private void CreateEmptyBtn(Transform target, int battleId, int index)
    {
        if (canvasRect == null)
        {
            canvasRect = transform.parent.GetComponent<RectTransform>();
        }

        if (emptySlotBtn == null)
        {
            GameObject obj = Instantiate(slotBtnPrefab);
            obj.transform.SetParent(selectBtnRoot);
            obj.transform.localScale = Vector3.one;
            emptySlotBtn = obj.GetComponent<EmptySlotButton>();
        }

        // Id -1 sets the placeholder up to add a vehicle, and -2 offers the slot for purchase at
        // the player's price. Any other id leaves the button as last initialised.
        if (battleId == -1)
        {
            emptySlotBtn.InitSetupVehicle(target, canvasRect, index);
        }
        else if (battleId == -2)
        {
            emptySlotBtn.InitSellSlot(target, canvasRect, index, GameMain.Instance.Player.BattleSlotPrice);
        }
    }
    #endregion Create

    private void CheckCameraMinMaxPos(int count)
    {
        // Camera bounds are the midpoints between the first two and the last two objects. For
        // example, with children at 0, -20, -40 and -60, min is -50 and max is -10. With two
        // objects the camera is fixed at their midpoint.
        if (count < 2)
        {
            cameraMinimalX = (int)mechRoot.position.x;
            cameraMaximalX = cameraMinimalX;
            movementX = cameraMinimalX;
        }
        else if (count == 2)
        {
            cameraMinimalX = (int)((mechRoot.GetChild(0).position.x + mechRoot.GetChild(1).position.x) / 2);
            cameraMaximalX = cameraMinimalX;
            movementX = cameraMinimalX;
        }
        else
        {
            cameraMinimalX = (int)((mechRoot.GetChild(count - 2).position.x + mechRoot.GetChild(count - 1).position.x) / 2);
            cameraMaximalX = (int)((mechRoot.GetChild(0).position.x + mechRoot.GetChild(1).position.x) / 2);

            // Bounds use world x and are truncated toward zero, e.g. a midpoint of -10.5 becomes
            // -10. On widescreen the camera starts on the second child instead of the upper bound.
            if (UIController.Instance.IsWidescreen())
                movementX = (int)mechRoot.GetChild(1).position.x;
            else
                movementX = cameraMaximalX;
        }

        cameraMovementAmount.Set(movementX, cameraTransform.position.y, cameraTransform.position.z);
        cameraTransform.position = cameraMovementAmount;
    }

    private void UpgradeAttachmentEvent(int partId)
    {
        if (checkRecommend != null)
        {
            StopCoroutine(checkRecommend);
        }
        // An attachment upgrade restarts the recommendation and queues its level-up modal.
        checkRecommend = StartCoroutine(CheckRecommendUpgrade());

        StartCoroutine(DelayShowLevelUpModal(partId, true));
    }

    private void UpgradeVehicleEvent(int partId)
    {
        // Ids not among the player's mechs are ignored.
        if (!GameMain.Instance.Player.Mechs.ContainsKey(partId))
        {
            return;
        }

        if (checkRecommend != null)
        {
            StopCoroutine(checkRecommend);
        }
        checkRecommend = StartCoroutine(CheckRecommendUpgrade());

        StartCoroutine(DelayShowLevelUpModal(partId, false));

        mech = GameMain.Instance.Player.Mechs[partId];

        // Refreshes the matching select button's name, level and power; if no button matches, only
        // the modal and recommendation run.
        SelectVehicleButton findBtn = selectBtns.Where(x => x.vehiclePartId == partId).FirstOrDefault();

        if (findBtn == null)
            return;

        mech.CalculateVehicleEnhancements();
        findBtn.UpdateInfo(mech.Vehicle.Name, mech.Vehicle.Level, MechStatCalculator.Instance.GetMechPR(mech));
    }

    private IEnumerator DelayShowLevelUpModal(int partId, bool isAttachment)
    {
        // Polls each frame until the UI reports that everything is ready.
        while (UIController.Instance.CheckAllReady() == false)
        {
            yield return null;
        }

        UIController.Instance.LevelUpModalView.ShowModal(partId, isAttachment);
        // Clearing the level-up data stops CheckUpgrade from showing the same modal on the next
        // open.
        GameMain.Instance.Player.PlayerUpgrade.ClearLevelUpData();
    }
}
