// Stand-in for Unity's Input, Screen, SystemInfo, PlayerPrefs, Debug, LayerMask, QualitySettings, GUILayout, Gizmos (not Unity).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt
    }

    // Keys and mouse buttons the host presses are down for the next frame only.
    public static class Input
    {
        internal static HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>();
        internal static HashSet<int> pendingButtons = new HashSet<int>(), buttons = new HashSet<int>();
        internal static Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static string[] joysticks = new string[0];
        public static Vector3 mousePosition { get; internal set; }
        internal static void Reset()
        {
            pendingKeys.Clear(); keys.Clear(); pendingButtons.Clear(); buttons.Clear();
            axes.Clear(); joysticks = new string[0]; mousePosition = Vector3.zero;
        }
        internal static void BeginFrame()
        {
            keys = pendingKeys; pendingKeys = new HashSet<KeyCode>();
            buttons = pendingButtons; pendingButtons = new HashSet<int>();
        }
        public static bool GetKeyDown(KeyCode k) => keys.Contains(k);
        public static bool GetMouseButtonDown(int b) => buttons.Contains(b);
        /// <summary>
        /// An axis the host never set reads 0 here; Unity throws an ArgumentException for an axis
        /// name that is not set up.
        /// </summary>
        public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0f;
        public static string[] GetJoystickNames() => (string[])joysticks.Clone();
    }

    public struct Resolution
    {
        public int width, height;
    }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
        public static bool fullScreen { get; set; }
        public static Resolution[] resolutions { get; set; }
        /// <summary>
        /// Width, height and fullScreen change at once here; in Unity the switch takes effect at
        /// the end of the frame.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
        static Resolution R(int w, int h) => new Resolution { width = w, height = h };
        internal static void Reset()
        {
            width = 1280; height = 720; fullScreen = false;
            resolutions = new[] { R(800, 600), R(1024, 768), R(1280, 720), R(1366, 768), R(1600, 900), R(1920, 1080) };
        }
        static Screen() => Reset();
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public static DeviceType deviceType { get; set; } = DeviceType.Desktop;
        public static string deviceModel { get; set; } = "PC";
        public static string operatingSystem { get; set; } = "Linux";
        internal static void Reset() { deviceType = DeviceType.Desktop; deviceModel = "PC"; operatingSystem = "Linux"; }
    }

    // Held in memory; Save() writes them, one "type TAB key TAB value" a line, to FilePath when it is set.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        static string path;
        public static IReadOnlyDictionary<string, object> All => prefs;
        public static string FilePath
        {
            get => path;
            set
            {
                path = value;
                if (path == null || !File.Exists(path)) return;
                foreach (var p in File.ReadAllLines(path).Select(l => l.Split('\t')).Where(p => p.Length == 3))
                {
                    string key = Unescape(p[1]), v = Unescape(p[2]);
                    prefs[key] = p[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : p[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
                }
            }
        }
        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
        static string Unescape(string s) => System.Text.RegularExpressions.Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value);
        internal static void Reset() { prefs.Clear(); path = null; }
        public static void SetInt(string key, int value) => prefs[key] = value;
        public static void SetFloat(string key, float value) => prefs[key] = value;
        public static void SetString(string key, string value) => prefs[key] = value ?? "";
        public static int GetInt(string key) => prefs.TryGetValue(key, out var v) && v is int i ? i : 0;
        public static float GetFloat(string key) => prefs.TryGetValue(key, out var v) && v is float f ? f : 0f;
        public static string GetString(string key) => prefs.TryGetValue(key, out var v) && v is string s ? s : "";
        public static bool HasKey(string key) => prefs.ContainsKey(key);
        public static void DeleteKey(string key) => prefs.Remove(key);
        public static void Save()
        {
            if (path != null)
                File.WriteAllLines(path, prefs.Select(kv => (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Escape(kv.Key) + "\t"
                    + Escape(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
        }
    }

    public static class Debug
    {
        public static event Action<string> Logged;
        static void Raise(object message) => Logged?.Invoke(message?.ToString() ?? "Null");
        public static void Log(object message) => Raise(message);
        /// <summary>
        /// Errors reach Logged just as Log messages do, with no error level; Unity logs them as
        /// errors.
        /// </summary>
        public static void LogError(object message) => Raise(message);
        // As the player logs a script's exception: the message, then the script frames.
        internal static void LogException(Exception e) => Raise(e.GetType().Name + ": " + e.Message + string.Concat((e.StackTrace ?? "")
            .Split('\n').Select(l => l.TrimEnd()).TakeWhile(l => !l.Contains(" System.Reflection.") && !l.Contains("InvokeStub_")).Select(l => "\n" + l)));
    }

    // Layer names come from ProjectSettings/Layers.txt next to the running assembly: line N is layer N.
    public struct LayerMask
    {
        static string[] names;
        public static int NameToLayer(string layerName)
        {
            if (names == null)
            {
                var file = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "Layers.txt");
                names = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Trim()).Take(32).ToArray() : new[] { "Default" };
            }
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
        }
    }

    public static class QualitySettings
    {
        static int level = 3;
        public static int GetQualityLevel() => level;
        /// <summary>
        /// Any index is stored and applyExpensiveChanges is ignored; in Unity that flag decides
        /// whether expensive changes such as anti-aliasing are applied.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = index;
        internal static void Reset() => level = 3;
    }

    public static class GUILayout
    {
        public static List<string> Drawn { get; } = new List<string>();
        /// <summary>
        /// Only records the text, where Unity lays out and draws a label.
        /// </summary>
        public static void Label(string text) => Drawn.Add(text);
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1, 1, 1);
        public static List<string> Drawn { get; } = new List<string>();
        /// <summary>
        /// Gizmo calls only record a description with the current color, where Unity draws them in
        /// the Scene view.
        /// </summary>
        static void Add(string what) => Drawn.Add(what + " " + color);
        public static void DrawLine(Vector3 from, Vector3 to) => Add("Line " + from + " " + to);
        public static void DrawCube(Vector3 center, Vector3 size) => Add("Cube " + center + " " + size);
        public static void DrawWireCube(Vector3 center, Vector3 size) => Add("WireCube " + center + " " + size);
        internal static void Reset() { Drawn.Clear(); color = new Color(1, 1, 1); }
    }
}
