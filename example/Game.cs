using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The host's part: registers the scenes and the server's answers, loads the first scene and runs
/// the frames, as Unity and the game's servers would.
/// </summary>
public static class Game
{
    /// <summary>The answers of the game's server for the login flow, from one player's account.</summary>
    public static readonly string AccountPath = Path.Combine(System.AppContext.BaseDirectory, "Data", "account.json");

    /// <summary>A fresh engine with the game's scenes and the account's answers registered, and the login scene loading.</summary>
    public static void Start()
    {
        Host.Reset();
        GameSparksServer.Reset();
        Host.RegisterScene(LoginScene.Name, LoginScene.Build);
        Host.RegisterScene(HangarScene.Name, HangarScene.Build);
        Host.RegisterScene(BattleScene.PreloaderName, BattleScene.BuildPreloader);
        Host.RegisterScene(BattleScene.Name, BattleScene.Build);
        Host.RegisterScene(BattleScene.CombatResultName, BattleScene.BuildCombatResult);
        AnswerFrom(AccountPath);
        SceneManager.LoadScene(LoginScene.Name);
    }

    /// <summary>Start, then a guest sign-in, then frames until the lobby shows; false if it did not.</summary>
    public static bool StartToLobby()
    {
        Start();
        Host.RunUntil(LoginButtonShown, 600);
        SignInAsGuest();
        return Host.RunUntil(LobbyShown, 3000);
    }

    /// <summary>Registers each answer of a JSON object mapping request keys to the server's answers.</summary>
    public static void AnswerFrom(string path)
    {
        foreach (var answer in JObject.Parse(File.ReadAllText(path)))
        {
            var data = GameSparksServer.Parse(answer.Value.ToString());
            GameSparksServer.Handle(answer.Key, request => data);
        }
    }

    /// <summary>Signs in as a guest, as the player does: the device login button, then the modal's confirm.</summary>
    public static void SignInAsGuest()
    {
        EventSystem.Click(SceneKit.Get<Button>(LoginControl.Instance, "loginBtn").gameObject);
        Host.RunUntil(() => ModalMessage() != null && !uGUIPanelManager.uGUIManager.instance.atleastonepanelismoving);
        EventSystem.Click(SceneKit.Get<Button>(SceneKit.Find(typeof(ModalView)), "confirmBtn").gameObject);
        Host.RunUntil(() => ModalMessage() == null);
    }

    /// <summary>Whether the hangar's lobby shows (the splash is gone and the lobby screen is open).</summary>
    public static bool LobbyShown()
    {
        var ui = UIController.Instance;
        return ui != null && !SceneKit.Get<GameObject>(ui, "splashScene").activeSelf && ui.GetCurrentScreenObj() == ui.LobbyManager.gameObject
            && ui.LobbyManager.gameObject.activeInHierarchy;
    }

    /// <summary>What the lobby shows: the top bar's name, level, metal and gems, and the battle row's vehicles.</summary>
    public static string[] LobbyLines()
    {
        var top = UIController.Instance.TopBarController;
        var row = UIController.Instance.LobbyManager.GetComponentsInChildren<SelectVehicleButton>()
            .Select(b => SceneKit.Get<Text>(b, "nameText").text + " (level " + SceneKit.Get<Text>(b, "levelText").text + ", " + SceneKit.Get<Text>(b, "powerText").text + ")");
        return new[]
        {
            "Pilot: " + SceneKit.Get<Text>(top, "nameText").text + ", level " + SceneKit.Get<Text>(top, "levelText").text,
            "Metal: " + SceneKit.Get<Text>(top, "metalText").text + ", gems: " + SceneKit.Get<Text>(top, "gemsText").text,
            "Battle row: " + string.Join(", ", row)
        };
    }

    /// <summary>Whether the login screen shows its device login button.</summary>
    public static bool LoginButtonShown()
    {
        return LoginControl.Instance != null && SceneKit.Get<Button>(LoginControl.Instance, "loginBtn").gameObject.activeInHierarchy;
    }

    /// <summary>What the message modal shows, or null while it is hidden.</summary>
    public static string ModalMessage()
    {
        var modal = SceneKit.Find(typeof(ModalView));
        if (modal == null || !modal.gameObject.activeInHierarchy) return null;
        return SceneKit.Get<Text>(modal, "messageText").text;
    }
}
