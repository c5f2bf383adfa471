/*
 * Plays and stops game sounds through MasterAudio, addressing each sound group by the name of an
 * AudioClip assigned in the Inspector. The two background tracks are simply started or stopped by
 * that name. The four button sounds and PlayCustomAudio first check that a group with the name
 * exists, log a warning and return if it does not, and otherwise play it at the sound volume held
 * in GameMain's settings.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class AudioControl : MonoBehaviour
{
    /// <summary>
    /// Only the clip names are used at run time; each must match the name of a MasterAudio sound
    /// group for it to play.
    /// </summary>
    [SerializeField]
    AudioClip
    LoginBgMusic,
    HangarBgMusic,
    returnSFX,
    clickSFX,
    confirmSFX,
    speedupSFX;

    public void EnableLoginBGM(bool enable)
    {
        if (enable)
        {
            MasterAudio.PlaySound(LoginBgMusic.name);
        }

        else
        {
            // StopAllOfSound stops every playing voice of the group, so repeated PlaySound calls
            // are all silenced by one call here.
            MasterAudio.StopAllOfSound(LoginBgMusic.name);
        }
    }

    public void EnableHangarBGM(bool enable)
    {
        if (enable)
        {
            MasterAudio.PlaySound(HangarBgMusic.name);
        }

        else
        {
            MasterAudio.StopAllOfSound(HangarBgMusic.name);
        }
    }

    public void ClickReturnBtnAudio()
    {
        if(returnSFX == null)
        {
            Debug.LogWarning("Return SFX is null");
            return;
        }

        // GetGroupInfo returns null for a name with no sound group, which is used here as the
        // existence check before playing.
        var sfx = MasterAudio.GetGroupInfo(returnSFX.name);
        if(sfx == null)
        {
            Debug.LogWarning("Invalid Audio Name: " + returnSFX.name);
            return;
        }

        // The settings value is passed as the volume for this one play of the group.
        MasterAudio.PlaySound(returnSFX.name, GameMain.Instance.IxsaNiaSettings.SoundVolume);
    }

    public void ClickBtnAudio()
    {
        if (clickSFX == null)
        {
            Debug.LogWarning("Return SFX is null");
            return;
        }

        var sfx = MasterAudio.GetGroupInfo(clickSFX.name);
        if (sfx == null)
        {
            Debug.LogWarning("Invalid Audio Name: " + clickSFX.name);
            return;
        }

        MasterAudio.PlaySound(clickSFX.name, GameMain.Instance.IxsaNiaSettings.SoundVolume);
    }

    public void ClickConfirmBtnAudio()
    {
        if (confirmSFX == null)
        {
            Debug.LogWarning("Return SFX is null");
            return;
        }

        var sfx = MasterAudio.GetGroupInfo(confirmSFX.name);
        if (sfx == null)
        {
            Debug.LogWarning("Invalid Audio Name: " + confirmSFX.name);
            return;
        }

        MasterAudio.PlaySound(confirmSFX.name, GameMain.Instance.IxsaNiaSettings.SoundVolume);
    }

    public void ClickSpeedUpBtnAudio()
    {
        if (speedupSFX == null)
        {
            Debug.LogWarning("Return SFX is null");
            return;
        }

        var sfx = MasterAudio.GetGroupInfo(speedupSFX.name);
        if (sfx == null)
        {
            Debug.LogWarning("Invalid Audio Name: " + speedupSFX.name);
            return;
        }

        MasterAudio.PlaySound(speedupSFX.name, GameMain.Instance.IxsaNiaSettings.SoundVolume);
    }

    /// <summary>
    /// Same existence check and volume as the button sounds, but for any group name the caller
    /// gives; an unknown name is only logged.
    /// </summary>
    public void PlayCustomAudio(string audioName)
    {
        var sfx = MasterAudio.GetGroupInfo(audioName);
        if (sfx == null)
        {
            Debug.LogWarning("Invalid Audio Name: " + audioName);
            return;
        }

        MasterAudio.PlaySound(audioName, GameMain.Instance.IxsaNiaSettings.SoundVolume);
    }
}
