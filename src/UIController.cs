/*
 * Acts as the scene-wide hub for the out-of-combat UI. Awake publishes the static Instance and
 * finds each screen and modal component by scene tag. Start waits for GameMain's data, then finds
 * the hangar and lobby 3D preview roots and opens the lobby. Screen changes go through OpenScreen,
 * which keeps one current screen that also receives Escape presses from Update. Three readiness
 * callbacks from other components decide when the splash overlay is hidden. The class also returns
 * atlas sprites with fallback icons, reports open panels, toggles the 3D preview roots and
 * instantiates a mech's attachments onto its arm setup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using uGUIPanelManager;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;
using Mech.Data;
using Mech;

public class UIController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; other components reach the UI through it, so it is
    /// null before Awake and after destruction.
    /// </summary>
    public static UIController Instance;
    [HideInInspector]
    public int VehicleId; //currently selected vehicle
    public AudioControl AudioControl;

    #region Static Structures
    /// <summary>
    /// Names which mech preview root is active; None means both are hidden.
    /// </summary>
    public enum Mech3DRootEnum
    {
        None = 0,
        Lobby = 1,
        Hangar = 2,
    }
    /// <summary>
    /// The nested structs only group constant tags and child names for locating scene objects; each
    /// tag must match one assigned in the scene, or the lookups in Awake and SetupModals find
    /// nothing.
    /// </summary>
    public struct LobbyScreen
    {
        public const string ScreenTag = "LobbyScreen";
        public const string PreviewTag = "LobbyMechPreview";
        public const string MechRootPath = "MechRoot";
        public const string CameraPath = "MainCamera";
        public const string BgPath = "hangar_BG";
    }
    public struct HangarScreenTag
    {
        public const string ScreenTag = "HangarScreen";
    }
    public struct Leaderboard
    {
        public const string ScreenTag = "Leaderboard";
    }
    public struct LeagueStructure
    {
        public const string ScreenTag = "LeagueStructure";
    }
    public struct HangarUIPath
    {
        public const string PreviewCamera = "3DViewCamera";
    }
    public struct CraftScreen
    {
        public const string ScreenTag = "CraftScreen";
        public const string PreviewTag = "CraftAttachmentPreview";
        public const string MechRootPath = "AttachmentRoot";
        public const string CameraPath = "Camera";
    }
    public struct Modal
    {
        public const string FadeOutModalTag = "FadeOutModal";
        public const string ModalTag = "Modal";
        public const string LevelUpModal = "LevelUpModal";
        public const string PlayerLevelUpModal = "PlayerLevelUpModal";
        public const string CombatResultModal = "CombatResultModal";
        public const string PlayerLeagueUpModal = "PlayerLeagueUpModal";
    }
    public struct ProfileScreen
    {
        public const string ScreenTag = "PlayerProfileScreen";
        public const string PreviewTag = "ProfileMechPreview";
        public const string MechRootPath = "VehicleRoot";
        public const string CameraPath = "Camera";
    }
    public struct VehicleStorageScreen
    {
        public const string ScreenTag = "VehicleStorage";
        public const string PreviewTag = "VehicleStoragePreview";
        public const string MechRootPath = "MechRoot";
    }
    public struct ItemAcquired
    {
        public const string ScreenTag = "ItemAcquired";
    }
    public struct ItemUpgradeModalScreen
    {
        public const string ScreenTag = "ItemUpgradeModal";
    }
    public struct NewsViewScreen
    {
        public const string ScreenTag = "NewsView";
    }
    public struct ShopViewScreen
    {
        public const string ScreenTag = "ShopScreen";
    }
    public struct TopBar
    {
        public const string BarTag = "TopBar";
    }
    public struct Settings
    {
        public const string ScreenTag = "Settings";
    }
    #endregion

    #region UI
    /// <summary>
    /// Assigned once in Awake or SetupModals and read by other components through Instance.
    /// </summary>
    public HangarScreen HangarScreen { get; private set; }
    public PlayerProfileView PlayerProfileView { get; private set; }
    public LobbyManager LobbyManager { get; private set; }
    public TopBarController TopBarController { get; private set; }
    public CraftingView CraftView { get; private set; }
    public VehicleStorage VehicleStorage { get; private set; }
    public FadeOutModal FadeOutModal { get; private set; }
    public ModalView ModalView { get; private set; }
    public LevelUpModalView LevelUpModalView { get; private set; }
    public PlayerLevelUpModalView PlayerLevelUpModalView { get; private set; }
    public PlayerLeagueUpModalView PlayerLeagueUpModalView { get; private set; }
    public CombatResultModal CombatResultModal { get; private set; }
    public LeaderboardView LeaderboardView { get; private set; }
    public SettingsView SettingsView { get; private set; }
    public LeagueStructureView LeagueStructureView { get; private set; }
    public ItemAcquiredView ItemAcquiredView { get; private set; }
    public ShopView ShopView { get; private set; }
    public NewsView NewsView { get; private set; }
    public ItemUpgradeModal ItemUpgradeModal { get; private set; }
    #endregion

    #region Assets
    /// <summary>
    /// Atlases assigned in the Inspector; each sprite getter below builds a sprite name from a
    /// prefix or suffix and looks it up in one of them.
    /// </summary>
    [SerializeField] SpriteAtlas weaponAtlas = null;
    [SerializeField] SpriteAtlas gridStyleAtlas = null;
    [SerializeField] SpriteAtlas propertyAtlas = null;
    [SerializeField] SpriteAtlas materialsAtlas = null;
    [SerializeField] SpriteAtlas currencyAtlas = null;
    [SerializeField] SpriteAtlas vehicleStorageAtlas = null;
    [SerializeField] SpriteAtlas LeagueAtlas = null;
    [SerializeField] GameObject splashScene = null;

    /// <summary>
    /// Name parts joined with ids by the sprite getters, e.g. Icon_ plus 1x1Rifle gives
    /// Icon_1x1Rifle.
    /// </summary>
    readonly string strPartIconTitle = "Icon_";
    readonly string strOrthoIconTitle = "Ortho_";
    readonly string strSketchTitle = "Sketch_";
    readonly string strProperty = "_icon";
    readonly string strMat = "Mat_";
    readonly string strVehicleTitle = "Vehicle_";
    readonly string strLeagueTitle = "League";
    readonly string strCurrency = "currency_";
    /// <summary>
    /// Shared slot that every sprite getter overwrites before returning it.
    /// </summary>
    Sprite sprite;
    #endregion

    #region 3DView
    /// <summary>
    /// Found in Start once data is ready; null until then, which Enable3DRoot tolerates.
    /// </summary>
    Transform hangar3DRoot;
    Transform lobby3DRoot;
    #endregion

    #region Preload
    /// <summary>
    /// Set by CraftReady, MechReady and ShopListReady in any order; the splash closes only once all
    /// three are true.
    /// </summary>
    bool craftDataReady;
    bool mechCreateReady;
    bool shopListReady;
    #endregion

    /// <summary>
    /// Reused by CurrentEnableUINames, which clears it on each call.
    /// </summary>
    List<string> currentEnableUIList;

    #region Modal
    /// <summary>
    /// Modals in back-press priority order once SetupModals has sorted them.
    /// </summary>
    List<ModalBackEvent> modalList;
    #endregion

    /// <summary>
    /// The one open screen; OpenScreen replaces it and Update forwards Escape to it.
    /// </summary>
    ScreenBase currentScreen;
    #region Tutorial
    TutorialTrigger tutorialTrigger;
    #endregion

    private void Awake()
    {
        // The splash covers the UI until CheckAllReady hides it.
        splashScene.SetActive(true);
        Input.multiTouchEnabled = false;
        Instance = this;
        // Creates the shared stat calculator only if nothing else has created one yet.
        if (MechStatCalculator.Instance == null)
            MechStatCalculator.Instance = new MechStatCalculator();
        tutorialTrigger = GetComponent<TutorialTrigger>();
        // FindWithTag only finds active objects, so each tagged root must be active at Awake;
        // passing true to GetComponentInChildren also searches inactive children.
        PlayerProfileView = GameObject.FindWithTag(ProfileScreen.ScreenTag).GetComponentInChildren<PlayerProfileView>(true);
        HangarScreen = GameObject.FindGameObjectWithTag(HangarScreenTag.ScreenTag).GetComponent<HangarScreen>();
        LobbyManager = GameObject.FindGameObjectWithTag(LobbyScreen.ScreenTag).GetComponentInChildren<LobbyManager>(true);
        TopBarController = GameObject.FindGameObjectWithTag(TopBar.BarTag).GetComponentInChildren<TopBarController>(true);
        VehicleStorage = GameObject.FindGameObjectWithTag(VehicleStorageScreen.ScreenTag).GetComponentInChildren<VehicleStorage>(true);
        CraftView = GameObject.FindGameObjectWithTag(CraftScreen.ScreenTag).GetComponent<CraftingView>();
        FadeOutModal = GameObject.FindGameObjectWithTag(Modal.FadeOutModalTag).GetComponent<FadeOutModal>();
        LeaderboardView = GameObject.FindGameObjectWithTag(Leaderboard.ScreenTag).GetComponentInChildren<LeaderboardView>(true);
        LeagueStructureView = GameObject.FindGameObjectWithTag(LeagueStructure.ScreenTag).GetComponentInChildren<LeagueStructureView>(true);
        SetupModals();
    }

    private void SetupModals()
    {
        modalList = new List<ModalBackEvent>();
        ModalView = GameObject.FindGameObjectWithTag(Modal.ModalTag).GetComponentInChildren<ModalView>(true);
        modalList.Add(ModalView);
        LevelUpModalView = GameObject.FindGameObjectWithTag(Modal.LevelUpModal).GetComponentInChildren<LevelUpModalView>(true);
        modalList.Add(LevelUpModalView);
        PlayerLevelUpModalView = GameObject.FindGameObjectWithTag(Modal.PlayerLevelUpModal).GetComponentInChildren<PlayerLevelUpModalView>(true);
        modalList.Add(PlayerLevelUpModalView);
        CombatResultModal = GameObject.FindGameObjectWithTag(Modal.CombatResultModal).GetComponentInChildren<CombatResultModal>(true);
        modalList.Add(CombatResultModal);
        PlayerLeagueUpModalView = GameObject.FindGameObjectWithTag(Modal.PlayerLeagueUpModal).GetComponentInChildren<PlayerLeagueUpModalView>(true);
        modalList.Add(PlayerLeagueUpModalView);
        SettingsView = GameObject.FindGameObjectWithTag(Settings.ScreenTag).GetComponentInChildren<SettingsView>(true);
        modalList.Add(SettingsView);
        ItemAcquiredView = GameObject.FindGameObjectWithTag(ItemAcquired.ScreenTag).GetComponentInChildren<ItemAcquiredView>(true);
        modalList.Add(ItemAcquiredView);
        ShopView = GameObject.FindGameObjectWithTag(ShopViewScreen.ScreenTag).GetComponentInChildren<ShopView>(true);
        modalList.Add(ShopView);
        NewsView = GameObject.FindGameObjectWithTag(NewsViewScreen.ScreenTag).GetComponentInChildren<NewsView>(true);
        modalList.Add(NewsView);
        ItemUpgradeModal = GameObject.FindGameObjectWithTag(ItemUpgradeModalScreen.ScreenTag).GetComponentInChildren<ItemUpgradeModal>(true);
        modalList.Add(ItemUpgradeModal);
        // Sorts by the parent's sibling index, highest first: x goes ahead of y, returning -1,
        // when its parent sits later. With parents at indices 3 and 5, the index-5 modal comes
        // first. That is the one uGUI draws on top, so CheckModalBackEvent reaches the topmost
        // visible modal first.
        modalList.Sort(delegate (ModalBackEvent x, ModalBackEvent y)
        {
            if (x.transform.parent.GetSiblingIndex() <= y.transform.parent.GetSiblingIndex())
                return x.transform.parent.GetSiblingIndex() >= y.transform.parent.GetSiblingIndex() ? 0 : 1;
            else
                return -1;
        });
    }

    private void OnDestroy()
    {
        // Restores the global multitouch setting that Awake turned off.
        Input.multiTouchEnabled = true;
        Instance = null;
    }

    IEnumerator Start()
    {
        uGUIManager.instance.SearchPaneles();
        GameMain.Instance.Player.SavePlayerGems(GameMain.Instance.Player.Gems);
        GameMain.Instance.Player.SavePlayerMetal(GameMain.Instance.Player.Metal);

        // Hangar music starts only when the music volume is above zero.
        if (GameMain.Instance.IxsaNiaSettings.MusicVolume > 0)
        {
            AudioControl.EnableHangarBGM(true);
        }

        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        // Nothing below runs until GameMain reports its data ready, checked at the end of each
        // frame.
        while (!GameMain.Instance.IsDataReady)
        {
            yield return wait;
        }

        Transform tempRoot = null;
        // The MechRoot child under each tagged preview object becomes the root that Enable3DRoot
        // and CurrentEnableRoot use.
        if (hangar3DRoot == null)
        {
            tempRoot = GameObject.FindWithTag("HangarMechPreview").transform;
            hangar3DRoot = tempRoot.Find("MechRoot");
        }

        if (lobby3DRoot == null)
        {
            tempRoot = GameObject.FindWithTag("LobbyMechPreview").transform;
            lobby3DRoot = tempRoot.Find("MechRoot");
        }

        // The lobby is the first screen; with no current screen yet, nothing is closed first.
        OpenScreen(LobbyManager);
    }

    private void Update()
    {
        // Escape is ignored while no screen is open or while any managed panel is still moving.
        if (Input.GetKeyDown(KeyCode.Escape) && currentScreen != null && !uGUIManager.instance.atleastonepanelismoving)
        {
            currentScreen.BackEventProcess();
        }
    }

    #region Open Screen
    /// <summary>
    /// Closes the previous screen before opening the new one, so only one ScreenBase is current;
    /// passing the current screen closes and reopens it. objs go unchanged to Open.
    /// </summary>
    public void OpenScreen(ScreenBase screen, params object[] objs)
    {
        if (currentScreen != null)
        {
            currentScreen.Close();
        }
        currentScreen = screen;
        currentScreen.Open(objs);
    }

    public GameObject GetCurrentScreenObj()
    {
        if (currentScreen != null)
            return currentScreen.gameObject;
        return null;
    }
    #endregion

    #region Tutorial
    /// <summary>
    /// The tutorial helpers do nothing when no TutorialTrigger is on this object, and
    /// GetTutorialStep then returns -1.
    /// </summary>
    public void CallTutorialTrigger(bool isLobby = false)
    {
        if (tutorialTrigger == null)
            return;
        tutorialTrigger.CheckTutorial(isLobby);
    }
    public void CheckShowEquipAnim()
    {
        if (tutorialTrigger == null)
            return;
        tutorialTrigger.CheckShowEquipTutorialAnim();
    }
    public int GetTutorialStep(TutorialChapter chapter, string content)
    {
        if (tutorialTrigger == null)
            return -1;
        return tutorialTrigger.GetStep(chapter, content);
    }
    #endregion

    #region Loading Check
    public void CraftReady()
    {
        craftDataReady = true;
        CheckAllReady();
    }
    public void MechReady()
    {
        mechCreateReady = true;
        CheckAllReady();
    }
    public void ShopListReady()
    {
        shopListReady = true;
        CheckAllReady();
    }
    /// <summary>
    /// Runs after each flag is set. Once all three are true it shows news if GameMain asked for it,
    /// then clears that request so news shows once, and hides the splash. Returns whether
    /// everything was ready.
    /// </summary>
    public bool CheckAllReady()
    {
        if (craftDataReady && mechCreateReady && shopListReady)
        {
            if (GameMain.Instance.IsShowNews)
                NewsView.ShowNewsView();
            GameMain.Instance.IsShowNews = false;
            splashScene.SetActive(false);
            return true;
        }
        return false;
    }
    #endregion

    #region Sprite Object
    /// <summary>
    /// Each getter builds the sprite name, here Icon_ plus the icon name. On a miss it logs a
    /// warning and falls back to a fixed default sprite from the atlas.
    /// </summary>
    public Sprite GetEquipmentSprite(string iconName)
    {
        sprite = weaponAtlas.GetSprite(strPartIconTitle + iconName);
        if (sprite == null)
        {
            Debug.LogWarning("Invalid Icon Name: " + iconName);
            sprite = weaponAtlas.GetSprite(strPartIconTitle + "1x1Rifle");
        }
        return sprite;
    }
    public Sprite GetOrthoSprite(string orthoName)
    {
        sprite = weaponAtlas.GetSprite(strOrthoIconTitle + orthoName);
        if (sprite == null)
        {
            Debug.LogWarning("Invalid Ortho Name: " + orthoName);
            sprite = weaponAtlas.GetSprite(strOrthoIconTitle + "1x1Rifle");
        }
        return sprite;
    }
    public Sprite GetGridStyleSprite(string gridStyle)
    {
        sprite = gridStyleAtlas.GetSprite(gridStyle);
        if (sprite == null)
        {
            Debug.LogWarning("Invalid Grid Style: " + gridStyle);
            sprite = gridStyleAtlas.GetSprite("GridStyle_111");
        }
        return sprite;
    }
    public Sprite GetSketchSprite(string sketchName)
    {
        sprite = weaponAtlas.GetSprite(strSketchTitle + sketchName);
        if (sprite == null)
        {
            Debug.LogWarning("Invalid Sketch Name: " + sketchName);
            sprite = weaponAtlas.GetSprite(strSketchTitle + "1x1Rifle");
        }
        return sprite;
    }
    public Sprite GetAttachmentPropertyIcon(string propertyName)
    {
        sprite = propertyAtlas.GetSprite(propertyName + strProperty);
        if (sprite == null)
        {
            Debug.LogWarning("Invalid Property Name: " + propertyName);
            sprite = propertyAtlas.GetSprite("ammo_icon");
        }
        return sprite;
    }
    public Sprite GetMaterialsIcon(string itemId)
    {
        sprite = materialsAtlas.GetSprite(strMat + itemId);
        if (sprite == null)
        {
            Debug.LogWarning("Invalid Item Id: " + itemId);
            sprite = propertyAtlas.GetSprite("Mat_40001");
        }
        return sprite;
    }
    /// <summary>
    /// Unlike the other getters this has no fallback or warning, so the atlas result is returned as
    /// is.
    /// </summary>
    public Sprite GetCurrencyIcon(int currencyId)
    {
        sprite =  currencyAtlas.GetSprite(strCurrency + currencyId);
        return sprite;
    }
    public Sprite GetStorageIcon(int vehicleId)
    {
        sprite = vehicleStorageAtlas.GetSprite(strVehicleTitle + vehicleId);
        if (sprite == null)
        {
            Debug.LogWarning("Invalid Vehicle Id: " + vehicleId);
            sprite = vehicleStorageAtlas.GetSprite("Vehicle_" + 1);
        }
        return sprite;
    }
    public Sprite GetLeagueIcon(int league)
    {
        // Five leagues share each icon: league 7 gives ceiling(1.4) = 2, so League2, and leagues 1
        // to 5 give League1. League 0 gives League0, which falls back to League1 if the atlas
        // lacks it.
        int icon_id = (int) Math.Ceiling(league / 5d);
        sprite = LeagueAtlas.GetSprite(strLeagueTitle + icon_id);
        if (sprite == null)
        {
            Debug.LogWarning("Invalid League: " + icon_id);
            sprite = LeagueAtlas.GetSprite("League" + 1);
        }
        return sprite;
    }
    #endregion

    /// <summary>
    /// Returns the names of panels that are shown or toggling in, in managedPanels order, as a
    /// fresh array copied from the reused list. With exceptTopBar the top bar is left out by
    /// GameObject name, so any other panel with the same name is left out too.
    /// </summary>
    public string[] CurrentEnableUINames(bool exceptTopBar = false)
    {
        if (currentEnableUIList == null)
            currentEnableUIList = new List<string>();
        else
            currentEnableUIList.Clear();
        uGUIManagedPanel[] openedPanelsOrOpening = uGUIManager.instance.managedPanels.Where(x => x.panelState == PanelState.Show || x.panelState == PanelState.ToggleIn).ToArray();
        for (int i = 0; i < openedPanelsOrOpening.Length; i++)
        {
            if (!exceptTopBar || openedPanelsOrOpening[i].gameObject.name != TopBarController.gameObject.name)
                currentEnableUIList.Add(openedPanelsOrOpening[i].gameObject.name);
        }
        return currentEnableUIList.ToArray();
    }

    /// <summary>
    /// Checks the hangar root first, so it reports Hangar if both roots are active; both roots must
    /// already have been found in Start.
    /// </summary>
    public Mech3DRootEnum CurrentEnableRoot()
    {
        if (hangar3DRoot.gameObject.activeInHierarchy)
            return Mech3DRootEnum.Hangar;
        else if (lobby3DRoot.gameObject.activeInHierarchy)
            return Mech3DRootEnum.Lobby;
        else return Mech3DRootEnum.None;
    }

    /// <summary>
    /// Activates at most one root, and None hides both; before Start has found the roots the call
    /// does nothing.
    /// </summary>
    public void Enable3DRoot(Mech3DRootEnum root)
    {
        if (hangar3DRoot == null || lobby3DRoot == null)
            return;
        hangar3DRoot.gameObject.SetActive(root == Mech3DRootEnum.Hangar);
        lobby3DRoot.gameObject.SetActive(root == Mech3DRootEnum.Lobby);
    }

    /// <summary>
    /// For each side and each attachment on it, instantiates a copy of the pooled prefab keyed by
    /// the attachment's Model and activates it. It removes the copy's hitpoint HUD, then passes its
    /// transform and grid position to the arms setup.
    /// </summary>
    public void SetupMechAttachment(PlayerMech mech, IxsaNia.MechArmsSetup armsSetup)
    {
        foreach (KeyValuePair<EquipSide, List<EquippableAttachment>> equipped in mech.EquippedAttachments)
        {
            for (int j = 0, itemCount = equipped.Value.Count; j < itemCount; j++)
            {
                GameObject atObj = Instantiate(DraraVan.AttachmentPool.Instance.Pool[equipped.Value[j].Model]);
                atObj.SetActive(true);
                atObj.GetComponent<DraraVan.AttachmentHitpointHUD>().RemoveHUD();
                switch (equipped.Key)
                {
                    // A combined Front and Back value matches this case and attaches nothing.
                    case EquipSide.Front | EquipSide.Back:
                        break;
                    case EquipSide.Front:
                        armsSetup.AttachToFront(atObj.transform, equipped.Value[j].EquippedGrid);
                        break;
                    case EquipSide.Back:
                        armsSetup.AttachToBack(atObj.transform, equipped.Value[j].EquippedGrid);
                        break;
                    case EquipSide.Left:
                        // Only the left side also receives the length of the first dimension of
                        // the vehicle's left equippable grid.
                        armsSetup.AttachToLeft(atObj.transform, equipped.Value[j].EquippedGrid, mech.Vehicle.EquippableGrids[EquipSide.Left].GetLength(0));
                        break;
                    case EquipSide.Right:
                        armsSetup.AttachToRight(atObj.transform, equipped.Value[j].EquippedGrid);
                        break;
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Aspect ratios of 1.34 or more count as wide: 1920x1080 gives 1.78 and true, 1024x768 gives
    /// 1.33 and false.
    /// </summary>
    public bool IsWidescreen()
    {
        return (float)Screen.width / (float)Screen.height >= 1.34f;
    }

    /// <summary>
    /// Walks the modals in sorted order and calls BackEvent on the first whose panel is shown, then
    /// returns true; returns false when none is shown.
    /// </summary>
    public bool CheckModalBackEvent()
    {
        for (int i = 0; i < modalList.Count; i++)
        {
            if (uGUIManager.instance.FindPanelInst(modalList[i].gameObject.name).panelState == PanelState.Show)
            {
                modalList[i].BackEvent();
                return true;
            }
        }
        return false;
    }
}
