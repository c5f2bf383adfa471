using uGUIPanelManager;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Top bar of the hangar scene: player name, level and experience, metal and gems, and the
/// left-top button, which is the player's profile in the lobby and Back on every other screen.
/// On the hangar screen it also shows the gun cap of the vehicle being edited.
/// </summary>
public class TopBarController : MonoBehaviour
{
    public enum TopBarType
    {
        Default,
        Hangar,
    }

    public GunCapControl GunCapControl;

    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text levelText;
    [SerializeField]
    private UIWidgets.Progressbar expProgressbar;
    [SerializeField]
    private Text metalText;
    [SerializeField]
    private Text gemsText;

    [SerializeField]
    private Button backButton;
    [SerializeField]
    private Button profileButton;
    [SerializeField]
    private Button leaderboardButton;
    [SerializeField]
    private Button settingsButton;

    /// <summary>
    /// The lobby's main panel. The screens reached from the lobby hide it, so going back shows it
    /// again.
    /// </summary>
    [SerializeField]
    private string strLobbyPanel = "LobbyPanel";

    private void Start()
    {
        backButton.onClick.AddListener(ClickBackButton);
        profileButton.onClick.AddListener(ClickProfile);
        leaderboardButton.onClick.AddListener(ClickLeaderboard);
        settingsButton.onClick.AddListener(ClickSettings);

        // Metal and gems are pushed by UIController on start, but nothing pushes the name and the
        // level until they change, so these two are read here once.
        if (GameMain.Instance == null)
            return;

        Player player = GameMain.Instance.Player;
        UpdateName(player.PlayerName);
        UpdateLevel(player.Level, player.CurrentExp, player.MaxExp);
    }

    /// <summary>
    /// The gun cap is shown only on the hangar screen; Default hides it.
    /// </summary>
    public void SetTopBarType(TopBarType type)
    {
        GunCapControl.gameObject.SetActive(type == TopBarType.Hangar);
    }

    /// <summary>
    /// True while the lobby is open: the left-top button is the player's profile. Otherwise it is
    /// Back.
    /// </summary>
    public void CheckLeftTopBtnState(bool isLobby)
    {
        profileButton.gameObject.SetActive(isLobby);
        backButton.gameObject.SetActive(!isLobby);
    }

    /// <summary>
    /// Every screen's Back leads to the lobby. The open panels except the top bar and the modals
    /// are hidden first, because the screens' Close does not hide their own panels; the lobby then
    /// shows its panels and its 3D root as it opens.
    /// </summary>
    public void ClickBackButton()
    {
        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.CallNext(backButton.gameObject);
        }

        HideScreenPanels();
        uGUIManager.instance.SetPanelStateInst(strLobbyPanel, PanelState.Show);
        UIController.Instance.Enable3DRoot(UIController.Mech3DRootEnum.None);
        UIController.Instance.OpenScreen(UIController.Instance.LobbyManager);
    }

    public void UpdateName(string name)
    {
        nameText.text = name;
    }

    public void UpdateMetal(int metal)
    {
        metalText.text = metal.ToString();
    }

    public void UpdateGems(int gems)
    {
        gemsText.text = gems.ToString();
    }

    public void UpdateLevel(int level, int currentExp, int maxExp)
    {
        levelText.text = level.ToString();
        expProgressbar.Max = maxExp;
        expProgressbar.Value = currentExp;
    }

    /// <summary>
    /// The profile hides every panel itself and, on its own Back, shows them again and reopens the
    /// lobby.
    /// </summary>
    private void ClickProfile()
    {
        UIController.Instance.OpenScreen(UIController.Instance.PlayerProfileView);
    }

    private void ClickLeaderboard()
    {
        HideScreenPanels();
        UIController.Instance.Enable3DRoot(UIController.Mech3DRootEnum.None);
        UIController.Instance.OpenScreen(UIController.Instance.LeaderboardView);
    }

    private void ClickSettings()
    {
        UIController.Instance.SettingsView.OpenSettings();
    }

    /// <summary>
    /// Hides the panels of the current screen. The top bar stays, and so do the modals, which close
    /// through their own buttons or the back key.
    /// </summary>
    private void HideScreenPanels()
    {
        string[] panelNames = UIController.Instance.CurrentEnableUINames(true);
        for (int i = 0; i < panelNames.Length; i++)
        {
            uGUIManagedPanel panel = uGUIManager.instance.FindPanelInst(panelNames[i]);
            if (panel != null && panel.GetComponent<ModalBackEvent>() != null)
                continue;

            uGUIManager.instance.SetPanelStateInst(panelNames[i], PanelState.Hide);
        }
    }
}
