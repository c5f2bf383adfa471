/*
 * Setup creates a follower object under the given parent with unit scale and identity local
 * rotation. Every frame afterwards, Update copies this muzzle's world position onto the follower.
 */
using UnityEngine;

public class Muzzle : MonoBehaviour
{
	public Transform MuzzleFollower { get; private set; }

	private Transform mTransform;

	public void Setup(Transform parent)
	{
		mTransform = transform;

		GameObject follower = new GameObject("MuzzleFollower");
		follower.transform.parent = parent;
		follower.transform.localScale = Vector3.one;
		follower.transform.localRotation = Quaternion.identity;

		MuzzleFollower = follower.transform;
	}

	private void Update()
	{
		// Update does nothing until Setup has been called.
		if (MuzzleFollower == null)
			return;

		MuzzleFollower.position = mTransform.position;
	}
}
