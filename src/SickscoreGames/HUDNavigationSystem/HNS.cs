/*
 * Name, publisher and version as consts, which are copied into callers at compile time.
 */
namespace SickscoreGames.HUDNavigationSystem
{
    public static class HNS
    {
        public const string Name = "HUD Navigation System";
        public const string PublisherName = "Sickscore Games";
        public const string Version = "v1.0.3";
    }

}
