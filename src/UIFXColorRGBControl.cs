/*
 * Flashes a UI Image's color. Play resets the Image to originColor and runs the TweenColor from
 * originColor to targetColor, and when it finishes TweenColorCB plays it once more in reverse,
 * with isStart telling the callback which leg ended. GoColorChange and BackColorChange lerp the
 * RGB channels from origin_0_1 to target_0_1 and back, the first starting the second when done,
 * and their handles let RevertOrigin stop them. Disabling the object restores the origin color.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIFXColorRGBControl : MonoBehaviour
{

	[SerializeField]
	float duration = 1f;
	[SerializeField]
	Vector3 origin_0_1 = Vector3.zero;
	[SerializeField]
	Vector3 target_0_1 = Vector3.one;
	[SerializeField]
	Color originColor = Color.white;
	[SerializeField]
	Color targetColor = Color.white;
	[SerializeField]
	TweenColor tweenColor;
	Image image;
	Color color;
	Coroutine goCoroutine;
	Coroutine backCoroutine;

	bool isStart;

	void Start()
	{
		// tweenColor must be assigned in the inspector, since the listener is added without a null
		// check.
		tweenColor.OnFinished.AddListener(TweenColorCB);
	}

	void OnDisable()
	{
		RevertOrigin();
	}

	public void Play()
	{
		// Resetting first lets a Play during a running flash restart cleanly from originColor.
		RevertOrigin();
		PlayTweenColor(true);
	}

	void PlayTweenColor(bool start)
	{
		isStart = start;
		tweenColor.from = start ? originColor : targetColor;
		tweenColor.to = start ? targetColor : originColor;
		tweenColor.ResetToBeginning();
		tweenColor.enabled = true;
	}

	void TweenColorCB()
	{
		tweenColor.enabled = false;
		// The reverse leg clears isStart, so the callback after it stops instead of looping.
		if (isStart)
		{
			PlayTweenColor(false);
		}
	}

	void CacheImage()
	{
		if (image == null)
			image = GetComponent<Image>();
	}

	IEnumerator GoColorChange()
	{
		float currentR = origin_0_1.x;
		float currentG = origin_0_1.y;
		float currentB = origin_0_1.z;

		float lerpTime = 0;
		float lerpR = 0f;
		float lerpG = 0f;
		float lerpB = 0f;

		// Mathf.Lerp clamps t at 1, so once lerpTime reaches duration every channel equals its
		// target exactly and the loop ends; with duration 1 and 0.5s frames, t goes 0.5 then 1.
		while (image.color.r != target_0_1.x || image.color.g != target_0_1.y || image.color.b != target_0_1.z)
		{
			lerpTime += Time.deltaTime;
			if (image.color.r != target_0_1.x)
			{
				lerpR = Mathf.Lerp(currentR, target_0_1.x, lerpTime / duration);
			}
			if (image.color.g != target_0_1.y)
			{
				lerpG = Mathf.Lerp(currentG, target_0_1.y, lerpTime / duration);
			}
			if (image.color.b != target_0_1.z)
			{
				lerpB = Mathf.Lerp(currentB, target_0_1.z, lerpTime / duration);
			}

			color.r = lerpR;
			color.g = lerpG;
			color.b = lerpB;
			// Alpha is forced opaque on every frame.
			color.a = 1f;
			image.color = color;

			yield return null;
		}

		goCoroutine = null;
		backCoroutine = StartCoroutine(BackColorChange());
	}

	IEnumerator BackColorChange()
	{
		float currentR = target_0_1.x;
		float currentG = target_0_1.y;
		float currentB = target_0_1.z;

		float lerpTime = 0;
		float lerpR = 0f;
		float lerpG = 0f;
		float lerpB = 0f;

		// Mirrors the forward loop, ending when every channel exactly matches origin_0_1.
		while (image.color.r != origin_0_1.x || image.color.g != origin_0_1.y || image.color.b != origin_0_1.z)
		{
			lerpTime += Time.deltaTime;
			if (image.color.r != origin_0_1.x)
			{
				lerpR = Mathf.Lerp(currentR, origin_0_1.x, lerpTime / duration);
			}
			if (image.color.g != origin_0_1.y)
			{
				lerpG = Mathf.Lerp(currentG, origin_0_1.y, lerpTime / duration);
			}
			if (image.color.b != origin_0_1.z)
			{
				lerpB = Mathf.Lerp(currentB, origin_0_1.z, lerpTime / duration);
			}

			color.r = lerpR;
			color.g = lerpG;
			color.b = lerpB;
			color.a = 1f;
			image.color = color;

			yield return null;
		}

		backCoroutine = null;
	}

	void RevertOrigin()
	{
		CacheImage();

		// The cached color takes the origin_0_1 channels, while the Image itself is set to
		// originColor.
		color.r = origin_0_1.x;
		color.g = origin_0_1.y;
		color.b = origin_0_1.z;
		color.a = 1f;

		tweenColor.enabled = false;
		image.color = originColor;

		if (goCoroutine != null)
			StopCoroutine(goCoroutine);

		if (backCoroutine != null)
			StopCoroutine(backCoroutine);
	}
}
