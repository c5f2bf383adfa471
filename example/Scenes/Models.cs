using System;
using System.Collections.Generic;
using System.IO;
using DraraVan;
using IxsaNia;
using Mech.Data;
using UI.Battle.Presenters;
using UnityEngine;

/// <summary>
/// The 3D models the pools hold, one child per model name of the game data (art is a blank
/// placeholder: only the components the code reaches are there). A vehicle is a rig (its
/// definition, the side anchors the parts hang on, its body collider); a part is its hit point HUD
/// and collider, and a weapon also its gun (the gun class, its design spec from gun_spec/, the
/// muzzle and the effect prefabs the FX pool spawns).
/// </summary>
public static partial class Models
{
    public static readonly string[] Vehicles = { "Rhino", "Mantis", "Scorpion" };

    public static readonly string[] Parts =
    {
        "1x1Rifle", "2x1MachineGun", "3x1MachineGun", "2x2Jericho", "1x2Missile", "2x1Missile", "2x1FragLauncher",
        "3x1Sniper", "2x1Shotgun", "1x1Reactor", "1x1Plating", "1x1AmmoBox", "1x2Shield", "1x2SideShield", "1x1Thruster"
    };

    /// <summary>Each weapon model's gun class and the id of its design spec (gun_spec/spec_id).</summary>
    public static readonly Dictionary<string, (Type Gun, int Spec)> Guns = new Dictionary<string, (Type, int)>
    {
        { "1x1Rifle", (typeof(Rifle), 10101) },
        { "2x1MachineGun", (typeof(MachineGun), 10201) },
        { "3x1MachineGun", (typeof(MachineGun), 10202) },
        { "2x2Jericho", (typeof(JerichoMissileLauncher), 10301) },
        { "1x2Missile", (typeof(MissileLauncher), 10302) },
        { "2x1Missile", (typeof(MissileLauncher), 10303) },
        { "2x1FragLauncher", (typeof(FragLauncher), 10401) },
        { "3x1Sniper", (typeof(Sniper), 10501) },
        { "2x1Shotgun", (typeof(Shotgun), 10601) },
    };

    /// <summary>A vehicle's size (its definition's and its body collider's).</summary>
    public static readonly Vector3 VehicleSize = new Vector3(6f, 6f, 8f);

    /// <summary>Under the spine of a shield vehicle's rig, where ShieldSkill finds the shield's animator ("Mech_6Wheel") and the shield ("Mech_6Wheel/Mech_6Wheel/Mech_6Wheel_Shield").</summary>
    const string ShieldRig = "Mech_6Wheel";

    /// <summary>The vehicles whose skill is the shield (the data's skill/shield): the six-wheeled Rhino, driven as a car.</summary>
    public static readonly string[] ShieldVehicles = { "Rhino" };

    /// <summary>The vehicles on wheels (VehicleControlStyle.Car): their rig has the vehicle physics' axles, CarControl and the manual gravity.</summary>
    public static readonly string[] Cars = { "Rhino" };

    public static void BuildPools()
    {
        var vehicles = SceneKit.Make<VehiclePool>("VehiclePool");
        foreach (var name in Vehicles)
        {
            var model = SceneKit.Obj(name, vehicles.transform, null, typeof(VehicleDefinition), typeof(MechArmsSetup), typeof(BoxCollider));
            var definition = model.GetComponent<VehicleDefinition>();
            definition.ControlStyle = VehicleControlStyle.Mech;
            SceneKit.Set(definition, "_size", VehicleSize);
            model.GetComponent<BoxCollider>().size = VehicleSize;
            model.GetComponent<BoxCollider>().center = new Vector3(0f, VehicleSize.y / 2, 0f);
            if (Array.IndexOf(Cars, name) >= 0) AddWheels(model, 3);
            if (Array.IndexOf(ShieldVehicles, name) >= 0) AddShield(model.GetComponent<MechArmsSetup>());
            AddToModel(model);
            SceneKit.Fill(model);
            model.SetActive(false);
        }

        var fx = new FX();
        var parts = SceneKit.Make<AttachmentPool>("AttachmentPool");
        foreach (var name in Parts)
        {
            var model = SceneKit.Obj(name, parts.transform, null, typeof(AttachmentHitpointHUD), typeof(BoxCollider));
            model.GetComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
            if (Guns.TryGetValue(name, out var gun)) AddGun(model, name, gun.Gun, gun.Spec, fx);
            AddToModel(model);
            SceneKit.Fill(model);
            if (gun.Gun != null) SceneKit.AddTo<Muzzle>(model.GetComponent<Firearm>(), "muzzle");
            model.SetActive(false);
        }
    }

