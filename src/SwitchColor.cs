/*
 * Recolors a set of Images by index: SwitchOn applies switchOnColors and SwitchOff applies
 * switchOffColors. Targets with no matching color entry fall back to white or gray. Nothing
 * happens when targets is null or empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwitchColor : MonoBehaviour {
    [SerializeField]
    private Image[] targets;
    [SerializeField]
    private Color[] switchOnColors;
    [SerializeField]
    private Color[] switchOffColors;

    public void SwitchOn() {
        if (!CheckTargets()) {
            return;
        }

        // Example: 3 targets and 2 on-colors give targets 0 and 1 their listed colors and target 2
        // white.
        for (int i = 0; i < targets.Length; i++) {
            if (i >= switchOnColors.Length) {
                targets[i].color = Color.white;
            } else {
                targets[i].color = switchOnColors[i];
            }
        }
    }

    public void SwitchOff() {
        if (!CheckTargets()) {
            return;
        }

        for (int i = 0; i < targets.Length; i++) {
            if (i >= switchOffColors.Length) {
                targets[i].color = Color.gray;
            } else {
                targets[i].color = switchOffColors[i];
            }
        }
    }

    public void Switch(bool isOn) {
        if (isOn) {
            SwitchOn();
        } else {
            SwitchOff();
        }
    }

    private bool CheckTargets() {
        if (targets == null || targets.Length == 0) {
            return false;
        }

        return true;
    }
}
