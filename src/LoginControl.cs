/*
 * Runs the login scene. Init sets the resolution and Google Play Games, then waits for GameSparks,
 * either at once or through the GameSparksAvailable event, with a 15-second timeout coroutine as a
 * fallback. Once GameSparks is available, GameSparksInitial does one of three things: it fetches
 * player info for a session that is already logged in, replays the login method saved under the
 * LoginType PlayerPrefs key, or shows the login buttons and starts a network check in Update. The
 * device, Facebook and Google paths each hide the buttons, authenticate, and end in
 * GameSparksLoginCB. That callback either requests player info or shows an error and brings the
 * buttons back. Every message goes through the ModalView found by the "Modal" tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Core;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoginControl : MonoBehaviour
{
    #region 參數 Variables

    /// <summary>
    ///  Login控制單例類別
    /// </summary>
    public static LoginControl Instance;

    /// <summary>
    /// Guest login button. Its listener is added in GameSparksInitial and removed in OnDestroy.
    /// </summary>
    [SerializeField]
    private Button loginBtn;
    [SerializeField]
    private Button fbLoginBtn;
    [SerializeField]
    private Button googleLoginBtn;
    /// <summary>
    /// Stays hidden in both branches of CheckButtonActive, and no listener is attached to it here.
    /// </summary>
    [SerializeField]
    private Button gamecenterLoginBtn;
    [SerializeField]
    private Text versionText;
    [SerializeField]
    private Text loginPrompt;
    /// <summary>
    /// Shown in Init while waiting for GameSparks, and hidden once GameSparks reports it is
    /// available.
    /// </summary>
    [SerializeField]
    private GameObject connectPrompt;
    [SerializeField]
    private AudioControl audioControl;

    /// <summary>
    /// Put into loginPrompt only when no earlier login type is saved.
    /// </summary>
    private string welcomeMsg = "WELCOME TO IXSANIA. PLEASE CHOOSE YOUR LOGIN METHOD.";
    /// <summary>
    /// 訊息介面ModalView
    /// </summary>
    private ModalView modalView;
    /// <summary>
    /// 等待連線時間的協程
    /// </summary>
    private WaitForSeconds waitForSeconds;
    /// <summary>
    /// 連線失敗的協程
    /// </summary>
    private Coroutine connectCoroutine;
    /// <summary>
    /// 選擇哪種登入方式
    /// </summary>
    private string loginType;
    /// <summary>
    /// 開始檢查網路
    /// </summary>
    private bool checkConnect;
    /// <summary>
    /// 檢查網路計時器
    /// </summary>
    private float timer;

    /// <summary>
    /// 登入方式類別
    /// </summary>
    public struct LoginType
    {
        /// <summary>
        /// 登入存檔的PlayerPrefsKey
        /// </summary>
        public const string PlayerPrefsKey = "LoginType";
        /// <summary>
        /// 裝置的登入方式
        /// </summary>
        public const string DeviceLogin = "Device";
        /// <summary>
        /// FB的登入方式
        /// </summary>
        public const string FBLogin = "FB";
        /// <summary>
        /// Google的登入方式
        /// </summary>
        public const string GoogleLogin = "Google";
        /// <summary>
        /// 蘋果GameCenter的登入方式
        /// </summary>
        public const string GameCenter = "GameCenter";
    }

    #endregion 參數 Variables

    private void Awake()
    {
        Instance = this;
        // Hides every login button at once, so nothing can be pressed before GameSparks is
        // reachable and the saved login has been checked.
        CheckButtonActive(true);
    }

    /// <summary>
    /// Play Games must be initialized and activated here before ClickGoogleLogin uses
    /// PlayGamesPlatform.Instance or GetServerAuthCode.
    /// </summary>
    public void Init()
    {
        //設定遊戲解析度
        MiveRix.CaltavioResolutionSetting.Set(PlayerPrefs.GetInt("Resolution", MiveRix.CaltavioResolutionSetting.ResolutionDefine.Low));

        PlayGamesPlatform.InitializeInstance(new PlayGamesClientConfiguration.Builder()
            .RequestServerAuthCode(false)
            .RequestIdToken()
            .RequestEmail()
            .Build());
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();

        // Turns off multi-touch, so the app handles one touch at a time.
        Input.multiTouchEnabled = false;

        connectPrompt.SetActive(true);

        versionText.text = "V. " + Application.version;

        // When GameSparks is not ready, both the timeout and the event are armed. Whichever fires
        // first decides the outcome, because the event callback stops the coroutine.
        if (!GS.Available)
        {
            connectCoroutine = StartCoroutine(WaitGsAvailableCB());
            GS.GameSparksAvailable += OnGameSparksAvailableCB;
        }
        else
        {
            // GameSparks is already connected, so the success path runs directly, with no
            // coroutine and no subscription.
            OnGameSparksAvailableCB(true);
        }
    }

    private void Start()
    {
        // Finds the modal by tag, including inactive children. ShowMessage repeats this lookup
        // while modalView is still null, which covers messages sent before Start has run.
        modalView = GameObject.FindGameObjectWithTag("Modal").GetComponentInChildren<ModalView>(true);
        if (GameMain.Instance.IxsaNiaSettings.MusicVolume > 0)
        {
            audioControl.EnableLoginBGM(true);
        }
    }

    /// <summary>
    /// Detaches the button listeners and the GameSparks handler, so nothing calls back into a
    /// destroyed instance. Removing a handler that was never added does nothing in C#.
    /// </summary>
    private void OnDestroy()
    {
        loginBtn.onClick.RemoveListener(ClickDeviceLogin);
        fbLoginBtn.onClick.RemoveListener(ClickFBLogin);
        googleLoginBtn.onClick.RemoveListener(ClickGoogleLogin);
        GS.GameSparksAvailable -= OnGameSparksAvailableCB;

        Instance = null;
    }

    /// <summary>
    /// GS連線反饋
    /// </summary>
    /// <param name="available"></param>
    private void OnGameSparksAvailableCB(bool available)
    {
        // Stops the timeout coroutine first, so its "unable to connect" message cannot show up
        // after GameSparks has already answered.
        if (connectCoroutine != null)
        {
            StopCoroutine(connectCoroutine);
        }
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst("Modal", uGUIPanelManager.PanelState.Hide, true, false, true);
        if (available)
        {
            // Unsubscribes only on success, so a later change in availability does not run the
            // login flow a second time.
            GS.GameSparksAvailable -= OnGameSparksAvailableCB;
            GameSparksInitial();
            connectPrompt.SetActive(false);
        }
        else
        {
            Debug.Log($"available: {available}");
            // On failure, confirm reloads the "Exobot_Login" scene and close quits the app.
            ShowMessage("Connect Error, please try again.", () =>
            {
                SceneManager.LoadScene("Exobot_Login");
            },
            () =>
            {
                Application.Quit();
            });
        }
    }

    /// <summary>
    /// When a session is already logged in, it goes straight to player info: no listeners are added
    /// and the buttons stay hidden.
    /// </summary>
    public void GameSparksInitial()
    {
        if (GameMain.Instance.IsAlreadyLogin)
        {
            GameSparksManager.Instance.GetPlayerInfo();
            return;
        }

        loginBtn.onClick.AddListener(ClickDeviceLogin);
        fbLoginBtn.onClick.AddListener(ClickFBLogin);
        googleLoginBtn.onClick.AddListener(ClickGoogleLogin);

        string lastLogin = PlayerPrefs.GetString(LoginType.PlayerPrefsKey, string.Empty);
        
        // A saved "Device" type calls DeviceLogin directly, which skips the guest warning that
        // ClickDeviceLogin shows. FB and Google go through their click handlers. A saved value
        // that is not empty but matches none of the three leaves the buttons hidden and shows no
        // prompt.
        if (!string.IsNullOrEmpty(lastLogin))
        {
            if (lastLogin.Equals(LoginType.DeviceLogin))
            { DeviceLogin(); }
            else if (lastLogin.Equals(LoginType.FBLogin))
            { ClickFBLogin(); }
            else if (lastLogin.Equals(LoginType.GoogleLogin))
            { ClickGoogleLogin(); }
        }
        else
        {
            loginPrompt.text = welcomeMsg;
            CheckButtonActive();
            // Update only starts polling reachability from this branch.
            checkConnect = true;
        }
    }

    private void Update()
    {
        #region Android Back Button
        // Escape is the Android back key. When the modal is showing, BackEvent presses the modal's
        // close button; otherwise the modal asks whether to leave the game.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (uGUIPanelManager.uGUIManager.instance.FindPanelInst(modalView.gameObject.name).panelState == uGUIPanelManager.PanelState.Show)
            {
                modalView.BackEvent();
            }
            else
            {
                modalView.ShowModal("Leave Game?",
                                    () =>
                                    {
                                        Application.Quit();
                                    }, null);
            }
        }
        #endregion Android Back Button

        // Polls only after the welcome branch of GameSparksInitial has set checkConnect.
        if (!checkConnect)
        {
            return;
        }
        timer += Time.deltaTime;
        // Checks roughly every tenth of a second. At 60 fps that is after six or seven frames.
        // While the device is offline, the message is shown again on every check, because
        // checkConnect stays true.
        if (timer > 0.1f)
        {
            timer = 0;
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                ShowMessage("Unable to connect server, please check your network and try again.", () =>
                {
                    SceneManager.LoadScene("Exobot_Login");
                },
                () =>
                {
                    Application.Quit();
                });
            }
        }
    }

    /// <summary>
    /// GS連線超時
    /// </summary>
    /// <returns></returns>
    private IEnumerator WaitGsAvailableCB()
    {
        if (waitForSeconds == null)
        {
            waitForSeconds = new WaitForSeconds(15f);
        }
        yield return waitForSeconds;
        ShowMessage("Unable to connect server, please check your network and try again.", () =>
        {
            SceneManager.LoadScene("Exobot_Login");
        },
        () =>
        {
            Application.Quit();
        });
    }

    /// <summary>
    /// <para>檢查登入按鈕開關</para>
    /// 若forceCloseAll為true，則關閉所有按鈕
    /// 反之，開啟所有按鈕
    /// </summary>
    /// <param name="forceCloseAll"></param>
    private void CheckButtonActive(bool forceCloseAll = false)
    {
        // With true, all four buttons are hidden. With false, device, FB and Google are shown, and
        // the GameCenter button stays hidden in both cases.
        if (forceCloseAll)
        {
            loginBtn.gameObject.SetActive(false);
            fbLoginBtn.gameObject.SetActive(false);
            googleLoginBtn.gameObject.SetActive(false);
            gamecenterLoginBtn.gameObject.SetActive(false);
        }
        else
        {
            loginBtn.gameObject.SetActive(true);
            fbLoginBtn.gameObject.SetActive(true);
            googleLoginBtn.gameObject.SetActive(true);
            gamecenterLoginBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 按下裝置登入鈕
    /// </summary>
    private void ClickDeviceLogin()
    {
        // Hides the buttons before the warning. Confirm goes on to DeviceLogin, and close calls
        // CancelLogin, which shows the buttons again.
        CheckButtonActive(true);
        ShowMessage("Your Guest Login data may be permanently lost if you delete the game, change your device or delete our account. Please consider linking your account to save your progress.", DeviceLogin, CancelLogin);
    }

    /// <summary>
    /// 裝置登入
    /// </summary>
    private void DeviceLogin()
    {
        // Passes "PILOT" as it stands. The result comes back in GameSparksLoginCB.
        GameSparksManager.Instance.DeviceAuthentication("PILOT", GameSparksLoginCB);
    }

    private void CancelLogin()
    {
        CheckButtonActive();
    }

    /// <summary>
    /// 按下FB登入鈕
    /// </summary>
    private void ClickFBLogin()
    {
        CheckButtonActive(true);
        // Initializes the Facebook SDK only the first time. InitCallback continues to FBLogin once
        // the SDK reports it is ready.
        if (!Facebook.Unity.FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            Facebook.Unity.FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            FBLogin();
        }
    }

    private void InitCallback()
    {
        if (Facebook.Unity.FB.IsInitialized)
        {
            FBLogin();
        }
        else
        {
            // SDK initialization failed, so the buttons come back and the user can pick another
            // method.
            CheckButtonActive();
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }

    /// <summary>
    /// FB的 OnHideUnity
    /// </summary>
    /// <param name="isGameShown"></param>
    private void OnHideUnity(bool isGameShown)
    {
        // Freezes time-scaled updates with a timeScale of 0 while the Facebook UI hides the game,
        // and restores a timeScale of 1 when the game is shown again.
        if (!isGameShown)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// FB登入
    /// </summary>
    private void FBLogin()
    {
        // Asks for the public_profile and email read permissions. The outcome arrives in
        // AuthCallback.
        var perms = new List<string>() { "public_profile", "email" };
        Facebook.Unity.FB.LogInWithReadPermissions(perms, AuthCallback);
    }

    private void AuthCallback(Facebook.Unity.ILoginResult result)
    {
        // Decides by FB.IsLoggedIn rather than by the result object. The current access token
        // string is what GameSparks receives.
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            // AccessToken class will have session details
            var aToken = Facebook.Unity.AccessToken.CurrentAccessToken;

            GameSparksManager.Instance.FacebookAuthentication(aToken.TokenString, GameSparksLoginCB);
        }
        else
        {
            // Any outcome that is not logged in is treated as a cancel, and the buttons are
            // restored.
            CheckButtonActive();
            Debug.Log("User cancelled login");
        }
    }

    /// <summary>
    /// 按下Google登入鈕
    /// </summary>
    private void ClickGoogleLogin()
    {
        CheckButtonActive(true);
        // A Social.localUser that is already authenticated skips Authenticate, and the success
        // path is taken directly.
        if (!Social.localUser.authenticated)
        {
            PlayGamesPlatform.Instance.Authenticate(GooglePlayResult);
        }
        else
        {
            GooglePlayResult(true);
        }
    }

    /// <summary>
    /// Google登入結果
    /// </summary>
    /// <param name="success"></param>
    private void GooglePlayResult(bool success)
    {
        // On failure the buttons are restored and the user is told to retry. On success the Play
        // Games server auth code is sent to GameSparks.
        if (!success)
        {
            CheckButtonActive();
            ShowMessage("Login failed. Please try again.");
            return;
        }
        if (Social.localUser == null)
        {
            CheckButtonActive();
            ShowMessage("Login failed. Please try again." + " /n Social.localUser == null");
            Debug.LogError("google play Social.localUser == null.");
            return;
        }

        GameSparksManager.Instance.GooglePlayAuthentication(PlayGamesPlatform.Instance.GetServerAuthCode(), GameSparksLoginCB);
    }

    /// <summary>
    /// 顯示訊息
    /// </summary>
    /// <param name="msg"></param>
    /// <param name="confirmCB"></param>
    /// <param name="closeCB"></param>
    public void ShowMessage(string msg, Action confirmCB = null, Action closeCB = null)
    {
        // Looks the modal up lazily when Start has not found it yet.
        if (modalView == null)
        {
            modalView = GameObject.FindGameObjectWithTag("Modal").GetComponentInChildren<ModalView>(true);
        }
        // Three arguments select ModalView's overload that keeps the confirm and close callbacks
        // separate, even when both are null.
        modalView.ShowModal(msg, confirmCB, closeCB);
    }

    /// <summary>
    /// GS登入反饋
    /// </summary>
    /// <param name="errorJson"></param>
    private void GameSparksLoginCB(string errorJson)
    {
        // A null or empty errorJson means success, and player info is requested.
        if (!string.IsNullOrEmpty(errorJson))
        {
            string errorMsg = ServerErrorLocalization.GetLocalization(errorJson);
            // The localized server text is kept only when errorJson contains "timeout". Every
            // other error shows the generic retry message instead.
            if (!errorJson.Contains("timeout"))
            {
                errorMsg = "Login failed. Please try again.";
            }
            ShowMessage(errorMsg);
            CheckButtonActive();
        }
        else
        {
            GameSparksManager.Instance.GetPlayerInfo();
        }
    }
}
