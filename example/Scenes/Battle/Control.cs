using BehaviorDesigner.Runtime;
using DraraVan;
using IxsaNia;
using UnityEngine;
using UnityEngine.UI;

public static partial class BattleScene
{
    static int sceneViewId;

    /// <summary>
    /// The battle's controls: BattleMain, ExobotBattleControl with its start tasks in order
    /// (BattleSetup, then MechPreparation), the spawning and building of mechs, the bots' control
    /// center, the scores and the records; the ones that send RPCs carry their scene network view.
    /// </summary>
    static void BuildControl(Parts parts)
    {
        sceneViewId = 0;
        // The tasks come before their controller: each finds its UI in its Start, before the
        // controller's Start runs the first task.
        var control = SceneKit.Obj("Battle Control", null, null,
            typeof(BattleSetup), typeof(MechPreparation), typeof(BattleMain), typeof(ExobotBattleControl),
            typeof(MechSpawnControl), typeof(MechBuilder), typeof(PlayerRecordControl), typeof(ProjectileUpdateManager));
        control.GetComponent<ExobotBattleControl>().Tasks = new BattleTask[] { control.GetComponent<BattleSetup>(), control.GetComponent<MechPreparation>() };
        SceneView(SceneKit.Obj("AI Control Center", control.transform, null, typeof(AIControlCenter)));
        var score = SceneKit.Obj("Team Battle Score", control.transform, null, typeof(TeamBattleScoreControl));
        SceneView(score);
        // The scores count down from BattleSetup's start score to its goal.
        SceneKit.Set(score.GetComponent<TeamBattleScoreControl>(), "isNegativeMode", true);
        SceneKit.Set(score.GetComponent<TeamBattleScoreControl>(), "team0Alives", Icons(score.transform, "Teammates"));
        SceneKit.Set(score.GetComponent<TeamBattleScoreControl>(), "team1Alives", Icons(score.transform, "Opponents"));
        parts.Control = control;
    }

    /// <summary>A row of icons, one per pilot of a team.</summary>
    static Image[] Icons(Transform parent, string name)
    {
        var row = SceneKit.Obj(name, parent).transform;
        var icons = new Image[TeamSize];
        for (int i = 0; i < TeamSize; i++)
        {
            icons[i] = SceneKit.Make<Image>(i.ToString(), row);
        }
        return icons;
    }

    /// <summary>A network view placed in the scene (a scene view: no owner, numbered from 1).</summary>
    public static PhotonView SceneView(GameObject go)
    {
        var view = go.GetComponent<PhotonView>() ?? go.AddComponent<PhotonView>();
        view.viewID = ++sceneViewId;
        return view;
    }

    /// <summary>The behavior trees' global variables, which ExobotBattleControl feeds with the frame time.</summary>
    static GlobalVariables AIGlobalVariables()
    {
        var variables = ScriptableObject.CreateInstance<GlobalVariables>();
        variables.Variables.Add(new SharedFloat { Name = "DeltaTime" });
        variables.Variables.Add(new SharedFloat { Name = "CurrentTime" });
        return variables;
    }
}
