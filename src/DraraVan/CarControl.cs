/*
 * Drives a mech's wheeled or tracked body in two modes chosen by MechInfo.IsMainPlayer. For the
 * main player, FixedUpdate turns MechMovement input into throttle and steering for the NWH
 * VehicleController. Along the way it picks forward or reverse, adds torque when stuck at low
 * speed and balances the body while airborne. For other players, SetupControllers destroys the
 * physics components, and Update animates wheel visuals and track textures from how far the root
 * moved since the previous frame. SetupControllers must run first, since isControllerReady gates
 * both loops. Boost temporarily raises limits, and the optional thruster particles take their
 * power from both paths.
 */
using NWH.VehiclePhysics;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

namespace DraraVan
{
    public class CarControl : MonoBehaviour
    {
        private enum Direction
        {
            Forward,
            Backward,
        }
        public float SpeedLimit;

        private static readonly int MainTex = Shader.PropertyToID("_MainTex");

        /// <summary>
        /// Kept across frames on purpose: ApplyTorques only changes it inside its forward or
        /// reverse cones, so between them the previous direction holds.
        /// </summary>
        private CarControl.Direction moveDirection;
        private Mech.MechMovement moveController;
        private Transform rootTransform;
        private ThrusterParticleControl thrusterControl;
        private Rigidbody mRigidbody;
        private bool isBoosting;
        private MechInfo mechInfo;
        private VehicleController vehicleController;
        /// <summary>
        /// Stays 1 except while Boost runs; during a boost it scales the throttle in ApplyTorques,
        /// so the input can exceed 1.
        /// </summary>
        private float maxSpeedModifier = 1f;
        private bool isLockedSteer;
        private float lockedSteering;

        private float moveVelocity;

        private Axle frontAxle;
        private Axle backAxle;
        [SerializeField] private float antiRollBarForce;
        [SerializeField] private Renderer[] trackRenderers;
        [SerializeField] private float textureOffsetScrollingSpeed = 0.1f;
        private bool isStartMoving;
        private Vector3 previousPosition;
        private Transform[] wheelVisuals;
        private bool isHitObstruction;
        private NavMeshAgent navAgent;
        private bool hasThruster;
        private float trackTextureOffset;
        private bool isControllerReady;
        /// <summary>
        /// Seconds spent at near-full throttle while the vehicle speed is 9 or less; it resets to
        /// zero as soon as either condition fails.
        /// </summary>
        private float slowSpeedDuration;
        private WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();

        /// <summary>
        /// Stores the mech references, disables root motion and then configures one of two modes;
        /// isControllerReady is set only at the end, so Update and FixedUpdate do nothing before
        /// this call.
        /// </summary>
        public void SetupControllers(Mech.MechMovement mc, MechInfo selfMechInfo)
        {
            this.moveController = mc;
            this.mechInfo = selfMechInfo;

            this.rootTransform = this.mechInfo.transform;
            this.thrusterControl = this.moveController.Vehicle.SetupModel.GetComponent<ThrusterParticleControl>();
            this.hasThruster = this.thrusterControl != null;

            this.moveController.ForceEnableRootMotion(false);
            this.mRigidbody = this.moveController.Mech;
            this.vehicleController = this.GetComponent<VehicleController>();

            var mg = this.GetComponent<ManualGravity>();

            // For the main player, every wheel controller shares the mech's rigidbody and takes
            // ManualGravity's precomputed gravity vector.
            if (this.mechInfo.IsMainPlayer)
            {
                this.vehicleController.SetupRigidbody(this.mRigidbody);
                for (var i = 0; i < this.vehicleController.axles.Count; i++)
                {
                    this.vehicleController.axles[i].leftWheel.wheelController.SetupRigidbody(this.mRigidbody);
                    this.vehicleController.axles[i].rightWheel.wheelController.SetupRigidbody(this.mRigidbody);
                    this.vehicleController.axles[i].leftWheel.wheelController.ManagedGravity = mg.ManagedGravity;
                    this.vehicleController.axles[i].rightWheel.wheelController.ManagedGravity = mg.ManagedGravity;
                }
                // CarAirBalance treats the first axle as the front and the last as the back; with
                // a single axle both refer to the same one.
                this.frontAxle = this.vehicleController.axles[0];
                this.backAxle = this.vehicleController.axles[this.vehicleController.axles.Count - 1];
                this.vehicleController.Active = true;
            }
            else
            {
                // For other players, two visual transforms are kept per axle (left, then right)
                // and their colliders are enabled. The wheel controllers and the VehicleController
                // are then destroyed, so only the visuals remain for ApplyFakeCarBehaviour.
                this.wheelVisuals = new Transform[this.vehicleController.axles.Count * 2];
                int counter = 0;
                for (var i = 0; i < this.vehicleController.axles.Count; i++)
                {
                    this.wheelVisuals[counter] = this.vehicleController.axles[i].leftWheel.wheelController.Visual.transform;
                    this.wheelVisuals[counter].GetComponentInChildren<Collider>().enabled = true;
                    ++counter;
                    this.wheelVisuals[counter] = this.vehicleController.axles[i].rightWheel.wheelController.Visual.transform;
                    this.wheelVisuals[counter].GetComponentInChildren<Collider>().enabled = true;
                    ++counter;
                    Destroy(this.vehicleController.axles[i].leftWheel.wheelController);
                    Destroy(this.vehicleController.axles[i].rightWheel.wheelController);
                }
                Destroy(this.GetComponent<VehicleController>());
            }
            this.isControllerReady = true;
        }

