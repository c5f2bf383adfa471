// Stand-in for Unity: Time (advanced by the frames the host runs), Debug (to the console),
// PlayerPrefs (in memory), Application, Resources (what the host registered), Screen, QualitySettings,
// TextAsset and the inspector attributes.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Returns the current deltaTime unchanged, while Unity gives a smoothed average over
        /// recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float fixedTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get; private set; }

        static float frameDeltaTime;

        /// <summary>
        /// The frame time is taken as given, whereas Unity caps deltaTime at Time.maximumDeltaTime.
        /// </summary>
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            realtimeSinceStartup += dt;
            frameDeltaTime = dt * timeScale;
            deltaTime = frameDeltaTime;
            time += frameDeltaTime;
        }

        internal static void BeginFixedStep()
        {
            fixedTime += fixedDeltaTime;
            deltaTime = fixedDeltaTime;
        }

        internal static void EndFixedStep()
        {
            deltaTime = frameDeltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = fixedTime = realtimeSinceStartup = frameDeltaTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Always true in this stub, while Unity gives true only in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        static void Write(string level, object message)
        {
            var line = level + (message == null ? "Null" : message.ToString());
            if (Host.LogToConsole) Console.WriteLine(line);
        }

        public static void Log(object message) { Write("", message); }

        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }

        public static void LogWarning(object message) { Write("Warning: ", message); }

        public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }

        public static void LogError(object message)
        {
            Host.Errors.Add(message?.ToString());
            Write("Error: ", message);
        }

        public static void LogException(Exception exception)
        {
            Host.Errors.Add(exception.ToString());
            Write("Exception: ", exception);
        }

        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f)
        {
        }

    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }

        public static float GetFloat(string key, float defaultValue = 0f) { return values.TryGetValue(key, out var v) && v is float f ? f : defaultValue; }

        public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }

        public static void SetInt(string key, int value) { values[key] = value; }

        public static void SetFloat(string key, float value) { values[key] = value; }

        public static void SetString(string key, string value) { values[key] = value; }

        public static void DeleteAll() { values.Clear(); }

    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        Japanese = 22,
        Korean = 23,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum ThreadPriority
    {
        Low = 0,
        BelowNormal = 1,
        Normal = 2,
        High = 4
    }

    public static class Application
    {
        /// <summary>The host sets these as the build would have them.</summary>
        public static string version { get; set; } = "1.0.0";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        /// <summary>The URLs the game asked to open, in order (nothing is opened).</summary>
        public static readonly List<string> OpenedURLs = new List<string>();
        /// <summary>Whether the game asked to quit.</summary>
        public static bool QuitRequested { get; set; }

        public static void OpenURL(string url)
        {
            OpenedURLs.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>
        /// Only records the request and the host keeps running, unlike Unity, whose player closes.
        /// </summary>
        public static void Quit()
        {
            QuitRequested = true;
            Debug.Log("Application.Quit");
        }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            return Host.resources.TryGetValue(path, out var o) ? o : null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }

        /// <summary>
        /// The operation is already done when returned, while Unity unloads the assets over the
        /// following frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 320f;

        /// <summary>
        /// fullscreen and preferredRefreshRate are ignored and the size changes at once, whereas
        /// Unity applies the switch only when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate = 0)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public class TextAsset : Object
    {
        [SerializeField] string content;

        public TextAsset()
        {
        }

        public TextAsset(string text)
        {
            content = text;
        }

        public string text { get { return content; } }

        public override string ToString()
        {
            return content;
        }
    }
}
