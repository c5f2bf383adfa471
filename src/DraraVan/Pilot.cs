/*
 * Data for one pilot: id, team setup, Photon owner, vehicle index and AI flag.
 */
using UnityEngine;

namespace DraraVan
{
    public class Pilot
    {
        public string PilotId;
        public TeamSetup TeamSetup;
        public PhotonPlayer Owner;
        public int OperatingVehicleIndex;
        public bool IsAI;
    }
}
