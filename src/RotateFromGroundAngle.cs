/*
 * Each frame, eases a parented object's rotation toward its parent's heading, tilted so the
 * parent's up lines up with the ground normal below.
 */
using UnityEngine;

public class RotateFromGroundAngle : MonoBehaviour
{
	private int groundLayer;
	private Transform mTransform;

	private Unity.Collections.NativeArray<RaycastHit> results;
	private Unity.Collections.NativeArray<RaycastCommand> commands;
	
	private void Awake() 
	{
		groundLayer = 1 << LayerMask.NameToLayer("Ground");
		mTransform = transform;
	}
	
	void Update () 
	{
		if (transform.parent == null) 
		{ 
			return; 
		}
        RaycastHit hit;
		// Probes 2 units straight down against Ground only; on a miss, hit stays default and its
		// collider is null.
		Physics.Raycast(transform.position, -Vector3.up, out hit, 2f, groundLayer);
		
		if (hit.collider != null) 
		{
			Quaternion lookrot = Quaternion.LookRotation(mTransform.parent.forward, mTransform.parent.up);
			Quaternion rotFromTo = Quaternion.FromToRotation(mTransform.parent.up, hit.normal);
            // Slerp moves deltaTime * 4 of the way per frame, about 0.067 at 60 fps, so the tilt
            // settles gradually.
            mTransform.rotation = Quaternion.Slerp(mTransform.rotation, rotFromTo * lookrot, Time.deltaTime * 4f);
		}
	}
}
