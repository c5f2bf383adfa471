using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the league-up modal for a new league, with its icon, name and rank point range. Only on
/// the first showing does it ask the server for the league-up reward. The reward shows "--" until
/// that reply fills in the icon and amount. Closing hides the panel and sets a flag on the lobby's
/// league animation controller.
/// </summary>
public class PlayerLeagueUpModalView : ModalBackEvent
{
    [SerializeField]
    private LeaderboardStructData leagueStructData;

    [SerializeField]
    private Image leagueIcon;
    [SerializeField]
    private Image rewardIcon;
    [SerializeField]
    private Text rewardAmount;
    [SerializeField]
    private Text leagueName;
    [SerializeField]
    private Text leagueRange;
    [SerializeField]
    private Button finishBtn;

    private string strAmountDefault = "--";
    private string strAmountFormat = "+ {0}";
    private string leagueFormat = "{0} - {1}";

    void Start()
    {
        finishBtn.onClick.AddListener(Close);
    }

    public void ShowLeagueUp(int newLeague, bool firstTime)
    {
        leagueIcon.sprite = UIController.Instance.GetLeagueIcon(newLeague);

        LeagueData data = leagueStructData.StructData[newLeague];
        leagueName.text = data.LeagueName;

        // The range is shown as lower and upper rank points, e.g. "1200 - 1499".
        leagueRange.text = string.Format(leagueFormat, data.LowerRank.ToString(), data.UpperRank.ToString());

        // Resets any amount left over from an earlier showing; it is replaced only if the reward
        // reply succeeds.
        rewardAmount.text = strAmountDefault;

        if (firstTime)
        {
            GameSparksManager.Instance.ReceiveLeagueUpReward(LeagueUpReward);
        }

        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name,
            uGUIPanelManager.PanelState.Show, true, false);
    }

    public override void BackEvent()
    {
        // Back goes through the finish button's listener, so it also sets the lobby flag in Close.
        finishBtn.onClick.Invoke();
    }

    private void LeagueUpReward(bool success, RewardData[] rewards)
    {
        if (!success)
        {
            return;
        }

        // Only the first reward is shown, and its icon is looked up as a currency.
        if (rewards != null && rewards.Length > 0)
        {
            rewardIcon.sprite = UIController.Instance.GetCurrencyIcon(rewards[0].Id);
            rewardAmount.text = string.Format(strAmountFormat, rewards[0].Amount.ToString());
        }
    }

    private void Close()
    {
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name,
            uGUIPanelManager.PanelState.Hide, true, false);
        // The flag is set on every close, whether or not a reward was requested.
        UIController.Instance.LobbyManager.LobbyTokenAnimControl.CheckLoginLeague = true;
    }
}
