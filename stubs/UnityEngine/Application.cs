// Stand-in for UnityEngine.Application (level loads recorded, no scene content), AsyncOperation, Debug, Screen, SystemInfo, QualitySettings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public bool isDone { get { return done; } }
        public bool allowSceneActivation { get; set; } = true;
    }

    public static class Application
    {
        class LevelLoad : AsyncOperation { public string level; public bool additive; }

        static readonly List<LevelLoad> pending = new List<LevelLoad>();
        static readonly List<string> levelIndex = new List<string>();

        public static string loadedLevelName { get; private set; } = "";
        public static bool isPlaying { get { return true; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        /// <summary>
        /// Settable here and NotReachable by default; Unity's internetReachability is read-only and
        /// reflects the device's connection.
        /// </summary>
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.NotReachable;
        public static int targetFrameRate { get; set; } = -1;

        // what the game asked for, for the host to read
        public static bool quitRequested { get; private set; }
        public static string lastOpenedURL { get; private set; }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Log(string message, string stackTrace, LogType type) { logMessageReceived?.Invoke(message, stackTrace, type); }

        /// <summary>
        /// Only recorded for the host to read; Unity's Quit closes the player.
        /// </summary>
        public static void Quit() { quitRequested = true; }
        /// <summary>
        /// Only recorded; Unity hands the URL to the system to open.
        /// </summary>
        public static void OpenURL(string url) { lastOpenedURL = url; }

        public static void LoadLevel(string name) { Queue(name, false); }
        public static AsyncOperation LoadLevelAsync(string name) { return Queue(name, false); }
        public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Queue(name, true); }

        static LevelLoad Queue(string name, bool additive)
        {
            var op = new LevelLoad { level = name, additive = additive };
            pending.Add(op);
            return op;
        }

        // Called by Engine.Step: completes the queued loads in order; one held by allowSceneActivation waits.
        internal static void StepLoad()
        {
            while (pending.Count > 0 && pending[0].allowSceneActivation)
            {
                LevelLoad op = pending[0];
                pending.RemoveAt(0);
                if (!levelIndex.Contains(op.level)) levelIndex.Add(op.level);
                int index = levelIndex.IndexOf(op.level);
                if (!op.additive)
                {
                    foreach (GameObject root in Engine.objects.ToArray())
                        if (!root.keepOnLoad && root.inScene) Engine.DestroyNow(root);
                    loadedLevelName = op.level;
                    Time.timeSinceLevelLoad = 0f;
                }
                op.done = true;
                foreach (MonoBehaviour b in Engine.Behaviours().ToArray())
                    if (b.onState) b.Message("OnLevelWasLoaded", index);
            }
        }

        internal static void Reset()
        {
            pending.Clear();
            levelIndex.Clear();
            loadedLevelName = "";
            quitRequested = false;
            lastOpenedURL = null;
            systemLanguage = SystemLanguage.English;
            internetReachability = NetworkReachability.NotReachable;
            SystemInfo.deviceModel = "Stand-in";
            logMessageReceived = null;
            Screen.SetResolution(1280, 720, true);
        }
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }
    public enum LogType { Error, Warning, Log, Exception }
    public enum SystemLanguage { English, French, German, Italian, Russian, Turkish, Portuguese, Spanish, Japanese, Korean }

    public static class Debug
    {
        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogWarning(object message) { Write(message, LogType.Warning); }
        public static void LogError(object message) { Write(message, LogType.Error); }
        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception);
            Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace, LogType.Exception);
        }

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Log ? text : type + ": " + text);
            Application.Log(text, "", type);
        }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>
        /// Mirrors the window size with a fixed 60 Hz; in Unity this is the display's current mode,
        /// which can differ from the window in windowed mode.
        /// </summary>
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        /// <summary>
        /// The fullscreen argument is ignored and the new size applies at once; Unity applies both,
        /// and the switch takes effect after the current frame.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string deviceModel { get; set; } = "Stand-in"; // set by the host: the device it runs on
    }

    public static class QualitySettings
    {
        /// <summary>
        /// A fixed list here; Unity returns the quality levels configured for the project.
        /// </summary>
        public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
        public static int vSyncCount { get; set; } = 1;
        public static void SetQualityLevel(int index) { } // nothing is rendered
    }
}
