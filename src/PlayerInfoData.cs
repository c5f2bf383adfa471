using Mech.Data;

/// <summary>
/// A player's account and record as read from the server, for the local player at login
/// (Player.SetupPlayerInfo) or for another player's profile. A value the server did not send stays
/// null, and each reader picks its own default.
/// </summary>
public class PlayerInfoData
{
    public string DisplayName;
    public string UserId;
    public int? PlayerId;
    public string AllianceName;
    public int? Level;
    public int? MaxExp;
    public int? CurrentExp;
    public int? RankPoint;
    public int? Wins;
    public int? MaxStreak;
    public int? MaxDamage;
    public int? MaxKills;
    public int? Avg_Damage;
    public int? League;
    public int? RewardLeague;
    public int? RewardLevel;
    public PlayerMech[] Mechs;
}
