/*
 * Plays a countdown animation from a chosen point and fires a callback once the remaining time has
 * elapsed.
 */
using System;
using System.Collections;
using UnityEngine;

public class AnimatorCountdownControl : MonoBehaviour
{
    public Animator CountdownAnimator;
    public float AnimationLength;
    public string PlayStateName = "Start_Text"; //Animator State Name

    private Coroutine countdownCoroutine;

    /// <summary>
    /// forwardTime skips into the clip: with AnimationLength 5 and forwardTime 3, the state starts
    /// at normalized time 0.6 and the callback fires 2 seconds later.
    /// </summary>
    public void StartCountdown(float forwardTime, Action callback = null)
    {
        float countTime = AnimationLength - forwardTime;

        countdownCoroutine = StartCoroutine(Countdown(countTime, callback));
        CountdownAnimator.Play(PlayStateName, 0, forwardTime / AnimationLength);
    }

    /// <summary>
    /// Cancels only the pending callback; the animator keeps playing.
    /// </summary>
    public void StopCountdown()
    {
        if (countdownCoroutine != null)
        {
            StopCoroutine(countdownCoroutine);
        }
    }

    [ContextMenu("Test")]
    void TestCountdown()
    {
        StartCountdown(3);
    }

    private IEnumerator Countdown(float time, Action callback)
    {
        yield return new WaitForSeconds(time);

        if (callback != null)
            callback();
    }
}
