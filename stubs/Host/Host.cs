// The host's side of the engine stand-in (not a Unity name; the game never calls it): the start and
// the tests use it to list the scenes, choose the data folders, create a scene's objects when the
// game loads it, run frames, set input and read the engine's log.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandIn
{
    public static class Host
    {
        public static readonly List<string> Log = new List<string>();
        public static readonly List<string> Errors = new List<string>();
        public static bool Echo;
        public static float FrameTime = 1f / 60f;

        static Host()
        {
            Debug.sink = Record;
        }

        static void Record(LogType type, string text)
        {
            string line = (type == LogType.Log ? "" : type + ": ") + text;
            Log.Add(line);
            if (type == LogType.Error || type == LogType.Exception)
                Errors.Add(line);
            if (Echo)
                Console.WriteLine(line);
        }

        // A fresh engine: no objects, no scenes, clocks at zero, nothing pressed, PlayerPrefs empty.
        public static void Reset(string dataPath, string persistentDataPath, params string[] scenes)
        {
            Debug.sink = Record;
            Runtime.Reset();
            Time.Reset();
            SceneManager.Reset();
            Tweens.running.Clear();
            PlayerPrefs.Clear();
            Resources.registered.Clear();
            ReleaseInput();
            Log.Clear();
            Errors.Clear();
            Application.data = dataPath;
            Application.persistent = persistentDataPath;
            Application.quitRequested = false;
            SceneManager.buildScenes.Clear();
            SceneManager.buildScenes.AddRange(scenes);
            SceneManager.onLoaded = null;
            Rewired.ReInput.Reset();
        }

        public static IReadOnlyList<string> Scenes { get { return SceneManager.buildScenes; } }

        // Called with the scene's name when the game loads it, after the old scene is gone: the
        // host creates the objects that scene holds.
        public static event Action<string, LoadSceneMode> SceneLoaded
        {
            add { SceneManager.onLoaded += value; }
            remove { SceneManager.onLoaded -= value; }
        }

        public static string ActiveScene { get { return SceneManager.GetActiveScene().name; } }
        public static bool QuitRequested { get { return Application.quitRequested; } }
        public static string OpenedUrl { get { return Application.lastUrl; } }

        // What the engine does at launch: load the first scene in the list.
        public static void Launch()
        {
            SceneManager.LoadScene(0);
            SceneManager.RunPendingLoads();
        }

        public static void Frame() { Frame(FrameTime); }

        public static void Frame(float deltaTime)
        {
            Runtime.Frame(deltaTime);
            Input.EndFrame();
            Rewired.ReInput.EndFrame();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Frame();
        }

        public static void Seconds(float seconds)
        {
            for (float t = 0; t < seconds; t += FrameTime)
                Frame();
        }

        // Runs frames until the condition holds; false if it never did within the limit.
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return true;
                Frame();
            }
            return condition();
        }

        // A prefab asset: it lives outside the scenes, never wakes or updates, and each Instantiate
        // of it makes an active scene object. A UI prefab's root has a RectTransform.
        public static GameObject Prefab(string name, bool rectTransform = false)
        {
            var go = rectTransform ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            go.asset = true;
            return go;
        }

        // A child object made inside a parent, prefab or scene object, before its components.
        public static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        public static void Resource(string path, UnityEngine.Object asset) { Resources.registered[path] = asset; }

        // Legacy input: a held key, a key or button pressed this frame, an axis value.
        public static void Key(KeyCode key, bool held) { if (held) Input.keys.Add(key); else Input.keys.Remove(key); }
        public static void PressKey(KeyCode key) { Input.keysDown.Add(key); }
        public static void PressButton(string name) { Input.buttonsDown.Add(name); }
        public static void Axis(string name, float value) { Input.axes[name] = value; }
        public static void Click(int button) { Input.mouseDown.Add(button); }

        // Rewired input of one player: an action held at a value, or pressed for this frame.
        public static void Action(int player, string action, float value) { Rewired.ReInput.SetAction(player, action, value); }
        public static void PressAction(int player, string action, float sign = 1f) { Rewired.ReInput.PressAction(player, action, sign); }

        // Rewired controllers and maps: a joystick plugged in or pulled out, an action bound to a
        // key in a player's keyboard map, and the labels the control mapper shows.
        public static Rewired.Joystick Connect(string joystickName) { return Rewired.ReInput.Connect(joystickName); }
        public static void Disconnect(Rewired.Joystick joystick) { Rewired.ReInput.Disconnect(joystick); }

        public static void Bind(int player, string action, string element)
        {
            foreach (var map in Rewired.ReInput.players.GetPlayer(player).controllers.maps.GetMaps(Rewired.ControllerType.Keyboard, 0))
                map.bindings[action] = element;
        }

        public static string Binding(int player, string action)
        {
            foreach (var map in Rewired.ReInput.players.GetPlayer(player).controllers.maps.GetMaps(Rewired.ControllerType.Keyboard, 0))
                if (map.bindings.TryGetValue(action, out var element))
                    return element;
            return null;
        }

        public static IReadOnlyList<string> Labels(Rewired.UI.ControlMapper.ControlMapper mapper) { return mapper.labels; }

        public static void ReleaseInput()
        {
            Input.keys.Clear();
            Input.axes.Clear();
            Input.mouse.Clear();
            Input.EndFrame();
            Rewired.ReInput.ReleaseAll();
        }
    }
}
