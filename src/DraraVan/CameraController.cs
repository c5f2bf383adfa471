/*
 * Third-person follow camera that orbits a target vehicle, stays out of colliders and hides the
 * target's meshes when it gets too close. SetupTarget must run with a non-null target before
 * Update does anything. It places the camera behind and above the target and reads the camera
 * height and distance from the target's MechInfo definition. Each frame, Update eases Distance
 * toward desiredDistance and turns the camera, either by the Rotation input or back behind the
 * target after three idle seconds. It then sphere-casts from the target to keep the camera in
 * front of blocking geometry.
 */
using UnityEngine;

namespace DraraVan
{
    [RequireComponent(typeof(Camera))]
    public class CameraController : MonoBehaviour
    {
        public Transform Target { get; private set; }
        public Vector3 offsetVector;
        public LayerMask collisionLayer;
        public string PlayerLayerName;

        public bool occlusionCheck = true;
        public float desiredDistance = 5.0f;
        public float collisionDistance = 0.5f;
        public float zoomOutStepValue = 1.0f;
        public float zoomOutStepValuePerFrame = 0.1f;

        public CameraMode CameraMode { get; private set; }

        public float CameraRotationSpeed = 2f;

        [HideInInspector]
        public Vector2 Rotation = Vector2.zero;

        public Quaternion RotationTilt = Quaternion.identity;

        public float CameraFollowSpeed = 1.0f;

        [SerializeField]
        private Vector3 cameraRotateOffset = Vector3.zero;
        private readonly Vector3 lookAtPositionOffset = new Vector3(0f, 4f, 0f);

        private int playerLayer = 8;

        [HideInInspector]
        public bool GroundHit;
        public bool IsManuallyRotate;

        private bool initDone;

        public float Distance { get; private set; }
        private Vector3 prevPosition;
        private MeshRenderer[] mrs;
        private Vector3 targetPosWithOffset;
        private Vector3 dirToTarget;
        private RaycastHit? occlusionHit;
        private RaycastHit groundHit;
        private RaycastHit offsetTest;
        private bool disabledRenderers;
        private RaycastHit hit;
        private float startFOV;
        private Camera mainCamera;
        private float rotateBackTimer = 3f;

        private void Awake()
        {
            // Target has not been assigned at this point, so this call only clears initDone and
            // returns. SetupTarget also uses mTransform, which is only assigned below, so the real
            // setup has to come later.
            SetupTarget(Target);

            playerLayer = LayerMask.NameToLayer(PlayerLayerName);

            mTransform = GetComponent<Transform>();

            // The default is 1. A stored 0 turns auto-centering off, and Update then treats
            // rotation as manual on every frame.
            autoCameraCentering = PlayerPrefs.GetInt("AutoCameraCentering", 1);
        }

        public void SetMode(CameraMode mode)
        {
            CameraMode = mode;
        }

        public void SetupTarget(Transform tar)
        {
            initDone = false;

            Target = tar;

            if (Target == null)
            {
                return;
            }

            // Distance takes the old desiredDistance; desiredDistance is recomputed below, and
            // Update then steps Distance toward the new value.
            Distance = desiredDistance;

            prevPosition = mTransform.localPosition;

            mrs = Target.GetComponentsInChildren<MeshRenderer>();

            //camera start position = player position - player forward * desired distance + player height
            Vector3 offsetVec = -Target.forward * Distance;
            Vector3 tarOffset = Target.localPosition;

            Vector3 startPos = (tarOffset + offsetVec);
            // The camera starts 16 units above the target's height, and Update slerps it toward
            // its follow position from there.
            startPos.y = Target.position.y + 16;
            mTransform.localPosition = startPos;

            Vector3 lookatPos = tarOffset + lookAtPositionOffset;
            mTransform.LookAt(lookatPos);

            cameraRotateOffset = offsetVec + lookAtPositionOffset;

            VehicleDefinition vehicleDefinition = Target.GetComponent<MechInfo>().Definition;
            offsetVector.y = vehicleDefinition.CameraHeight;
            // The follow distance is at least 33. For example, a camera height of 20 gives max(33,
            // 36.8) = 36.8.
            desiredDistance = Mathf.Max(33f, vehicleDefinition.CameraHeight * 1.84f);

            mainCamera = GetComponent<Camera>();
            startFOV = mainCamera.fieldOfView;

            // Starting the idle timer at its 3-second threshold makes the camera center behind the
            // target right away.
            rotateBackTimer = 3f;

            initDone = true;
        }

