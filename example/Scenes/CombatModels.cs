using DraraVan;
using UnityEngine;

public static partial class Models
{
    /// <summary>
    /// What the combat jobs add to the models: a vehicle's side anchors and its weight; a part's
    /// body in front of the face it hangs on, and its death reaction; a gun's muzzle at the front
    /// of its body; the shield of a shield vehicle on the "Shield" layer; the projectile prefabs
    /// (shared by the guns that fire them) hit what the shotgun's pellets hit (mechs and their
    /// parts, shields, the ground and walls), and the grenade bounces off colliders with its own.
    /// </summary>
    static partial void AddToModel(GameObject model)
    {
        var arms = model.GetComponent<IxsaNia.MechArmsSetup>();
        if (arms != null) AddAnchors(arms);
        // A vehicle weighs three tonnes (the jump skill's impulse lifts it about 7 units).
        var definition = model.GetComponent<VehicleDefinition>();
        if (definition != null) definition.Rigidbody.Mass = 3000f;
        if (model.GetComponent<AttachmentHitpointHUD>() != null)
        {
            // A part stands out from the face it is mounted on: its pivot on the face, its body
            // outward; its death reaction plays when it is shot off.
            model.GetComponent<BoxCollider>().center = new Vector3(0f, 0f, 1f);
            model.AddComponent<DeathReaction>();
        }
        foreach (var shield in model.GetComponentsInChildren<MechShield>(true))
        {
            shield.gameObject.layer = BattleScene.Layer("Shield");
        }
        var gun = model.GetComponent<Firearm>();
        if (gun == null) return;
        // The muzzle is at the front of the gun's body.
        var muzzle = SceneKit.Obj("muzzle", model.transform).transform;
        muzzle.localPosition = new Vector3(0f, 0f, 2f);
        SceneKit.Set(gun, "muzzle", muzzle);
        LayerMask hits = 1 << BattleScene.Layer("Enemy") | 1 | 1 << BattleScene.Layer("Environment") | 1 << BattleScene.Layer("Ground") | 1 << BattleScene.Layer("Shield");
        var projectile = gun.BulletProjectile;
        if (projectile.GetComponent<BulletProjectile>() != null) projectile.GetComponent<BulletProjectile>().layerMask = hits;
        if (projectile.GetComponent<Missile>() != null) SceneKit.Set(projectile.GetComponent<Missile>(), "layerMask", hits);
        if (projectile.GetComponent<JerichoMissile>() != null) SceneKit.Set(projectile.GetComponent<JerichoMissile>(), "layerMask", hits);
        if (projectile.GetComponent<GravityBulletProjectile>() != null && projectile.GetComponent<SphereCollider>() == null)
        {
            Host.BuildAsset(() => projectile.gameObject.AddComponent<SphereCollider>());
        }
    }

    /// <summary>
    /// The side anchors the parts hang on, at the corners of the body, each facing out of its
    /// face, so that a side's grid runs along the face (a grid cell above the ground). As the
    /// rig's, "Left" and "Right" are inverted: the left parts hang on "Right", on the left face.
    /// </summary>
    static void AddAnchors(IxsaNia.MechArmsSetup arms)
    {
        float x = VehicleSize.x / 2, z = VehicleSize.z / 2;
        arms.Front = Anchor(arms.transform, "Front", new Vector3(x, 1f, z), 0f);
        arms.Back = Anchor(arms.transform, "Back", new Vector3(-x, 1f, -z), 180f);
        arms.Right = Anchor(arms.transform, "Right", new Vector3(-x, 1f, -z), -90f);
        arms.Left = Anchor(arms.transform, "Left", new Vector3(x, 1f, -z), 90f);
    }

    static Transform Anchor(Transform parent, string name, Vector3 position, float heading)
    {
        var anchor = SceneKit.Obj(name, parent).transform;
        anchor.localPosition = position;
        anchor.localRotation = Quaternion.Euler(0f, heading, 0f);
        return anchor;
    }
}