        /// <summary>
        /// Treats the speed as km/h: the nav agent and the speed limiter get metres per second, for
        /// example 72 / 3.6 = 20.
        /// </summary>
        public void SetupSpeedLimit(float speed)
        {
            this.SpeedLimit = speed;
            if (this.navAgent != null)
            {
                this.navAgent.speed = speed / 3.6f;
            }
            this.vehicleController.speedLimiter = speed / 3.6f;
        }

        // Update is called once per frame
        private void Update()
        {
            // Only non-main players animate their visuals here; the main player is handled in
            // FixedUpdate, so each instance runs exactly one of the two paths.
            if (!this.isControllerReady || this.mechInfo.IsMainPlayer)
            {
                return;
            }
            this.ApplyFakeCarBehaviour();
        }

        // Fixed update is called in sync with physics
        private void FixedUpdate()
        {
            if (!this.isControllerReady || !this.mechInfo.IsMainPlayer)
            {
                return;
            }
            this.ApplyTorques();
            this.CarAirBalance();

            // Until the first real input after the game starts, horizontal velocity is zeroed
            // every physics step while vertical velocity is kept, so the body can settle or fall
            // but not drift.
            if (!this.isStartMoving)
            {
                this.mRigidbody.velocity = new Vector3(0,this.mRigidbody.velocity.y,0);
            }
        }

        public void ManualApplyTorque(float velocity, float steering)
        {
            this.vehicleController.input.Vertical = velocity;
            this.vehicleController.input.Horizontal = steering;

            // Thruster power is the throttle clamped to 0..3 and doubled while boosting; reverse
            // throttle gives zero thruster power.
            var ratio = velocity;
            if (ratio < 0)
            {
                ratio = 0;
            }
            if (ratio > 3)
            {
                ratio = 3;
            }
            ratio *= this.isBoosting ? 2f : 1f;
            this.ApplyThrusterPower(ratio);
        }

        private void ApplyTorques()
        {
            if (!this.isControllerReady || this.rootTransform == null)
            {
                return;
            }
            var mask = new Vector3(1f, 0, 1f);
            // The stick size is |z| + |x| capped at 1; for example x = 0.6, z = 0.6 gives 1.2,
            // which is clamped to 1.
            var amount = Mathf.Clamp01(Mathf.Abs(this.moveController.Movement.z) + Mathf.Abs(this.moveController.Movement.x));
            this.moveVelocity = amount;
            // Once set, isStartMoving is never cleared in this class, so the velocity hold in
            // FixedUpdate applies only before the first move.
            if (MatchmakingControl.Instance.IsGameStarted && this.moveVelocity > 0 && !this.isStartMoving)
            {
                this.isStartMoving = true;
            }

            if (this.isBoosting)
            {
                this.moveVelocity *= this.maxSpeedModifier;
            }

            var targetDirection = this.moveController.MoveDirection;
            var rootForward = this.rootTransform.forward;

            targetDirection = Vector3.Scale(targetDirection, mask);
            var refForward = Vector3.Scale(rootForward, mask);
            var refBackwad = Vector3.Scale(-rootForward, mask);

            // With no input the target is the current forward direction, so the angle and the
            // steering are both zero.
            if (Mathf.Approximately(amount, 0))
            {
                targetDirection = refForward;
            }
            var angle = Vector3.SignedAngle(refForward, targetDirection, Vector3.up);
            // The steering is the signed yaw angle divided by 90 and clamped; for example 45
            // degrees gives 0.5, and 90 degrees or more gives full lock of ±1.
            var normalizedAngle = Mathf.Clamp(angle / 90, -1, 1);

            var angleFromBackward = Vector3.Angle(refBackwad, targetDirection);       
            // Forward covers up to 120 degrees either side, and reverse covers within 30 degrees
            // of straight back (150 or more). An angle of 135 matches neither, so moveDirection
            // keeps its last value.
            if (Mathf.Abs(angle) <= 120)
            {
                this.moveDirection = Direction.Forward;
            }
            else if (angleFromBackward <= 30)
            {
                this.moveDirection = Direction.Backward;
            }
            // In reverse, the throttle is negated, the angle is measured from the rear and the
            // steering sign is flipped, so the input still points the vehicle toward the target.
            if (this.moveDirection == Direction.Backward)
            {
                this.moveVelocity = -this.moveVelocity;
                var newAngle = Vector3.SignedAngle(-refForward, targetDirection, Vector3.up);
                normalizedAngle = -Mathf.Clamp(newAngle / 90, -1, 1);
            }

            // Enhanced steering for slow speed
            if (Mathf.Abs(this.moveVelocity) >= 0.9f && this.vehicleController.Speed <= 9f)
            {
                // Inside FixedUpdate, Time.deltaTime returns the fixed step, so this counts
                // physics time.
                this.slowSpeedDuration += Time.deltaTime;
                if (this.slowSpeedDuration > 1f)
                {
                    if (normalizedAngle > 0.05f)
                    {
                        normalizedAngle = 1;
                    }
                    if (normalizedAngle < -0.05f)
                    {
                        normalizedAngle = -1;
                    }
                    // After one second stuck, the steering snaps to ±1 outside a ±0.05 dead zone,
                    // and the yaw torque grows with the time: at 1.5 s it adds 0.75 as a velocity
                    // change each step.
                    this.mRigidbody.AddTorque(this.rootTransform.up * normalizedAngle * 0.5f * this.slowSpeedDuration, ForceMode.VelocityChange);
                }
            }
            else
            {
                this.slowSpeedDuration = 0f;
            }

            this.vehicleController.input.Vertical = this.moveVelocity;
            this.vehicleController.input.Horizontal = normalizedAngle;

            // This is the same 0..3 clamp and boost doubling as ManualApplyTorque, based on the
            // already boosted and signed throttle.
            var power = this.moveVelocity;
            if (power < 0)
            {
                power = 0;
            }
            if (power > 3)
            {
                power = 3;
            }
            power *= this.isBoosting ? 2f : 1f;
            this.ApplyThrusterPower(power);
        }