    /// <summary>What the combat adds to a vehicle's or a part's model (CombatModels.cs), before it is filled.</summary>
    static partial void AddToModel(GameObject model);

    /// <summary>A car's rig: the vehicle physics with its axles (a wheel controller and the wheel's model, its collider off, on each side), CarControl and the manual gravity.</summary>
    static void AddWheels(GameObject model, int axles)
    {
        model.GetComponent<VehicleDefinition>().ControlStyle = VehicleControlStyle.Car;
        model.AddComponent<CarControl>();
        model.AddComponent<ManualGravity>();
        var vehicle = model.AddComponent<NWH.VehiclePhysics.VehicleController>();
        for (int i = 0; i < axles; i++)
        {
            vehicle.axles.Add(new NWH.VehiclePhysics.Axle
            {
                leftWheel = new NWH.VehiclePhysics.Wheel { wheelController = Wheel(model.transform, "Wheel L" + i, -3f, i) },
                rightWheel = new NWH.VehiclePhysics.Wheel { wheelController = Wheel(model.transform, "Wheel R" + i, 3f, i) }
            });
        }
    }

    static NWH.WheelController3D.WheelController Wheel(Transform parent, string name, float x, int axle)
    {
        var wheel = SceneKit.Make<NWH.WheelController3D.WheelController>(name, parent);
        wheel.transform.localPosition = new Vector3(x, 1f, 3f - 3f * axle);
        wheel.Visual = SceneKit.Obj("Visual", wheel.transform);
        SceneKit.Make<SphereCollider>("Collider", wheel.Visual.transform).enabled = false;
        return wheel;
    }

    /// <summary>The shield ShieldSkill raises: a Status with its hit point presenter, under an animated rig on the spine.</summary>
    static void AddShield(MechArmsSetup arms)
    {
        arms.Spine = SceneKit.Obj("Spine", arms.transform).transform;
        var rig = SceneKit.Obj(ShieldRig, arms.Spine, null, typeof(Animator));
        var inner = SceneKit.Obj(ShieldRig, rig.transform);
        var shield = SceneKit.Obj(ShieldRig + "_Shield", inner.transform, null, typeof(MechShield), typeof(ShieldHitPointPresenter), typeof(BoxCollider));
        shield.GetComponent<BoxCollider>().size = new Vector3(7f, 7f, 1f);
    }

    static void AddGun(GameObject model, string name, Type type, int spec, FX fx)
    {
        var gun = (Firearm)model.AddComponent(type);
        gun.Name = name;
        gun.DesignSpec = Spec(spec);
        gun.MuzzleFX = fx.Muzzle;
        gun.ImpactFX = fx.Impact;
        gun.ImpactWhiffFX = fx.Whiff;
        gun.BulletProjectile = gun is JerichoMissileLauncher ? fx.Jericho
            : gun is MissileLauncher ? fx.Missile
            : gun is FragLauncher ? fx.Grenade
            : fx.Bullet;
    }

    /// <summary>A weapon's design spec, the asset of gun_spec/spec_id.</summary>
    static GunSpec Spec(int id)
    {
        return DataAsset<GunSpec>("gun_spec", "spec_" + id);
    }

    /// <summary>An asset of the game data: the asset of that name in the bundle folder/name under StreamingAssets.</summary>
    public static T DataAsset<T>(string folder, string name) where T : UnityEngine.Object
    {
        var path = Path.Combine(Application.streamingAssetsPath, "android", folder, name);
        return AssetBundle.LoadFromFile(path).LoadAsset<T>(name);
    }

    /// <summary>The effect prefabs the weapons hand to the "FX" pool: flashes and impacts despawn themselves, projectiles fly.</summary>
    class FX
    {
        public readonly Transform Muzzle = Effect("MuzzleFlash", 0.1f);
        public readonly Transform Impact = Effect("Impact", 1f);
        public readonly Transform Whiff = Effect("ImpactWhiff", 1f);
        public readonly Transform Bullet = Projectile<BulletProjectile>("Bullet");
        public readonly Transform Missile = Projectile<Missile>("Missile");
        public readonly Transform Grenade = Projectile<GravityBulletProjectile>("Grenade");
        public readonly Transform Jericho = Projectile<JerichoMissile>("JerichoMissile");

        static Transform Effect(string name, float despawnDelay)
        {
            return Host.BuildAsset(() =>
            {
                var despawner = SceneKit.Make<Despawner>(name);
                despawner.DespawnDelay = despawnDelay;
                return despawner.transform;
            });
        }

        static Transform Projectile<T>(string name) where T : Component
        {
            return Host.BuildAsset(() =>
            {
                var go = SceneKit.Obj(name, null, null, typeof(T));
                SceneKit.Fill(go);
                return go.transform;
            });
        }
    }
}
