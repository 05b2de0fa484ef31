// Stand-in for Unity's core services: coroutine yield instructions, Time, Debug, Application, Screen,
// SystemInfo, PlayerPrefs (kept in a file), the serialization attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        object _wait;
        float _resumeTime;
        int _resumeFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void Stop()
        {
            done = true;
            owner._coroutines.Remove(this);
        }

        internal void Finish() { Stop(); }

        internal void Wait(object instruction)
        {
            _wait = instruction;
            _resumeFrame = Time.frameCount + 1;
            WaitForSeconds w = instruction as WaitForSeconds;
            if (w != null) _resumeTime = Time.time + w.seconds;
        }

        internal bool IsReady(bool endOfFrame)
        {
            if (_wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (_wait is WaitForSeconds) return Time.time >= _resumeTime;
            Coroutine nested = _wait as Coroutine;
            if (nested != null) return nested.done;
            CustomYieldInstruction custom = _wait as CustomYieldInstruction;
            if (custom != null) return !custom.keepWaiting;
            return Time.frameCount >= _resumeFrame;
        }
    }

    public static class Time
    {
        static float _time;
        static float _realtime;

        public static float deltaTime { get; private set; }
        /// <summary>
        /// Here this is the scaled deltaTime, so it follows timeScale; in Unity the unscaled delta
        /// ignores timeScale.
        /// </summary>
        public static float unscaledDeltaTime { get { return deltaTime; } }
        public static float time { get { return _time; } }
        /// <summary>
        /// Equal to time and never reset; Unity resets it when a scene is loaded.
        /// </summary>
        public static float timeSinceLevelLoad { get { return _time; } }
        public static float unscaledTime { get { return _realtime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        /// <summary>Seconds since the start: the host's clock, advanced by each frame it runs.</summary>
        public static float realtimeSinceStartup { get { return _realtime; } }

        internal static void Advance(float dt)
        {
            frameCount++;
            _realtime += dt;
            deltaTime = dt * timeScale;
            _time += deltaTime;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Where log lines go (the console by default).</summary>
        public static TextWriter output = Console.Out;

        public static event Action<string, string, LogType> logMessageReceived;

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Log ? "" : type.ToString().ToUpperInvariant() + ": ";
            lock (output) output.WriteLine(prefix + text);
            // The stack trace argument is always empty here; Unity passes a stack trace string.
            if (logMessageReceived != null) logMessageReceived(text, string.Empty, type);
        }

        public static void Log(object message) { Write(LogType.Log, message); }
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
        public static void LogException(Exception ex) { Write(LogType.Exception, ex); }

        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }

        /// <summary>
        /// Draws nothing; in Unity the line shows in the editor's scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, tvOS = 31
    }

    public enum SystemLanguage { Belarusian = 3, English = 10, Russian = 30, Ukrainian = 37, Unknown = 42 }

    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static string version { get; set; } = "1.0";
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Fixed at false, where Unity reports true when running in the editor.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>The device's own storage: PlayerPrefs and the device id live here.</summary>
        public static string persistentDataPath { get; set; } =
            Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "StarCrush");

        /// <summary>URLs the game opened, newest last (a device would show them in a browser).</summary>
        public static readonly List<string> openedUrls = new List<string>();

        public static void OpenURL(string url)
        {
            openedUrls.Add(url);
            Debug.Log("[Application] open url: " + url);
        }

        /// <summary>
        /// Only logs the call; Unity calls a function of that name in the web page hosting the
        /// player.
        /// </summary>
        public static void ExternalCall(string functionName, params object[] args)
        {
            Debug.Log("[Application] external call: " + functionName + "(" + string.Join(", ", args) + ")");
        }

        /// <summary>
        /// Unity closes the player; here only a line is logged and a flag is set on the loop.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("[Application] quit");
            PlayerLoop.quitRequested = true;
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// A fixed value; Unity reports the device's dpi, or 0 when it cannot tell.
        /// </summary>
        public static float dpi { get { return 160f; } }
        public static int sleepTimeout { get; set; }

        public static void SetResolution(int w, int h, bool full)
        {
            if (w > 0) width = w;
            if (h > 0) height = h;
            fullScreen = full;
        }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; }

    public static class SystemInfo
    {
        /// <summary>The device id: made once and kept in the device's storage.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "device_id");
                if (File.Exists(path)) return File.ReadAllText(path).Trim();
                string id = Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(path, id);
                return id;
            }
        }

        public static string deviceModel { get { return "stand-in device"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    /// <summary>PlayerPrefs, kept in the file PlayerPrefs.txt of the device's storage (key, tab, type, tab, value).</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;
        static string _loadedFrom;

        static Dictionary<string, string> values
        {
            get
            {
                string path = FilePath;
                if (_values == null || _loadedFrom != path)
                {
                    _values = new Dictionary<string, string>();
                    _loadedFrom = path;
                    if (File.Exists(path))
                    {
                        foreach (string line in File.ReadAllLines(path))
                        {
                            int tab = line.IndexOf('\t');
                            if (tab > 0) _values[line.Substring(0, tab)] = line.Substring(tab + 1);
                        }
                    }
                }
                return _values;
            }
        }

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static void DeleteKey(string key) { values.Remove(key); Save(); }
        public static void DeleteAll() { values.Clear(); Save(); }

        /// <summary>
        /// Reads the text under the key whatever setter wrote it: after SetInt(k, 3), GetFloat(k)
        /// gives 3 and GetString(k) gives "3"; Unity returns the default when the stored type
        /// differs.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0)
        {
            string v;
            int r;
            return values.TryGetValue(key, out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out r) ? r : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            string v;
            float r;
            return values.TryGetValue(key, out v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out r) ? r : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string v;
            return values.TryGetValue(key, out v) ? v.Replace("\\n", "\n") : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, (value ?? string.Empty).Replace("\n", "\\n")); }

        /// <summary>
        /// Every set rewrites the whole file at once; Unity keeps changes in memory until Save or
        /// quit.
        /// </summary>
        static void Set(string key, string value)
        {
            values[key] = value;
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            List<string> lines = new List<string>();
            foreach (var kv in values) lines.Add(kv.Key + "\t" + kv.Value);
            File.WriteAllLines(FilePath, lines);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class PropertyAttribute : Attribute { }

    public sealed class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
    }
}
