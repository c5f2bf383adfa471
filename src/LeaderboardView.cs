using UnityEngine;
using UnityEngine.UI;
using UIWidgets;

/// <summary>
/// Runs the leaderboard screen. Opening it shows the panel and fills the league progress bar from
/// the player's league and rank points. The ranking list is requested only once the panel has
/// finished entering its shown state, starting on the current-league tab. Tab buttons re-request
/// the list for the other type. The server callback fills the top info bar, then loads rows into
/// the recycling scroll list, starting near the player's own entry. Back first closes the league
/// structure panel if it is open.
/// </summary>
public class LeaderboardView : ScreenBase
{
    [SerializeField]
    private LeaderboardStructData leagueStructData;
    [SerializeField]
    private Color darkTextColor = Color.white;
    [SerializeField]
    private Color lightTextColor = Color.white;
    [SerializeField]
    private LoopScrollRect loopVerticalScrollRect;
    [SerializeField]
    private GameObject emptyWarning;
    [SerializeField]
    private GameObject leagueProgress;
    [SerializeField]
    private GameObject currentRank;
    [SerializeField]
    private GameObject currentLeagueOn;
    [SerializeField]
    private GameObject topLeagueOn;
    [SerializeField]
    private Button currentLeagueBtn;
    [SerializeField]
    private Button topLeagueBtn;
    [SerializeField]
    private Button leagueStructBtn;
    [SerializeField]
    private Text currentLeagueBtnText;
    [SerializeField]
    private Text topLeagueBtnText;
    [SerializeField]
    private Image currentLeagueIcon;
    [SerializeField]
    private Text currentLeagueName;
    [SerializeField]
    private Text nextLeagueRemain;
    [SerializeField]
    private Text currentRankText;
    [SerializeField]
    private Progressbar rpProgress;
    [SerializeField]
    private Image nextLeagueIcon;
    [SerializeField]
    private Image rewardIcon;
    [SerializeField]
    private Text districtText;
    [SerializeField]
    private Text nextLeagueName;
    [SerializeField]
    private Text rewardAmountText;

    private string currentRankForamt = "MY POSITION: {0}";
    private string strGoToBattle = "YOU NEED TO GO TO BATTLE FIRST";

    private LeaderboardType currentType;
    /// <summary>
    /// Looked up in Start when not already assigned; its first state transform supplies the
    /// enter-state event.
    /// </summary>
    private uGUIPanelManager.uGUIManagedPanel panelManager;

    private string structureName;

    // Start is called before the first frame update
    void Start()
    {
        if (panelManager == null)
        {
            panelManager = GetComponent<uGUIPanelManager.uGUIManagedPanel>();
        }

        // Listening after the enter transition means the list is requested only once the panel is
        // fully shown.
        panelManager.stateTransform[0].callAfterEnterState.AddListener(PanelEnterStateCB);

        currentLeagueBtn.onClick.AddListener(ClickCurrentLeague);
        topLeagueBtn.onClick.AddListener(ClickTopLeague);
        leagueStructBtn.onClick.AddListener(ClickLeagueStruct);
    }

    private void OnEnable()
    {
        // The list stays hidden on each enable until SetupList has data, so old rows are not shown
        // while the request is pending.
        loopVerticalScrollRect.gameObject.SetActive(false);
    }

    public override void Open(params object[] objs)
    {
        OpenLeaderboard();
    }

