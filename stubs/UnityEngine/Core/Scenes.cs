// Stand-in for UnityEngine.SceneManagement and Application (Unity is not available here). A load
// takes effect at the end of the frame: every object not kept by DontDestroyOnLoad is destroyed,
// the scene becomes active and the host creates its objects. Build indices follow the host's list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
        public bool isLoaded { get { return name != null; } }
    }

    public static class SceneManager
    {
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();
        static Scene active = new Scene { name = "", buildIndex = -1 };
        internal static readonly List<string> buildScenes = new List<string>();
        internal static Action<string, LoadSceneMode> onLoaded;

        public static Scene GetActiveScene() { return active; }

        internal static void Reset()
        {
            pending.Clear();
            active = new Scene { name = "", buildIndex = -1 };
        }

        static string NameOf(int index)
        {
            return index >= 0 && index < buildScenes.Count ? buildScenes[index] : null;
        }

        static AsyncOperation Request(string name, LoadSceneMode mode)
        {
            if (name == null || !buildScenes.Contains(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation();
            pending.Add((name, mode, op));
            return op;
        }

        public static void LoadScene(string sceneName) { Request(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Request(sceneName, mode); }
        public static void LoadScene(int sceneBuildIndex) { Request(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Request(NameOf(sceneBuildIndex), mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Request(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Request(sceneName, mode); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return Request(NameOf(sceneBuildIndex), LoadSceneMode.Single); }

        internal static void RunPendingLoads()
        {
            while (pending.Count > 0)
            {
                var (name, mode, op) = pending[0];
                pending.RemoveAt(0);
                if (!op.allowSceneActivation)
                {
                    pending.Add((name, mode, op));
                    return;
                }
                if (mode == LoadSceneMode.Single)
                {
                    foreach (var root in GameObject.Roots())
                        if (!root.keepOnLoad)
                            Runtime.DestroyNow(root);
                    active = new Scene { name = name, buildIndex = buildScenes.IndexOf(name) };
                    Time.levelLoadTime = Time.time;
                }
                onLoaded?.Invoke(name, mode);
                op.Complete();
            }
        }
    }
}

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, LinuxPlayer, LinuxEditor, PS4, XboxOne, Switch }

    public static class Application
    {
        internal static string data = Path.Combine(Directory.GetCurrentDirectory(), "Data");
        internal static string persistent = Path.Combine(Directory.GetCurrentDirectory(), "Persistent");

        public static string dataPath { get { return data; } }
        public static string persistentDataPath { get { return persistent; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// These values are fixed in this stub, whatever the host: the platform is always
        /// LinuxPlayer and isEditor is always false. Unity reports the platform and editor state it
        /// actually runs in.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isConsolePlatform { get { return false; } }
        public static int targetFrameRate { get; set; } = -1;
        internal static bool quitRequested;
        internal static string lastUrl;

        public static void Quit()
        {
            // The stub only sets a flag and sends OnApplicationQuit at once. Nothing shuts down,
            // whereas a Unity player exits.
            quitRequested = true;
            foreach (var mb in Runtime.behaviours.ToArray())
                Messages.Call(mb, "OnApplicationQuit");
        }

        /// <summary>
        /// The stub only records the URL. Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) { lastUrl = url; }

        [Obsolete] public static int loadedLevel { get { return SceneManager.GetActiveScene().buildIndex; } }
        [Obsolete] public static string loadedLevelName { get { return SceneManager.GetActiveScene().name; } }
        [Obsolete] public static void LoadLevel(int index) { SceneManager.LoadScene(index); }
        [Obsolete] public static void LoadLevel(string name) { SceneManager.LoadScene(name); }
        [Obsolete] public static void LoadLevelAdditive(string name) { SceneManager.LoadScene(name, LoadSceneMode.Additive); }
    }
}
