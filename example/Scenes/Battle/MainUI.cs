using System.Collections.Generic;
using DraraVan;
using SickscoreGames.HUDNavigationSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class BattleScene
{
    /// <summary>The mechs a pilot can bring (the battle row's slots), one selection button each.</summary>
    public const int MechSlots = 3;

    /// <summary>
    /// The "Main UI" root and its "Canvas" with what the code finds there by path (the game and
    /// preparation countdowns, the skill button, the destruct warning, the aim icon, the screen
    /// center, the ability buttons, the camera sensitivity, the player's life bar), the mech
    /// selection panel, the weapon buttons, the capture zones' HUD, the messages and the end
    /// screen; the "Joystick UI" root with its joystick and the "HUD System".
    /// </summary>
    static void BuildMainUI(Parts parts)
    {
        var mainUI = SceneKit.Obj("Main UI", null, MainUITag).transform;
        var canvas = SceneKit.Obj("Canvas", mainUI, null, typeof(RectTransform)).transform;
        parts.MainUI = mainUI;
        parts.Canvas = canvas;

        SceneKit.Make<TextCountdownControl>("Game Countdown", canvas);
        // The preparation countdown shows seconds and keeps its end time under its own room
        // property, apart from the game's.
        var preparation = SceneKit.Make<TextCountdownControl>("MechPreparation", canvas);
        SceneKit.Set(preparation, "showSecondsOnly", true);
        SceneKit.Set(preparation, "photonPropertyKeyGameTime", "PreparationTime");
        preparation.TimeFormat = "{0}";
        UI("Panel", preparation.transform).SetActive(false);

        var skillButton = UI("SkillButton", UI("LowerRightButtons", canvas).transform, typeof(Button), typeof(Animator));
        UI("TimerLabel", UI("CooldownIcon", skillButton.transform, typeof(Image)).transform, typeof(Text));
        UI("SkillIcon", skillButton.transform, typeof(Image));

        UI("Destruct Warning", canvas, typeof(DestructWarningControl));
        UI("Sniper Scope", UI("Aim Icon", canvas, typeof(AimIconControl)).transform, typeof(Image)).SetActive(false);
        UI("Fire Range Assistant", UI("Screen Center", canvas, typeof(Image)).transform, typeof(FireRangeAssistant), typeof(Image));
        UI("Special Ability Cancel Button", canvas, typeof(EventTrigger)).SetActive(false);
        UI("Special Ability Fire Button", canvas, typeof(EventTrigger)).SetActive(false);
        var sensitivity = UI("Camera Rotate Sensitivity", canvas, typeof(CameraRotateSensitivity)).GetComponent<CameraRotateSensitivity>();
        sensitivity.GetComponent<Slider>().onValueChanged.AddPersistentListener(sensitivity.OnSensitivityChanged);
        UI("Fill", UI("Background", UI("Player Life Bar", canvas).transform).transform, typeof(Image));
        UI("Combat Buttons Event Binder", mainUI, typeof(CombatButtonsEventBinder));

        BuildMechSelection(canvas);
        UI("Weapon Buttons", canvas, typeof(WeaponTypeGenerator));
        BuildCaptureZonesHUD(parts);
        BuildMessagesAndEnd(canvas);

        var joystickUI = SceneKit.Obj("Joystick UI", null, JoystickUITag).transform;
        var joystickCanvas = SceneKit.Obj("Canvas", joystickUI, null, typeof(RectTransform)).transform;
        UI("Joystick", UI("Ultimate Joystick Movement", joystickCanvas, typeof(UltimateJoystick)).transform);
        SceneKit.Obj("Joystick Wheel", joystickCanvas, JoystickWheelTag, typeof(RectTransform));
        parts.JoystickUI = joystickUI;

        SceneKit.Obj("HUD System", null, HUDSystemTag, typeof(HUDNavigationSystem));
    }

    /// <summary>
    /// The mech selection panel: a slot per mech (its button selects that mech, as the inspector
    /// wires it; its picture, name and level) and the countdown ring.
    /// </summary>
    static void BuildMechSelection(Transform canvas)
    {
        var selection = SceneKit.Make<MechSelectionControl>("Mech Selection", canvas);
        var panel = UI("Panel", selection.transform);
        panel.SetActive(false);
        var buttons = new Button[MechSlots];
        var images = new RawImage[MechSlots];
        var names = new Text[MechSlots];
        var levels = new Text[MechSlots];
        for (int i = 0; i < MechSlots; i++)
        {
            var slot = UI("Mech " + i, panel.transform, typeof(Button), typeof(RawImage));
            buttons[i] = slot.GetComponent<Button>();
            images[i] = slot.GetComponent<RawImage>();
            names[i] = UI("Name", slot.transform, typeof(Text)).GetComponent<Text>();
            levels[i] = UI("Level", slot.transform, typeof(Text)).GetComponent<Text>();
            int index = i;
            buttons[i].onClick.AddPersistentListener(() => selection.SelectMech(index));
        }
        SceneKit.Set(selection, "panelRoot", panel);
        SceneKit.Set(selection, "countDownSliders", new[] { UI("Countdown", panel.transform, typeof(Image)).GetComponent<Image>() });
        SceneKit.Set(selection, "mechSelectButtons", buttons);
        SceneKit.Set(selection, "mechSelectImages", images);
        SceneKit.Set(selection, "mechNames", names);
        SceneKit.Set(selection, "mechLevels", levels);
    }

    /// <summary>
    /// The lock-on marker, the damage numbers, the notifications and the message feed (its three
    /// kinds of message prefab), the tips and the end screen.
    /// </summary>
    static void BuildMessagesAndEnd(Transform canvas)
    {
        UI("Lock On Target Icon", canvas, typeof(LockOnTargetIconControl));
        var damageText = UI("Damage Text", canvas, typeof(DamageTextGenerator)).GetComponent<DamageTextGenerator>();
        damageText.TweenPositionCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        damageText.TweenFadeoutCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        UI("Battle Notification", canvas, typeof(BattleNotificationControl));
        var messages = UI("Broadcast Messages", canvas, typeof(BroadcastMessageControl)).GetComponent<BroadcastMessageControl>();
        SceneKit.Set(messages, "commonMessagePrefab", SceneKit.Prefab<BroadcastCommonMessage>("Common Message"));
        SceneKit.Set(messages, "killMessagePrefab", SceneKit.Prefab<BroadcastKillMessage>("Kill Message"));
        SceneKit.Set(messages, "emotionMessagePrefab", SceneKit.Prefab<BroadcastEmotionMessage>("Emotion Message"));
        // The tips' pages are art the scene holds; here there are none, so no tip shows.
        SceneKit.Set(UI("Battle Tip", canvas, typeof(BattleTip)).GetComponent<BattleTip>(), "tips", new Dictionary<BattleTip.TipDefine, IxsaNia.GameTipPack[]>());
        UI("Battle End", canvas, typeof(BattleEndUIControl), typeof(Animator));
    }

    /// <summary>Each capture zone's HUD ("Canvas/Capture Zones/name"), the observer its trigger reports to.</summary>
    static void BuildCaptureZonesHUD(Parts parts)
    {
        var hud = UI("Capture Zones", parts.Canvas).transform;
        foreach (var trigger in parts.Field.GetComponentsInChildren<CaptureZoneTrigger>(true))
        {
            var zone = UI(trigger.CaptureZoneName, hud, typeof(CaptureZoneHUD));
            trigger.CaptureZoneObservers = new CaptureZoneComponent[] { zone.GetComponent<CaptureZoneHUD>() };
        }
    }

    /// <summary>A UI object (with a RectTransform) under parent.</summary>
    static GameObject UI(string name, Transform parent, params System.Type[] components)
    {
        var go = SceneKit.Obj(name, parent, null, typeof(RectTransform));
        foreach (var type in components) go.AddComponent(type);
        return go;
    }

    /// <summary>The main camera: the battle's camera controller and shake, and the listener the player's mech takes over.</summary>
    static void BuildCamera(Parts parts)
    {
        var camera = SceneKit.Obj("Main Camera", null, "MainCamera", typeof(Camera), typeof(CameraController), typeof(AudioListener), typeof(CaltavioCameraShake));
        parts.Camera = camera.GetComponent<Camera>();
    }
}
