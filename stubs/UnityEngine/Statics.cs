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
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11
    }

    public static class Input
    {
        internal static HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>(), upKeys = new HashSet<KeyCode>();
        internal static HashSet<int> pendingButtons = new HashSet<int>(), buttons = new HashSet<int>(), upButtons = new HashSet<int>();
        internal static Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static string[] joysticks = new string[0];
        public static Vector3 mousePosition { get; internal set; }
        internal static void Reset()
        {
            pendingKeys.Clear(); keys.Clear(); upKeys.Clear(); pendingButtons.Clear(); buttons.Clear(); upButtons.Clear();
            axes.Clear(); joysticks = new string[0]; mousePosition = Vector3.zero;
        }
        internal static void BeginFrame()
        {
            upKeys = keys; keys = pendingKeys; pendingKeys = new HashSet<KeyCode>();
            upButtons = buttons; buttons = pendingButtons; pendingButtons = new HashSet<int>();
        }
        internal static void EndFrame() { }
        static KeyCode Parse(string name)
        {
            var n = name.Trim().ToLowerInvariant().Replace(" ", "");
            if (n.Length == 1 && char.IsDigit(n[0])) return KeyCode.Alpha0 + (n[0] - '0');
            if (n == "enter") n = "return";
            if (n == "up" || n == "down" || n == "left" || n == "right") n += "arrow";
            return Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>().FirstOrDefault(k => k.ToString().ToLowerInvariant() == n);
        }
        public static bool GetKeyDown(KeyCode k) => keys.Contains(k);
        public static bool GetKey(KeyCode k) => keys.Contains(k);
        public static bool GetKeyUp(KeyCode k) => upKeys.Contains(k) && !keys.Contains(k);
        public static bool GetKeyDown(string name) => GetKeyDown(Parse(name));
        public static bool GetKey(string name) => GetKey(Parse(name));
        public static bool GetKeyUp(string name) => GetKeyUp(Parse(name));
        public static bool anyKeyDown => keys.Count > 0 || buttons.Count > 0;
        public static bool anyKey => anyKeyDown;
        public static bool GetMouseButtonDown(int b) => buttons.Contains(b);
        public static bool GetMouseButton(int b) => buttons.Contains(b);
        public static bool GetMouseButtonUp(int b) => upButtons.Contains(b) && !buttons.Contains(b);
        public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0f;
        public static float GetAxisRaw(string name) => GetAxis(name);
        public static string[] GetJoystickNames() => (string[])joysticks.Clone();
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        public static int width { get; set; }
        public static int height { get; set; }
        public static bool fullScreen { get; set; }
        public static bool showCursor { get; set; } = true;
        public static float dpi { get; set; } = 96f;
        public static Resolution[] resolutions { get; set; }
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        public static void SetResolution(int w, int h, bool full, int refreshRate) => SetResolution(w, h, full);
        static Resolution R(int w, int h) => new Resolution { width = w, height = h, refreshRate = 60 };
        internal static void Reset()
        {
            width = 1280; height = 720; fullScreen = false; showCursor = true;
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
        public static string deviceUniqueIdentifier => "0";
        internal static void Reset() { deviceType = DeviceType.Desktop; deviceModel = "PC"; operatingSystem = "Linux"; }
    }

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
                foreach (var line in File.ReadAllLines(path))
                {
                    var p = line.Split('\t');
                    if (p.Length < 3) continue;
                    var key = Unescape(p[1]); var v = Unescape(p[2]);
                    prefs[key] = p[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : p[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
                }
            }
        }
        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
        static string Unescape(string s) => s.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\\\", "\\");
        internal static void Reset() { prefs.Clear(); path = null; }
        public static void SetInt(string key, int value) => prefs[key] = value;
        public static void SetFloat(string key, float value) => prefs[key] = value;
        public static void SetString(string key, string value) => prefs[key] = value ?? "";
        public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => prefs.ContainsKey(key);
        public static void DeleteKey(string key) => prefs.Remove(key);
        public static void DeleteAll() => prefs.Clear();
        public static void Save()
        {
            if (path == null) return;
            File.WriteAllLines(path, prefs.Select(kv =>
                (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Escape(kv.Key) + "\t" +
                Escape(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
        }
    }

    public static class Debug
    {
        public static event Action<string> Logged;
        static void Raise(object message) => Logged?.Invoke(message?.ToString() ?? "Null");
        public static void Log(object message) => Raise(message);
        public static void Log(object message, Object context) => Raise(message);
        public static void LogWarning(object message) => Raise(message);
        public static void LogWarning(object message, Object context) => Raise(message);
        public static void LogError(object message) => Raise(message);
        public static void LogError(object message, Object context) => Raise(message);
        public static void LogException(Exception e) => Raise(e.GetType().Name + ": " + e.Message + string.Concat((e.StackTrace ?? "")
            .Split('\n').Select(l => l.TrimEnd()).TakeWhile(l => !l.Contains(" System.Reflection.") && !l.Contains("InvokeStub_")).Select(l => "\n" + l)));
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void Break() { }
    }

    public struct LayerMask
    {
        static string[] names;
        static string[] Names
        {
            get
            {
                if (names != null) return names;
                var file = Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "Layers.txt");
                names = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Trim()).ToArray()
                    : new[] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
                return names;
            }
        }
        int mask;
        public int value { get => mask; set => mask = value; }
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = Array.IndexOf(Names, layerName);
            return i < 32 ? i : -1;
        }
        public static string LayerToName(int layer) => layer >= 0 && layer < Names.Length ? Names[layer] : "";
        public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l);
    }

    public static class QualitySettings
    {
        public static string[] names { get; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        static int level = 3;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index) => level = Mathf.Clamp(index, 0, names.Length - 1);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => SetQualityLevel(index);
        internal static void Reset() => level = 3;
    }

    public class GUILayoutOption { }

    public static class GUILayout
    {
        public static List<string> Drawn { get; } = new List<string>();
        public static void Label(string text, params GUILayoutOption[] options) => Drawn.Add(text);
        public static void Label(Texture image, params GUILayoutOption[] options) => Drawn.Add(image ? image.name : "");
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static List<string> Drawn { get; } = new List<string>();
        static void Add(string what) => Drawn.Add(what + " " + color);
        public static void DrawLine(Vector3 from, Vector3 to) => Add("Line " + from + " " + to);
        public static void DrawCube(Vector3 center, Vector3 size) => Add("Cube " + center + " " + size);
        public static void DrawWireCube(Vector3 center, Vector3 size) => Add("WireCube " + center + " " + size);
        public static void DrawSphere(Vector3 center, float radius) => Add("Sphere " + center + " " + radius);
        public static void DrawWireSphere(Vector3 center, float radius) => Add("WireSphere " + center + " " + radius);
        internal static void Reset() { Drawn.Clear(); color = Color.white; }
    }
}
