/*
 * Selects the kind of navigation element and whether the radar or the player rotates.
 */
using UnityEngine;

namespace SickscoreGames.HUDNavigationSystem
{
#region HNS NAVIGATION ELEMENT TYPE

[System.Serializable]
public enum NavigationElementType
{
    Radar,
    CompassBar,
    Indicator
}

[System.Serializable]
public enum RadarTypes
{
    RotateRadar,
    RotatePlayer
}
#endregion
}
