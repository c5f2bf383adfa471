using UnityEngine;

public static partial class HangarScene
{
    /// <summary>The profile, leaderboard, league table, news and settings.</summary>
    static void BuildSocial(Transform canvas)
    {
        Panels.Tagged<PlayerProfileView>(canvas, UIController.ProfileScreen.ScreenTag, "PlayerProfile");
        Panels.Tagged<LeaderboardView>(canvas, UIController.Leaderboard.ScreenTag, "Leaderboard");
        Panels.Tagged<LeagueStructureView>(canvas, UIController.LeagueStructure.ScreenTag, "LeagueStructure");
        Panels.Tagged<SettingsView>(canvas, UIController.Settings.ScreenTag, "Settings");
        Panels.Tagged<NewsView>(canvas, UIController.NewsViewScreen.ScreenTag, "NewsView");
    }
}
