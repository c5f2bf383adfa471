/*
 * Creates a copy of skill settings, lower-casing skillName first so that Dash and dash resolve to
 * the same skill/dash bundle and the same SkillDataCache key.
 */
using Mech.Data;
using UnityEngine;

namespace Util {
    public class VehicleSkillAssetCreateRequest : ExoAssetCreateRequest<VehicleSkillSettins> {
        public VehicleSkillAssetCreateRequest (string skillName, bool isLoadFromBundle = true) {
            var bundleName = skillName.ToLower();

            //For build inspector controll
            if (isLoadFromBundle) {
                ExoAssetControl.Instance.StartCoroutine (CreateAssetAsync (bundleName, "skill"));
                return;
            }
            CreatedAsset = GameObject.Instantiate (ExoAssetControl.Instance.SkillDataCache[bundleName]);
        }
    }
}
