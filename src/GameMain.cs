/*
 * Keeps one persistent instance that holds the Player, the settings and the craft data across
 * scenes. Each time the login scene loads, it runs InitData. InitData checks for asset updates,
 * reloads the data cache when it is out of date or missing, builds CraftRequirements from the
 * recipe JSON and initializes the vehicle and attachment pools. It then raises IsDataReady and
 * starts LoginControl.
 */
using Newtonsoft.Json;
using System.Collections;
using IxsaNia;
using DraraVan;
using Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameMain : MonoBehaviour
{
    public static GameMain Instance;

    public bool IsDataReady
    {
        get; private set;
    }

    public BattlePlayer BattlePlayer;
    public Player Player;
    public IxsaNiaSettings IxsaNiaSettings;
    [HideInInspector]
    public bool IsShowNews = true;
    [HideInInspector]
    public int LastReceivedToken;

    [SerializeField]
    private TextAsset craftRecipeJson;
    [HideInInspector]
    public CraftRequirement[] CraftRequirements;

    [HideInInspector]
    public bool IsAlreadyLogin;

    [HideInInspector]
    public Text LoadingMessage;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (Instance != this)
        {
            // A duplicate destroys itself and returns before subscribing, so it never adds a
            // second sceneLoaded handler.
            Destroy(gameObject);
            return;
        }
        
        InitPlayer();
        IxsaNiaSettings = new IxsaNiaSettings();

        // invokes when a new scene is loaded
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene loadedScene, LoadSceneMode mode)
    {
        if (loadedScene.name == "Exobot_Login")
        {
            StartCoroutine(InitData());
        }
    }

    public void InitPlayer()
    {
        Player = new Player();
    }

    private IEnumerator InitData()
    {
        IsDataReady = false;

        // Requires an object tagged LoadingMessage that has a Text component in the loaded scene.
        LoadingMessage = GameObject.FindWithTag("LoadingMessage").GetComponent<Text>();

        Debug.Log("InitData");
        LoadingMessage.text = "CHECK FOR UPDATES...";
        yield return StartCoroutine(ExoAssetControl.Instance.CheckForUpdates());

        if(!ExoAssetControl.Instance.IsUpdateToDate || !ExoAssetControl.Instance.IsDataCached)
        {
            LoadingMessage.text = "LOADING DATA...";
            yield return StartCoroutine(ExoAssetControl.Instance.LoadDataToCache());
        }

        // TypeNameHandling.All lets type names written in the JSON choose which concrete classes
        // are created.
        var serializerSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All
        };

        var craftRecipes = JsonConvert.DeserializeObject<CraftRecipe[]>(craftRecipeJson.text, serializerSettings);
        // Has the same length and order as the recipe array; each entry is the asset created from
        // that recipe's DataId.
        CraftRequirements = new CraftRequirement[craftRecipes.Length];
        for (var a = 0; a < craftRecipes.Length; a++)
        {
            CraftRequirements[a] = new CraftRecipeDataAssetCreateRequest(craftRecipes[a].DataId, false).CreatedAsset;
        }

        VehiclePool.Instance.Init();
        AttachmentPool.Instance.Init();

        // Stays false for the whole load so other code can wait on it, and becomes true only after
        // both pools are initialized.
        IsDataReady = true;


        if (LoginControl.Instance != null)
            LoginControl.Instance.Init();
    }
}
