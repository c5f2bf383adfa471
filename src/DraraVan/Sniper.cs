/*
 * A Rifle whose spread, when an NPC fires it, is a random 0 to 2.9 degrees in 0.1 steps instead of
 * the attachment's Dispersion.
 */
using UnityEngine;

namespace DraraVan
{
    public class Sniper : Rifle
    {
        protected override Quaternion GetDispersion()
        {
            float dispersion = attachment.Spec.Dispersion;

            if(mechInfo.IsNPC)
            {
                dispersion = Random.Range(0, 30) * 0.1f;
            }

            return Quaternion.Euler(Random.onUnitSphere * dispersion) * muzzle.rotation;
        }
    }
}
