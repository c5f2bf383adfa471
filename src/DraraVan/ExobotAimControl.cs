/*
 * Picks the aim target for a mech and tilts the camera toward it. A start coroutine waits for the
 * main UI and the main camera. Update then searches the opposing team's mechs every 0.3 seconds,
 * publishes the chosen target to the HUD navigation system and updates TargetDistance, which
 * firearms read for range checks. When the target sits more than 20 degrees above or below the
 * camera's horizontal heading, RotationTilt is eased toward the excess. Otherwise, or after half a
 * second with no target, it eases back to level.
 */
using Mech.Data;
using UnityEngine;
using SickscoreGames.HUDNavigationSystem;
using System.Collections;

namespace DraraVan
{
    public class ExobotAimControl : MonoBehaviour
    {
        public Transform Target;

        public float TargetDistance { get; private set; }

        [SerializeField]
        private Transform mechRoot;

        /// <summary>
        /// Scaling by this zeroes the y component, flattening the camera forward onto the
        /// horizontal plane.
        /// </summary>
        private Vector3 noUpVector = new Vector3(1f, 0, 1f);

        private MechSearchTarget searchTargetControl;
        private CameraController cameraCtrl;
        private Transform previousTarget;
        private Transform cameraTransform;
        private Vector3 targetSize;

        private float centerOfTarget;
        private float targetSearchInterval = 0.3f;
        private float aimIconDeactiveDelay = 0.5f;

        private bool isUIReady;
        private float timePassthrough;
        private float timePassthroughForNoTarget;

        private int opponentTeam;

        private Targetable targetable;
        private MechInfo targetMechInfo;

        private IEnumerator Start()
        {
            this.searchTargetControl = this.mechRoot.Find("Mech Control/Search Target").GetComponent<MechSearchTarget>();

            while (GameObject.FindWithTag("Main UI") == null || Camera.main == null)
            {
                yield return null;
            }

            this.cameraTransform = Camera.main.transform;
            this.cameraCtrl = this.cameraTransform.GetComponent<CameraController>();
            // Starting at the full interval makes the first Update run a search at once.
            this.timePassthrough = this.targetSearchInterval;
            this.isUIReady = true;

            this.targetable = this.mechRoot.GetComponent<Targetable>();
        }

        private void Update()
        {
            if (!this.isUIReady)
            {
                return;
            }

            this.timePassthrough += Time.deltaTime;
            if (this.timePassthrough >= this.targetSearchInterval)
            {
                timePassthrough = 0f;
                // Assumes two teams numbered 0 and 1.
                this.opponentTeam = this.targetable.Team == 0 ? 1 : 0;
                this.searchTargetControl.InitTargetableObjects(ExobotBattleControl.Instance.TeamCtrl.TeamMechs[this.opponentTeam]);
                // This replaces whatever ForceSetTarget set, so a forced target lasts only until
                // the next search.
                this.Target = this.searchTargetControl.GetNearestTargetableByAngle(35, 1000f, true, false);
            }

            if (this.Target == null)
            {
                this.timePassthroughForNoTarget += Time.deltaTime;
                // The HUD marker and tilt reset only after 0.5 seconds without a target, so a
                // target missed by one search does not flicker off.
                if (this.timePassthroughForNoTarget >= this.aimIconDeactiveDelay)
                {
                    previousTarget = null;

                    if (HUDNavigationSystem.Instance != null)
                    {
                        HUDNavigationSystem.Instance.CurrentTarget = null;
                    }

                    this.cameraCtrl.RotationTilt = Quaternion.Slerp(this.cameraCtrl.RotationTilt, Quaternion.identity, Time.deltaTime * 1.5f);
                }
                return;
            }
            this.timePassthroughForNoTarget = 0f;

            if (this.previousTarget != this.Target)
            {
                if (HUDNavigationSystem.Instance != null)
                {
                    HUDNavigationSystem.Instance.CurrentTarget = this.Target.gameObject;
                }

                this.targetMechInfo = this.Target.GetComponent<MechInfo>();
                if (this.targetMechInfo.Definition == null)
                {
                    // previousTarget is left unchanged, so this branch is retried every frame
                    // until the definition is available.
                    return;
                }

                this.previousTarget = this.Target;
                this.targetSize = this.targetMechInfo.Definition.Size;
                // Aims the tilt at the vertical middle of the target rather than at its pivot.
                this.centerOfTarget = this.targetSize.y * 0.5f;
            }

            if (this.Target == null)
            {
                return;
            }

            var position = this.Target.position;
            var rootPosition = this.mechRoot.position;
            float diffY = position.y + this.centerOfTarget - rootPosition.y;
            Vector3 cameraForward = Vector3.Scale(this.cameraTransform.forward, this.noUpVector);
            Vector3 diff = position - rootPosition;
            this.TargetDistance = Vector3.Magnitude(diff);
            float angleWithNoUp = Vector3.Angle(cameraForward, diff);
            // Projects the offset onto the flattened camera heading, giving the horizontal run
            // used for the elevation angle.
            float differDistance = this.TargetDistance * Mathf.Cos(angleWithNoUp * Mathf.Deg2Rad);
            float cameraAngle = Mathf.Atan(diffY / differDistance) * Mathf.Rad2Deg;
            if (Mathf.Abs(cameraAngle) >= 20f)
            {
                // Only the part beyond 20 degrees is applied, negated for Euler pitch. A target 30
                // degrees up gives a pitch of -10, and one 25 degrees down gives +5.
                this.cameraCtrl.RotationTilt = Quaternion.Slerp(this.cameraCtrl.RotationTilt, Quaternion.Euler(-(cameraAngle + (cameraAngle >= 0f ? -20f : 20f)), 0f, 0f), Time.deltaTime * 3.33f);
            }
            else
            {
                this.cameraCtrl.RotationTilt = Quaternion.Slerp(this.cameraCtrl.RotationTilt, Quaternion.identity, Time.deltaTime * 1.5f);
            }
        }

        public void ForceSetTarget(Transform target)
        {
            this.Target = target;
        }

        public void SetTargetDistance(float distance)
        {
            this.TargetDistance = distance;
        }
    }
}
