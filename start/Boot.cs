using System;
using System.Collections.Generic;
using System.IO;
using Rewired;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// The engine's part at launch: the scene list in build order, the settings asset with the data
/// files the boot reads and the few prefabs it touches, and scene 0's objects.
/// </summary>
public static class Boot
{
    public static readonly string[] Scenes =
    {
        "boot", "language_select", "loading", "title", "island_1_blue", "island_2_arid", "island_3_snow",
        "island_4_endboss", "island_tutorial", "campaign", "island_freeflight", "credits", "island_pvp",
        "island_custommission", "fatalerror", "gym", "gym_music", "demo_buy_the_game", "GameMaster",
        "foxrun_title", "foxrun", "duel_title", "duel"
    };

    // The Rewired actions the scripts read, as the input manager's editor data lists them.
    public static readonly string[] Actions =
    {
        "Fire", "Gun", "Special", "Target", "TrackTarget", "Dodge", "ChangeWeapon", "ChangeCamera", "Weapon1", "Weapon2",
        "Weapon3", "Weapon4", "Yaw", "Pitch", "Roll", "Throttle", "Zoom", "Look", "LookHorizontal", "LookVertical",
        "Look Horizontal", "Look Vertical", "UIHorizontal", "UIVertical", "UIPage", "UISubmit", "UICancel", "UIAltAction",
        "Move Horizontal", "Move Vertical", "Missile", "Thrust", "Quit", "Pause", "UIQuit"
    };

    public static string DataFolder { get { return Path.Combine(AppContext.BaseDirectory, "Data"); } }

    static TextAsset Text(string file, string name)
    {
        return new TextAsset(File.ReadAllText(Path.Combine(DataFolder, file))) { name = name };
    }

    public static GameSettings CreateSettings()
    {
        var settings = ScriptableObject.CreateInstance<GameSettings>();
        var localizations = new List<TextAsset>();
        foreach (var file in Directory.GetFiles(Path.Combine(DataFolder, "Localization"), "*.localization"))
            localizations.Add(Text(Path.Combine("Localization", Path.GetFileName(file)), Path.GetFileName(file)));
        settings.localizations = localizations.ToArray();
        settings.islandNamesFile = Text("islandNames.txt", "islandNames");
        settings.islandNamesFilePerBiome = new[] { Text("islandNames_blue.txt", "islandNames_blue"), Text("islandNames_arid.txt", "islandNames_arid"), Text("islandNames_snow.txt", "islandNames_snow") };
        settings.operationAdjectivesFile = Text("operationAdjectives.txt", "operationAdjectives");
        settings.operationNounsFile = Text("operationNouns.txt", "operationNouns");
        // The asset keeps the name lists it last read (hidden in the inspector, still serialized),
        // and the progress made during the boot draws from them before InitInstance reads them again.
        settings.operationAdjectives = settings.operationAdjectivesFile.text.Split('\n');
        settings.operationNouns = settings.operationNounsFile.text.Split('\n');
        settings.mixer = new AudioMixer("Master", "Music", "Sfx", "Flight", "Combat", "Transition");
        settings.resourceBundle = ScriptableObject.CreateInstance<ResourceBundle>();
        settings.resourceBundle.Init(new Dictionary<string, UnityEngine.Object>());
        settings.gameLevelPrefab = GameLevelPrefab();
        settings.rewiredManagerPrefab = InputManagerPrefab();
        return settings;
    }

    static GameObject GameLevelPrefab()
    {
        var prefab = Host.Prefab("GameLevel");
        var level = prefab.AddComponent<GameLevel>();
        level.loadingCanvas = Window(prefab, "LoadingCanvas");
        level.savingCanvas = Window(prefab, "SavingCanvas");
        level.loadingText = Host.Child(level.loadingCanvas.gameObject, "Text").AddComponent<TextMeshProUGUI>();
        level.savingText = Host.Child(level.savingCanvas.gameObject, "Text").AddComponent<TextMeshProUGUI>();
        return prefab;
    }

    static Canvas Window(GameObject parent, string name)
    {
        var go = Host.Child(parent, name);
        go.AddComponent<CanvasGroup>();
        go.AddComponent<GUIWindow>();
        return go.AddComponent<Canvas>();
    }

    static GameObject InputManagerPrefab()
    {
        var prefab = Host.Prefab("RewiredInputManager");
        prefab.AddComponent<InputManager>().actions.AddRange(Actions);
        prefab.AddComponent<UserDataStore_PlayerProfile>();
        return prefab;
    }

    // Scene 0: the loader holding the settings asset, the Rewired input manager with the profile
    // data store, and the transition on to the next scene in build order.
    public static void CreateScene0(GameSettings settings)
    {
        var input = new GameObject("RewiredInputManager");
        input.AddComponent<InputManager>().actions.AddRange(Actions);
        input.AddComponent<UserDataStore_PlayerProfile>();
        UnityEngine.Object.DontDestroyOnLoad(input);

        var loader = new GameObject("GameSettingsLoader");
        loader.SetActive(false);
        loader.AddComponent<GameSettingsLoader>().gameSettingsFile = settings;
        loader.AddComponent<SceneTransition>().startup = true;
        loader.SetActive(true);
    }

    // A fresh engine on these folders, with scene 0 loaded as at launch.
    public static void Launch(string dataPath, string persistentDataPath, GameSettings settings)
    {
        Directory.CreateDirectory(dataPath);
        Directory.CreateDirectory(persistentDataPath);
        Host.Reset(dataPath, persistentDataPath, Scenes);
        Host.SceneLoaded += (scene, mode) =>
        {
            if (scene == Scenes[0])
                CreateScene0(settings);
        };
        Host.Launch();
    }
}
