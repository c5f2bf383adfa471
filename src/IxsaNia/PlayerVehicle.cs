/*
 * Serializable record pairing a vehicle's data id with a JSON payload.
 */
using UnityEngine;

namespace IxsaNia
{
    [System.Serializable]
    public class PlayerVehicle
    {
        public int DataId;
        public string JsonData;
    }
}
