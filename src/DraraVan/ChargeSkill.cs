/*
 * Gives a mech a one-shot physics lunge. Setup reads the force, duration and force mode from
 * ChargeSkillData. Cast runs only on the owning client: it builds a forward-and-up vector and
 * starts a coroutine that applies the force once, then clears IsUsing after the charge time. For
 * AI mechs, Cast switches the NavMeshAgent off and Update turns it back on once the mech lands or
 * enough time has passed.
 */
using System.Collections;
using Mech.Data;
using UnityEngine;
using UnityEngine.AI;

namespace DraraVan
{
    public class ChargeSkill : MechSkill
    {
        private PhotonView photonView;

        private float chargeForce = 60.0f;
        private float chargeTime = 0.3f;

        private ForceMode forceMode;

        private Transform mechTransform;
        private Rigidbody mechRigidbody;

        private Vector3 chargeVector;

        private float timer;

        private NavMeshAgent navAgent;

        private bool isTriggeredSkill;
        private float timePassthrough;

        public int groundLayer;

        public Transform mTransform;

        private bool isAI;

        public override void Setup(PlayerMech playerMech, SkillDataSettings settings, bool isMainPlayer)
        {
            // The cast throws if the settings object is not a ChargeSkillData.
            var setting = (ChargeSkillData)settings;

            photonView = GetComponent<PhotonView>();
            chargeForce = setting.ChargeForce;
            chargeTime = setting.ChargeTime;
            forceMode = setting.ForceMode;

            mechRigidbody = GetComponent<Rigidbody>();
            mechTransform = transform;

            navAgent = GetComponent<NavMeshAgent>();

            // A NavMeshAgent on the same object is what marks this mech as AI-driven.
            isAI = navAgent != null;

            groundLayer = 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Environment");

            mTransform = transform;
        }

        public override void Cast(float reduceTime)
        {
            if(photonView.isMine)
            {
                IsUsing = true;
                timer = 0.0f;

                if(isAI)
                {
                    timePassthrough = 0.0f;
                    isTriggeredSkill = true;
                    // The agent is switched off so the rigidbody force can move the mech; Update
                    // re-enables it later.
                    navAgent.enabled = false;
                }

                // Half of up is added to forward so the lunge also lifts; with chargeForce 60 the
                // vector is 60 along forward plus 30 along up.
                chargeVector = (mechTransform.forward + mechTransform.up * 0.5f) * chargeForce;
                StartCoroutine(ChargeMove());
            }
        }

        public override void TryStopSkill()
        {
            
        }

        private IEnumerator ChargeMove()
        {
            yield return new WaitForEndOfFrame();

            // The force is applied once; the loop after it only keeps IsUsing true for chargeTime
            // seconds.
            mechRigidbody.AddForce(chargeVector, forceMode);
            while(timer <= chargeTime)
            {
                timer += Time.deltaTime;
                yield return null;
            }

            IsUsing = false;

        }

        void Update()
        {
            if(isAI)
            {
                // The agent stays off for at least 1.5 s after the cast. It returns when Ground or
                // Environment lies within 2 units below, or unconditionally after 7 s.
                if(isTriggeredSkill && timePassthrough > 1.5f)
                {
                    if (timePassthrough > 7.0f || Physics.Raycast(mTransform.position, -mTransform.up, 2.0f, groundLayer))
                    {
                        navAgent.enabled = true;
                        isTriggeredSkill = false;
                    }
                }

                timePassthrough += Time.deltaTime;
            }
        }
    }
}
