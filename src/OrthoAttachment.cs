/*
 * Shows an attachment icon at native size, offset by the sum of its grid bounds times a fixed
 * unit.
 */
using UnityEngine;
using UnityEngine.UI;

public class OrthoAttachment : MonoBehaviour
{
	[SerializeField] private Image orthoIcon;

	private float orthoUnit = 31.5f;

	public void Init(Sprite icon, int minX, int minY, int maxX, int maxY)
	{
		orthoIcon.sprite = icon;
		orthoIcon.color = Color.white;
		orthoIcon.SetNativeSize();
		// For example, minX 0 and maxX 2 give x = 2 * 31.5 = 63.
		orthoIcon.transform.localPosition = new Vector3((maxX + minX) * orthoUnit, (maxY + minY) * orthoUnit, 0);
	}
}
