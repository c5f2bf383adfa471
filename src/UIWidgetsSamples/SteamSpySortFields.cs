namespace UIWidgetsSamples
{
    /// <summary>
    /// Sort fields.
    /// </summary>
    public enum SteamSpySortFields
    {
        // Name
        Name,

        // Score Rank
        ScoreRank,

        // Owners
        Owners,

        // Players
        Players,

        // Players2Weeks
        PlayersIn2Week,

        // Time
        Time,
    }
}
