/// <summary>
/// The outcome of one finished battle as GameSparksManager.EndBattleResult reads it from the
/// server: victory, the player's experience and league after the battle, the state before a
/// level-up, and both teams' stat rows.
/// </summary>
public class CombatResult
{
    public bool IsVictory { get; set; }
    public bool IsLevelUp { get; set; }
    public CombatResultPlayerInfo PlayerInfo { get; set; }
    /// <summary>
    /// Set only when IsLevelUp is true; null otherwise.
    /// </summary>
    public CombatResultOldState OldLevelState { get; set; }
    public PlayerStat[] AlliancePlayerStats { get; set; }
    public PlayerStat[] EnemyPlayerStats { get; set; }

    /// <summary>
    /// The server's error JSON and error code, kept when the result could not be read.
    /// </summary>
    public string ErrorJson { get; private set; }
    public string Error { get; private set; }

    public CombatResult()
    {
    }

    /// <summary>
    /// A failed result: no stats, only the server's error.
    /// </summary>
    public CombatResult(string errorJson, string error)
    {
        ErrorJson = errorJson;
        Error = error;
    }
}

/// <summary>
/// The player's experience, level, rank points and league after the battle.
/// </summary>
public class CombatResultPlayerInfo
{
    public int ExpCurrent { get; private set; }
    public int ExpNext { get; private set; }
    public int Level { get; private set; }
    public int RankPoints { get; private set; }
    public int League { get; private set; }

    public CombatResultPlayerInfo(int expCurrent, int expNext, int level, int rankPoints, int league)
    {
        ExpCurrent = expCurrent;
        ExpNext = expNext;
        Level = level;
        RankPoints = rankPoints;
        League = league;
    }
}

/// <summary>
/// The experience and level before a level-up, so the result modal can fill the old level's bar
/// first.
/// </summary>
public class CombatResultOldState
{
    public int OldExpCurrent { get; private set; }
    public int OldExpNext { get; private set; }
    public int Oldlevel { get; private set; }

    public CombatResultOldState(int oldExpCurrent, int oldExpNext, int oldLevel)
    {
        OldExpCurrent = oldExpCurrent;
        OldExpNext = oldExpNext;
        Oldlevel = oldLevel;
    }
}

/// <summary>
/// One player's row of the battle result. Fields, so rows of an array can be filled in place.
/// </summary>
public struct PlayerStat
{
    public string Name;
    public int PlayerId;
    public int Kill;
    public int Damage;
    public int Beacon;
    public int Bonus;
}
