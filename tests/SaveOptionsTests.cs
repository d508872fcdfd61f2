using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Rewired.UI.ControlMapper;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Save files, language, options and control remapping (issue 5).
public class SaveOptionsTests
{
    // ---- scene builders: the objects and inspector values the menus' scenes hold ----

    static GameObject Ui(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    // A menu cursor over the given rows, sending its clicks to the receiver.
    static MenuController Menu(GameObject root, Transform receiver, params GameObject[] rows)
    {
        var menu = root.AddComponent<MenuController>();
        menu.eventReceiver = receiver;
        menu.buttons = rows.Select(r => (RectTransform)r.transform).ToList();
        return menu;
    }

    // A Selector row (LanguageSelector, ResolutionSelector...) showing its value in a "Value" text.
    static T Selector<T>(Transform parent, MenuController menu) where T : Selector
    {
        var row = Ui(typeof(T).Name, parent);
        Ui("Value", row.transform).AddComponent<Text>();
        var selector = row.AddComponent<T>();
        selector.controller = menu;
        selector.arrows = Ui("arrows", row.transform).transform;
        selector.template = row.AddComponent<GUITemplate>();
        return selector;
    }

    // An options menu with every widget field filled, one row each.
    static T Options<T>(GameObject root) where T : OptionsMenu
    {
        var rows = new GameObject("rows", typeof(RectTransform));
        rows.transform.SetParent(root.transform, false);
        var menu = root.AddComponent<T>();
        menu.mixer = GameSettings.Instance.mixer;
        foreach (var field in typeof(OptionsMenu).GetFields())
        {
            if (field.FieldType == typeof(Toggle) || field.FieldType == typeof(Slider))
                field.SetValue(menu, Ui(field.Name, rows.transform).AddComponent(field.FieldType));
        }
        return menu;
    }

    static string Text(GameObject go) { return go.GetComponentInChildren<Text>().text; }
    static JObject Saved(string folder, string file) { return JObject.Parse(File.ReadAllText(Play.Save(folder, file))); }

    static void Press(string action, float sign = 1f)
    {
        Host.PressAction(0, action, sign);
        Host.Frame();
    }

    // ---- 1. Save files ----

    // Each save file goes through BaseData on the save thread with the save indicator up for at
    // least half a second, and the next boot reads every one of them back.
    [Fact]
    public void SavesAreWrittenWithTheIndicatorAndReadBackOnTheNextBoot()
    {
        string folder = Isolated.NewFolder();
        Isolated.Run(WriteSaves, folder);
        Isolated.Run(ReadSaves, folder);
    }

    static void WriteSaves(string folder)
    {
        Play.Booted(folder);
        GameSettings.options.musicVolume = 0.25;
        GameSettings.profile.doQuickstart = true;
        GameSettings.Instance.PlayerPermanentData.cash = 321;
        GameSettings.GetProgress(1).cash = 55;
        GameSettings.GetSettings(2).loadouts["aero"] = "loadout";
        GameSettings.options.Save();
        GameSettings.profile.Save();
        GameSettings.Instance.SaveGame();
        GameSettings.GetSettings(2).Save(2);

        Canvas indicator = GameLevel.Instance.savingCanvas;
        Assert.True(Play.Until(() => indicator.enabled));
        float opened = Time.unscaledTime;
        Assert.Equal("Saving...", GameLevel.Instance.savingText.text);
        Assert.True(Play.Until(() => !indicator.enabled));
        Assert.True(Time.unscaledTime - opened >= 0.5f);

        foreach (var file in new[] { "GameOptions.sav", "PlayerProfile.sav", "PlayerPermanentProgress.sav", "PlayerProgress_1.sav", "PlayerOptions_2.sav" })
            Assert.StartsWith("{\"", File.ReadAllText(Play.Save(folder, file)));
        Assert.Empty(Directory.GetFiles(Play.Save(folder, ""), "*.t*"));
        Play.NoExceptions();
    }

    static void ReadSaves(string folder)
    {
        Play.Booted(folder);
        Assert.Equal(0.25, GameSettings.options.musicVolume);
        Assert.True(GameSettings.profile.doQuickstart);
        Assert.Equal(321, GameSettings.Instance.PlayerPermanentData.cash);
        Assert.Equal(55, GameSettings.GetProgress(1).cash);
        Assert.Equal("loadout", GameSettings.GetSettings(2).loadouts["aero"]);
        Play.NoExceptions();
    }

    // A write that fails leaves the last good file in place, and the saves queued after it still go
    // through and end the indicator.
    [Fact]
    public void AFailedWriteKeepsTheLastGoodFileAndTheQueueGoesOn()
    {
        Isolated.Run(FailedWrite, Isolated.NewFolder());
    }

    static void FailedWrite(string folder)
    {
        Play.Booted(folder);
        GameSettings.options.Save();
        Assert.True(Play.Until(() => File.Exists(Play.Save(folder, "GameOptions.sav"))));
        Directory.CreateDirectory(Play.Save(folder, "GameOptions.sav.temp"));

        GameSettings.options.musicVolume = 0.5;
        GameSettings.options.Save();
        GameSettings.profile.Save();
        Assert.True(Play.Until(() => File.Exists(Play.Save(folder, "PlayerProfile.sav"))));
        Assert.True(Play.Until(() => !GameLevel.Instance.savingCanvas.enabled));
        Assert.Contains(Host.Errors, e => e.Contains("SaveOperation ERROR"));
        Assert.Equal(0.8, (double)Saved(folder, "GameOptions.sav")["musicVolume"]);
    }

    // An unreadable options file falls back to the defaults; an unreadable permanent progress stops
    // the boot at "fatalerror", where a held Submit clears the saves and starts again from scene 0.
    [Fact]
    public void AnUnreadableSaveLeadsToTheFatalErrorMenuWhichClearsTheSaves()
    {
        string folder = Isolated.NewFolder();
        Directory.CreateDirectory(Play.Save(folder, ""));
        File.WriteAllText(Play.Save(folder, "GameOptions.sav"), "not json");
        File.WriteAllText(Play.Save(folder, "PlayerPermanentProgress.sav"), "{\"cash\":");
        File.WriteAllText(Play.Save(folder, "PlayerOptions_2.sav"), "{\"loadouts\":{\"aero\":\"loadout\"}}");
        File.WriteAllText(Play.Save(folder, "PlayerProgress_1.sav"), "{\"cash\":55}");
        Isolated.Run(FatalError, folder);
    }

    static GameObject PromptPrefab()
    {
        var prefab = Host.Prefab("PromptCanvas");
        var prompt = prefab.AddComponent<Prompt>();
        prefab.AddComponent<GUITemplate>();
        prompt.singleButton = Host.Child(prefab, "singleButton").transform;
        prompt.twoButton = Host.Child(prefab, "twoButton").transform;
        prompt.pauseGameOverlay = Host.Child(prefab, "pauseGameOverlay").transform;
        return prefab;
    }

    static void FatalError(string folder)
    {
        var settings = Boot.CreateSettings();
        settings.promptCanvasPrefab = PromptPrefab();
        Boot.Launch(Path.Combine(folder, "Data"), Play.Persistent(folder), settings);
        Host.SceneLoaded += (scene, mode) =>
        {
            if (scene == "fatalerror")
                Play.Object("FatalErrorMenu", go => go.AddComponent<FatalErrorMenu>());
        };
        Assert.True(Play.Until(() => Host.ActiveScene == "fatalerror"));
        Assert.Equal(0.8, GameSettings.options.musicVolume);
        Assert.False(GameSettings.isInitialized);

        Press("UISubmit");
        Assert.True(Prompt.IsActive);
        Press("UISubmit");
        Host.Frames(5);
        Assert.True(File.Exists(Play.Save(folder, "PlayerPermanentProgress.sav")));

        Host.Action(0, "UISubmit", 1f);
        Assert.True(Play.Until(() => !Prompt.IsActive, 300));
        Host.Action(0, "UISubmit", 0f);
        Assert.True(Play.Until(() => GameSettings.isInitialized && Host.ActiveScene == "language_select"));
        Assert.False(File.Exists(Play.Save(folder, "PlayerPermanentProgress.sav")));
        Assert.Empty(Saved(folder, "PlayerOptions_2.sav")["loadouts"]);
        Assert.Equal(0, (int)Saved(folder, "PlayerProgress_1.sav")["cash"]);
        Assert.Equal(0, GameSettings.Instance.PlayerPermanentData.cash);
        Play.NoExceptions();
    }
}
