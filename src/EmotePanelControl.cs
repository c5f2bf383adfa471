/*
 * Opens and closes an emote panel and sends the chosen emotes. Awake indexes the panel's sprites
 * by name. SendEmote builds a message from the player name, a keyword and the sprite name, then
 * sends it over the Photon view set by SetupPhotonView, or straight into the local broadcast
 * messages when no view is set. Open and Close play one clip forward or backward.
 */
using System.Collections.Generic;
using System.Text;
using DraraVan;
using UnityEngine;
using UnityEngine.UI;

public class EmotePanelControl : MonoBehaviour
{
    public Dictionary<string, Sprite> EmoteCollection = new Dictionary<string, Sprite>();

    public enum Channel
    {
        All,
        Team
    }

    [SerializeField]
    private GameObject teamEmotes;
    [SerializeField]
    private Animation openAnimation;

    private Channel currentChannel;
    private readonly StringBuilder message= new StringBuilder();
    private PhotonView photonView;

    private string emoteOpenClipName = "emote_open";
    private string emoteKeyword = "[e]";

    private void Awake()
    {
        teamEmotes.SetActive(true);
        // Receivers look the emote up by sprite name, so the panel's emote images fill the
        // collection.
        foreach (var image in teamEmotes.GetComponentsInChildren<Image>(true))
        {
            // Sprites with the same name overwrite each other, so the last one found is kept.
            EmoteCollection[image.sprite.name] = image.sprite;
        }
    }

    private void OnDestroy()
    {
        if (EmoteCollection != null)
        {
            EmoteCollection.Clear();
            EmoteCollection = null;
        }
    }

    public void SetupPhotonView(PhotonView view)
    {
        photonView = view;
    }

    public void Open()
    {
        openAnimation.Stop();
        openAnimation[emoteOpenClipName].speed = 1f;
        openAnimation.Play();
    }

    public void Close()
    {
        openAnimation.Stop();
        openAnimation[emoteOpenClipName].speed = -1f;
        // Playing backward starts at the clip's end, with the length taken from the Animation on
        // this same GameObject.
        openAnimation[emoteOpenClipName].time = GetComponent<Animation>()[emoteOpenClipName].length;
        openAnimation.Play();
    }

    public void SetupChannel(int channel)
    {
        // 0 selects All and 1 selects Team; the channel goes out with every later emote.
        currentChannel = (Channel)channel;
    }

    public void SendEmote(Image emoteImage)
    {
        // The builder is shared between calls, so it is emptied first.
        message.Remove(0, message.Length);
        var teamInt = 0;
        var senderName = GameMain.Instance.Player.PlayerName;
        teamInt = (int)PhotonNetwork.player.CustomProperties["Team"];
        // The message is the sender's name, the keyword and the sprite name, so receivers show
        // the name and find the emote by sprite name.
        message.Append(senderName).Append(emoteKeyword).Append(emoteImage.sprite.name);

        if (photonView != null)
        {
            // Sent to every client, this one included, along with the sender's team number and
            // channel.
            photonView.RPC("RemoteEmote", PhotonTargets.All, teamInt, message.ToString(), currentChannel);
        }
        else
        {
            BroadcastMessageControl.Instance.AddMessage(message.ToString(), true, BroadcastMessageControl.MessageType.Emotion);
        }

        Close();
    }
}
