using DraraVan;
using Mech;
using SickscoreGames.HUDNavigationSystem;
using UI.Battle.Presenters;
using UnityEngine;

public static partial class BattleScene
{
    /// <summary>
    /// The "Exobot" prefab that PhotonNetwork.Instantiate builds for the player and for each bot:
    /// the mech's root (network view, setup, info, body, status, damage and death), its controls
    /// under "Mech Control" (the player's aim, target search, movement and input start off;
    /// MechNetworkSetup turns them on for the player), the HUD pivot, and the placeholder the
    /// vehicle's model replaces.
    /// </summary>
    static GameObject ExobotPrefab()
    {
        return Host.BuildAsset(() =>
        {
            var root = SceneKit.Obj("Exobot", null, null,
                typeof(PhotonView), typeof(MechNetworkSetup), typeof(MechInfo), typeof(Rigidbody), typeof(Targetable),
                typeof(SpaceEntityStatus), typeof(AttachmentHitPointPresenter), typeof(DeathReaction), typeof(AnimatorStateHandler),
                typeof(CombatDamageHandler), typeof(PhotonRPCAdapter), typeof(SelfDestruct), typeof(PhotonTransformView),
                typeof(PhotonAnimatorView));
            var control = SceneKit.Obj("Mech Control", root.transform).transform;
            Control<ExobotAimControl>(control, "Aim", root, false);
            Control<MechSearchTarget>(control, "Search Target", root, false);
            Control<PlayerInputController>(control, "Input", root, false);
            Control<ExobotSkillControl>(control, "Skill", root, true);
            Control<ExobotGunControl>(control, "Gun", root, true);
            var movement = SceneKit.Make<MechMovement>("Movement", control);
            movement.Mech = root.GetComponent<Rigidbody>();
            movement.GroundLayer = 1 << Layer("Ground");
            movement.gameObject.SetActive(false);

            var pivot = SceneKit.Make<HUDNavigationElement>("HUD Element Pivot", root.transform);
            root.GetComponent<MechInfo>().HUDElement = pivot;
            SceneKit.Obj("MechSetup PlaceHolder", root.transform);

            AddToExobot(root);
            SceneKit.Fill(root);
            // What the prefab leaves empty for the battle to set: the aim's target, the spine of
            // the vehicle's model.
            root.GetComponentInChildren<ExobotAimControl>(true).Target = null;
            root.GetComponent<MechInfo>().SpineNode = null;
            return root;
        });
    }

    /// <summary>A control under "Mech Control" that points back at the mech's root.</summary>
    static void Control<T>(Transform parent, string name, GameObject root, bool active) where T : Component
    {
        var control = SceneKit.Make<T>(name, parent);
        SceneKit.Set(control, "mechRoot", root.transform);
        control.gameObject.SetActive(active);
    }

    /// <summary>What the combat adds to the mech's prefab (Battle/Combat.cs), before it is filled.</summary>
    static partial void AddToExobot(GameObject exobot);
}
