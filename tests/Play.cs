using System;
using System.IO;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The host's part shared by the tests: the game booted as the start does, and scene objects
/// built as the engine loads them (fields set before the components wake).
/// </summary>
public static class Play
{
    public static string Persistent(string folder) { return Path.Combine(folder, "Persistent"); }
    public static string Save(string folder, string file) { return Path.Combine(folder, "Persistent", "Save", file); }

    // A save file's text, or null when there is none. A write in progress moves the old file aside
    // to ".trash" for a moment, so the file is looked for again while that is there.
    public static string Read(string folder, string file)
    {
        string path = Save(folder, file);
        for (int i = 0; i < 50; i++)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (IOException) when (File.Exists(path) || File.Exists(path + ".trash"))
            {
                System.Threading.Thread.Sleep(2);
            }
            catch (IOException)
            {
                return null;
            }
        }
        return null;
    }

    // Boots on the folder until the game is initialized and has asked for its first menu scene;
    // with a language given, it is chosen as the language menu would.
    public static GameSettings Booted(string folder, string language = "en")
    {
        var settings = Boot.CreateSettings();
        Boot.Launch(Path.Combine(folder, "Data"), Persistent(folder), settings);
        Assert.True(Host.RunUntil(() => GameSettings.isInitialized && Host.ActiveScene != Boot.Scenes[0], 600), string.Join("\n", Host.Errors));
        if (language != null)
            Assert.True(GameSettings.options.SetLanguage(language));
        return settings;
    }

    // A scene object: inactive while it is built, so every component wakes with its fields set.
    public static GameObject Object(string name, Action<GameObject> build, Transform parent = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null)
            go.transform.SetParent(parent, false);
        build(go);
        go.SetActive(true);
        return go;
    }

    // Whether the save file comes to hold every part within a few seconds: saves are written on
    // the save thread, so each frame waits a moment for it.
    public static bool Saved(string folder, string file, params string[] parts)
    {
        return Until(() =>
        {
            System.Threading.Thread.Sleep(1);
            string text = Read(folder, file);
            return text != null && Array.TrueForAll(parts, text.Contains);
        }, 3000);
    }

    public static bool Until(Func<bool> condition, int frames = 1200) { return Host.RunUntil(condition, frames); }

    public static void NoExceptions() { Assert.DoesNotContain(Host.Errors, e => e.StartsWith("Exception")); }
}
