// Stand-in for the engine's legacy Input, Cursor and Screen (Unity is not available here): input
// reads a state the host sets; nothing is pressed by default.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        /// <summary>
        /// The members take consecutive values from zero, unlike Unity, where for example Space is
        /// 32, so integer casts do not match the engine's codes.
        /// </summary>
        None, Space, BackQuote, Alpha1, Alpha2, Alpha3, Alpha4, B, G, I, J, K, L, M, O, Q, R, U, F1, F5, F6,
        LeftAlt, LeftControl, LeftShift, RightShift, Escape, Return
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        internal static readonly HashSet<string> buttonsDown = new HashSet<string>(), guiClicks = new HashSet<string>();
        internal static readonly HashSet<int> mouse = new HashSet<int>(), mouseDown = new HashSet<int>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetButtonDown(string name) { return buttonsDown.Contains(name); }
        public static bool GetMouseButton(int button) { return mouse.Contains(button); }
        public static bool GetMouseButtonDown(int button) { return mouseDown.Contains(button); }
        /// <summary>
        /// An axis that was never set reads as 0 here, where Unity throws for an axis that is not
        /// set up.
        /// </summary>
        public static float GetAxis(string name) { return axes.TryGetValue(name, out float v) ? v : 0f; }

        // Presses last one frame.
        internal static void EndFrame()
        {
            keysDown.Clear();
            buttonsDown.Clear();
            guiClicks.Clear();
            mouseDown.Clear();
        }
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        /// <summary>
        /// A fixed list of two modes is returned, unlike Unity, which lists the modes the monitor
        /// supports.
        /// </summary>
        public static Resolution[] resolutions { get { return new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } }; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // Width, height and fullScreen change at once here, while Unity applies a resolution
            // switch only when the current frame has finished.
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
        public static int level { get; private set; }
        public static void SetQualityLevel(int index) { level = index; }
        /// <summary>
        /// The flag is ignored and only the index is stored, so no quality setting actually
        /// changes.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
    }

    public static class SystemInfo
    {
        public static bool supportsImageEffects { get { return true; } }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, string> values = new Dictionary<string, string>();

        internal static void Clear() { values.Clear(); }
        public static void SetString(string key, string value) { values[key] = value; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return values.TryGetValue(key, out var v) ? v : defaultValue; }
        public static bool HasKey(string key) { return values.ContainsKey(key); }
        public static void DeleteKey(string key) { values.Remove(key); }
        /// <summary>
        /// Does nothing, so values live only in memory for this process, whereas Unity writes them
        /// to disk.
        /// </summary>
        public static void Save() { }
    }

    public struct LayerMask
    {
        public int value;
        internal static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "GUI", "P1Only", "P2Only", "NoFlyZone" };

        public static int NameToLayer(string layerName) { return names.IndexOf(layerName); }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
                if (NameToLayer(n) >= 0)
                    mask |= 1 << NameToLayer(n);
            return mask;
        }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
    }
}
