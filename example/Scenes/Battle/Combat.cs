using System;
using System.Reflection;
using DraraVan;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class BattleScene
{
    /// <summary>
    /// What the combat jobs add to the main UI: the skill button's and the destruct button's
    /// event triggers that CombatButtonsEventBinder fills, the destruct warning's button and
    /// countdown panel (hidden until the game starts and the countdown runs), and the weapon
    /// button's trigger, which fires while it is held (WeaponStatusHandler.WeaponFire on pointer
    /// down and up, as the inspector wires it), with its broken mark hidden until the part is shot
    /// off.
    /// </summary>
    static partial void AddCombat(Parts parts)
    {
        var binder = parts.MainUI.Find("Combat Buttons Event Binder").GetComponent<CombatButtonsEventBinder>();
        binder.SkillButton = parts.Canvas.Find("LowerRightButtons/SkillButton").gameObject.AddComponent<EventTrigger>();

        var warning = parts.Canvas.Find("Destruct Warning").GetComponent<DestructWarningControl>();
        var destructButton = UI("Destruct Button", parts.Canvas, typeof(EventTrigger));
        destructButton.SetActive(false);
        binder.DestructButton = destructButton.GetComponent<EventTrigger>();
        SceneKit.Set(warning, "controlButton", destructButton);
        var countdown = UI("Countdown", warning.transform);
        countdown.SetActive(false);
        SceneKit.Set(warning, "UIRoot", countdown);
        SceneKit.Set(warning, "countdownText", UI("Text", countdown.transform, typeof(Text)).GetComponent<Text>());

        var weapons = parts.Canvas.Find("Weapon Buttons").GetComponent<WeaponTypeGenerator>();
        SceneKit.Set(weapons, "weaponButton", SceneKit.Prefab<WeaponStatusHandler>("Weapon Button", button =>
        {
            SceneKit.Get<GameObject>(button, "brokenEntity").SetActive(false);
            var trigger = button.gameObject.AddComponent<EventTrigger>();
            trigger.triggers.Add(Entry(EventTriggerType.PointerDown, button, nameof(PressWeapon)));
            trigger.triggers.Add(Entry(EventTriggerType.PointerUp, button, nameof(ReleaseWeapon)));
        }));
    }

    /// <summary>A trigger entry calling method with target, kept by Instantiate as the inspector's calls are (the copy calls its own target).</summary>
    static EventTrigger.Entry Entry(EventTriggerType type, UnityEngine.Object target, string method)
    {
        var entry = new EventTrigger.Entry { eventID = type };
        var call = typeof(BattleScene).GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic);
        entry.callback.AddPersistentListener((UnityAction<BaseEventData>)Delegate.CreateDelegate(typeof(UnityAction<BaseEventData>), target, call));
        return entry;
    }

    static void PressWeapon(WeaponStatusHandler button, BaseEventData data) { button.WeaponFire(true); }

    static void ReleaseWeapon(WeaponStatusHandler button, BaseEventData data) { button.WeaponFire(false); }

    /// <summary>
    /// What the combat jobs add to the mech's prefab: what the self-destruct's blast reaches (the
    /// parts and bodies on Default and the shields) and its charge and blast effects.
    /// </summary>
    static partial void AddToExobot(GameObject exobot)
    {
        var selfDestruct = exobot.GetComponent<SelfDestruct>();
        SceneKit.Set(selfDestruct, "explosionDetectLayer", (LayerMask)(1 | 1 << Layer("Shield")));
        SceneKit.Set(selfDestruct, "selfDestructChargeFX", Effect("Self Destruct Charge"));
        SceneKit.Set(selfDestruct, "selfDestructFX", Effect("Self Destruct Explosion"));
    }

    static GameObject Effect(string name)
    {
        return Host.BuildAsset(() => SceneKit.Obj(name, null, null, typeof(ParticleSystem)));
    }
}