        private void ApplyThrusterPower(float power)
        {
            if (!this.hasThruster)
            {
                return;
            }
            this.thrusterControl.SetTrusterPower(power, power);
        }

        private void ApplyFakeCarBehaviour()
        {
            if (this.wheelVisuals == null || this.rootTransform == null)
            {
                return;
            }
            // State
            var movement = this.rootTransform.position - this.previousPosition;
            // The sign of the movement along the root's forward axis sets the direction of wheel
            // spin and track scroll.
            var positive = Vector3.Dot(movement, this.rootTransform.forward) > 0;
            // This is the squared distance moved this frame, not the distance itself; the wheel
            // rotation and the track offset both scale with it.
            var speed = movement.sqrMagnitude;
            var ratio = speed / 0.5f;
            var textureScrollDirection = positive ? 1 : -1;

            // Wheel movements
            for (int i = 0; i < this.wheelVisuals.Length; i++)
            {
                // Lerp clamps its ratio, so the rotation is at most 100 degrees per frame. For
                // example, moving 0.5 units gives 0.25 / 0.5 = 0.5, which is 50 degrees around the
                // local x axis.
                var rotateValue = Vector3.right * Mathf.Lerp(0, 100, ratio) * textureScrollDirection;
                this.wheelVisuals[i].Rotate(rotateValue);
            }

            // Track scrolling
            this.trackTextureOffset += this.textureOffsetScrollingSpeed * textureScrollDirection * speed;

            // The offset wraps to zero when it reaches ±1, which keeps the value small over long
            // drives.
            if (this.trackTextureOffset >= 1 || this.trackTextureOffset <= -1)
            {
                this.trackTextureOffset = 0;
            }
            for (var i = 0; i < this.trackRenderers.Length; i++)
            {
                // Renderer.material gives each renderer its own material instance, so each track
                // scrolls without changing the shared asset.
                this.trackRenderers[i].material.SetTextureOffset(MainTex, 
                    new Vector2(0, this.trackTextureOffset));
            }

            // Engine
            if (positive)
            {
                // The thruster is driven only while moving forward; Lerp clamps moveVelocity to
                // 0..1, so the power ranges over 0..6.
                this.ApplyThrusterPower(Mathf.Lerp(0, 6, this.moveVelocity));
            }

            // Recording the position after the update makes the next frame's movement the change
            // in position over one frame.
            this.previousPosition = this.rootTransform.position;
        }

