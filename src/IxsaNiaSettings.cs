/*
 * Loads the music volume, sound volume and language from PlayerPrefs when constructed, and writes
 * each change straight back, so the values persist between sessions. Volumes default to 1 and the
 * language defaults to the name of Application.systemLanguage.
 */
using UnityEngine;

public class IxsaNiaSettings
{
    public float MusicVolume // 音樂設定
    {
        get;
        private set;
    }
    public float SoundVolume // 音效設定
    {
        get;
        private set;
    }
    public string Language // 語系設定
    {
        get;
        private set;
    }
    string strMusicKey = "music";
    string strSoundKey = "sound";
    string strLanguageKey = "language";

    /// <summary>
    /// constructer
    /// </summary>
    public IxsaNiaSettings()
    {
        MusicVolume = PlayerPrefs.GetFloat(strMusicKey, 1);
        SoundVolume = PlayerPrefs.GetFloat(strSoundKey, 1);
        Language = PlayerPrefs.GetString(strLanguageKey, Application.systemLanguage.ToString());
    }

    /// <summary>
    /// 更新音樂啟閉設定 (總開關)
    /// </summary>
    /// <param name="enable">開啟或關閉音樂</param>
    public void UpdateEnableMusic(bool enable)
    {
        MusicVolume = enable ? 1.0f : 0.0f;
        PlayerPrefs.SetFloat(strMusicKey, (enable ? 1.0f : 0.0f));
    }

    /// <summary>
    /// 更新音效啟閉設定 (總開關)
    /// </summary>
    /// <param name="enable">開啟或關閉音效</param>
    public void UpdateEnableSound(bool enable)
    {
        SoundVolume = enable ? 1.0f : 0.0f;
        PlayerPrefs.SetFloat(strSoundKey, (enable ? 1.0f : 0.0f));
    }

    /// <summary>
    /// 更新語系設定
    /// </summary>
    public void UpdateLanguage(string language)
    {
        Language = language;
        PlayerPrefs.SetString(strLanguageKey, language);
    }
}
