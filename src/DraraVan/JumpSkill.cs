/*
 * Jump skill. The owning client pushes the mech's rigidbody up with the configured force, adding
 * its current velocity for players or a sideways push along the nav path for AI. AI mechs give
 * control back to their NavMeshAgent once they land.
 */
using UnityEngine;
using UnityEngine.AI;
using Mech.Data;

namespace DraraVan
{
    public class JumpSkill : MechSkill
    {
        // Ground Layer
        public int groundLayer;
        public Transform mTransform;

        private PhotonView photonView;
        private Rigidbody mechRigidbody;
        private float forceValue = 34500f;
        private Vector3 jumpVector;
        private ForceMode forceMode;
        private WaitForSeconds waitForSeconds = new WaitForSeconds(3);
        private NavMeshAgent navAgent;

        private bool isTriggeredSkill;
        private float timePassthrough;

        private bool isAI;

        private SpaceEntityStatus status;

        public override void Setup(PlayerMech playerMech, SkillDataSettings settings, bool isMainPlayer)
        {
            var jumpSkillSettings = (JumpSkillData)settings;
            photonView = GetComponent<PhotonView>();
            forceValue = jumpSkillSettings.ForceValue;
            forceMode = jumpSkillSettings.ForceMode;
            mechRigidbody = GetComponent<Rigidbody>();
            navAgent = GetComponent<NavMeshAgent>();
            status = GetComponent<SpaceEntityStatus>();
            // A NavMeshAgent marks an AI mech; players have none.
            isAI = navAgent != null;

            // Bit mask with the Ground and Environment layers set, used by the landing raycast.
            groundLayer = (1 << LayerMask.NameToLayer("Ground")) | (1 << LayerMask.NameToLayer("Environment"));

            mTransform = transform;
        }

        public override void Cast(float reduceTime)
        {
            if (photonView.isMine) //only want player to do this.
            {
                IsUsing = true;
                Vector3 additionalVector = mechRigidbody.velocity;
                if (isAI)
                {
                    timePassthrough = 0;
                    // AI push is the direction of travel times 20% of the force, so a force of
                    // 34500 gives 6900 sideways whatever the speed, and none if the agent is
                    // stopped.
                    additionalVector = navAgent.velocity.normalized * forceValue * 0.2f;
                    additionalVector.y = 0;
                    isTriggeredSkill = true;
                    // Turned off for the jump; Update turns it back on after landing.
                    navAgent.enabled = false;
                }
                jumpVector = Vector3.up * forceValue + additionalVector;
                mechRigidbody.AddForce(jumpVector, forceMode);
                // IsUsing stays true for a fixed 3 s, whether or not the mech has landed.
                StartCoroutine(TurnOffUsingFlag());
            }
        }

        private System.Collections.IEnumerator TurnOffUsingFlag()
        {
            yield return waitForSeconds;

            IsUsing = false;
        }

        public override void TryStopSkill()
        {
        }

        private void Update()
        {
            // AI
            if (!isAI)
                return;
            if (status.IsDead)
                return;

            // After 3 s the agent comes back once a 2-unit downward ray hits ground or
            // environment, or after 7 s in any case; the timer pauses while the mech is dead.
            if (isTriggeredSkill && timePassthrough > 3)
            {
                var raycastHitDistance = 2f;
                if (timePassthrough > 7 || Physics.Raycast(mTransform.position, -mTransform.up, raycastHitDistance, groundLayer))
                {
                    navAgent.enabled = true;
                    isTriggeredSkill = false;
                }
            }

            timePassthrough += Time.deltaTime;
        }
    }
}
