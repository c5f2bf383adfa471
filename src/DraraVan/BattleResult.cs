namespace DraraVan
{
    /// <summary>
    /// The match summary sent with "MatchSumUp": each team's remaining score and its mechs not yet
    /// destroyed.
    /// </summary>
    public class BattleResult
    {
        public string MatchId;
        public int Team0Score;
        public int Team1Score;
        public int Team0Mechs;
        public int Team1Mechs;
    }
}
