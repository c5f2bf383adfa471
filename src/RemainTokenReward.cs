/*
 * Shows the token count against a cap of 60 and, below the cap, a countdown to the next refill.
 * SetRemainToken writes the count and starts the countdown. Update then polls AddTokensCounter,
 * redraws only when the remaining seconds change, and at zero stops and asks GameSparksManager for
 * fresh token info.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RemainTokenReward : MonoBehaviour
{
    [SerializeField]
    private Text remainTimeText;
    [SerializeField]
    private Text remainTokenText;

    private string strRemainTokenFormat = "{0}/{1}";
    private string strRemainTimeFormat = "+10 tokens in {0}";

    private int maxToken = 60;
    private long remainTime = -1;

    private bool isCountdown;

    private string strRefillRemainTime;

    public void SetRemainToken(int remainTokenAmount)
    {
        // Reset to -1 so the next Update reads the counter again instead of keeping the old value.
        remainTime = -1;
        remainTokenText.text = string.Format(strRemainTokenFormat, remainTokenAmount.ToString(), maxToken.ToString());
        bool isMax = (remainTokenAmount >= maxToken);
        remainTimeText.gameObject.SetActive(!isMax);

        if (!isMax)
        {
            isCountdown = true;
        }
    }

    void Update()
    {
        if(isCountdown == false)    return;

        // This checks the value read on an earlier frame, so the refresh request goes out one
        // frame after the counter reaches zero.
        if (remainTime == 0)
        {
            isCountdown = false;
            GameSparksManager.Instance.PlayerTokenInfo(false);
        }
        else
        {
            if (remainTime == AddTokensCounter.Instance.GetRemainTime())    return;

            remainTime = AddTokensCounter.Instance.GetRemainTime();
            remainTimeText.text = string.Format(strRemainTimeFormat, GetTimeString(remainTime));
        }
    }

    /// <summary>
    /// Keeps at most two non-zero units, from days down to seconds, and skips zero units: 3725
    /// seconds gives 1H 2M with the 5 seconds dropped, 65 gives 1M 5S, and 0 gives an empty string.
    /// </summary>
    private string GetTimeString(long remainTime)
    {
        strRefillRemainTime = string.Empty;
        TimeSpan remainTS = TimeSpan.FromSeconds(remainTime);

        int showTimeCount = 0;
        int value = remainTS.Days;
        if (value > 0 && showTimeCount < 2)
        {
            strRefillRemainTime += string.Format("{0}D ", value.ToString());
            showTimeCount++;
        }

        value = remainTS.Hours;
        if (value > 0 && showTimeCount < 2)
        {
            strRefillRemainTime += string.Format("{0}H ", value.ToString());
            showTimeCount++;
        }

        value = remainTS.Minutes;
        if (value > 0 && showTimeCount < 2)
        {
            strRefillRemainTime += string.Format("{0}M ", value.ToString());
            showTimeCount++;
        }

        value = remainTS.Seconds;
        if (value > 0 && showTimeCount < 2)
        {
            strRefillRemainTime += string.Format("{0}S", value.ToString());
            showTimeCount++;
        }
        return strRefillRemainTime;
    }
}
