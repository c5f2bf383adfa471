/*
 * Flies one token icon in two legs, then fades and scales it out. SetTokenAnim resets color,
 * position and scale, stores the durations and starts PlayAnim. PlayAnim moves in local space to
 * the gather point, waits for the pause, moves in world space to the final point, and then starts
 * the alpha and scale tweens; the scale tween's callback hides the object. Disabling stops the
 * coroutine and keeps the object inactive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TokenAnimation : MonoBehaviour
{
    [SerializeField]
    private TweenScale tweenScale;
    [SerializeField]
    private TweenAlpha tweenAlpha;

    private Image icon;

    private float gatherDuratoin;
    private float chestDuratoin;
    private float pause;
    private WaitForSeconds waitForSeconds;
    private Coroutine coroutine;

    void OnDisable()
    {
        if (coroutine != null)
            StopCoroutine(coroutine);

        this.gameObject.SetActive(false);
    }

    public void SetTokenAnim(float pauseTime, float gatherTime, float chestTime, Vector3 originPos, Vector3 gatherPos, Vector3 finalPos)
    {
        tweenAlpha.enabled = false;
        if(icon == null)
        {
            icon = GetComponent<Image>();
        }
        icon.color = Color.white;

        transform.position = originPos;
        transform.localScale = Vector3.one;

        gatherDuratoin = gatherTime;
        chestDuratoin = chestTime;
        pause = pauseTime;
        waitForSeconds = new WaitForSeconds(pauseTime);

        if (coroutine != null)
            StopCoroutine(coroutine);

        this.gameObject.SetActive(true);

        // A coroutine can start only if the whole hierarchy is active; under an inactive parent
        // the object is switched off again instead.
        if(this.gameObject.activeInHierarchy)
        {
            coroutine = StartCoroutine(PlayAnim(gatherPos, finalPos));
        }
        else
        {
            this.gameObject.SetActive(false);
        }
    }

    IEnumerator PlayAnim(Vector3 gatherPos, Vector3 finalPos)
    {
        Vector3 originPos = transform.localPosition;

        var time = 0f;
        // The loop stops within 0.1 units instead of on exact equality; Lerp clamps at t = 1, so
        // gatherPos is reached once time passes gatherDuratoin at the latest, and the position is
        // then snapped exactly.
        while (Vector3.Distance(transform.localPosition, gatherPos) > 0.1f)
        {
            time += Time.deltaTime;
            transform.localPosition = Vector3.Lerp(originPos, gatherPos, time / gatherDuratoin);
            yield return null;
        }
        transform.localPosition = gatherPos;

        yield return waitForSeconds;

        // The second leg works in world space; Vector3.Slerp interpolates direction and length
        // from the origin, so the path curves instead of running straight.
        originPos = transform.position;
        time = 0f;
        while (Vector3.Distance(transform.position, finalPos) > 0.1f)
        {
            time += Time.deltaTime;
            transform.position = Vector3.Slerp(originPos, finalPos, time / chestDuratoin);
            yield return null;
        }
        transform.position = finalPos;

        coroutine = null;
        tweenAlpha.ResetToBeginning();
        tweenAlpha.enabled = true;
        tweenScale.Play(TweenCB);
    }

    void TweenCB()
    {
        this.gameObject.SetActive(false);
    }
}
