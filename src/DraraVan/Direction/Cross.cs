/*
 * Four movement directions: forward, backward, left and right.
 */
using UnityEngine;

namespace DraraVan.Direction
{
    public enum Cross
    {
        Forward,
        Backward,
        Left,
        Right
    }
}
