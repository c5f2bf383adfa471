/*
 * Creates a copy of vehicle data. For example, vehicleId 3 loads vehicles/vehicle_3, or reads
 * vehicle_3 from VehicleDataCache, which LoadDataToCache must have filled.
 */
using Mech.Data;
using UnityEngine;

namespace Util {
    public class VehicleDataAssetCreateRequest : ExoAssetCreateRequest<MechVehicle> {
        public VehicleDataAssetCreateRequest (int vehicleId, bool isLoadFromBundle = true) {
            string bundleName = "vehicle_" + vehicleId;

            //For build inspector controll
            if (isLoadFromBundle) {
                ExoAssetControl.Instance.StartCoroutine (CreateAssetAsync (bundleName, "vehicles"));
                return;
            }
            CreatedAsset = GameObject.Instantiate (ExoAssetControl.Instance.VehicleDataCache[bundleName]);
        }
    }
}
