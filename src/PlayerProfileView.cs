/*
 * Shows a player's profile, either the local player's or the one passed to Open, along with a 3D
 * row of their battle mechs that can be panned by dragging. Open fills the texts and the mechs
 * array. ReadyShowProfile turns on the preview scene, records the panels that were shown and then
 * hides them. SetupMechs runs after the panel enters its first state and spawns one vehicle and
 * one screen tag per mech. Dragging and the inertia that follows move the camera along x, within
 * limits that SetupMechs sets. ClickBack undoes all of this and reopens the lobby or the
 * leaderboard.
 */
using System.Collections;
using System.Collections.Generic;
using UIWidgets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using uGUIPanelManager;

public class PlayerProfileView : ScreenBase, IPointerDownHandler, IDragHandler, IEndDragHandler
{
    [SerializeField]
    private LeaderboardStructData leagueStructData;

    [SerializeField]
    private ChangeNameView changeNameView;

    [SerializeField]
    private Text levelText;

    [SerializeField]
    private Text nameText;

    [SerializeField]
    private Text idText;

    [SerializeField]
    private Text clanText;
    [SerializeField]
    private Text winAmountText;
    [SerializeField]
    private Text maxKillText;
    [SerializeField]
    private Text maxDamageText;
    [SerializeField]
    private Text maxStreakText;
    [SerializeField]
    private Text rankPointText;

    [SerializeField]
    private Text leagueNameText;
    [SerializeField]
    private Text averageDamageText;

    [SerializeField]
    private UIWidgets.Progressbar expProgressbar;
    [SerializeField]
    private Image rankIcon;
    [SerializeField]
    private Button changeNameBtn;
    [SerializeField]
    private Button addFriendBtn;
    [SerializeField]
    private Button backBtn;

    [SerializeField]
    private GameObject vehicleTagPrefab;
    [SerializeField]
    private Transform vehicleTagRoot;

    uGUIManagedPanel uguiPanel;
    private Transform vehicleRoot;
    private Transform cameraTransform;
    private Transform previewTransform;
    private Mech.Data.PlayerMech[] mechs;
    private GameObject vehicle;
    /// <summary>
    /// enableRoot and enablePanelNames hold what was active before this screen opened, so that
    /// ClickBack can restore it.
    /// </summary>
    private UIController.Mech3DRootEnum enableRoot;
    private Vector3 cameraMovementAmount;
    private Vector3 originCameraPos;

    private RectTransform canvasRect;

    private Coroutine moveCoroutine;
    /// <summary>
    /// Each inertia frame multiplies the glide step by 0.9 and stops once its size is 0.01 or less.
    /// offsetDrag turns pointer pixels into world units, so 30 px moves the camera 1 unit.
    /// </summary>
    private float inertiaDecrement = 0.9f;
    private float offsetDrag = 30;
    private float inertiaLimit = 0.01f;
    string[] enablePanelNames;
    string strPanelName;
    /// <summary>
    /// Camera world x, carried between drag and inertia frames and kept between cameraMinimalX and
    /// cameraMaximalX.
    /// </summary>
    private float movementX;
    private int cameraMinimalX;
    private int cameraMaximalX;
    /// <summary>
    /// Decides where ClickBack returns: the lobby for the local player, the leaderboard otherwise.
    /// </summary>
    private bool isSelf;
    private bool canDrag;

    void Start()
    {
        changeNameBtn.onClick.AddListener(ClickChangeName);
        addFriendBtn.onClick.AddListener(AddFriend);
        backBtn.onClick.AddListener(ClickBack);

        changeNameView.OnChangedName += OnChangedName;

        uguiPanel = gameObject.GetComponent<uGUIManagedPanel>();
        // SetupMechs runs after the panel enters state 0, so the mechs array set in Open is read
        // only once the panel is shown.
        uguiPanel.stateTransform[0].callAfterEnterState.AddListener(SetupMechs);
    }

