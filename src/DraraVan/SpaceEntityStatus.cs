/*
 * Status for a whole space entity that owns itself; capture zones detect occupants by this
 * component.
 */
using UnityEngine;

namespace DraraVan
{
    public class SpaceEntityStatus : Status
    {
        [HideInInspector]
        public MechShield Shield;

        private void Awake()
        {
            // Status default owner;
            Owner = gameObject;
        }
    }
}
