/*
 * Holds a reference to the entity's SpaceEntityStatus.
 */
using UnityEngine;

namespace DraraVan
{
    public class VehicleSetupInfo : MonoBehaviour
    {
        public SpaceEntityStatus Status;
    }
}