    private void OpenLeaderboard()
    {
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name,
            uGUIPanelManager.PanelState.Show, true, false);
        // League progress comes from locally held player data; only the ranking list needs a
        // server round trip.
        SetLeagueInfo();
    }

    private void PanelEnterStateCB()
    {
        SetLeaderboardList(LeaderboardType.CurrentLeague);
    }

    private void SetLeaderboardList(LeaderboardType type)
    {
        currentType = type;
        CheckTagState();
        // The list is requested for the player's league code; SetupList receives the rows plus
        // optional district and rank.
        GameSparksManager.Instance.GetLeaderboardList(type, GameMain.Instance.Player.LeagueCode, SetupList);
    }

    private void SetupList(LeaderboardInfo[] infos, int? district, int? rank)
    {
        // The top bar is updated even when the list comes back empty.
        SetTopInfoBar(district, rank);

        if (infos == null || infos.Length == 0)
        {
            emptyWarning.SetActive(true);
            loopVerticalScrollRect.gameObject.SetActive(false);
            return;
        }

        emptyWarning.SetActive(false);
        loopVerticalScrollRect.gameObject.SetActive(true);
        var startIndex = 0;

        // startIndex stays 0 when the player is not in the list.
        for (int i = 0; i < infos.Length; i++)
        {
            if (infos[i].UserId == GameMain.Instance.Player.UserId)
            {
                startIndex = i;
                break;
            }
        }

        // The start index is clamped between 0 and infos.Length - 8. With 30 rows and the player
        // at index 20, the limit is 22 and the list starts at 20. At index 25 it starts at 22, and
        // at index 5 it starts at 0.
        var centerMinIndex = 7;
        var centerMaxIndex = infos.Length - 8;
        if (startIndex <= centerMinIndex)
        {
            startIndex = 0;
        }
        else if (startIndex > centerMaxIndex)
        {
            startIndex = centerMaxIndex;
        }

        // Entries are boxed into objects for the scroll rect; each visible cell unboxes its own
        // entry in ScrollCellContent.
        loopVerticalScrollRect.objectsToFill = System.Array.ConvertAll(infos, x => (object)x);
        loopVerticalScrollRect.totalCount = infos.Length;
        loopVerticalScrollRect.RefillCells(startIndex);
    }

    private void SetTopInfoBar(int? district, int? rank)
    {
        // The current-league tab shows the progress block; the top-player tab shows the rank text
        // instead.
        leagueProgress.SetActive(currentType == LeaderboardType.CurrentLeague);
        currentRank.SetActive(currentType == LeaderboardType.TopPlayer);

        if (currentType == LeaderboardType.TopPlayer)
        {
            if (rank != null)
            {
                // A null rank shows the go-to-battle prompt rather than a position.
                currentRankText.text = string.Format(currentRankForamt, rank.Value.ToString());
            }
            else
            {
                currentRankText.text = strGoToBattle;
            }
        }

        // The district row's parent is hidden entirely when no district is given.
        districtText.transform.parent.gameObject.SetActive(district != null);
        if (district != null)
        {
            districtText.text = district.Value.ToString();
        }
    }

    private void SetLeagueInfo()
    {
        var currentLeague = GameMain.Instance.Player.League;
        var currentRankPoint = GameMain.Instance.Player.RankPoint;

        var currentData = leagueStructData.StructData[currentLeague];
        currentLeagueName.text = currentData.LeagueName;
        currentLeagueIcon.sprite = UIController.Instance.GetLeagueIcon(currentLeague);

        // With no next league in the data, the bar runs to the current league's upper bound and
        // the next-league and reward widgets are hidden.
        if (!leagueStructData.StructData.ContainsKey(currentLeague + 1))
        {
            rpProgress.TextType = ProgressbarTextTypes.Range;
            rpProgress.Max = currentData.UpperRank;
            rpProgress.Value = currentRankPoint;

            nextLeagueRemain.transform.parent.gameObject.SetActive(false);

            nextLeagueIcon.gameObject.SetActive(false);
            rewardIcon.gameObject.SetActive(false);

            return;
        }

        var nextData = leagueStructData.StructData[currentLeague + 1];
        // The next league's lower bound is the target. With a bound of 1200 and 950 points, the
        // label shows 250 and the bar shows 950 out of 1200.
        var remain = nextData.LowerRank;

        nextLeagueRemain.transform.parent.gameObject.SetActive(true);
        nextLeagueRemain.text = (remain - currentRankPoint).ToString();

        rpProgress.TextType = ProgressbarTextTypes.Range;
        rpProgress.Max = remain;
        rpProgress.Value = currentRankPoint;

        SetNextLeagueInfo(nextData, (currentLeague + 1));
    }

    private void SetNextLeagueInfo(LeagueData nextData, int nextLeague)
    {
        nextLeagueIcon.gameObject.SetActive(true);
        rewardIcon.gameObject.SetActive(true);

        nextLeagueIcon.sprite = UIController.Instance.GetLeagueIcon(nextLeague);
        nextLeagueName.text = nextData.LeagueName;
        // Only the first reward of the next league is shown.
        rewardAmountText.text = nextData.Rewards[0].Amount.ToString();
    }

    private void ClickCurrentLeague()
    {
        // Tapping the active tab does nothing. currentType starts as CurrentLeague, the enum's
        // first value.
        if (currentType == LeaderboardType.CurrentLeague)
        {
            return;
        }

        SetLeaderboardList(LeaderboardType.CurrentLeague);
    }

    private void ClickTopLeague()
    {
        if (currentType == LeaderboardType.TopPlayer)
        {
            return;
        }

        SetLeaderboardList(LeaderboardType.TopPlayer);
    }

    private void ClickLeagueStruct()
    {
        UIController.Instance.LeagueStructureView.OpenLeagueStructureView();
    }

    private void CheckTagState()
    {
        var isTopPalyer = (currentType == LeaderboardType.TopPlayer);

        currentLeagueOn.SetActive(!isTopPalyer);
        topLeagueOn.SetActive(isTopPalyer);

        // The active tab's label uses lightTextColor and the inactive one darkTextColor.
        currentLeagueBtnText.color = isTopPalyer ? darkTextColor : lightTextColor;
        topLeagueBtnText.color = (isTopPalyer) ? lightTextColor : darkTextColor;
    }

    protected override void ScreenBackProcess()
    {
        // The structure view's object name is looked up once and cached for the panel search
        // below.
        if (string.IsNullOrEmpty(structureName))
        {
            structureName = UIController.Instance.LeagueStructureView.gameObject.name;
        }

        if (uGUIPanelManager.uGUIManager.instance.FindPanelInst(structureName).panelState
            == uGUIPanelManager.PanelState.Show)
        {
            // While the structure panel is shown, back only closes it and the leaderboard stays
            // open.
            UIController.Instance.LeagueStructureView.CloseLeagueStructureView();
            return;
        }

        UIController.Instance.TopBarController.ClickBackButton();
    }
}
