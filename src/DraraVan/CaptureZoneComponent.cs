using UnityEngine;

namespace DraraVan
{
    /// <summary>
    /// Something that shows a capture zone (a HUD marker, the zone's model...). CaptureZoneTrigger
    /// calls the On* methods on each of its observers; subclasses draw in the hooks.
    /// </summary>
    public abstract class CaptureZoneComponent : MonoBehaviour
    {
        public enum CaptureState
        {
            Neutral,
            Captured,
        }

        public CaptureState State { get; private set; }

        /// <summary>
        /// The trigger calls this every frame while the zone is held and this observer is not yet
        /// Captured, so the state is set before the hook runs.
        /// </summary>
        public void OnCaptured(bool isOpposingTeam)
        {
            State = CaptureState.Captured;
            Captured(isOpposingTeam);
        }

        /// <summary>
        /// Progress (0 to 100) changed; this does not change State, a held zone refilling stays
        /// Captured.
        /// </summary>
        public void OnCapturing(bool isOpposingTeam, int progress)
        {
            Capturing(isOpposingTeam, progress);
        }

        public void OnNeutralized()
        {
            State = CaptureState.Neutral;
            Neutralized();
        }

        protected abstract void Captured(bool isOpposingTeam);

        protected abstract void Capturing(bool isOpposingTeam, int progress);

        protected abstract void Neutralized();
    }
}
