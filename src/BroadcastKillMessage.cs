/*
 * Shows a kill broadcast as two colored names around an icon, then fades all three out.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BroadcastKillMessage : BroadcastMessageBase
{
    [SerializeField]
    private Text playerLeftText;
    [SerializeField]
    private Text playerRightText;
    [SerializeField]
    private Image icon;

    WaitForSeconds waitForSeconds = new WaitForSeconds(3);

    /// <summary>
    /// Builds the text that Say splits, e.g. string.Format(MessageFormat, "A", "B") gives "A[-]B".
    /// </summary>
    public const string MessageFormat = "{0}[-]{1}";

    public override void Say(string message, bool isAlly = true)
    {
        string[] splitText = message.Split(new string[] { "[-]" }, System.StringSplitOptions.RemoveEmptyEntries);

        icon.color = Color.white;
        // The left name takes the sender side's color and the right name takes the opposite color.
        playerLeftText.color = isAlly ? allyColor : enemyColor;
        playerRightText.color = isAlly ? enemyColor : allyColor;

        playerLeftText.text = splitText[0];
        playerRightText.text = splitText[1];

        StartCoroutine(FadeOut());
    }

    /// <summary>
    /// Waits the cached 3 seconds, then fades each element to zero alpha over 1 second.
    /// </summary>
    private IEnumerator FadeOut()
    {
        yield return waitForSeconds;

        playerLeftText.CrossFadeAlpha(0, 1, true);
        playerRightText.CrossFadeAlpha(0, 1, true);
        icon.CrossFadeAlpha(0, 1, true);
    }
}
