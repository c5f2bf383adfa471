/*
 * Shows a broadcast message as plain text; the ally flag is ignored.
 */
using UnityEngine;
using UnityEngine.UI;

public class BroadcastCommonMessage : BroadcastMessageBase
{
    [SerializeField]
    private Text messageText;

    public override void Say(string message, bool isAlly)
    {
        messageText.text = message;
    }
}
