/*
 * Sizes a UI ring to show a fixed angular cone around the view, in canvas units, and toggles its
 * Image. The camera is looked up lazily the first time UpdateRange runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DraraVan
{
    public class FireRangeAssistant : MonoBehaviour
    {
        [SerializeField] private RectTransform iconTransform;
        [SerializeField] private RectTransform canvasRect;
        private Transform cameraTransform;
        private Camera mainCamera;
        private Image icon;
        private float checkAngle;

        private void Awake()
        {
            this.iconTransform = this.GetComponent<RectTransform>();
            this.icon = this.GetComponent<Image>();
            // A fixed angle in radians, used by UpdateRange as the half-angle of the cone.
            this.checkAngle = 0.261799417f;
        }

        /// <summary>
        /// Writes enabled only when the value changes.
        /// </summary>
        public void Display(bool display)
    	{
            if (this.icon.enabled != display)
            {
    		    this.icon.enabled = display;
            }
    	}

        public void UpdateRange(Transform target, float targetDistance)
        {
            if (this.cameraTransform == null)
            {
                this.mainCamera = Camera.main;
                this.cameraTransform = this.mainCamera.transform;
            }

            // The half-width of the cone at the target distance is distance × sin(angle), doubled
            // to give the full width.
            var targetAppearingDistance = targetDistance * Mathf.Sin(this.checkAngle);
            var sizes = new Vector2(targetAppearingDistance, targetAppearingDistance) * 2;

            var deg2UISizeRatio = this.canvasRect.sizeDelta.y / this.mainCamera.fieldOfView;

            // The distance cancels out: width = 2 × sin(angle) in radians, converted to degrees
            // and multiplied by canvas pixels per degree of vertical field of view. For example, a
            // 1080-high canvas at 60 degrees FOV gives 18 units per degree, whatever the distance.
            var width = sizes.x / targetDistance * Mathf.Rad2Deg * deg2UISizeRatio;
            var height = sizes.y / targetDistance * Mathf.Rad2Deg * deg2UISizeRatio;

            this.iconTransform.sizeDelta = new Vector2(width, height);
        }
    }
}
