/*
 * Plays the 3D "Footstep" sound, following this transform, whenever it is called while the mech's
 * movement component reports it is grounded.
 */
using UnityEngine;

public class MechFootstepSoundEventHandler : MonoBehaviour
{
	private Transform mTransform;
	private Mech.MechMovement mechMove;

	void Awake()
	{
		mTransform = transform;
		// Requires a child at "Mech Control/Movement"; if none exists, Find returns null and this
		// line throws.
		mechMove = transform.Find("Mech Control/Movement").GetComponent<Mech.MechMovement>();
	}

	public void PlayFootstepSound()
	{
		if (mechMove.IsGrounded)
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DFollowTransform("Footstep", mTransform);
	}
}
