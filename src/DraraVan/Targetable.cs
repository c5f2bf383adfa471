/*
 * Team tag and targeting switch; the anti-targeting skills clear IsActive.
 */
using UnityEngine;

namespace DraraVan
{
    public class Targetable : MonoBehaviour
    {
        public bool IsActive = true;
        public int Team = -1;
    }
}