        private Transform mTransform;
        private int autoCameraCentering;

        private void Update()
        {
            if (!initDone || Target == null)
            {
                return;
            }

            // Ensure the distance is not negative for any reason
            if (Distance < 0)
            {
                Distance = 0;
            }

            if (mrs != null)
            {
                // Meshes are hidden once the camera comes within collisionDistance and shown again
                // when it moves out. The flag keeps them from being toggled every frame.
                if (Distance <= collisionDistance)
                {
                    if (!disabledRenderers)
                    {
                        EnableTargetRenderers(false);
                        disabledRenderers = true;
                    }
                }
                else
                {
                    if (disabledRenderers)
                    {
                        EnableTargetRenderers(true);
                        disabledRenderers = false;
                    }
                }
            }

            // Both checks can run in the same frame. With desiredDistance 33 and a step of 0.1, a
            // Distance of 32.95 rises to 33.05 and then drops back to 32.95. Distance therefore
            // settles within one step of the goal.
            if (Distance <= desiredDistance)
            {
                Distance += zoomOutStepValuePerFrame;
            }
            if (Distance >= desiredDistance)
            {
                Distance -= zoomOutStepValuePerFrame;
            }

            float deltaTime = Time.smoothDeltaTime;

            // Manual input resets the idle timer to zero. Without input the timer counts up, and
            // auto-centering starts once it reaches 3 seconds.
            if (IsManuallyRotate)
            {
                rotateBackTimer = 0f;
            }
            else
            {
                rotateBackTimer += deltaTime;
            }

            // Rotation is scaled in place by the ratio of the current field of view to the
            // starting one, so a zoomed view turns less. For example, a FOV of 30 against a
            // starting 60 halves it.
            float zoomValue = mainCamera.fieldOfView / startFOV;
            Rotation *= zoomValue;

            Vector3 forward = Target.forward;
            forward.y = 0;
            Quaternion xRotation = Quaternion.AngleAxis(Rotation.x, Vector3.up);
            Quaternion yRotation = Quaternion.AngleAxis(Rotation.y, -mTransform.right);
            Quaternion totalRotationQuaternion = xRotation * yRotation;
            // Rotation
            IsManuallyRotate |= (autoCameraCentering == 0);
            bool rotateTowardsForward = IsManuallyRotate == false && rotateBackTimer >= 3f;
            // targetVec is simply the negated offset. Without manual rotation the offset is the
            // camera's back vector, so targetVec equals its current forward. With manual rotation,
            // the stored offset is rotated again by each frame's input.
            cameraRotateOffset = IsManuallyRotate == false ? -mTransform.forward : (totalRotationQuaternion * cameraRotateOffset);
            var targetVec = (Target.localPosition - (Target.localPosition + cameraRotateOffset));
            var newRotateVec = rotateTowardsForward ? forward : targetVec;
            float rotSpeed = CameraRotationSpeed;
            if (!IsManuallyRotate)
            {
                //camera will auto center behind target
                rotSpeed = 1.0f;      // slow animation for rotate back
                if (rotateTowardsForward)
                {
                    newRotateVec.y = 0;     // fixed Y axis when rotation back
                }
            }
            // Slerping by deltaTime times speed covers part of the remaining turn each frame, so
            // the rotation eases in instead of snapping.
            mTransform.rotation = Quaternion.Slerp(mTransform.rotation, Quaternion.LookRotation(newRotateVec), deltaTime * rotSpeed);

            // Min allowed position
            var tiltedOffset = Target.rotation * offsetVector;
            targetPosWithOffset = Target.localPosition + tiltedOffset;


            Vector3 dirToPos = targetPosWithOffset - Target.localPosition;
            // The sphere cast runs from the target along the height offset, extended by the
            // radius. On a hit, the pivot is pulled back by the radius plus 0.1. For example, a
            // hit at 3 with a radius of 0.5 leaves the pivot 2.4 along the offset.
            if (Physics.SphereCast(Target.localPosition,
                                    collisionDistance,
                                    dirToPos,
                                    out offsetTest,
                                    dirToPos.magnitude + collisionDistance,
                                    collisionLayer))
            {
                var offsetHitDistance = offsetTest.distance - collisionDistance - 0.1f;
                targetPosWithOffset = Target.localPosition + (tiltedOffset.normalized * offsetHitDistance);
            }

            // Calculate direction and distance towards desired position
            dirToTarget =
                (mTransform.rotation * new Vector3(0.0f, 0.0f, -Distance)) +
                tiltedOffset +
                Target.localPosition -
                targetPosWithOffset;
            // dirToTarget points from the pivot to the desired camera spot. The occlusion cast
            // below uses its length, capped at desiredDistance.
            var distance = Mathf.Min(dirToTarget.magnitude, desiredDistance);
            dirToTarget = dirToTarget.normalized;

            // Check if near clip plane touches any colliders
            if (Physics.SphereCast(targetPosWithOffset, collisionDistance, dirToTarget, out hit, distance, collisionLayer))
            {
                occlusionHit = hit;
            }
            else
            {
                occlusionHit = null;
            }

            // GroundHit is re-tested only while the camera is occluded or already grounded. A
            // short downward ray from the last position sets it when the ray hits something
            // outside the player layer.
            if (occlusionHit.HasValue || GroundHit)
            {
                if (Physics.Raycast(prevPosition, Vector3.down, out groundHit, collisionDistance + 0.1f))
                {
                    if (groundHit.transform.gameObject.layer != playerLayer)
                    {
                        GroundHit = true;
                    }
                    else
                    {
                        GroundHit = false;
                    }
                }
                else
                {
                    GroundHit = false;
                }
            }
            else if (!occlusionHit.HasValue)
            {
                GroundHit = false;
            }

            // If we're currently hitting something then update camera position to place camera above the raycast hit point based on collision settings
            if (occlusionCheck && occlusionHit.HasValue)
            {
                // While occluded, Distance shrinks to the hit distance, so the mesh hiding and the
                // zoom step work from there on the next frame.
                Distance = Mathf.Clamp(occlusionHit.Value.distance, 0.0f, desiredDistance);

                mTransform.localPosition = Vector3.Slerp(mTransform.localPosition, occlusionHit.Value.point + occlusionHit.Value.normal.normalized * collisionDistance, deltaTime * CameraFollowSpeed);
            }
            else
            {
                mTransform.localPosition = Vector3.Slerp(mTransform.localPosition, mTransform.rotation * new Vector3(0.0f, 0.0f, -Distance) + tiltedOffset + Target.localPosition, deltaTime * CameraFollowSpeed);
            }
            prevPosition = mTransform.localPosition;
        }

        /// <summary>
        /// mrs is filled by SetupTarget, so a target must have been set before this is called.
        /// </summary>
        public void EnableTargetRenderers(bool enable)
        {
            for (int i = 0; i < mrs.Length; ++i)
            {
                mrs[i].enabled = enable;
            }
        }

        /// <summary>
        /// Restores normal mode, the starting FOV and the target's meshes, and hides the scope
        /// object found by tag and path. A missing tag or path makes the lookup throw.
        /// </summary>
        public void ResetCameraMode()
        {
            CameraMode = CameraMode.Normal;
            mainCamera.fieldOfView = startFOV;
            EnableTargetRenderers(true);
            GameObject.FindWithTag("Main UI").transform.Find("Canvas/Aim Icon/Sniper Scope").gameObject.SetActive(false);
        }
    }
}
