using UnityEngine;

namespace DraraVan
{
    /// <summary>
    /// Matchmaking progress in three steps: Idle, Searching and Matched.
    /// </summary>
    public enum MatchmakingStatus
    {
        Idle,
        Searching,
        Matched,
    }
}
