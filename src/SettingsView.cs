/*
 * Drives the settings panel: Start wires every button once and fills fixed labels, while
 * OpenSettings reloads each toggle's state from the settings object and PlayerPrefs before showing
 * the panel. Each toggle handler flips its bool, stores it, and calls CheckSliderState.
 * CheckSliderState moves the slider, recolors its background and swaps the on/off labels; it
 * animates through the SliderAnim coroutine when the panel is active. The account section reads
 * the stored "LoginType" to mark the current provider as connected. After a confirmation modal,
 * ReLoginEvent stores the new provider and reloads the login scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SettingsView : ModalBackEvent {
    [SerializeField]
    private Button closeBtn;
    [SerializeField]
    private Slider musicSlider;
    [SerializeField]
    private Slider soundSlider;
    [SerializeField]
    private Slider graphicSlider;
    [SerializeField]
    private Slider camCenteringSlider;
    [SerializeField]
    private Slider powerSavingSlider;
    [SerializeField]
    private Image musicSliderBg;
    [SerializeField]
    private Image soundSliderBg;
    [SerializeField]
    private Button graphicBtn;
    [SerializeField]
    private Image camCenteringSliderBg;
    [SerializeField]
    private Image powerSavingSliderBg;
    [SerializeField]
    private Button languageBtn;
    [SerializeField]
    private Button restoreBtn;
    [SerializeField]
    private Button supportBtn;
    [SerializeField]
    private Button fbBtn;
    [SerializeField]
    private Button googleBtn;
    [SerializeField]
    private Button gamecenterBtn;
    [SerializeField]
    private Text fbBtnText;
    [SerializeField]
    private Text googleBtnText;
    [SerializeField]
    private Text gcBtnText;
    [SerializeField]
    private Text languageText;
    [SerializeField]
    private Text serverText;
    [SerializeField]
    private Text idText;
    [SerializeField]
    private Text versionText;
    [SerializeField]
    private Text[] musicEnableTexts;
    [SerializeField]
    private Text[] soundEnableTexts;
    [SerializeField]
    private Text[] graphicSelectTexts;
    [SerializeField]
    private Text[] camCentetingTexts;
    [SerializeField]
    private Text[] powerSavingTexts;

    /// <summary>
    /// Background tints set by CheckSliderState: colorOn while a toggle is enabled, colorOff while
    /// it is disabled.
    /// </summary>
    [SerializeField]
    private Color colorOn = new Color(1, 1, 1, 0.5f);
    [SerializeField]
    private Color colorOff = Color.black;

    /// <summary>
    /// Taken from the slider background images in Start, so each of those images must carry a
    /// Button component for its toggle to respond.
    /// </summary>
    private Button musicBtn;
    private Button soundBtn;
    private Button camCenteringBtn;
    private Button powerSavingBtn;
    /// <summary>
    /// Seconds SliderAnim takes to move a slider from its current value to 0 or 1.
    /// </summary>
    private float animDuration = 0.1f;

    /// <summary>
    /// Stored resolution value; anything above ResolutionDefine.Low is drawn as the high slider
    /// position.
    /// </summary>
    private int graphic;
    private bool enableMusic;
    private bool enableSound;
    private bool enableCameraCentering;
    private bool enablePowerSaving;
    private string idFormat = "PLAYER ID: {0}";
    private string versionFormat = "VERSION# {0}";

    private void Start() {
        // Runs before any listener is added; it only changes labels and the enabled flag of the
        // button that matches the stored login type.
        CheckThirdPartyConnectedState();

        closeBtn.onClick.AddListener(ClickClose);

        musicBtn = musicSliderBg.GetComponent<Button>();
        soundBtn = soundSliderBg.GetComponent<Button>();
        camCenteringBtn = camCenteringSliderBg.GetComponent<Button>();
        powerSavingBtn = powerSavingSliderBg.GetComponent<Button>();

        musicBtn.onClick.AddListener(ClickMusic);
        soundBtn.onClick.AddListener(ClickSound);

        graphicBtn.onClick.AddListener(ClickGraphic);
        camCenteringBtn.onClick.AddListener(ClickCameraCentering);
        powerSavingBtn.onClick.AddListener(ClickPowerSaving);
        languageBtn.onClick.AddListener(ClickLanguage);

        restoreBtn.onClick.AddListener(ClickRestore);
        supportBtn.onClick.AddListener(ClickSupport);

        fbBtn.onClick.AddListener(ClickFacebook);
        // The Google button is forced visible and the Game Center button hidden, whatever login
        // type is stored.
        googleBtn.gameObject.SetActive(true);
        gamecenterBtn.gameObject.SetActive(false);
        googleBtn.onClick.AddListener(ClickGoogle);

        // The label stays empty when nothing has been stored under this key.
        serverText.text = PlayerPrefs.GetString("PUNCloudBestRegion", string.Empty);
        languageText.text = GameMain.Instance.IxsaNiaSettings.Language;
        idText.text = string.Format(idFormat, GameMain.Instance.Player.PlayerId.ToString());
        versionText.text = string.Format(versionFormat, Application.version);
    }

    public void OpenSettings() {
        // Music and sound count as enabled whenever their stored volume is above zero.
        enableMusic = GameMain.Instance.IxsaNiaSettings.MusicVolume > 0;
        enableSound = GameMain.Instance.IxsaNiaSettings.SoundVolume > 0;
        graphic = PlayerPrefs.GetInt("Resolution", MiveRix.CaltavioResolutionSetting.ResolutionDefine.Low);
        // Both flags default to 1 (enabled) when their PlayerPrefs key has never been written.
        enableCameraCentering = PlayerPrefs.GetInt("AutoCameraCentering", 1) > 0;
        enablePowerSaving = PlayerPrefs.GetInt("PowerSaving", 1) > 0;

        // openCheck true suppresses the click sound, because these calls only reflect stored
        // state. If the panel is still inactive here, CheckSliderState sets the slider values
        // directly instead of animating, since the panel is shown only afterwards.
        CheckSliderState(musicSlider, musicSliderBg, musicEnableTexts, enableMusic, true);
        CheckSliderState(soundSlider, soundSliderBg, soundEnableTexts, enableSound, true);
        CheckSliderState(graphicSlider, null, graphicSelectTexts, (graphic > MiveRix.CaltavioResolutionSetting.ResolutionDefine.Low), true);
        CheckSliderState(camCenteringSlider, camCenteringSliderBg, camCentetingTexts, enableCameraCentering, true);
        CheckSliderState(powerSavingSlider, powerSavingSliderBg, powerSavingTexts, enablePowerSaving, true);
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name, uGUIPanelManager.PanelState.Show);
    }

    /// <summary>
    /// Routes the back action through the close button's listener, so both paths hide the panel the
    /// same way.
    /// </summary>
    public override void BackEvent() {
        closeBtn.onClick.Invoke();
    }

    #region -Settings-
    private void ClickMusic() {
        enableMusic = !enableMusic;
        // Updates the stored setting and the hangar background music together, then redraws the
        // toggle with the click sound.
        GameMain.Instance.IxsaNiaSettings.UpdateEnableMusic(enableMusic);
        UIController.Instance.AudioControl.EnableHangarBGM(enableMusic);
        CheckSliderState(musicSlider, musicSliderBg, musicEnableTexts, enableMusic);
    }

    private void ClickSound() {
        enableSound = !enableSound;
        GameMain.Instance.IxsaNiaSettings.UpdateEnableSound(enableSound);
        CheckSliderState(soundSlider, soundSliderBg, soundEnableTexts, enableSound);
    }

    private void ClickGraphic() {
        // Toggles only between the Low and High values; any stored value above Low switches to
        // Low.
        if (graphic > MiveRix.CaltavioResolutionSetting.ResolutionDefine.Low) {
            MiveRix.CaltavioResolutionSetting.Set(MiveRix.CaltavioResolutionSetting.ResolutionDefine.Low);
        } else {
            MiveRix.CaltavioResolutionSetting.Set(MiveRix.CaltavioResolutionSetting.ResolutionDefine.High);
        }

        // Re-reads the value under "Resolution" instead of keeping the one just passed to Set, so
        // the toggle shows what is stored.
        graphic = PlayerPrefs.GetInt("Resolution", MiveRix.CaltavioResolutionSetting.ResolutionDefine.Low);
        CheckSliderState(graphicSlider, null, graphicSelectTexts, (graphic > MiveRix.CaltavioResolutionSetting.ResolutionDefine.Low));
    }

    private void ClickCameraCentering() {
        enableCameraCentering = !enableCameraCentering;
        PlayerPrefs.SetInt("AutoCameraCentering", enableCameraCentering ? 1 : 0);
        CheckSliderState(camCenteringSlider, camCenteringSliderBg, camCentetingTexts, enableCameraCentering);
    }

    private void ClickPowerSaving() {
        enablePowerSaving = !enablePowerSaving;
        PlayerPrefs.SetInt("PowerSaving", enablePowerSaving ? 1 : 0);
        CheckSliderState(powerSavingSlider, powerSavingSliderBg, powerSavingTexts, enablePowerSaving);
        // 30 fps with power saving, 60 without. vSyncCount is zeroed because Unity ignores
        // targetFrameRate while vertical sync is on.
        Application.targetFrameRate = enablePowerSaving ? 30 : 60;
        QualitySettings.vSyncCount = 0;
    }

    private void ClickLanguage() {
        Debug.Log("ClickLanguage");
    }

    private void ClickRestore() {
        Debug.Log("ClickRestore");
    }

    private void ClickSupport() {
        Debug.Log("ClickSupport");
        Application.OpenURL("https://www.zombotstudio.example/");
    }

    /// <summary>
    /// Reflects one toggle's state. enableTexts must hold at least two entries: index 0 is shown
    /// when off and index 1 when on. sliderBg may be null, as for the graphic toggle. A coroutine
    /// cannot start on an inactive object, hence the direct assignment while the panel is hidden.
    /// </summary>
    private void CheckSliderState(Slider slider, Image sliderBg, Text[] enableTexts, bool enable, bool openCheck = false) {
        if (gameObject.activeInHierarchy) {
            StartCoroutine(SliderAnim(slider, enable));
        } else {
            slider.value = enable ? 1 : 0;
        }

        if (sliderBg != null) {
            sliderBg.color = enable ? colorOn : colorOff;
        }

        enableTexts[0].gameObject.SetActive(!enable);
        enableTexts[1].gameObject.SetActive(enable);

        if (!openCheck) {
            UIController.Instance.AudioControl.ClickBtnAudio();
        }
    }

    /// <summary>
    /// Lerps from the value at start toward 0 or 1 over animDuration. Mathf.Lerp clamps its t to 1,
    /// so once timer reaches 0.1 s the value equals target and the loop ends. Example: moving from
    /// 0 toward 1, after 0.05 s the value is 0.5.
    /// </summary>
    private IEnumerator SliderAnim(Slider slider, bool enable) {
        float target = enable ? 1.0f : 0.0f;
        float current = slider.value;
        float timer = 0;

        while (slider.value != target) {
            yield return null;
            timer += Time.deltaTime;
            slider.value = Mathf.Lerp(current, target, timer / animDuration);
        }
    }
    #endregion

    #region -3rd Party-
    /// <summary>
    /// Only the first matching provider is marked. An empty or unrecognized value leaves every
    /// button untouched. Disabling the Button component stops it reacting to clicks while it stays
    /// visible.
    /// </summary>
    private void CheckThirdPartyConnectedState() {
        string loginType = PlayerPrefs.GetString("LoginType", string.Empty);

        if (loginType == "FB") {
            fbBtnText.text = "Connected";
            fbBtn.enabled = false;
        } else if (loginType == "Google") {
            googleBtnText.text = "Connected";
            googleBtn.enabled = false;
        } else if (loginType == "GameCenter") {
            gcBtnText.text = "Connected";
            gamecenterBtn.enabled = false;
        }
    }

    private void ClickClose() {
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(gameObject.name, uGUIPanelManager.PanelState.Hide);
    }

    /// <summary>
    /// The old login type is read before it is overwritten, so only a previous Google session is
    /// signed out. The player is reset and the logged-in flag cleared before the login scene loads
    /// with the new provider stored.
    /// </summary>
    private void ReLoginEvent(string loginType) {
        if (PlayerPrefs.GetString("LoginType", string.Empty) == "Google") {
            GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
        }

        GameMain.Instance.InitPlayer();
        GameMain.Instance.IsAlreadyLogin = false;
        
        PlayerPrefs.SetString("LoginType", loginType);
        UnityEngine.SceneManagement.SceneManager.LoadScene("Exobot_Login");
    }

    private void ClickFacebook() {
        Debug.Log("ClickFacebook");

        // Initializes the SDK on first use and reaches InitCallback either as the init callback or
        // directly when it is already initialized.
        if (!Facebook.Unity.FB.IsInitialized) {
            Facebook.Unity.FB.Init(InitCallback, OnHideUnity);
        } else {
            InitCallback();
        }
    }

    /// <summary>
    /// Re-login is offered only when initialization succeeded; otherwise a failure modal is shown.
    /// </summary>
    private void InitCallback() {
        if (Facebook.Unity.FB.IsInitialized) {
            UIController.Instance.ModalView.ShowModal("Re-Login", () => {
                ReLoginEvent("FB");
            });
        } else {
            UIController.Instance.ModalView.ShowModal("Login FB Fail.");
        }
    }

    /// <summary>
    /// Pauses game time while the SDK hides the game and resumes it when the game is shown again.
    /// </summary>
    private void OnHideUnity(bool isGameShown) {
        if (!isGameShown) {
            Time.timeScale = 0;
        } else {
            Time.timeScale = 1;
        }
    }

    private void ClickGoogle() {
        Debug.Log("ClickGoogle");

        // No SDK check precedes this confirmation; ReLoginEvent is passed as the modal's action.
        UIController.Instance.ModalView.ShowModal("Re-Login", () => {
            ReLoginEvent("Google");
        });
    }
    #endregion
}