    public override void Open(params object[] objs)
    {
        // No argument opens the local player's own profile; otherwise the first argument must be a
        // PlayerInfoData.
        if (objs == null || objs.Length == 0)
        {
            Init();
            return;
        }
        Init((PlayerInfoData)objs[0]);
    }

    private void Init()
    {
        // The local player's profile shows the experience bar and the rename button; add friend
        // stays hidden in both profile kinds.
        isSelf = true;
        // show profile player background
        ReadyShowProfile();
        // show profile active
        expProgressbar.gameObject.SetActive(true);
        changeNameBtn.gameObject.SetActive(true);
        addFriendBtn.gameObject.SetActive(false);

        nameText.text = GameMain.Instance.Player.PlayerName;
        levelText.text = GameMain.Instance.Player.Level.ToString();
        idText.text = GameMain.Instance.Player.PlayerId.ToString();
        clanText.text = GameMain.Instance.Player.AllianceName;

        winAmountText.text = GameMain.Instance.Player.Wins.ToString();
        maxKillText.text = GameMain.Instance.Player.MaxKills.ToString();
        maxDamageText.text = GameMain.Instance.Player.MaxDamage.ToString();
        maxStreakText.text = GameMain.Instance.Player.MaxStreak.ToString();
        rankPointText.text = GameMain.Instance.Player.RankPoint.ToString();
        averageDamageText.text = GameMain.Instance.Player.Avg_Damage.ToString();
        expProgressbar.TextType = ProgressbarTextTypes.Range;
        expProgressbar.Max = GameMain.Instance.Player.MaxExp;
        expProgressbar.Value = GameMain.Instance.Player.CurrentExp;
        // The local player's League indexes the league table directly, whereas the other overload
        // falls back to league 1 when none is given.
        LeagueData data = leagueStructData.StructData[GameMain.Instance.Player.League];
        leagueNameText.text = data.LeagueName;
        rankIcon.sprite = UIController.Instance.GetLeagueIcon(GameMain.Instance.Player.League);

        mechs = GameMain.Instance.Player.GetBattleMechs();
    }

    private void Init(PlayerInfoData data)
    {
        isSelf = false;
        // show profile player background
        ReadyShowProfile();
        // hide profile empty
        expProgressbar.gameObject.SetActive(false);
        changeNameBtn.gameObject.SetActive(false);
        addFriendBtn.gameObject.SetActive(false);

        nameText.text = data.DisplayName;
        levelText.text = data.Level.ToString();
        idText.text = data.PlayerId.ToString();
        clanText.text = data.AllianceName;
        winAmountText.text = data.Wins.ToString();
        maxKillText.text = data.MaxKills.ToString();
        maxDamageText.text = data.MaxDamage.ToString();
        maxStreakText.text = data.MaxStreak.ToString();
        rankPointText.text = data.RankPoint.ToString();
        // A missing average damage shows "0", and a missing league falls back to 1 for both the
        // icon and the league name.
        averageDamageText.text = (!data.Avg_Damage.HasValue)? "0" : data.Avg_Damage.ToString();
        var rankID = data.League.HasValue ? data.League.Value : 1;
        rankIcon.sprite = UIController.Instance.GetLeagueIcon(rankID);

        LeagueData leagueData = leagueStructData.StructData[rankID];
        leagueNameText.text = leagueData.LeagueName;

        mechs = data.Mechs;
    }

    /// <summary>
    /// The back action closes the rename dialog first if it is open, and only otherwise acts like
    /// the back button.
    /// </summary>
    protected override void ScreenBackProcess()
    {
        if (changeNameView.gameObject.activeInHierarchy)
            changeNameView.ClickCancel();
        else
            backBtn.onClick.Invoke();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        // Touching the view stops any inertia glide still running, so a new drag starts from where
        // the camera is.
        if (moveCoroutine != null)
            StopCoroutine(moveCoroutine);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!canDrag)
            return;

