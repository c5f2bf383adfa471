/*
 * Shows one leaderboard row, with rank, name and rank points, from a LeaderboardInfo handed in by
 * the scrolling list. It highlights the player's own row and otherwise offers a button that
 * requests that player's info by user id.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardItem : LoopItemBase
{
    [SerializeField]
    private Text rankingText;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text rankPointText;
    [SerializeField]
    private GameObject selfFrame;
    [SerializeField]
    private Button infoBtn;

    private string userId;

    private void Start()
    {
        infoBtn.onClick.AddListener(ClickInfo);
    }

    public override void ScrollCellContent(object objectsToFill)
    {
        // Unboxes the list's object; any value that is not a LeaderboardInfo makes this cast
        // throw.
        LeaderboardInfo info = (LeaderboardInfo)objectsToFill;
        Init(info);
    }

    private void Init(LeaderboardInfo info)
    {
        userId = info.UserId;
        rankingText.text = info.Ranking.ToString();
        nameText.text = info.Name;
        rankPointText.text = info.RankPoint.ToString();

        // On the player's own row the highlight frame shows and the info button hides; every other
        // row shows the button instead.
        var self = userId.Equals(GameMain.Instance.Player.UserId);
        selfFrame.SetActive(self);
        infoBtn.gameObject.SetActive(!self);
    }

    private void ClickInfo()
    {
        // Uses the user id saved in Init, so it always refers to the row's latest content.
        GameSparksManager.Instance.GetOtherPlayerInfo(userId);
    }
}
