/*
 * On enable, sets 30 fps when the PowerSaving pref is above zero (default 1), else 60.
 */
using UnityEngine;

namespace Util {
    public class FPSSetting : MonoBehaviour {
        //PowerSaving
        private void OnEnable() {
            Application.targetFrameRate = PlayerPrefs.GetInt("PowerSaving", 1) > 0 ? 30 : 60;
            QualitySettings.vSyncCount = 0;
        }
    }
}
