/*
 * One player's per-match totals: kills, kill streak, damage and captures, plus the player's id.
 */
namespace DraraVan
{
    public struct PlayerRecordGSData
    {
        public string playerId;

        public int kill;

        public int kill_streak;

        public int damage;

        public int capture;
    }
}
