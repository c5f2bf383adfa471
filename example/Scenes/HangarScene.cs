using IxsaNia;
using uGUIPanelManager;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.U2D;
using Util;

/// <summary>
/// Exobot_Hangar: the UI controller and its managers, the canvas with every screen and modal under
/// the tag the controller finds it by, and the 3D previews. Each area of the canvas is built in its
/// own file under Scenes/Hangar/.
/// </summary>
public static partial class HangarScene
{
    public const string Name = "Exobot_Hangar";

    public static void Build()
    {
        var ui = SceneKit.Obj("UIController", null, null, typeof(UIController), typeof(TutorialTrigger));
        SetAtlases(ui.GetComponent<UIController>());
        var managers = SceneKit.Obj("Managers", null, null, typeof(ConnectLoadingScreen), typeof(IAPController), typeof(AddTokensCounter), typeof(UpgradeCounter), typeof(MatchmakingUIControl));
        SceneKit.Make<TutorialController>("TutorialController");
        SceneKit.Obj("Main Camera", null, "MainCamera", typeof(Camera));

        var canvas = SceneKit.Obj("Canvas", null, null, typeof(RectTransform), typeof(uGUIManager)).transform;
        BuildLobby(canvas);
        BuildHangarRoom(canvas);
        BuildStorageAndCraft(canvas);
        BuildShopAndRewards(canvas);
        BuildSocial(canvas);
        var toast = SceneKit.Make<FadeOutModal>("FadeOutModal", canvas, UIController.Modal.FadeOutModalTag);
        SceneKit.Set(toast, "delayFadeout", 1.5f);
        SceneKit.Set(toast, "duration", 0.5f);
        Panels.Modal(canvas);

        Preview(UIController.LobbyScreen.PreviewTag, "MechRoot", "hangar_BG");
        Preview(HangarScreen.HangarMechPreview.PreviewTag, "MechRoot");
        Preview(UIController.CraftScreen.PreviewTag, "AttachmentRoot", "Camera");
        Preview(UIController.VehicleStorageScreen.PreviewTag, "MechRoot");
        Preview(UIController.ProfileScreen.PreviewTag, "VehicleRoot", "Camera");
        Preview(HangarScreen.PanoramicView.PreviewTag);

        foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects())
        {
            SceneKit.Fill(root);
        }
        BattleScene.WireMatchmaking(managers.GetComponent<MatchmakingUIControl>());
    }

    /// <summary>A 3D preview: a tagged root with the children the code finds by path.</summary>
    static void Preview(string tag, params string[] children)
    {
        var root = SceneKit.Obj(tag, null, tag);
        foreach (var child in children) SceneKit.Obj(child, root.transform);
    }

    /// <summary>The sprite atlases the controller references, as the asset bundles hold them.</summary>
    static void SetAtlases(UIController ui)
    {
        foreach (var field in new[] { "weapon", "gridStyle", "property", "materials", "currency", "vehicleStorage", "League" })
        {
            SceneKit.Set(ui, field + "Atlas", Atlas(field.ToLower()));
        }
    }

    /// <summary>A sprite atlas of the asset bundles (spriteatlas/name).</summary>
    public static SpriteAtlas Atlas(string name)
    {
        return ExoAssetControl.Instance.LoadFromFile("spriteatlas/" + name).LoadAsset<SpriteAtlas>(name);
    }
}
