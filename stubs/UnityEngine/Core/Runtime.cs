// Stand-in for Unity's runtime services: Time (the real clock), Debug (to stdout), Application, PlayerPrefs
// (a file in the device folder), SystemInfo (the device from MELDAREN_DEVICE), Screen, Input and Touch,
// GUIUtility.systemCopyBuffer, TouchScreenKeyboard.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double lastFrame;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// A constant in this stub; in Unity maximumDeltaTime is a settable property, with the same
        /// default of one third of a second.
        /// </summary>
        const float maximumDeltaTime = 1f / 3f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

        internal static void BeginFrame()
        {
            double now = clock.Elapsed.TotalSeconds;
            float real = (float)(now - lastFrame);
            lastFrame = now;
            unscaledDeltaTime = real;
            unscaledTime += real;
            deltaTime = Math.Min(real, maximumDeltaTime) * timeScale;
            time += deltaTime;
            frameCount++;
        }
    }

    public static class Debug
    {
        static readonly object gate = new object();

        public static bool isDebugBuild { get { return false; } }

        static void Write(string prefix, object message)
        {
            lock (gate) Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }

        public static void Log(object message) { Write("", message); }
        public static void Log(object message, Object context) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogFormat(string format, params object[] args) { Write("", string.Format(format, args)); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        public static void LogException(Exception exception, Object context) { Write("Exception: ", exception); }

        public static void Assert(bool condition) { if (!condition) Write("Assertion failed", ""); }
        public static void Assert(bool condition, object message) { if (!condition) Write("Assertion failed: ", message); }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }

        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static bool isMobilePlatform { get { return platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.Android; } }

        // The game's version; the host may set it from its build settings.
        public static string version { get; set; } = "1.0.0";

        public static NetworkReachability internetReachability
        {
            get
            {
                return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable()
                    ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
            }
        }

        // This device's own folder under MELDAREN_DATA (default <temp>/meldaren).
        public static string persistentDataPath
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("MELDAREN_DATA");
                if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "meldaren");
                string dir = Path.Combine(root, SystemInfo.deviceUniqueIdentifier);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// Only prints the address to stdout, whereas Unity hands the URL to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }

        public static void Quit() { PlayerLoop.SendApplicationQuit(); }
    }

    public static class SystemInfo
    {
        // The device name from MELDAREN_DEVICE (default "tv").
        public static string deviceUniqueIdentifier
        {
            get
            {
                string d = Environment.GetEnvironmentVariable("MELDAREN_DEVICE");
                return string.IsNullOrEmpty(d) ? "tv" : d;
            }
        }

        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        /// <summary>
        /// Always 0 in this stub; Unity reports the graphics memory in megabytes.
        /// </summary>
        public static int graphicsMemorySize { get { return 0; } }
    }

    // PlayerPrefs kept as JSON in <persistentDataPath>/PlayerPrefs.json, written on each change and on Save.
    public static class PlayerPrefs
    {
        static readonly object gate = new object();
        static Dictionary<string, object> values;
        static string loadedFrom;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (values != null && loadedFrom == path) return values;
                values = new Dictionary<string, object>();
                loadedFrom = path;
                if (File.Exists(path))
                {
                    var stored = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(path));
                    foreach (var p in stored.Properties())
                    {
                        var v = p.Value;
                        if (v.Type == Newtonsoft.Json.Linq.JTokenType.Integer) values[p.Name] = (int)v;
                        else if (v.Type == Newtonsoft.Json.Linq.JTokenType.Float) values[p.Name] = (float)v;
                        else values[p.Name] = (string)v;
                    }
                }
                return values;
            }
        }

        static void Set(string key, object value)
        {
            lock (gate) { Values[key] = value; Write(); }
        }

        static void Write()
        {
            var o = new Newtonsoft.Json.Linq.JObject();
            foreach (var kv in Values)
            {
                if (kv.Value is int i) o[kv.Key] = i;
                else if (kv.Value is float f) o[kv.Key] = new Newtonsoft.Json.Linq.JValue((double)f) ;
                else o[kv.Key] = (string)kv.Value;
            }
            string tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, o.ToString());
            File.Move(tmp, FilePath, true);
        }

        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            lock (gate) return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            lock (gate) return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        }

        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            lock (gate) return Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        }

        public static bool HasKey(string key) { lock (gate) return Values.ContainsKey(key); }

        public static void DeleteKey(string key) { lock (gate) { if (Values.Remove(key)) Write(); } }

        public static void DeleteAll() { lock (gate) { Values.Clear(); Write(); } }

        public static void Save() { lock (gate) Write(); }
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Unknown = 0 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi { get; set; } = 96f;
        static bool fullScreen = true;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static Rect safeArea { get { return new Rect(0, 0, width, height); } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    // No physical input device here: no touches, no keys, the mouse still.
    public static class Input
    {
        internal static readonly List<Touch> touches = new List<Touch>();

        public static int touchCount { get { return touches.Count; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool anyKeyDown { get { return false; } }
        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; internal set; }
        public static bool GetMouseButtonDown(int button) { return false; }
    }

    public static class GUIUtility
    {
        // The clipboard, kept in memory for this process.
        public static string systemCopyBuffer { get; set; } = "";
    }

    public class TouchScreenKeyboard
    {
        public static bool visible { get { return false; } }
        public static Rect area { get { return new Rect(0, 0, 0, 0); } }
    }
}
