using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Exobot_Team_Battle: the battle's controls (the start tasks, spawning, bots, scores, records),
/// the field (ground, spawn points, capture zones), the main UI, the joystick UI, the HUD system
/// and the camera, with the "Exobot" prefab registered for PhotonNetwork.Instantiate. Each area is
/// built in its own file under Scenes/Battle/; what the combat (Battle/Combat.cs) and the match's
/// end (Battle/MatchEnd.cs) add goes in through the partial hooks below (AddCombat, AddMatchEnd,
/// AddToExobot), which run before the scene is filled.
/// </summary>
public static partial class BattleScene
{
    public const string Name = "Exobot_Team_Battle";

    /// <summary>The tags the battle's code finds its UI roots by.</summary>
    public const string MainUITag = "Main UI", JoystickUITag = "Joystick UI", HUDSystemTag = "HUD System", JoystickWheelTag = "JoystickWheel";

    /// <summary>Pilots per team: the spawn points of each team, which the bots fill up to.</summary>
    public const int TeamSize = 5;

    /// <summary>The layers of the project settings that the battle's code names.</summary>
    public static readonly string[] Layers = { "Ground", "Environment", "AntiStuck", "Enemy", "Shield" };

    /// <summary>What the areas hand on to each other and to the hooks.</summary>
    public class Parts
    {
        /// <summary>The root of the battle's controls (BattleMain, ExobotBattleControl and its tasks, MechSpawnControl...).</summary>
        public GameObject Control;
        /// <summary>The ground, the spawn points and the capture zones.</summary>
        public Transform Field;
        /// <summary>The "Main UI" root and its "Canvas".</summary>
        public Transform MainUI, Canvas;
        /// <summary>The "Joystick UI" root.</summary>
        public Transform JoystickUI;
        public Camera Camera;
    }

    public static void Build()
    {
        SetLayers();
        Host.RegisterResource("Exobot", ExobotPrefab());
        Host.RegisterResource("BehaviorDesignerGlobalVariables", AIGlobalVariables());

        var parts = new Parts();
        BuildControl(parts);
        BuildField(parts);
        BuildMainUI(parts);
        BuildCamera(parts);
        AddCombat(parts);
        AddMatchEnd(parts);

        foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            SceneKit.Fill(root);
        }
        // What the scene leaves for the battle to set: the world target each screen marker
        // follows; the markers are placed on the main UI's canvas.
        foreach (var marker in parts.MainUI.GetComponentsInChildren<ConvertToScreenUI>(true))
        {
            marker.Target = null;
            marker.CanvasRect = (RectTransform)parts.Canvas;
        }
    }

    /// <summary>What driving, firing, damage, skills and abilities add to the scene (Battle/Combat.cs).</summary>
    static partial void AddCombat(Parts parts);

    /// <summary>What capture zones, scores, records, the end screen, messages and ping add to the scene (Battle/MatchEnd.cs).</summary>
    static partial void AddMatchEnd(Parts parts);

    /// <summary>Names the layers as the project settings do (8 and up).</summary>
    public static void SetLayers()
    {
        for (int i = 0; i < Layers.Length; i++)
        {
            LayerMask.SetLayerName(8 + i, Layers[i]);
        }
    }

    /// <summary>The layer of that name (see Layers).</summary>
    public static int Layer(string name)
    {
        return LayerMask.NameToLayer(name);
    }
}
