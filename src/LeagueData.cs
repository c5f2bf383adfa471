using System;

/// <summary>
/// One league of LeaderboardStructData: its name, the rank point range it covers and the rewards
/// for reaching it.
/// </summary>
[Serializable]
public class LeagueData
{
    public string LeagueName;
    public int LowerRank;
    public int UpperRank;
    public RewardData[] Rewards;
}
