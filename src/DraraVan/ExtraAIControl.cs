/*
 * Drives a Mech-style vehicle's animator from its nav agent each frame: forward speed is the
 * agent's velocity projected on the facing direction, the Velocity parameter eases toward it by
 * deltaTime, and IsMoving is true once the previous Velocity exceeds 0.1.
 */
using UnityEngine;
using UnityEngine.AI;

namespace DraraVan
{
	public class ExtraAIControl : MonoBehaviour
	{
		MechInfo mechInfo;
		NavMeshAgent navAgent;
		AnimatorStateHandler stateHandler;

		Transform mTransform;

		float currentForwardSpeed = 0f;

		void Start()
		{
			mechInfo = GetComponent<MechInfo>();
			navAgent = GetComponent<NavMeshAgent>();
			stateHandler = GetComponent<AnimatorStateHandler>();

			mTransform = transform;
		}

		void Update()
		{
			// Only Mech-style vehicles drive the animator from the nav agent's speed.
			if (mechInfo.Definition.ControlStyle == VehicleControlStyle.Mech)
			{
				float forwardSpeed = Vector3.Dot(mTransform.forward, navAgent.velocity);
				currentForwardSpeed = stateHandler.GetFloat("Velocity");
				stateHandler.SetFloat("Velocity", Mathf.Lerp(currentForwardSpeed, forwardSpeed, Time.deltaTime));
				stateHandler.SetBool("IsMoving", currentForwardSpeed > 0.1f);
			}
		}
	}
}
