/*
 * Shakes the object tagged MainCamera by jittering its x and y position for a set time, fading the
 * jitter out over the last quarter of that time, then puts the camera back where it would be
 * without the shake.
 */
using UnityEngine;
using System.Collections;
public class CaltavioCameraShake : MonoBehaviour
{
    public float Duration = 0.1f;
    public float Magnitude = 0.2f;

    Transform cameraTrans;
    Vector3 shakePosition = Vector3.zero;
    Coroutine shakingCoroutine;

    void Awake()
    {
        cameraTrans = GameObject.FindWithTag("MainCamera").transform;
    }

    public void Shake(float duration, float magnitude)
    {
        Duration = duration;
        Magnitude = magnitude;
        shakingCoroutine = StartCoroutine(Shake());
    }

    /// <summary>
    /// Stopping the coroutine skips its final restore, so the camera stays at its last shaken
    /// position.
    /// </summary>
    public void ResetShake()
    {
        if(shakingCoroutine != null)
        {
            StopCoroutine(shakingCoroutine);
        }
    }

    IEnumerator Shake()
    {
        float elapsed = 0.0f;
        Vector3 originalCamPos = cameraTrans.position;
        Vector3 offset = Vector3.zero;

        while (elapsed < Duration)
        {
            // Taking off last frame's offset recovers the unshaken position, so camera movement
            // made by other code during the shake is kept.
            originalCamPos = cameraTrans.position - offset;
            elapsed += Time.deltaTime;

            float percentComplete = elapsed / Duration;
            // damper stays 1 for the first 75% of Duration and falls linearly to 0 at the end; at
            // 87.5%, 4 * 0.875 - 3 = 0.5, so damper is 0.5.
            float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);

            // map value to [-1, 1]
            float x = Random.value * 2.0f - 1.0f;
            float y = Random.value * 2.0f - 1.0f;
            x *= Magnitude * damper;
            y *= Magnitude * damper;

            shakePosition.Set(originalCamPos.x + x, originalCamPos.y + y, originalCamPos.z);

            cameraTrans.position = shakePosition;
            offset = shakePosition - originalCamPos;

            yield return null;
        }

        cameraTrans.position = originalCamPos;
    }
}
