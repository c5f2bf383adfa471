/*
 * Lists the three camera modes: Normal, Switching and Sniper.
 */
using UnityEngine;

namespace DraraVan
{
    public enum CameraMode
    {
        Normal,
        Switching,
        Sniper
    }
}
