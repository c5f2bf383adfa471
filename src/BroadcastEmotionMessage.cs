/*
 * Shows an emote broadcast as a colored player name beside an emote sprite. The sprite comes from
 * the scene's EmotePanelControl, which every instance shares through a static field found by tag.
 */
using UnityEngine;
using UnityEngine.UI;

public class BroadcastEmotionMessage : BroadcastMessageBase
{
    [SerializeField]
    private Text playerName;
    [SerializeField]
    private Image emotionImage;

    private static EmotePanelControl emoteControl;

    protected override void Awake()
    {
        base.Awake();

        FindEmoteControl();
    }

    /// <summary>
    /// Looks the control up while it is unset; any message's OnDestroy clears it.
    /// </summary>
    private static void FindEmoteControl()
    {
        if (emoteControl == null)
        {
            GameObject controlObj = GameObject.FindWithTag("EmoteControl");
            if (controlObj != null)
            {
                emoteControl = controlObj.GetComponent<EmotePanelControl>();
            }
        }
    }

    private void OnDestroy()
    {
        emoteControl = null;
    }

    public override void Say(string message, bool isAlly)
    {
        FindEmoteControl();
        if (emoteControl == null)
        {
            return;
        }

        // Expects "name[e]emoteKey", e.g. "Ace[e]smile" splits into the name Ace and the key
        // smile. The name is wrapped in the ally or enemy color hex.
        string[] splitText = message.Split(new string[] { "[e]" }, System.StringSplitOptions.RemoveEmptyEntries);
        playerName.text = string.Format("<color=\"{0}\">{1}</color>", isAlly ? allyColorHex : enemyColorHex, splitText[0]);

        // An unknown key leaves the previous sprite in place.
        if (emoteControl.EmoteCollection.ContainsKey(splitText[1]))
        {
            emotionImage.sprite = emoteControl.EmoteCollection[splitText[1]];
        }
    }
}
