using DraraVan;
using IxsaNia;
using UnityEngine;

/// <summary>
/// The 3D models the pools hold, one child per model name of the game data (art is a blank
/// placeholder: only the components the code reaches are there).
/// </summary>
public static class Models
{
    public static readonly string[] Vehicles = { "Rhino", "Mantis", "Scorpion" };

    public static readonly string[] Parts =
    {
        "1x1Rifle", "2x1MachineGun", "3x1MachineGun", "2x2Jericho", "1x2Missile", "2x1Missile", "2x1FragLauncher",
        "3x1Sniper", "2x1Shotgun", "1x1Reactor", "1x1Plating", "1x1AmmoBox", "1x2Shield", "1x2SideShield", "1x1Thruster"
    };

    public static void BuildPools()
    {
        var vehicles = SceneKit.Make<VehiclePool>("VehiclePool");
        foreach (var name in Vehicles)
        {
            var model = SceneKit.Obj(name, vehicles.transform, null, typeof(VehicleDefinition), typeof(MechArmsSetup));
            model.GetComponent<VehicleDefinition>().ControlStyle = VehicleControlStyle.Mech;
            model.SetActive(false);
        }
        var parts = SceneKit.Make<AttachmentPool>("AttachmentPool");
        foreach (var name in Parts)
        {
            SceneKit.Obj(name, parts.transform, null, typeof(AttachmentHitpointHUD)).SetActive(false);
        }
    }
}
