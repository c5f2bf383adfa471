using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One tier row in the league structure; league is that tier's first league number and
/// currentLeagueArea is the player's tier.
/// </summary>
public class LeagueStructureItem : MonoBehaviour
{
    [SerializeField]
    private Text title;
    [SerializeField]
    private Text rankPoint;

    [SerializeField]
    private GameObject passBgObj;
    [SerializeField]
    private GameObject currentBgObj;

    [SerializeField]
    private int league;

    private Color passRpColor;
    private Color currentTitleColor;

    private string strRpFormat = "{0}+";
    private string strDefault = "---";

    public void SetColorData(Color passRp, Color current)
    {
        passRpColor = passRp;
        currentTitleColor = current;
    }

    public void Init(int rp, int currentLeagueArea)
    {
        // A negative rp means the tier has no data and shows "---".
        if (rp >= 0)
        {
            rankPoint.text = string.Format(strRpFormat, rp.ToString());
        }
        else
        {
            rankPoint.text = strDefault;
        }

        // Tiers below the player's get the passed background, their own tier the current one. Each
        // tier groups 5 leagues, so a row starting at league 6 is tier 2.
        var tier = (int)System.Math.Ceiling((double)league / (double)5);
        passBgObj.SetActive(tier < currentLeagueArea);
        currentBgObj.SetActive(tier == currentLeagueArea);
        title.color = (tier == currentLeagueArea) ? currentTitleColor : Color.white;
        rankPoint.color = (tier < currentLeagueArea) ? Color.white : passRpColor;
    }
}
