/*
 * Builds the login scene in one pass: the game's managers and the model pools first, then the
 * canvas with the login control, the loading message and the modal, and last SceneKit.Fill on each
 * root object once all of them exist.
 */
using System.IO;
using DraraVan;
using UnityEngine;
using UnityEngine.UI;
using Util;

/// <summary>
/// Exobot_Login: the game's managers (they keep themselves across scenes), the model pools, the login
/// screen, the loading message and the modal.
/// </summary>
public static class LoginScene
{
    public const string Name = "Exobot_Login";

    public static void Build()
    {
        var main = SceneKit.Make<GameMain>("GameMain");
        // The recipes are read as text from craft_recipes.json under StreamingAssets; if the file
        // is missing, File.ReadAllText throws and the build stops here.
        SceneKit.Set(main, "craftRecipeJson", new TextAsset(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "craft_recipes.json"))));
        SceneKit.Make<ExoAssetControl>("ExoAssetControl");
        SceneKit.Make<GameSparksManager>("GameSparksManager");
        SceneKit.Make<MatchmakingControl>("MatchmakingControl");
        Models.BuildPools();

        var canvas = SceneKit.Obj("Canvas", null, null, typeof(RectTransform), typeof(uGUIPanelManager.uGUIManager));
        SceneKit.Make<LoginControl>("Login", canvas.transform);
        SceneKit.Make<Text>("LoadingMessage", canvas.transform, "LoadingMessage");
        Panels.Modal(canvas.transform);

        // Walking the roots reaches the canvas children through the canvas.
        foreach (var root in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
        {
            SceneKit.Fill(root);
        }
    }
}
