// Stand-in for Unity: the player loop. Unity runs it itself; here the host program (example/, the
// tests) registers its scenes and assets and runs the frames. The members that are not Unity's API
// (RegisterScene, BuildAsset, RegisterResource, RunFrame, Reset, Post, Errors) are the host's handle.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        public string Name;
        public int BuildIndex;
        public bool IsLoaded = true;
    }

    public static class Host
    {
        static readonly List<Action> posted = new List<Action>();
        static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        static readonly List<string> sceneOrder = new List<string>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> pendingAwake = new List<Component>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static int buildDepth;
        static bool buildingAsset;
        static string pendingScene;
        static AsyncOperation pendingSceneOperation;

        internal static readonly SceneData keptScene = new SceneData { Name = "DontDestroyOnLoad", BuildIndex = -1 };
        internal static SceneData activeScene = new SceneData { Name = "", BuildIndex = -1 };

        /// <summary>Runs before each fixed step's physics; the physics stand-in hangs its step here.</summary>
        internal static Action<float> PhysicsStep;

        /// <summary>What Debug.LogError and the exceptions of messages and coroutines logged, in order.</summary>
        public static readonly List<string> Errors = new List<string>();
        /// <summary>Whether Debug also writes to the console.</summary>
        public static bool LogToConsole = true;

        internal static SceneData SceneForNewObjects { get { return buildingAsset ? null : activeScene; } }

        /// <summary>Runs the action at the start of the next frame, before Update (the service stand-ins answer this way, later, as a server does).</summary>
        public static void Post(Action action)
        {
            lock (posted) posted.Add(action);
        }

        /// <summary>Registers the code that builds a scene's objects, as the scene file would hold them, under the scene's name.</summary>
        public static void RegisterScene(string name, Action build)
        {
            if (!sceneBuilders.ContainsKey(name)) sceneOrder.Add(name);
            sceneBuilders[name] = build;
        }

        /// <summary>Builds an asset (a prefab and its children): objects outside every scene, which get no messages until instantiated.</summary>
        public static T BuildAsset<T>(Func<T> build)
        {
            bool was = buildingAsset;
            buildingAsset = true;
            try
            {
                return build();
            }
            finally
            {
                buildingAsset = was;
            }
        }

        /// <summary>Makes an asset loadable through Resources.Load under its path.</summary>
        public static void RegisterResource(string path, Object asset)
        {
            resources[path] = asset;
        }

        /// <summary>Forgets every object, scene, asset, preference and the time, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray())
            {
                foreach (var c in go.components) c.MarkDestroyed();
                go.MarkDestroyed();
            }
            objects.Clear();
            pendingAwake.Clear();
            destroyQueue.Clear();
            sceneBuilders.Clear();
            sceneOrder.Clear();
            resources.Clear();
            lock (posted) posted.Clear();
            pendingScene = null;
            buildDepth = 0;
            buildingAsset = false;
            activeScene = new SceneData { Name = "", BuildIndex = -1 };
            Errors.Clear();
            Time.Reset();
            PlayerPrefs.DeleteAll();
            Input.Reset();
            SceneManager.ResetEvents();
            Application.OpenedURLs.Clear();
            Application.QuitRequested = false;
            ResetHooks?.Invoke();
        }

        /// <summary>The other stand-ins forget their state here on Reset.</summary>
        internal static Action ResetHooks;

        /// <summary>Runs one frame of dt seconds in Unity's order.</summary>
        public static void RunFrame(float dt = 1f / 60f)
        {
            Time.Advance(dt);
            if (pendingScene != null) LoadPendingScene();
            RunPosted();
            RunStarts();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.BeginFixedStep();
                ForEachOn(c => Messages.Call(c, "FixedUpdate"));
                PhysicsStep?.Invoke(Time.fixedDeltaTime);
                StepCoroutines(Coroutine.Stage.FixedUpdate);
                Time.EndFixedStep();
            }
            ForEachOn(c => Messages.Call(c, "Update"));
            foreach (var mb in LiveBehaviours().OfType<MonoBehaviour>())
            {
                if (mb.owner.activeInHierarchy && !mb.destroyed) mb.RunInvocations();
            }
            StepCoroutines(Coroutine.Stage.Update);
            ForEachOn(c => Messages.Call(c, "LateUpdate"));
            StepCoroutines(Coroutine.Stage.EndOfFrame);
            // Queued destroys run here after the end-of-frame coroutines, while Unity carries out
            // delayed destruction after the Update loop and before rendering, so ahead of
            // WaitForEndOfFrame.
            RunDestroys();
            Input.EndFrame();
        }

        /// <summary>Runs frames until the condition holds; false if it did not within maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 6000, float dt = 1f / 60f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                RunFrame(dt);
            }
            return condition();
        }

        /// <summary>Runs frames for the given seconds of game time.</summary>
        public static void RunSeconds(float seconds, float dt = 1f / 60f)
        {
            float end = Time.time + seconds - dt / 2f;
            while (Time.time < end) RunFrame(dt);
        }

        internal static void RunPosted()
        {
            Action[] now;
            lock (posted) { now = posted.ToArray(); posted.Clear(); }
            foreach (var a in now)
            {
                try
                {
                    a();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        static IEnumerable<Component> LiveBehaviours()
        {
            var list = new List<Component>();
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed) continue;
                list.AddRange(go.components);
            }
            return list;
        }

        static void ForEachOn(Action<Component> call)
        {
            foreach (var c in LiveBehaviours())
            {
                if (c.isOn && c.started && !c.destroyed) call(c);
            }
        }

        static void RunStarts()
        {
            foreach (var c in LiveBehaviours())
            {
                if (c.isOn && !c.started && !c.destroyed)
                {
                    c.started = true;
                    Messages.Call(c, "Start");
                }
            }
        }

        static void StepCoroutines(Coroutine.Stage stage)
        {
            foreach (var mb in LiveBehaviours().OfType<MonoBehaviour>())
            {
                foreach (var co in mb.coroutines.ToArray())
                {
                    if (mb.destroyed || !mb.owner.activeInHierarchy) break;
                    co.Step(stage);
                }
            }
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return objects.Where(g => !g.destroyed && g.sceneData != null && g.sceneData.IsLoaded).ToArray();
        }

        internal static void Register(GameObject go)
        {
            if (go.sceneData != null) objects.Add(go);
        }

        internal static void ComponentAdded(Component c)
        {
            if (buildDepth > 0) pendingAwake.Add(c);
            else Refresh(c);
        }

        /// <summary>Holds back Awake and OnEnable while a scene or a copy is put together, then sends them in order.</summary>
        internal static void BeginBuild()
        {
            buildDepth++;
        }

        internal static void EndBuild()
        {
            if (--buildDepth > 0) return;
            var now = pendingAwake.ToArray();
            pendingAwake.Clear();
            foreach (var c in now) Refresh(c);
        }

        /// <summary>Sends Awake, OnEnable and OnDisable as the component's object and its own enabled state say.</summary>
        internal static void Refresh(Component c)
        {
            if (c.destroyed || c.owner == null || c.owner.sceneData == null) return;
            if (buildDepth > 0)
            {
                if (!pendingAwake.Contains(c)) pendingAwake.Add(c);
                return;
            }
            bool active = c.owner.activeInHierarchy;
            if (active && !c.awoken)
            {
                c.awoken = true;
                Messages.Call(c, "Awake");
                if (c.destroyed || !c.owner.activeInHierarchy) return;
            }
            bool on = active && c.awoken && (!(c is Behaviour b) || b.enabled);
            if (on && !c.isOn)
            {
                c.isOn = true;
                Messages.Call(c, "OnEnable");
            }
            else if (!on && c.isOn)
            {
                c.isOn = false;
                Messages.Call(c, "OnDisable");
            }
            if (!active && c is MonoBehaviour mb) mb.StopAllCoroutines();
        }

        internal static void RefreshHierarchy(GameObject go)
        {
            foreach (var c in go.components.ToArray()) Refresh(c);
            foreach (var child in go.transform.children.ToArray()) RefreshHierarchy(child.gameObject);
        }

        internal static void MoveToScene(GameObject go, SceneData scene)
        {
            bool wasAsset = go.sceneData == null;
            go.sceneData = scene;
            if (wasAsset && scene != null) objects.Add(go);
            foreach (var child in go.transform.children) MoveToScene(child.gameObject, scene);
            if (wasAsset && scene != null && go.transform.parent != null && go.transform.parent.gameObject.sceneData == scene) RefreshHierarchy(go);
        }

        internal static void KeepAcrossLoads(GameObject go)
        {
            go.sceneData = keptScene;
            foreach (var child in go.transform.children) KeepAcrossLoads(child.gameObject);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            destroyQueue.Add((obj, Time.time + delay));
        }

        static void RunDestroys()
        {
            var due = destroyQueue.Where(d => d.at <= Time.time + 1e-5f).ToArray();
            foreach (var d in due)
            {
                destroyQueue.Remove(d);
                if (d.obj) DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    obj.MarkDestroyed();
                    break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            // Destroying a Transform takes its whole object down here, whereas Unity refuses and
            // logs an error saying to destroy the GameObject instead.
            if (c is Transform)
            {
                DestroyGameObject(c.owner);
                return;
            }
            if (c.isOn)
            {
                c.isOn = false;
                Messages.Call(c, "OnDisable");
            }
            if (c.awoken) Messages.Call(c, "OnDestroy");
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            c.MarkDestroyed();
            c.owner.components.Remove(c);
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed) return;
            foreach (var child in go.transform.children.ToArray()) DestroyGameObject(child.gameObject);
            foreach (var c in go.components.ToArray())
            {
                if (c is Transform) continue;
                if (c.isOn)
                {
                    c.isOn = false;
                    Messages.Call(c, "OnDisable");
                }
            }
            foreach (var c in go.components.ToArray())
            {
                if (!(c is Transform) && c.awoken) Messages.Call(c, "OnDestroy");
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                c.MarkDestroyed();
            }
            var parent = go.transform.parent;
            if (parent != null) parent.children.Remove(go.transform);
            go.MarkDestroyed();
            objects.Remove(go);
        }

        internal static AsyncOperation RequestSceneLoad(string name)
        {
            if (!sceneBuilders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            pendingScene = name;
            pendingSceneOperation = new AsyncOperation();
            return pendingSceneOperation;
        }

        static void LoadPendingScene()
        {
            var name = pendingScene;
            var op = pendingSceneOperation;
            pendingScene = null;
            var old = activeScene;
            foreach (var go in objects.Where(g => g.sceneData == old && g.transform.parent == null).ToArray())
            {
                DestroyGameObject(go);
            }
            old.IsLoaded = false;
            activeScene = new SceneData { Name = name, BuildIndex = sceneOrder.IndexOf(name) };
            BeginBuild();
            try
            {
                sceneBuilders[name]();
            }
            finally
            {
                EndBuild();
            }
            op.Complete();
            SceneManager.RaiseLoaded(new Scene(activeScene), LoadSceneMode.Single);
        }

        internal static Scene ActiveScene { get { return new Scene(activeScene); } }

        /// <summary>Objects in a loaded scene whose root has no parent (for Scene.GetRootGameObjects).</summary>
        internal static GameObject[] RootsOf(SceneData scene)
        {
            return objects.Where(g => !g.destroyed && g.sceneData == scene && g.transform.parent == null).ToArray();
        }
    }
}
