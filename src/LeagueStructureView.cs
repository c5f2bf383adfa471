using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the league structure panel, one row per group of five leagues. Each row shows its group's
/// minimum rank points, and the player's own group and the groups below it are marked. The row
/// colors are pushed to the items once, on the first opening.
/// </summary>
public class LeagueStructureView : MonoBehaviour
{
    [SerializeField]
    private LeaderboardStructData leagueStructData;

    [SerializeField]
    private Color leaguePassRpColor = Color.white;
    [SerializeField]
    private Color currentLeagueTitleColor = Color.white;
    [SerializeField]
    private Button closeBtn;

    [SerializeField]
    private LeagueStructureItem[] items;

    private bool isFirstSetColor = false;

    // Start is called before the first frame update
    void Start()
    {
        closeBtn.onClick.AddListener(CloseLeagueStructureView);
    }

    public void OpenLeagueStructureView()
    {
        if (!isFirstSetColor)
        {
            for (int i = 0; i < items.Length; i++)
            {
                items[i].SetColorData(leaguePassRpColor, currentLeagueTitleColor);
            }

            isFirstSetColor = true;
        }

        // The player's tier is League divided by 5, rounded up, so league 7 is tier 2. Rows
        // compare against this value.
        var currentTier = (int)System.Math.Ceiling((double)GameMain.Instance.Player.League / (double)5);
        var league = 1;

        for (int i = 0; i < items.Length; i++)
        {
            // A league missing from the data passes -1, which makes the row show its placeholder
            // text instead of a point value.
            var rpMin = -1;
            if (leagueStructData.StructData.ContainsKey(league))
            {
                rpMin = leagueStructData.StructData[league].LowerRank;
            }

            items[i].Init(rpMin, currentTier);
            // Row i reads league 1 + 5i, the first league of its group.
            league += 5;
        }

        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name,
            uGUIPanelManager.PanelState.Show, true, false);
    }

    public void CloseLeagueStructureView()
    {
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name,
            uGUIPanelManager.PanelState.Hide, true, false);
    }
}
