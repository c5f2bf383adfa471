using DraraVan;
using UnityEngine;

public static partial class BattleScene
{
    /// <summary>The capture zones of the field, by name, and where they stand.</summary>
    public static readonly (string Name, Vector3 Position)[] CaptureZones =
    {
        ("A", new Vector3(-150f, 0f, 0f)), ("B", Vector3.zero), ("C", new Vector3(150f, 0f, 0f))
    };

    /// <summary>How far apart the two teams' spawn rows stand (along z) and their points (along x).</summary>
    public const float SpawnRowDistance = 400f, SpawnPointGap = 20f;

    /// <summary>
    /// The field: the ground the mechs stand on, each team's spawn points (team 0 at the south
    /// facing north, team 1 at the north facing south) handed to MechSpawnControl, and the capture
    /// zones (trigger boxes with their scene network view, each shown by a CaptureZoneHUD under the
    /// main UI's "Canvas/Capture Zones").
    /// </summary>
    static void BuildField(Parts parts)
    {
        var field = SceneKit.Obj("Field").transform;
        var ground = SceneKit.Obj("Ground", field, null, typeof(BoxCollider));
        ground.layer = Layer("Ground");
        ground.GetComponent<BoxCollider>().size = new Vector3(2000f, 1f, 2000f);
        ground.GetComponent<BoxCollider>().center = new Vector3(0f, -0.5f, 0f);

        var spawn = parts.Control.GetComponent<MechSpawnControl>();
        SceneKit.Set(spawn, "team0SpawnPoints", SpawnPoints(field, 0, -SpawnRowDistance / 2, 0f));
        SceneKit.Set(spawn, "team1SpawnPoints", SpawnPoints(field, 1, SpawnRowDistance / 2, 180f));

        var zones = SceneKit.Obj("Capture Zones", field).transform;
        foreach (var (name, position) in CaptureZones)
        {
            var zone = SceneKit.Obj("Capture Zone " + name, zones, null, typeof(BoxCollider), typeof(CaptureZoneTrigger));
            zone.transform.position = position;
            zone.GetComponent<BoxCollider>().isTrigger = true;
            zone.GetComponent<BoxCollider>().size = new Vector3(40f, 20f, 40f);
            zone.GetComponent<BoxCollider>().center = new Vector3(0f, 10f, 0f);
            zone.GetComponent<CaptureZoneTrigger>().CaptureZoneName = name;
            SceneView(zone);
        }
        parts.Field = field;
    }

    static Transform[] SpawnPoints(Transform field, int team, float z, float heading)
    {
        var row = SceneKit.Obj("Team " + team + " Spawn Points", field).transform;
        var points = new Transform[TeamSize];
        for (int i = 0; i < TeamSize; i++)
        {
            points[i] = SceneKit.Obj(i.ToString(), row).transform;
            points[i].position = new Vector3((i - (TeamSize - 1) / 2f) * SpawnPointGap, 0f, z);
            points[i].rotation = Quaternion.Euler(0f, heading, 0f);
        }
        return points;
    }
}
