/*
 * Shows a vehicle's current stats and a rolling text log in on-screen debug panels, reached
 * through a static Instance that Awake sets and OnDestroy clears. LogVehicleStates rewrites the
 * whole stats text on each call. AddLog appends to a bounded list, rebuilds the full log text from
 * it and then scrolls to the newest line a frame later.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;
using Mech.Data;
using System.Text;
using System.Collections.Generic;

namespace UI.Battle {
    public class ExoDebugLogger : MonoBehaviour {
        public static ExoDebugLogger Instance;

        [SerializeField]
        Text exoBotStates, logText;
        /// <summary>
        /// Seven placeholders, filled in order: current and max armor, attachment weight and weight
        /// capacity, attachment energy and max energy, then the walk speed modifier.
        /// </summary>
        string statesFormat = "ARMOR: {0} / {1}\nWEIGHT: {2} / {3}\nENERGY: {4} / {5}\nWALK SPEED: {6}";
        StringBuilder statesStrBuilder = new StringBuilder();
        StringBuilder logStrBuilder = new StringBuilder ();

        List<string> logCollection = new List<string>();
        [SerializeField]
        ScrollRect scrollRect;

        private void Awake () {
            Instance = this;
        }

        private void OnDestroy () {
            Instance = null;
        }

        public void LogVehicleStates (MechVehicle vehicle, int currentArmor) {
            statesStrBuilder.Length = 0;
            statesStrBuilder.AppendFormat (statesFormat, 
                currentArmor.ToString(), 
                vehicle.EnhancedProperty.MaxArmor.FinalValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                vehicle.AttachmentsWeight.ToString(System.Globalization.CultureInfo.InvariantCulture),
                vehicle.EnhancedProperty.WeightCapacity.FinalValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                vehicle.AttachmentsEnergy.ToString(System.Globalization.CultureInfo.InvariantCulture),
                vehicle.EnhancedProperty.MaxEnergy.FinalValue.ToString(System.Globalization.CultureInfo.InvariantCulture),
                vehicle.EnhancedProperty.WalkSpeedModifier.FinalValue.ToString(System.Globalization.CultureInfo.InvariantCulture)
            );

            this.exoBotStates.text = statesStrBuilder.ToString ();
        }

        public void AddLog (string log) {
            logCollection.Add (log);
            // Once the list reaches 64 the oldest entry is dropped, so it never keeps more than 63
            // lines; the 64th call leaves entries 2 to 64.
            if (logCollection.Count >= 64) {
                logCollection.RemoveAt (0);
            }

            logStrBuilder.Length = 0;
            for (int i = 0; i < logCollection.Count; i++) {
                logStrBuilder.AppendLine (logCollection[i]);
            }
            logText.text = logStrBuilder.ToString ();

            StartCoroutine (DelayScrollToBottom ());
        }

        IEnumerator DelayScrollToBottom () {
            // Waits one frame so the new text is laid out before scrolling; a normalized position
            // of zero is the bottom of the content.
            yield return null;
            this.scrollRect.normalizedPosition = Vector2.zero;
        }
    }
}
