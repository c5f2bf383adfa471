/*
 * Shows the lock-on frame around the current target on a screen-space canvas. Each frame, Update
 * estimates the target's apparent size from its depth along the camera's flattened forward axis. A
 * new target reads its size from MechInfo.Definition and plays a shrink-in animation. An unchanged
 * target gets the frame resized directly. Instance is set in Awake and cleared in OnDestroy.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DraraVan
{
    public class LockOnTargetIconControl : ConvertToScreenUI
    {
        [SerializeField] private Text targetName;
        [SerializeField] private Image lifeBar;
        [SerializeField] private Image attachmentsLifeBar;
        [SerializeField] private Text distance;

        private Vector3 targetSize;
        private float widthPixelPerUnit;
        private float heightPixelPerUnit;
        private Vector3 size;
        private Transform previousTarget;
        private Coroutine iconLockOnAnimationCoroutine;
        private Vector2 UISize;
        private float cameraFieldOfView;
        private string[] numberCache;

        public static LockOnTargetIconControl Instance;
        protected override void Awake()
        {
            base.Awake();
            LockOnTargetIconControl.Instance = this;
            // Builds the strings "0m" through "1500m" once, indexed by whole metres.
            this.numberCache = new string[1501];
            for (int i = 0; i < 1501; i++)
            {
                this.numberCache[i] = i.ToString() + "m";
            }
        }

        private void OnDestroy()
        {
            LockOnTargetIconControl.Instance = null;
        }

        void Update()
        {
            // Clearing previousTarget makes the next target count as new, even if it is the same
            // transform, so the animation plays again.
            if (this.Target == null)
            {
                this.previousTarget = null;
                return;
            }

            if (this.cam == null && Camera.main != null)
            {
                this.cam = Camera.main;
            }

            Vector3 forward = Vector3.Scale(this.cameraTrans.forward, this.noUpVector);

            // The target is moved to camera height so that the measurement ignores height
            // differences.
            var targetAtCameraHeight = this.Target.position;
            targetAtCameraHeight.y = this.cameraTrans.position.y;
            var cameraToTarget = targetAtCameraHeight - this.cameraTrans.position;


            var angle = Vector3.Angle(forward, cameraToTarget);

            // |v| × cos(angle) is the depth of the target along the flattened camera forward axis.
            var distance = Vector3.Magnitude(cameraToTarget) * Mathf.Cos(angle * Mathf.Deg2Rad);

            // The size over the depth gives radians; this is converted to degrees and multiplied
            // by canvas pixels per degree of FOV. For example, a size of 4 at a depth of 20 is 0.2
            // rad ≈ 11.46 degrees, which at 18 pixels per degree gives about 206.
            var widthStart = this.size.x / distance * Mathf.Rad2Deg * this.CanvasRect.sizeDelta.y / this.cam.fieldOfView;
            var heightStart = this.size.y / distance * Mathf.Rad2Deg * this.CanvasRect.sizeDelta.y / this.cam.fieldOfView;


            if (this.previousTarget != this.Target)
            {
                var mechInfo = this.Target.GetComponent<MechInfo>();
                // previousTarget is not recorded yet, so a target without a Definition is checked
                // again every frame until one appears.
                if (mechInfo.Definition == null)
                {
                    return;
                }
                this.previousTarget = this.Target;
                this.targetSize = mechInfo.Definition.Size;
                // The anchor point is raised by half the target's height.
                this.PositionAdjustion.y = this.targetSize.y * 0.5f;

                this.size = this.targetSize;

                if (this.iconLockOnAnimationCoroutine != null)
                {
                    this.StopCoroutine(this.iconLockOnAnimationCoroutine);
                }
                this.iconLockOnAnimationCoroutine = this.StartCoroutine(this.PlayIconLockOnAnimation(widthStart, heightStart));
            }
            else
            {
                // Coroutines resume after Update, so while the lock-on animation runs its size is
                // the one that shows.
                this.UISize.Set(widthStart, heightStart);
                this.UIComponent.sizeDelta = this.UISize;
            }
        }

        private IEnumerator PlayIconLockOnAnimation(float width, float height)
        {
            var t = 0f;
            var startMultiplier = 2f;
            var originalSize = new Vector2(width, height);
            var scaledSize = originalSize * startMultiplier;
            var currentSize = Vector2.zero;

            while (t <= 1f)
            {
                // The animation lasts about 0.25 s (t increases at four times per second),
                // shrinking from double size to the size computed when it started.
                t += Time.deltaTime * 4;
                currentSize = Vector2.Lerp(scaledSize, originalSize, t);
                this.UIComponent.sizeDelta = currentSize;
                yield return null;
            }
        }
    }
}
