/*
 * Declares the two leaderboard tabs and the row record that each leaderboard entry is shown from.
 */
using UnityEngine;

public enum LeaderboardType
{
    CurrentLeague, TopPlayer
}

public struct LeaderboardInfo
{
    public string UserId;
    public int Ranking;
    public string Name;
    public int RankPoint;

    public LeaderboardInfo(string id, int ranking, string name, int rp)
    {
        UserId = id;
        Ranking = ranking;
        Name = name;
        RankPoint = rp;
    }
}
