/*
 * Counts down seconds into a Text, refreshing it only when the whole-second value changes, and
 * calls an optional callback at zero. Outside a Photon room it subtracts frame time. Inside a
 * room, the end moment is a room property holding PhotonNetwork time plus the duration, and the
 * remaining time is that end moment minus the current network time, so clients share one deadline.
 * IsPauseCountdown and a zero timeScale hold the time.
 */
using ExitGames.Client.Photon;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// MM:SS formatted countdown
/// </summary>
public class TextCountdownControl : MonoBehaviour
{
    public Text CountdownText;
    public Animator TextAnimator;
    public bool IsPauseCountdown;
    public int CloseToEndSec = 10;
    public Color CloseToEndTextColor = Color.red;
    public string TimeFormat = "{0:D2}:{1:D2}";
    public float CurrentTime { get; private set; }

    [SerializeField] private bool showSecondsOnly = default;
    [SerializeField] private string photonPropertyKeyGameTime = "GameTime";
    
    private string animtorStateName = "Animate";
    private bool isNetworkCountdown;

    private Coroutine countdownCoroutine;

    private double gameTime;

    /// <summary>
    /// Initial CountdownText with time
    /// </summary>
    /// <param name="time">Seconds</param>
    public void InitCountTimerText(float time)
    {
        // Rounds up, so 65.2 seconds shows as 01:06.
        var ts = TimeSpan.FromSeconds(Mathf.CeilToInt(time));
        CountdownText.text = string.Format(TimeFormat, ts.Minutes, ts.Seconds);
    }

    private float targetSeconds;
    public void StartCountdown(float seconds, Action callback = null)
    {
        CurrentTime = seconds;
        countdownCoroutine = StartCoroutine(Countdown(seconds, callback));
    }
    public void StopCountdown()
    {
        if (countdownCoroutine != null)
        {
            StopCoroutine(countdownCoroutine);
        }
    }

    [ContextMenu("Test")]
    private void TestCountdown()
    {
        StartCountdown(15, null);
    }

    private IEnumerator Countdown(float seconds, Action callback)
    {
        int lastSecs = 0;

        targetSeconds = seconds;

        // Chosen once per countdown, so joining or leaving a room afterwards does not switch the
        // mode.
        isNetworkCountdown = PhotonNetwork.room != null;

        if (isNetworkCountdown)
        {
            // Only a client that finds no deadline writes one, and it also stores that deadline in
            // gameTime directly. Other clients read the property inside the loop.
            if (!PhotonNetwork.room.CustomProperties.ContainsKey(photonPropertyKeyGameTime))
            {
                gameTime = PhotonNetwork.time + targetSeconds;
                PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
                {
                    { photonPropertyKeyGameTime,(PhotonNetwork.time + targetSeconds) },
                });
            }
        }

        while (seconds > 0)
        {
            if (isNetworkCountdown && Mathf.Approximately(Time.timeScale, 0))
            {
                // While time is frozen, the deadline keeps moving forward, so on resume the count
                // continues from the last shown second instead of jumping.
                gameTime = PhotonNetwork.time + (lastSecs > 0 ? lastSecs : targetSeconds);

                yield return null;
            }

            // The shown value is the remaining time rounded up, so 9.4 seconds shows as 10.
            int secs = Mathf.CeilToInt(seconds);
            var ts = TimeSpan.FromSeconds(secs);
            if (secs != lastSecs)
            {
                if (showSecondsOnly)
                {
                    // ts.Seconds is the seconds part only, from 0 to 59.
                    CountdownText.text = string.Format(TimeFormat, ts.Seconds);

                }
                else
                {
                    CountdownText.text = string.Format(TimeFormat, ts.Minutes, ts.Seconds);

                }
                // This class never resets the warning color.
                if (secs <= CloseToEndSec)
                {
                    CountdownText.color = CloseToEndTextColor;
                }

                if (TextAnimator != null)
                {
                    TextAnimator.Play(animtorStateName);
                }
            }

            if (isNetworkCountdown)
            {
                if (PhotonNetwork.room != null && PhotonNetwork.room.CustomProperties.ContainsKey(photonPropertyKeyGameTime))
                {
                    if (gameTime == 0)
                    {
                        gameTime = (double)PhotonNetwork.room.CustomProperties[photonPropertyKeyGameTime] - 0.0001;
                    }
                    if (!IsPauseCountdown && Time.timeScale > 0)
                    {
                        seconds = (float)(gameTime - PhotonNetwork.time);
                    }

                    // lastSecs advances only while the room property exists.
                    lastSecs = secs;
                }
            }
            else
            {
                if (!IsPauseCountdown && Time.timeScale > 0)
                {
                    seconds -= Time.deltaTime;
                }
                lastSecs = secs;
            }

            CurrentTime = seconds;

            yield return null;
        }

        // Shows a bare 0 rather than the formatted time.
        CountdownText.text = "0";

        if (callback != null)
        {
            callback();
        }
    }
}
