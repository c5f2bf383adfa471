/*
 * Capture zone observer that paints the zone HUD: the progress icon's fill and color follow the
 * capturing team, and the name and background change color when the zone is captured or
 * neutralized.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DraraVan
{
    public class CaptureZoneHUD : CaptureZoneComponent
    {
        [SerializeField]
        private Color playerTeamColor = Color.white;
        [SerializeField]
        private Color opponentTeamColor = Color.white;
        [SerializeField]
        private Color capturedBackgroundColor = Color.white;
        [SerializeField]
        private Color idleBackgroundColor = Color.white;
        [SerializeField]
        private Image progressIcon;
        [SerializeField]
        private Image capturedBackground;
        [SerializeField]
        private Text zoneName;

        /// <summary>
        /// Starts at -1 so the first Capturing call always redraws.
        /// </summary>
        private int lastProgress = -1;

        protected override void Captured(bool isOpposingTeam)
        {
            Color captuedTeamColor = isOpposingTeam ? opponentTeamColor : playerTeamColor;
            capturedBackground.color = capturedBackgroundColor;
            zoneName.color = captuedTeamColor;
            progressIcon.color = isOpposingTeam ? opponentTeamColor : playerTeamColor;
            progressIcon.fillAmount = 1.0f;
        }

        protected override void Capturing(bool isOpposingTeam, int progress)
        {
            if (lastProgress == progress)
                return;

            progressIcon.color = isOpposingTeam ? opponentTeamColor : playerTeamColor;
            // Progress runs 0 to 100, so 45 gives a fill of 0.45.
            progressIcon.fillAmount = progress / 100f;
            lastProgress = progress;
        }

        protected override void Neutralized()
        {
            // Leaves the progress icon alone; its fill follows later Capturing calls.
            zoneName.color = Color.white;
            capturedBackground.color = idleBackgroundColor;
        }
    }
}
