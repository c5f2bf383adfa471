// Stand-in for Unity: SceneManager over the scenes the host registered by name (Host.RegisterScene).
// As in Unity, a load happens at the start of the next frame: what is not kept across loads is
// destroyed, the scene's objects are built, then sceneLoaded is raised.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name { get { return data?.Name; } }

        public GameObject[] GetRootGameObjects()
        {
            return Host.RootsOf(data);
        }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return Host.ActiveScene;
        }

        public static void LoadScene(string sceneName)
        {
            Host.RequestSceneLoad(sceneName);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return Host.RequestSceneLoad(sceneName);
        }

        internal static void RaiseLoaded(Scene scene, LoadSceneMode mode)
        {
            sceneLoaded?.Invoke(scene, mode);
        }

        internal static void ResetEvents()
        {
            sceneLoaded = null;
        }
    }
}
