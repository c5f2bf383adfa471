/*
 * Keeps one camera alive across scenes and renders a mech into a chosen serialized render texture:
 * the camera is parented to the target with the set offset and rotation, renders once, and after
 * the frame ends returns under this object.
 */
using System.Collections;
using UnityEngine;

namespace IxsaNia
{
	public class MechSnapshotControl : MonoBehaviour
	{
		public static MechSnapshotControl Instance;

		[SerializeField]
		RenderTexture[] snapshots;
		[SerializeField]
		Camera mechCamera;
		[SerializeField]
		Vector3 cameraOffset = Vector3.zero;
		[SerializeField]
		Vector3 cameraRotation = Vector3.zero;

		void Awake()
		{
			// The first instance persists; later copies destroy themselves.
			if (Instance == null)
			{
				Instance = this;
				DontDestroyOnLoad(this.gameObject);
				return;
			}

			if (Instance != this)
			{
				Destroy(this.gameObject);
			}
		}

		/// <summary>Takes a mech snapshot.</summary>
		/// <param name="index">Snapshot container index.</param>
		/// <param name="target">Mech body</param>
		public IEnumerator TakeSnapshot(int index, Transform target)
		{
			mechCamera.transform.parent = target;
			mechCamera.transform.localScale = Vector3.one;
			mechCamera.transform.localPosition = this.cameraOffset;
			mechCamera.transform.localEulerAngles = this.cameraRotation;
			// The camera keeps this target texture afterwards.
			mechCamera.targetTexture = this.snapshots[index];
			mechCamera.Render();

			yield return new WaitForEndOfFrame();

			mechCamera.transform.parent = transform;
		}
	}
}
