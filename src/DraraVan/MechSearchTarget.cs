/*
 * Picks targets for a mech by their direction from a reference view, either the main camera or the
 * mech root. GetTargetsInAngle is the shared filter: it keeps items within an angle, and
 * optionally a distance, of the reference forward, and can return only the item nearest in angle.
 * GetNearestTargetableByAngle filters on the ground plane, then ranks survivors by how directly
 * ahead they are, with ties broken by distance. GetNearestExoPartByAngle applies the filter in 3D
 * to a mech's live parts, and GetExoPartRandomly skips the angle test.
 */
using UnityEngine;

namespace DraraVan
{
    public class MechSearchTarget : MonoBehaviour
    {
        public Targetable[] Targets { get; private set; }

        [SerializeField]
        private Transform mechRoot;

        private Transform lastNearestTarget;

        private Transform cameraTransform;

        /// <summary>
        /// Scaling by this drops the y component, so directions are compared on the horizontal
        /// plane.
        /// </summary>
        private Vector3 noUpVector = new Vector3(1.0f, 0.0f, 1.0f);

        /// <summary>
        /// Reused buffer for GetExoPartRandomly; only the first entries written by the current call
        /// are read, so stale entries from earlier calls are never picked.
        /// </summary>
        private Status[] availableStatus = new Status[50];

        public void InitTargetableObjects(Targetable[] tars)
        {
            Targets = tars;
        }

        public Transform GetNearestTargetableByAngle(float angle, float distance = 0.0f, bool baseOnCamera = true, bool ignoreDot = false)
        {
            var infrontTargets = GetTargetsInAngle<Targetable>(Targets, angle, distance, baseOnCamera, false, true);

            return GetNearestTargetableTarget(infrontTargets, baseOnCamera, ignoreDot);
        }

        public Status GetNearestExoPartByAngle (Status[] status, float angle, bool baseOnCamera = true)
        {
            Status nearestPart = null;

            // Holds up to 50 live parts; slots after the last live one stay null, and
            // GetTargetsInAngle skips them.
            Status[] availableStatus = new Status[50];
            int index = 0;

            for (int i = 0; i < status.Length; i++)
            {
                if(!status[i].IsDead)
                {
                    availableStatus[index] = status[i];
                    index++;
                }
            }

            var parts = GetTargetsInAngle<Status>(availableStatus, angle, 0.0f, baseOnCamera, true, false);

            // With returnSmallestOnly the filter returns one slot, which is null when no live part
            // lies within the angle, so the result is null then.
            if(parts[0] != null)
            {
                nearestPart = parts[0];
            }

            return nearestPart;

        }

        public Status GetExoPartRandomly(Status[] status)
        {

            int index = 0;

            for (int i = 0; i < status.Length; i++)
            {
                if (!status[i].IsDead)
                {
                    availableStatus[index] = status[i];
                    index++;
                }
            }

            // Random.Range with int bounds excludes the upper bound, so any of the index live
            // parts can be chosen; with no live part the result is null.
            return index > 0 ? availableStatus[Random.Range(0, index)] : null;
        }

