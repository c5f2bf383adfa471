namespace DraraVan
{
    /// <summary>
    /// Where a pilot stands in the match: its team (0 or 1) and its spawn point within that team.
    /// </summary>
    public class TeamSetup
    {
        public int Team;
        public int SpawnPointIndex;

        public TeamSetup(int team, int spawnPointIndex)
        {
            Team = team;
            SpawnPointIndex = spawnPointIndex;
        }
    }
}