        /// <summary>
        /// Raises the nav agent speed and the speed limiter by modifier for time seconds and
        /// narrows the steering angles. The engine power starts boosted and eases back. Every saved
        /// value is restored at the end.
        /// </summary>
        public IEnumerator Boost(float modifier, float time)
        {
            this.isBoosting = true;

            var boostTimer = 0f;
            this.maxSpeedModifier = modifier;
            float originalSpeed = 0;

            if (this.navAgent != null)
            {
                var speed = this.navAgent.speed;
                originalSpeed = speed;
                speed *= modifier;
                this.navAgent.speed = speed;
            }

            var originalLimit = this.vehicleController.speedLimiter;
            var originalMaxPower = this.vehicleController.engine.maxPower;
            this.vehicleController.speedLimiter *= modifier;
            // The engine power is multiplied by at least 4, even when modifier is smaller.
            var boostedMaxPower = this.vehicleController.engine.maxPower * Mathf.Max(modifier, 4);
            this.vehicleController.engine.maxPower = boostedMaxPower;

            var originalLow = this.vehicleController.steering.lowSpeedAngle;
            var originalHigh = this.vehicleController.steering.highSpeedAngle;

            this.vehicleController.steering.lowSpeedAngle = originalLow * 0.8f;
            this.vehicleController.steering.highSpeedAngle = originalHigh * 0.5f;
            while (boostTimer <= time)
            {
                // ratio reaches 1 after 0.5 s and Lerp clamps it, so the extra power fades out
                // within the first half second. The raised speed limit and the reduced steering
                // last the full time. For example, with time = 3, the power is back to normal at
                // 0.5 s and the limit at 3 s.
                var ratio = boostTimer / 0.5f;
                this.vehicleController.engine.maxPower = Mathf.Lerp(boostedMaxPower, originalMaxPower, ratio);
                boostTimer += Time.fixedDeltaTime;
                yield return this.waitForFixedUpdate;
            }

            // Each value goes back to the copy saved before the loop; maxSpeedModifier and
            // isBoosting are cleared last.
            this.vehicleController.speedLimiter = originalLimit;
            this.vehicleController.engine.maxPower = originalMaxPower;
            this.vehicleController.steering.lowSpeedAngle = originalLow;
            this.vehicleController.steering.highSpeedAngle = originalHigh;

            if (this.navAgent != null)
            {
                this.navAgent.speed = originalSpeed;
            }
            this.maxSpeedModifier = 1f;
            this.isBoosting = false;
        }

        /// <summary>
        /// Runs only for the main player, since FixedUpdate returns early for the others; it does
        /// nothing while the game is paused with timeScale at 0.
        /// </summary>
        private void CarAirBalance()
        {
            if (Mathf.Approximately(Time.timeScale, 0) || this.rootTransform == null)
            {
                return;
            }
            // The nose correction applies only when all four tracked wheels are off the ground.
            if (!(this.frontAxle.leftWheel.IsGrounded |
                this.frontAxle.rightWheel.IsGrounded |
                this.backAxle.leftWheel.IsGrounded |
                this.backAxle.rightWheel.IsGrounded))
            {
                var leftDiff = this.frontAxle.leftWheel.ControllerTransform.position.y - this.backAxle.leftWheel.ControllerTransform.position.y;
                var rightDiff = this.frontAxle.rightWheel.ControllerTransform.position.y - this.backAxle.rightWheel.ControllerTransform.position.y;

                // If a front wheel is more than 0.5 higher than the rear wheel on its side, a
                // downward force proportional to the difference is applied at the front. For
                // example, a difference of 1 with antiRollBarForce 1000 pushes with 1000.
                if (leftDiff > 0.5f)
                {
                    var val = leftDiff * this.antiRollBarForce;
                    this.mRigidbody.AddForceAtPosition(-this.frontAxle.leftWheel.ControllerTransform.up * val,
                        this.frontAxle.leftWheel.ControllerTransform.position);
                }
                if (rightDiff > 0.5f)
                {
                    var val = rightDiff * this.antiRollBarForce;
                    this.mRigidbody.AddForceAtPosition(-this.frontAxle.leftWheel.ControllerTransform.up * val,
                        this.frontAxle.rightWheel.ControllerTransform.position);
                }
            }
            // This compares the x component of the local rotation quaternion, not an angle in
            // degrees.
            if (this.rootTransform.localRotation.x < 0.2f)
            {
                // A front wheel off the ground triggers an upward push at the rear wheel on the
                // same side.
                if (!this.frontAxle.leftWheel.IsGrounded)
                {
                    this.mRigidbody.AddForceAtPosition(Vector3.up * this.antiRollBarForce,
                        this.backAxle.leftWheel.ControllerTransform.position);
                }
                if (!this.frontAxle.rightWheel.IsGrounded)
                {
                    this.mRigidbody.AddForceAtPosition(Vector3.up * this.antiRollBarForce,
                        this.backAxle.rightWheel.ControllerTransform.position);
                }
            }
        }

        /// <summary>
        /// SetupSpeedLimit and Boost adjust the agent only if it was set before they are called.
        /// </summary>
        public void SetNavAgent(NavMeshAgent agent)
        {
            this.navAgent = agent;
        }
    }
}
