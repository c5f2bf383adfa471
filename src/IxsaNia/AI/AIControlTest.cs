/*
 * On left click, raycasts from the mouse through the camera up to 1000 units against the ground
 * layers and sends the agent to the hit point.
 */
using UnityEngine;

namespace IxsaNia.AI
{
	public class AIControlTest : MonoBehaviour
	{
		[SerializeField]
		UnityEngine.AI.NavMeshAgent agent;

		[SerializeField]
		Camera mainCamera;
		[SerializeField]
		LayerMask groundLayer;

		void Awake()
		{
		}

		void Update()
		{
			if (Input.GetMouseButtonDown(0))
			{
				RaycastHit hit;
				if (Physics.Raycast(mainCamera.ScreenPointToRay(Input.mousePosition), out hit, 1000f, groundLayer))
				{
					Debug.Log("go: " + hit.point);
					agent.SetDestination(hit.point);
				}
			}
		}
	}
}