        private Transform GetNearestTargetableTarget(Targetable[] targets, bool baseOnCamera, bool ignoreDot)
        {
            Transform nearest = null;

            // The main camera is looked up once and cached for later calls.
            if (cameraTransform == null)
            {
                cameraTransform = Camera.main.transform;
            }

            var referenceTransform = baseOnCamera ? cameraTransform : mechRoot;

            int targetLength = targets.Length;

            Vector3 forward = Vector3.Scale(referenceTransform.forward, noUpVector);
            Vector3 vectorTowardTarget;

            Vector3 rootPosition = mechRoot.position;

            float shortestDistance = float.MaxValue;
            float closetTargetToForwardDotProduct = -1.1f;

            for (int i = 0; i < targetLength; i++) 
            {
                if (targets[i].IsActive && targets[i].enabled && targets[i].gameObject.activeSelf)
                {
                    var antiTargetedSkill = targets[i].GetComponent<AntiTargetedSkill>();

                    if (antiTargetedSkill != null && antiTargetedSkill.IsUsing)
                        continue;

                    vectorTowardTarget = targets[i].transform.position;
                    vectorTowardTarget.y = rootPosition.y;

                    // This is the dot product of two horizontal unit vectors, times 100 and
                    // truncated to int: a target 60 degrees off forward scores 50, and one
                    // straight ahead scores 100. Truncation makes close angles tie, and ties fall
                    // through to the distance check.
                    int dotProductResult = (int)(Vector3.Dot(forward, (vectorTowardTarget - rootPosition).normalized) * 100);

                    // Setting the bar to this target's own score routes it into the equal branch,
                    // so with ignoreDot the choice depends on distance alone.
                    if (ignoreDot)
                    {
                        closetTargetToForwardDotProduct = dotProductResult;
                    }

                    // Squared distance on the flattened plane is enough for comparison, so no
                    // square root is taken.
                    var vectorLength = (vectorTowardTarget - rootPosition).sqrMagnitude;

                    if (dotProductResult > closetTargetToForwardDotProduct)
                    {
                        nearest = targets[i].transform;

                        closetTargetToForwardDotProduct = dotProductResult;

                        shortestDistance = vectorLength;
                    }
                    else if (dotProductResult == closetTargetToForwardDotProduct)
                    {
                        if (vectorLength < shortestDistance)
                        {
                            nearest = targets[i].transform;

                            closetTargetToForwardDotProduct = dotProductResult;

                            shortestDistance = vectorLength;
                        }
                    }
                }
            }

            return nearest;
        }

        private T[] GetTargetsInAngle<T>(T[] targets, float checkAngle, float distance, bool baseOnCamera, bool returnSmallestOnly = false, bool is2D = true) where T : MonoBehaviour
        {
            T[] outputTargets = new T[targets.Length];

            if (cameraTransform == null)
            {
                cameraTransform = Camera.main.transform;
            }

            // Squared so it can be compared with sqrMagnitude; a distance of 0 or less disables
            // the range check.
            float sqrDistance = distance * distance;

            Transform referenceTransform = baseOnCamera ? cameraTransform : mechRoot;
            Vector3 forward = referenceTransform.forward;

            if (is2D)
            {
                forward = Vector3.Scale(referenceTransform.forward, noUpVector);
            }

            T smallestAngleTarget = default(T);

            // Vector3.Angle never exceeds 180, so 181 makes the first target inside the angle the
            // smallest so far.
            float curSmallestAngle = 181;

            int availableCount = 0;

            for (int i = 0; i < targets.Length; i++)
            {
                if (targets[i] == null)
                    continue;

                Vector3 targetDir = (targets[i].transform.position - referenceTransform.position);
                if (is2D)
                {
                    targetDir = Vector3.Scale(targetDir, noUpVector);
                }

                var angle = Vector3.Angle(forward, targetDir);

                bool overDistance = false;

                if(distance > 0.0f)
                {
                    overDistance = targetDir.sqrMagnitude > sqrDistance;
                }

                if (angle <= checkAngle && !overDistance)
                {
                    outputTargets[availableCount] = targets[i];
                    availableCount++;

                    if (angle < curSmallestAngle)
                    {
                        curSmallestAngle = angle;
                        smallestAngleTarget = targets[i];
                    }
                }
            }

            T[] arrangedOutput = null;

            if(returnSmallestOnly)
            {
                // One-element array whose entry is null when nothing passed the filter.
                arrangedOutput = new T[] { smallestAngleTarget };
            }
            else
            {
                arrangedOutput = new T[availableCount];

                for (int i = 0; i < availableCount; i++)
                {
                    arrangedOutput[i] = outputTargets[i];
                }
            }

            return arrangedOutput;
        }
    }
}
