using DraraVan;
using UnityEngine;
using UnityEngine.UI;

public static partial class BattleScene
{
    public const string CombatResultName = "Exobot_Combat_Result";

    /// <summary>The tag BroadcastEmotionMessage finds the emote panel by.</summary>
    public const string EmoteControlTag = "EmoteControl";

    /// <summary>The emotes of the panel: each button's picture, by its sprite's name.</summary>
    public static readonly string[] Emotes = { "emote_hello", "emote_thanks", "emote_gg" };

    /// <summary>The colours the capture zones' HUD draws the player's team and the opponents in.</summary>
    public static readonly Color PlayerTeamColor = new Color(0f, 0.5f, 1f), OpponentTeamColor = new Color(1f, 0.25f, 0.25f);

    /// <summary>
    /// What the match's end adds to the scene: the zones' HUD, the end screen's parts (the controls
    /// it hides, its backdrop, texts, leave button and loading cover), the tips' page, the emote
    /// panel (the buttons are wired as the inspector wires them), the ping display, and the master
    /// client's benchmark on the controls.
    /// </summary>
    static partial void AddMatchEnd(Parts parts)
    {
        // Each zone's HUD: its name, its backdrop and its progress ring (empty at first), drawn in
        // the player's team's and the opponents' colours.
        foreach (var hud in parts.Canvas.Find("Capture Zones").GetComponentsInChildren<CaptureZoneHUD>(true))
        {
            SceneKit.Set(hud, "playerTeamColor", PlayerTeamColor);
            SceneKit.Set(hud, "opponentTeamColor", OpponentTeamColor);
            SceneKit.Set(hud, "capturedBackground", UI("Background", hud.transform, typeof(Image)).GetComponent<Image>());
            var progress = UI("Progress", hud.transform, typeof(Image)).GetComponent<Image>();
            progress.fillAmount = 0f;
            SceneKit.Set(hud, "progressIcon", progress);
            var name = UI("Name", hud.transform, typeof(Text)).GetComponent<Text>();
            name.text = hud.name;
            SceneKit.Set(hud, "zoneName", name);
        }

        var end = parts.Canvas.Find("Battle End").GetComponent<BattleEndUIControl>();
        SceneKit.Set(end, "mainUI", new[]
        {
            parts.JoystickUI.Find("Canvas/Ultimate Joystick Movement").gameObject,
            parts.Canvas.Find("LowerRightButtons").gameObject,
            parts.Canvas.Find("Weapon Buttons").gameObject
        });
        SceneKit.Set(end, "background", Hidden(UI("Background", end.transform)));
        SceneKit.Set(end, "defeatEarlyLeaveText", Hidden(UI("Defeat Early Leave", end.transform, typeof(Text))).GetComponent<Text>());
        SceneKit.Set(end, "endConditionText", UI("End Condition", end.transform, typeof(Text)).GetComponent<Text>());
        var leave = Hidden(UI("Leave Battle Button", end.transform, typeof(Button)));
        leave.GetComponent<Button>().onClick.AddPersistentListener(end.LeaveBattle);
        SceneKit.Set(end, "leaveBattleButton", leave);
        SceneKit.Set(end, "loadingScene", Hidden(UI("Loading", end.transform)));

        BuildTip(parts.Canvas.Find("Battle Tip").GetComponent<BattleTip>());
        BuildEmotePanel(parts.Canvas);
        UI("Ping", parts.Canvas, typeof(DisplayPing));
        parts.Control.AddComponent<MasterClientBenchmark>();
    }

    /// <summary>
    /// The emote panel: its open button, the channel buttons (All, Team) and the team's emotes,
    /// each a button with its picture that sends that picture.
    /// </summary>
    static void BuildEmotePanel(Transform canvas)
    {
        var panel = UI("Emote Panel", canvas, typeof(EmotePanelControl), typeof(Animation));
        panel.tag = EmoteControlTag;
        var control = panel.GetComponent<EmotePanelControl>();
        SceneKit.Set(control, "openAnimation", panel.GetComponent<Animation>());
        UI("Open", panel.transform, typeof(Button)).GetComponent<Button>().onClick.AddPersistentListener(control.Open);
        var channels = new[] { "All", "Team" };
        for (int i = 0; i < channels.Length; i++)
        {
            int channel = i;
            UI(channels[i], panel.transform, typeof(Button)).GetComponent<Button>().onClick.AddPersistentListener(() => control.SetupChannel(channel));
        }
        var emotes = UI("Team Emotes", panel.transform);
        foreach (var name in Emotes)
        {
            var image = UI(name, emotes.transform, typeof(Button), typeof(Image)).GetComponent<Image>();
            image.sprite = new Sprite { name = name };
            image.GetComponent<Button>().onClick.AddPersistentListener(() => control.SendEmote(image));
        }
        SceneKit.Set(control, "teamEmotes", emotes);
    }

    /// <summary>The tip's page (its picture and text) and its buttons, wired as the inspector wires them; all hidden until a tip shows.</summary>
    static void BuildTip(BattleTip tip)
    {
        var root = Hidden(UI("Tip", tip.transform));
        SceneKit.Set(tip, "tipRoot", root);
        SceneKit.Set(tip, "displayTargetImage", UI("Picture", root.transform, typeof(RawImage)).GetComponent<RawImage>());
        SceneKit.Set(tip, "displayTargetText", UI("Text", root.transform, typeof(Text)).GetComponent<Text>());
        var buttons = new (string Field, string Name, UnityEngine.Events.UnityAction Action)[]
        {
            ("previousTip", "Previous", tip.PreviousTip), ("nextTip", "Next", tip.NextTip), ("closeButton", "Close", tip.CloseTip)
        };
        foreach (var (field, name, action) in buttons)
        {
            var button = Hidden(UI(name, root.transform, typeof(Button)));
            button.GetComponent<Button>().onClick.AddPersistentListener(action);
            SceneKit.Set(tip, field, button);
        }
    }

    static GameObject Hidden(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Exobot_Combat_Result, where BattleEndUIControl.LeaveBattle goes at a match's end: its camera
    /// and the CombatResultLoader that goes on to the login, and from there to the hangar.
    /// </summary>
    public static void BuildCombatResult()
    {
        SceneKit.Obj("Main Camera", null, "MainCamera", typeof(Camera), typeof(AudioListener));
        SceneKit.Make<CombatResultLoader>("CombatResultLoader");
    }
}
