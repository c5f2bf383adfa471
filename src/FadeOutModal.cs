/*
 * Shows a short message banner that fades out on its own. ShowMsg and ShowWarningMsg differ only
 * in the colors they apply. Both restart the intro tweens, make the panel opaque and block
 * raycasts, then start a coroutine that waits delayFadeout seconds before Update begins lowering
 * the alpha. A new message arriving during the wait or the fade restarts the whole cycle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FadeOutModal : MonoBehaviour
{
    [SerializeField]
    private Text messageText;
    [SerializeField]
    private Image bgImage;
    [SerializeField]
    private Image gradationImage;
    [SerializeField]
    private Color warningBgColor = Color.white;
    [SerializeField]
    private Color warningGradationColor = Color.white;
    [SerializeField]
    private Color msgBgColor = Color.white;
    [SerializeField]
    private Color msgGradationColor = Color.white;
    [SerializeField]
    private TweenPos contentTweenPos;
    [SerializeField]
    private TweenScale bgTweenScale;
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private float delayFadeout;
    [SerializeField]
    private float duration;
    private float timer = 0;
    private bool isStartFadeout = false;
    /// <summary>
    /// Created once with the first delayFadeout value and then reused, so later changes to
    /// delayFadeout don't take effect.
    /// </summary>
    private WaitForSeconds waitForSeconds;
    private Coroutine delayFadeoutCoroutine;

    private void Awake()
    {
        this.canvasGroup.alpha = 0;
        this.canvasGroup.blocksRaycasts = false;
    }

    public void ShowMsg(string msg)
    {
        this.bgImage.color = this.msgBgColor;
        this.gradationImage.color = this.msgGradationColor;
        if (this.gameObject.activeInHierarchy == false)
        {
            this.gameObject.SetActive(true);
        }
        this.SetupMsg(msg);
    }

    public void ShowWarningMsg(string msg)
    {
        this.bgImage.color = this.warningBgColor;
        this.gradationImage.color = this.warningGradationColor;
        if (this.gameObject.activeInHierarchy == false)
        {
            this.gameObject.SetActive(true);
        }
        this.SetupMsg(msg);
    }

    private void SetupMsg(string msg)
    {
        this.isStartFadeout = false;
        this.contentTweenPos.ResetToBeginning();
        this.bgTweenScale.ResetToBeginning();
        this.contentTweenPos.PlayForward();
        this.bgTweenScale.PlayForward();
        this.messageText.text = msg;
        this.timer = 0;
        this.canvasGroup.alpha = 1;
        this.canvasGroup.blocksRaycasts = true;

        if (this.delayFadeoutCoroutine != null)
        {
            // Stopping the previous wait keeps an older message's timer from starting the fade of
            // the new one early.
            this.StopCoroutine(this.delayFadeoutCoroutine);
        }
        this.delayFadeoutCoroutine = StartCoroutine(this.DelayFadeout());
    }

    IEnumerator DelayFadeout()
    {
        if (this.waitForSeconds == null)
            this.waitForSeconds = new WaitForSeconds(this.delayFadeout);
        yield return this.waitForSeconds;
        this.isStartFadeout = true;

    }

    private void Update()
    {
        if (this.isStartFadeout == false)
            return;

        this.timer += Time.deltaTime;
        // Each frame subtracts timer / duration · deltaTime, so the fade speeds up. Alpha after t
        // seconds is about 1 − t²/(2·duration) and reaches 0.1 near t = √(1.8·duration), for
        // example about 1.34 s when duration is 1.
        this.canvasGroup.alpha -= this.timer / duration * Time.deltaTime;
        // Below 0.1 the panel snaps to fully hidden and stops blocking raycasts.
        if (this.canvasGroup.alpha <= 0.1f)
        {
            this.canvasGroup.alpha = 0;
            this.canvasGroup.blocksRaycasts = false;
            this.isStartFadeout = false;
        }
    }
}