        // Dragging right moves the camera toward negative x. A 60 px delta lowers movementX by 2,
        // the result is clamped to the pan limits, and only the camera's x changes.
        movementX = movementX - eventData.delta.x / offsetDrag;
        if (movementX < cameraMinimalX)
        {
            movementX = cameraMinimalX;
        }
        else if (movementX > cameraMaximalX) {
            movementX = cameraMaximalX;
        }
        cameraMovementAmount.Set(movementX, cameraTransform.position.y, cameraTransform.position.z);
        cameraTransform.position = cameraMovementAmount;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!canDrag)
            return;

        // The glide starts from the last frame's delta, so a quick release keeps more speed than a
        // slow one.
        moveCoroutine = StartCoroutine(InertiaMove(eventData.delta.x / offsetDrag));
    }

    /// <summary>
    /// Each frame moves the camera by the step and then shrinks the step by 0.9. For example,
    /// deltaX 1 gives steps of 0.9, 0.81 and so on, ending after 43 frames with about 8.9 units
    /// moved. Reaching a pan limit clamps the position and ends the glide at once.
    /// </summary>
    private IEnumerator InertiaMove(float deltaX)
    {
        float x = deltaX * inertiaDecrement;
        bool isBreak = false;
        while (x > inertiaLimit || x < -inertiaLimit)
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
        // Cleared when the glide ends, so moveCoroutine is non-null only while one is running.
        moveCoroutine = null;
    }

    private void ReadyShowProfile()
    {
        // The panel name, the tagged preview root and its VehicleRoot and Camera children are
        // looked up on the first open and reused afterwards.
        if (string.IsNullOrEmpty(strPanelName))
            strPanelName = gameObject.name;

        if (previewTransform == null)
            previewTransform = GameObject.FindWithTag("ProfileMechPreview").transform;
        if (previewTransform != null)
            previewTransform.gameObject.SetActive(true);

        if (vehicleRoot == null)
            vehicleRoot = previewTransform.Find("VehicleRoot");

        if (cameraTransform == null)
            cameraTransform = previewTransform.Find("Camera");

        // The camera's home position is recorded with x forced to 0, and ClickBack puts the camera
        // back there.
        if (originCameraPos == Vector3.zero)
            originCameraPos = new Vector3(0, cameraTransform.localPosition.y, cameraTransform.localPosition.z);

        // Disable current Main Menu UI
        enableRoot = UIController.Instance.CurrentEnableRoot();
        // Records the panels that are currently shown before hiding them all, then shows only this
        // panel by its GameObject name.
        enablePanelNames = UIController.Instance.CurrentEnableUINames(false);
        UIController.Instance.Enable3DRoot(UIController.Mech3DRootEnum.None);
        uGUIManager.instance.HideAllPanels("", -1);
        uGUIManager.instance.ShowPanelInst(strPanelName, true, true);
    }

    public void SetupMechs()
    {
        // Setup Vehicle Model
        int mechLength = mechs.Length;
        // With no mechs, it returns before the camera, the vehicle root or the drag flag are
        // touched.
        if (mechLength <= 0)
            return;

        // set camera
        cameraMovementAmount = cameraTransform.position;
        // Panning starts from wherever the camera currently is.
        movementX = cameraTransform.position.x;

        // set vehicle root
        float vehicle_root_x_start = -10;
        float vehicle_x_distance = -19;
        // The row shifts by -10 for each extra mech, up to three mechs: 1 mech gives 0, 2 give
        // -10, 3 or more give -20. Panning is enabled only with more than three mechs.
        float vehicle_x_offset = vehicle_root_x_start * (Mathf.Min(3, mechLength) - 1);
        vehicleRoot.localPosition = new Vector3(vehicle_x_offset, vehicleRoot.localPosition.y, vehicleRoot.localPosition.z);

        // drag setup
        canDrag = mechLength > 3 ? true : false;

        for (int i = 0; i < mechLength; ++i)
        {
            // Each vehicle is a copy of the pooled model, placed under vehicleRoot at local x =
            // -19 * i; the third mech, for example, sits at -38.
            vehicle = Instantiate(DraraVan.VehiclePool.Instance.Pool[mechs[i].Vehicle.Model]);
            vehicle.SetActive(true);
            vehicle.transform.parent = vehicleRoot;
            vehicle.transform.localScale = Vector3.one;
            vehicle.transform.localRotation = Quaternion.identity;
            vehicle.transform.localPosition = new Vector3(vehicle_x_distance * i, 0f);

            UIController.Instance.SetupMechAttachment(mechs[i], vehicle.GetComponent<IxsaNia.MechArmsSetup>());

            // The pan limits are the last and first vehicles' world x, truncated to int, as the row
            // runs to negative x. With a single mech cameraMinimalX is not set here, but dragging is
            // off then.
            if (i == 0)
            {
                cameraMaximalX = (int)vehicle.transform.position.x;
            }
            else if (i == mechLength - 1)
            {
                cameraMinimalX = (int)vehicle.transform.position.x;
            }
            // Create Vehicle Name
            // Mech vehicle data
            var vehicleData = new Util.VehicleDataAssetCreateRequest(mechs[i].Vehicle.Id, false).CreatedAsset;
            // power
            Mech.Data.PlayerMechExtensions.CalculateVehicleEnhancements(mechs[i]);
            var vehiclePower = MechStatCalculator.Instance.GetMechPR(mechs[i]);
            CreateVehicleTag(vehicle.transform, vehicleData.Name, mechs[i].Vehicle.Level, vehiclePower);  
        }
    }

    void CreateVehicleTag(Transform vehicle, string name, int level, int power)
    {
        // The canvas is this view's grandparent RectTransform, found for the first tag and reused
        // for later ones.
        if(canvasRect == null)
            canvasRect = transform.parent.parent.GetComponent<RectTransform>();

        GameObject tagObj = Instantiate(vehicleTagPrefab);
        tagObj.transform.SetParent(vehicleTagRoot);
        tagObj.transform.localScale = Vector3.one;

        PlayerProfileVehicleTag tag = tagObj.GetComponent<PlayerProfileVehicleTag>();
        // Each tag receives the vehicle transform, the canvas and the preview camera it is
        // positioned against.
        tag.Init(vehicle, canvasRect, name, level, power);
        tag.SpecifyCamera(cameraTransform);
    }

    void ClickChangeName()
    {
        changeNameView.Init();
    }

    void OnChangedName(string newName)
    {
        nameText.text = newName;
    }

    void AddFriend()
    {
        Debug.Log("AddFriend");
    }

    /// <summary>
    /// Undoes ReadyShowProfile and SetupMechs. It hides the preview and destroys the spawned
    /// vehicles and tags; Destroy takes effect at frame end, so child indices stay valid in the
    /// loops. It then resets the camera, turns dragging off and shows the recorded panels again.
    /// </summary>
    void ClickBack()
    {
        if (previewTransform != null)
            previewTransform.gameObject.SetActive(false);

        int childCount = vehicleRoot.childCount;
        for (int i = 0; i < childCount; ++i)
        {
            Destroy(vehicleRoot.GetChild(i).gameObject);
        }

        childCount = vehicleTagRoot.childCount;
        for (int i = 0; i < childCount; ++i)
        {
            Destroy(vehicleTagRoot.GetChild(i).gameObject);
        }

        cameraTransform.localPosition = originCameraPos;
        canDrag = false;

        uGUIManager.instance.HidePanelInst(strPanelName, true, true);
        for (int i = 0; i < enablePanelNames.Length; ++i)
        {
            uGUIManager.instance.ShowPanelInst(enablePanelNames[i], true, false);
        }

        // The own profile returns to the lobby and any other profile to the leaderboard, and the
        // 3D root recorded on open is re-enabled.
        if (isSelf)
            UIController.Instance.OpenScreen(UIController.Instance.LobbyManager);
        else
            UIController.Instance.OpenScreen(UIController.Instance.LeaderboardView);
        // Active back the ui 3d root
        UIController.Instance.Enable3DRoot(enableRoot);
    }
}
