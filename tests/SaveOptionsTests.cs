using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Rewired.UI.ControlMapper;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Save files, language, options and control remapping.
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
    static T Selector<T>(Transform parent) where T : Selector
    {
        var row = Ui(typeof(T).Name, parent);
        Ui("Value", row.transform).AddComponent<Text>();
        var selector = row.AddComponent<T>();
        selector.arrows = Ui("arrows", row.transform).transform;
        selector.template = row.AddComponent<GUITemplate>();
        return selector;
    }

    // An options menu with every widget field filled, one row each.
    static T Options<T>(GameObject root) where T : OptionsMenu
    {
        var rows = Ui("rows", root.transform);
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
    static JObject Saved(string folder, string file) { return JObject.Parse(Play.Read(folder, file)); }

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
        var replacements = new ReplacementSettings();
        replacements.aeros["stock"] = "modded";
        replacements.Save();

        Canvas indicator = GameLevel.Instance.savingCanvas;
        Assert.True(Play.Until(() => indicator.enabled));
        float opened = Time.unscaledTime;
        Assert.Equal("Saving...", GameLevel.Instance.savingText.text);
        Assert.True(Play.Until(() => !indicator.enabled));
        Assert.True(Time.unscaledTime - opened >= 0.5f);

        // Saves that finish before the next one is queued open and close the indicator again.
        var files = new[] { "GameOptions.sav", "PlayerProfile.sav", "PlayerPermanentProgress.sav", "PlayerProgress_1.sav", "PlayerOptions_2.sav", "ReplacementSettings.cfg.json" };
        Assert.True(Play.Until(() => !indicator.enabled && Array.TrueForAll(files, f => File.Exists(Play.Save(folder, f)))));
        foreach (var file in files)
            Assert.StartsWith("{\"", Play.Read(folder, file));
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
        // The replacements are read when the mods load.
        bool loaded = false;
        GameLevel.Instance.StartCoroutine(GameSettings.Instance.TryLoadModsAsync(null, null, null, () => loaded = true));
        Assert.True(Play.Until(() => loaded));
        Assert.Equal("modded", GameSettings.Instance.replacementSettings.aeros["stock"]);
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

        // A prompt whose confirm opens another: the second stays up and its confirm runs.
        bool second = false;
        Prompt.Print("first", "", () => Prompt.Print("second", "", () => second = true));
        Host.Frames(3);
        Press("UISubmit");
        Assert.True(Prompt.IsActive);
        Host.Frames(3);
        Press("UISubmit");
        Assert.True(second);
        Play.NoExceptions();
    }

    // ---- 2. Language ----

    // The first-launch language menu: one button per language, the one under the cursor chosen on
    // Submit, kept in the options and on to the loading scene.
    static LanguageMenu LanguageMenuScene()
    {
        LanguageMenu languageMenu = null;
        Play.Object("LanguageMenu", root =>
        {
            var list = Ui("Buttons", root.transform);
            var template = Ui("Template", list.transform);
            template.SetActive(false);
            Ui("Text", template.transform).AddComponent<Text>();
            var whiteOut = Ui("WhiteOut", root.transform).AddComponent<FullScreenTransition>();
            whiteOut.whiteIn = Ui("WhiteIn", whiteOut.transform).transform;
            languageMenu = root.AddComponent<LanguageMenu>();
            languageMenu.buttonList = list.AddComponent<GUITemplateList>();
            languageMenu.buttonList.template = template.AddComponent<GUITemplate>();
            languageMenu.whiteOut = whiteOut;
            languageMenu.controller = Menu(Ui("Menu", root.transform), root.transform, list);
        });
        return languageMenu;
    }

    [Fact]
    public void TheLanguageIsChosenOnFirstLaunchAndChangedInTheOptions()
    {
        Isolated.Run(ChooseLanguage, Isolated.NewFolder());
    }

    static void ChooseLanguage(string folder)
    {
        Play.Booted(folder, null);
        Assert.Equal("language_select", Host.ActiveScene);
        var languageMenu = LanguageMenuScene();
        Host.Frame();
        var buttons = languageMenu.controller.CurrentButtonList;
        Assert.Equal(11, buttons.Count);
        Assert.Contains("Français", buttons.Select(b => Text(b.gameObject)));

        Press("UIVertical", -1f);
        Press("UISubmit");
        Assert.Equal(Text(buttons[1].gameObject), Localization.Get("language_name"));
        Assert.Equal(Localization.currentLanguage, GameSettings.options.language);
        Assert.True(Play.Saved(folder, "GameOptions.sav", "\"language\":\"" + Localization.currentLanguage + "\""));
        Assert.True(Play.Until(() => Host.ActiveScene == "loading"));

        // Options: Cancel keeps the language, Submit takes the next one and restarts the scene.
        var options = Play.Object("Options", root =>
        {
            Options<OptionsMenu>(root);
            var languages = Selector<LanguageSelector>(root.transform);
            languages.controller = Menu(root, root.transform, languages.gameObject);
        }).GetComponent<OptionsMenu>();
        string first = GameSettings.options.language;
        Host.Frame();
        Press("UISubmit");
        Press("UIHorizontal");
        Press("UICancel");
        Assert.Equal(first, Localization.currentLanguage);
        Assert.Equal(Localization.Get("language_name"), Text(options.GetComponentInChildren<LanguageSelector>().gameObject));
        Assert.False(options.restartSceneWhenClosed);

        Host.Frame();
        Press("UISubmit");
        Press("UIHorizontal");
        Press("UISubmit");
        string second = Localization.GetSupportedLanguages()[Localization.GetSupportedLanguages().IndexOf(first) + 1];
        Assert.Equal(second, GameSettings.options.language);
        Assert.Equal(second, Localization.currentLanguage);
        Assert.True(options.restartSceneWhenClosed);

        // A key this language lacks comes in English, a key no language has comes as itself.
        Assert.Equal("Day 3", string.Format(Localization.Get("day_x"), 3));
        Assert.Equal("no_such_key", Localization.Get("no_such_key"));
        Play.NoExceptions();
    }

    // A saved language skips the menu to the next scene; with mods off the choice goes to the
    // title; an unknown or unreadable code changes nothing.
    [Fact]
    public void TheLanguageMenuSkipsASavedLanguageAndGoesToTheTitleWithoutMods()
    {
        Isolated.Run(LanguageMenuRoutes, Isolated.NewFolder());
    }

    static void LanguageMenuRoutes(string folder)
    {
        Play.Booted(folder);
        LanguageMenuScene();
        Assert.True(Play.Until(() => Host.ActiveScene == "loading"));
        Assert.False(GameSettings.options.SetLanguage("xx"));
        Assert.Equal("en", GameSettings.options.language);

        GameSettings.options.language = null;
        GameSettings.options.mods = false;
        LanguageMenuScene();
        Host.Frame();
        Press("UISubmit");
        Assert.True(Play.Until(() => Host.ActiveScene == "title"));

        // A language whose file can't be read is refused too, and a code without one isn't had.
        string broken = Path.Combine(folder, "zz.localization.json");
        File.WriteAllText(broken, "{ not json");
        Localization.AddLocalizationFile(broken);
        Assert.False(GameSettings.options.SetLanguage("zz"));
        Assert.False(Localization.HasLanguage("xx"));
        Play.NoExceptions();
    }

    // ---- 3. Options ----

    static float Mixer(string name)
    {
        Assert.True(GameSettings.Instance.mixer.GetFloat(name, out float db));
        return db;
    }

    // The pause options: the cursor moves the sliders and ticks the toggles through the handlers,
    // the resolution selector sets the screen, the display selector turns a display on, and
    // closing the menu saves the options.
    [Fact]
    public void OptionsChangeThroughTheMenuAndAreSavedWhenItCloses()
    {
        Isolated.Run(ChangeOptions, Isolated.NewFolder());
    }

    static void ChangeOptions(string folder)
    {
        Play.Booted(folder);
        Host.Displays(2);
        GameSettings.options.resolutionWidth = 1920;
        GameSettings.options.resolutionHeight = 1080;
        var menu = Play.Object("PauseOptions", root =>
        {
            var options = Options<PauseOptionsMenu>(root);
            options.musicVolumeSlider.onValueChanged.AddListener(options.OnSetMusicVolume);
            options.sfxVolumeSlider.onValueChanged.AddListener(options.OnSetSoundVolume);
            options.invertYButton.onValueChanged.AddListener(options.OnSetInvertY);
            var resolutions = Selector<ResolutionSelector>(root.transform);
            var displays = Selector<DisplaySelector>(root.transform);
            resolutions.controller = displays.controller = Menu(root, null, options.musicVolumeSlider.gameObject,
                options.sfxVolumeSlider.gameObject, options.invertYButton.gameObject, resolutions.gameObject, displays.gameObject);
        });
        Host.Frame();
        Press("UIHorizontal");
        Assert.Equal(0.9, GameSettings.options.musicVolume, 4);
        Assert.Equal(-2f, Mixer("MusicVolume"), 3);

        Press("UIVertical", -1f);
        for (int i = 0; i < 11; i++)
            Press("UIHorizontal", -1f);
        Assert.Equal(0.0, GameSettings.options.sfxVolume);
        Assert.Equal(-80f, Mixer("SfxVolume"));

        Press("UIVertical", -1f);
        Press("UISubmit");
        Assert.True(GameSettings.options.invertY);

        Press("UIVertical", -1f);
        Press("UISubmit");
        Press("UIHorizontal", -1f);
        Press("UISubmit");
        Assert.Equal(1280, GameSettings.options.resolutionWidth);
        Assert.Equal(1280, Screen.width);
        Assert.Equal("1280x720 60Hz", Text(menu.GetComponentInChildren<ResolutionSelector>().gameObject));

        Host.Frame();
        Press("UIVertical", -1f);
        Press("UISubmit");
        Press("UIHorizontal");
        Press("UISubmit");
        Assert.True(Display.displays[1].active);

        menu.SetActive(false);
        Assert.True(Play.Until(() => File.Exists(Play.Save(folder, "GameOptions.sav"))));
        var saved = Saved(folder, "GameOptions.sav");
        Assert.Equal(0.9, (double)saved["musicVolume"], 4);
        Assert.Equal(0.0, (double)saved["sfxVolume"]);
        Assert.True((bool)saved["invertY"]);
        Assert.Equal(720, (int)saved["resolutionHeight"]);
        Play.NoExceptions();
    }

    // Saved graphics and volume options are applied at boot (a resolution below 640x480 is not),
    // and the options menu shows them when it opens.
    [Fact]
    public void SavedOptionsAreAppliedAtBootAndShownInTheMenu()
    {
        string folder = Isolated.NewFolder();
        Directory.CreateDirectory(Play.Save(folder, ""));
        File.WriteAllText(Play.Save(folder, "GameOptions.sav"), "{\"language\":\"en\",\"vSync\":true,\"lowGraphics\":true,\"musicVolume\":0.0,\"sfxVolume\":0.5,\"resolutionWidth\":320,\"resolutionHeight\":200}");
        Isolated.Run(AppliedOptions, folder);
    }

    static void AppliedOptions(string folder)
    {
        Play.Booted(folder, null);
        Assert.Equal(1, QualitySettings.vSyncCount);
        Assert.Equal(1, QualitySettings.level);
        Assert.Equal(1920, Screen.width);
        Assert.Equal(-80f, Mixer("MusicVolume"));
        Assert.Equal(-10f, Mixer("SfxVolume"));

        var menu = Play.Object("Options", root => Options<OptionsMenu>(root)).GetComponent<OptionsMenu>();
        Assert.True(menu.vsyncButton.isOn);
        Assert.True(menu.lowGraphicsButton.isOn);
        Assert.False(menu.invertYButton.isOn);
        Assert.Equal(0.5f, menu.sfxVolumeSlider.value);
        Play.NoExceptions();
    }

    // ---- 4. Control remapping ----

    static ControlMapper Mapper()
    {
        var mapper = Play.Object("ControlMapper", go => go.AddComponent<ControlMapper>().language = new BaselineLanguageData()).GetComponent<ControlMapper>();
        mapper.Open();
        return mapper;
    }

    // A binding changed in the control mapper is saved in PlayerProfile.sav when it closes and is
    // back on the next boot, where the mapper names players, categories and actions in the
    // chosen language (English where it has no text).
    [Fact]
    public void RemappedControlsAreKeptInTheProfileAndNamedThroughLocalization()
    {
        string folder = Isolated.NewFolder();
        Isolated.Run(Remap, folder);
        Isolated.Run(RemappedOnNextBoot, folder);
    }

    static void Remap(string folder)
    {
        Play.Booted(folder);
        var mapper = Mapper();
        Host.Bind(0, "Fire", "Space");
        mapper.Close(true);
        Assert.True(Play.Until(() => File.Exists(Play.Save(folder, "PlayerProfile.sav"))));
        Assert.Contains("Space", Saved(folder, "PlayerProfile.sav")["rewiredUserDataStore"].ToString());
        Play.NoExceptions();
    }

    static void RemappedOnNextBoot(string folder)
    {
        Play.Booted(folder, "fr");
        Assert.Equal("Space", Host.Binding(0, "Fire"));
        var labels = Host.Labels(Mapper());
        Assert.Equal(new[] { "Player 1", "Player 2" }, labels.Take(2));
        Assert.Contains("Default", labels);
        Assert.Contains("Fire", labels);
        Assert.Contains("Space", labels);
        Assert.Contains("button.weapon1", labels);
        Play.NoExceptions();
    }
}
