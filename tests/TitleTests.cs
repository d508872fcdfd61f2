using System;
using System.IO;
using System.Linq;
using Rewired;
using Rewired.UI.ControlMapper;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The title scene, the scene flow, the mod reload in the loading scene and the message of the day.
public class TitleTests
{
    // The title scene's objects as the inspector wires them.
    class Title
    {
        public TitleMenu menu;
        public MenuController main, options, multiplayer;
        public CreditsScroller credits;
        public ControlMapper mapper;
        public AIFlyer ai;
        public FlightCamera camera;
    }

    static GameObject Ui(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    // A menu whose buttons are GUIControls sending a message with an argument to the title menu.
    static MenuController Menu(string name, Transform parent, TitleMenu recipient, params string[] buttons)
    {
        var go = Ui(name, parent, false);
        var menu = go.AddComponent<MenuController>();
        foreach (var button in buttons)
        {
            var b = Ui(button, go.transform);
            if (button.Contains(':'))
            {
                var control = b.AddComponent<GUIControl>();
                control.recipient = recipient.transform;
                control.message = button.Split(':')[0];
                control.argument = button.Split(':')[1];
            }
            menu.buttons.Add((RectTransform)b.transform);
        }
        return menu;
    }

    // The smallest aircraft the attract mode flies: body, collider, flight model, hit points,
    // lock-on and the fighter with its graphics and primary mount.
    static GameObject Aircraft()
    {
        var prefab = Host.Prefab("Aeroplane_attract");
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<BoxCollider>();
        prefab.AddComponent<Destroyable>().dontUseTeamMaterial = true;
        prefab.AddComponent<Airfoil>();
        prefab.AddComponent<LockOn>();
        prefab.AddComponent<Fighter>();
        Host.Child(prefab, "graphics");
        Host.Child(prefab, "primary");
        return prefab;
    }

    static Texture2D Palette()
    {
        var t = new Texture2D(1, 4);
        for (int y = 0; y < 4; y++)
            t.SetPixel(0, y, Color.white);
        return t;
    }

    // The engine-side assets every menu scene leans on: menu sounds, the prompt and the aircraft.
    static void Assets(GameSettings settings)
    {
        var audio = Host.Prefab("GUIAudio");
        audio.AddComponent<AudioSource>();
        audio.AddComponent<GUIAudio>().sounds = new AudioClip[Enum.GetValues(typeof(GUIAudioKey)).Length];
        settings.guiAudioPrefab = audio;

        var prompt = Host.Prefab("PromptCanvas");
        prompt.AddComponent<GUITemplate>();
        var p = prompt.AddComponent<Prompt>();
        p.singleButton = Host.Child(prompt, "singleButton").transform;
        p.twoButton = Host.Child(prompt, "twoButton").transform;
        p.pauseGameOverlay = Host.Child(prompt, "pauseGameOverlay").transform;
        p.twoButton.gameObject.SetActive(false);
        settings.promptCanvasPrefab = prompt;

        settings.startingAeros = new System.Collections.Generic.List<GameObject> { Aircraft() };
    }

    static Title BuildTitle()
    {
        var t = new Title();
        var jukebox = new GameObject("Jukebox");
        jukebox.SetActive(false);
        jukebox.AddComponent<AudioSource>();
        jukebox.AddComponent<Jukebox>();
        jukebox.SetActive(true);

        var environment = ScriptableObject.CreateInstance<EnvironmentSettings>();
        environment.environmentPalette = Palette();
        environment.groundPalette = Palette();
        var world = Play.Object("World", go =>
        {
            go.AddComponent<SkyRogueContinentGenerator>().enabled = false;
            go.AddComponent<Overworld>().continentGen = go.GetComponent<SkyRogueContinentGenerator>();
        });
        var setup = Play.Object("Environment", go =>
        {
            var e = go.AddComponent<EnvironmentSetup>();
            e.settings = environment;
            e.sun = Host.Child(go, "Sun").AddComponent<Light>();
            e.waterRoot = Host.Child(go, "Water").transform;
            e.skySphere = Host.Child(go, "Skysphere").transform;
            e.skySphere.gameObject.AddComponent<MeshRenderer>();
            e.clouds = Host.Child(go, "Clouds").AddComponent<CloudSpawner>();
            e.overworld = world.GetComponent<Overworld>();
            e.waterBaseMaterial = e.skyboxBaseMaterial = e.cloudBaseMaterial = e.groundBaseMaterial = new Material((Shader)null);
        }).GetComponent<EnvironmentSetup>();

        t.camera = Play.Object("AttractCamera", go =>
        {
            var cam = Host.Child(go, "Camera").AddComponent<Camera>();
            Host.Child(cam.gameObject, "FarCamera").AddComponent<Camera>();
            go.AddComponent<FlightCamera>();
        }).GetComponent<FlightCamera>();
        t.ai = Play.Object("AttractAI", go => go.AddComponent<AIFlyer>()).GetComponent<AIFlyer>();
        var spawnPoint = new GameObject("AttractSpawn").transform;
        spawnPoint.position = new Vector3(0, 300, 0);
        var enemySpawner = new GameObject("AttractEnemySpawner").transform;

        var canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.SetActive(false);
        var title = canvas.AddComponent<TitleMenu>();
        t.menu = title;
        title.titleLogo = Ui("Logo", canvas.transform).transform;
        title.titlePrompt = Ui("PressStart", canvas.transform).transform;
        var white = Ui("WhiteOut", canvas.transform).AddComponent<FullScreenTransition>();
        white.whiteIn = Ui("White", white.transform, false).transform;
        title.whiteOut = white;
        // The demo flight's director: free flight, with no player to launch.
        Play.Object("Director", go =>
        {
            var d = go.AddComponent<Director>();
            d.freeFlight = true;
            d.whiteIn = white;
        });
        t.main = Menu("MainMenu", canvas.transform, title, "BeginGame:Default", "BeginGame:Single_Player", "BeginGame:Freeflight", "Multiplayer", "OnCredits:true", "OnOptionsMenu:true");
        t.options = Menu("OptionsMenu", canvas.transform, title, "OpenControlMapper:");
        t.options.parentMenu = t.main;
        t.multiplayer = Menu("MultiplayerMenu", canvas.transform, title, "BeginGame:Coop_Splitscreen", "BeginGame:PvP_Splitscreen");
        t.multiplayer.parentMenu = t.main;
        // The multiplayer button passes its submenu, an object argument the inspector sets.
        t.main.buttons[3].gameObject.AddComponent<Button>().onClick.AddListener(() => title.OpenSubmenu(t.multiplayer));
        title.menuRoot = t.main.transform;
        title.optionMenu = t.options;
        title.multiplayerMenu = t.multiplayer;
        var credits = Ui("Credits", canvas.transform, false);
        t.credits = credits.AddComponent<CreditsScroller>();
        t.credits.creditsTextAsset = new TextAsset("Made by people");
        t.credits.creditsText = Ui("CreditsText", credits.transform).AddComponent<Text>();
        t.credits.enabled = false;
        title.credits = credits.transform;
        title.versionText = Ui("Version", canvas.transform).AddComponent<TextMeshProUGUI>();
        title.gamepadInfoText = Ui("Gamepads", canvas.transform).AddComponent<Text>();
        title.profile = Ui("Profile", canvas.transform).AddComponent<GUITemplate>();
        title.demoRoot = Ui("Demo", canvas.transform).transform;
        title.boothMenu = (RectTransform)Ui("Booth", canvas.transform, false).transform;
        title.coopButton = Ui("Coop", canvas.transform).AddComponent<Button>();
        title.endlessButton = Ui("Endless", canvas.transform).AddComponent<Button>();
        title.customMissionButton = Ui("CustomMission", canvas.transform).AddComponent<Button>();
        t.mapper = Ui("ControlMapper", canvas.transform, false).AddComponent<ControlMapper>();
        title.controlMapper = t.mapper;
        title.consoleControlMapper = Ui("ConsoleControlMapper", canvas.transform, false).AddComponent<ControlMapper>();
        title.environmentSetup = setup;
        title.possibleEnvironments = new[] { environment, environment, environment, environment };
        title.attractModeSpawnPoint = spawnPoint;
        title.attractModeCamera = t.camera;
        title.attractModeAI = t.ai;
        title.attractModeEnemySpawnerRoot = enemySpawner;
        canvas.SetActive(true);
        return t;
    }

    static Title current;

    // Boots, then loads the title scene as the engine would, with its objects; the scene is built
    // anew whenever the game comes back to it.
    static Title ToTitle(string folder)
    {
        Assets(Play.Booted(folder));
        Host.SceneLoaded += (scene, mode) =>
        {
            if (scene == "title")
                current = BuildTitle();
        };
        SceneManager.LoadScene("title");
        Host.Frames(2);
        return current;
    }

    static void Press(string action, float sign = 1f)
    {
        Host.PressAction(0, action, sign);
        Host.Frame();
        Host.Frame();
    }

    static void SignIn(Title t)
    {
        Host.Seconds(1.5f);
        Press("UISubmit");
        Assert.True(Play.Until(() => t.main.gameObject.activeSelf, 10));
    }

    static void Down(int steps)
    {
        for (int i = 0; i < steps; i++)
            Press("UIVertical", -1f);
    }

    // The first press signs in and opens the main menu over the demo fighter that its AI flies;
    // the cursor on "Default" starts the campaign and saves the mode with player 1's progress.
    [Fact]
    public void TitleStartsTheChosenMode() { Isolated.Run(StartsTheChosenMode, Isolated.NewFolder()); }

    static void StartsTheChosenMode(string folder)
    {
        var t = ToTitle(folder);
        var fighter = t.ai.puppet;
        Assert.Equal("Aeroplane_attract", fighter.name);
        Assert.Same(fighter, t.camera.pilot);
        Vector3 start = fighter.position;
        Host.Seconds(1.5f);
        // With nothing to fight, the AI heads for a point of its own choosing.
        Assert.True(Vector3.Distance(start + new Vector3(100, 0, 100), t.ai.destination) < 1f);
        Assert.True(fighter.position.z > start.z + 10f);
        // The demo fighter is in god mode: ramming a rock does not bring it down.
        var rock = new GameObject("Rock").AddComponent<BoxCollider>();
        fighter.SendMessage("OnCollisionEnter", new Collision { collider = rock });
        Host.Frame();
        Assert.Equal(100, fighter.GetComponent<Destroyable>().currentHitPoints);
        Assert.False(t.main.gameObject.activeSelf);

        SignIn(t);
        Assert.Same(t.main, t.menu.currentMenu);
        Assert.False(t.menu.titleLogo.gameObject.activeSelf);

        Press("UISubmit");
        Assert.Equal(GameMode.Default, GameSettings.gameMode);
        Assert.True(Play.Until(() => Host.ActiveScene == "campaign", 200));
        Assert.True(Play.Saved(folder, "PlayerProgress_1.sav", "\"currentGameMode\":\"Default\""));
        Play.NoExceptions();
    }

    static bool KeyboardOn(int player)
    {
        return ReInput.players.GetPlayer(player).controllers.maps.GetMaps(ControllerType.Keyboard, 0).All(m => m.enabled);
    }

    // Each mode name the buttons pass: mode, player count, player 2 and the keyboard, the progress
    // saved to the file every mode shares, and the scene asked for. Free flight goes through the mod
    // reload (below). Split screen is refused without a gamepad, an unknown name always.
    [Fact]
    public void EachModeSetsUpAndLoadsItsScene() { Isolated.Run(EachMode, Isolated.NewFolder()); }

    static void EachMode(string folder)
    {
        ToTitle(folder);
        foreach (var refused in new[] { "default", "PvP_Splitscreen" })
        {
            current.menu.BeginGame(refused);
            Host.Seconds(2f);
            Assert.Equal("title", Host.ActiveScene);
        }
        Assert.Contains("Error: Failed setting up game mode PvP_Splitscreen", Host.Errors);
        Host.Connect("Gamepad");

        var rounds = new[]
        {
            ("Tutorial", "island_tutorial", 1, null),
            ("Single_Player", "island_tutorial", 1, null),
            ("Coop_Splitscreen", "campaign", 2, "PlayerProgress_1.sav"),
            ("Default", "campaign", 1, "PlayerProgress_1.sav"),
            ("PvP_Splitscreen", "island_pvp", 2, null),
            ("Endless", "campaign", 1, "PlayerProgress_1.sav"),
            ("CustomMission", "campaign", 1, null),
            ("Single_Player", "campaign", 1, null),
        };
        foreach (var (mode, scene, players, save) in rounds)
        {
            if (mode == "CustomMission")
                GameSettings.Instance.PlayerPermanentData.SetTutorialComplete();
            current.menu.BeginGame(mode);   // a mode button's click
            Assert.Equal(mode, GameSettings.gameMode.ToString());
            Assert.Equal(players, GameSettings.playerCount);
            Assert.True((players == 2) == ReInput.players.GetPlayer(1).isPlaying, mode + GameSettings.multiplayerMethod);
            Assert.True((players == 1) == KeyboardOn(0), mode);
            Assert.True(Play.Until(() => Host.ActiveScene == scene, 200), mode);
            if (save != null)
                Assert.True(Play.Saved(folder, save, "\"currentGameMode\":\"" + mode + "\""), mode);
            SceneManager.LoadScene("title");
            Host.Frames(2);
        }
        Play.NoExceptions();
    }

    // Progress made in the campaign is only wiped for single player after a confirmation: cancel
    // keeps it, confirm resets and saves it and starts the game.
    [Fact]
    public void ConfirmsBeforeWipingAnotherModesProgress()
    {
        string folder = Isolated.NewFolder();
        Isolated.Run(PlayToIslandThree, folder);
        Isolated.Run(WipeAfterConfirm, folder);
    }

    static void PlayToIslandThree(string folder)
    {
        Play.Booted(folder);
        var progress = GameSettings.GetProgress(1);
        progress.OnEndIsland();
        progress.OnEndIsland();
        progress.Save(1);
        Assert.True(Play.Saved(folder, "PlayerProgress_1.sav", "\"islandNum\":3,"));
    }

    static void WipeAfterConfirm(string folder)
    {
        var t = ToTitle(folder);
        Assert.Equal(3, GameSettings.GetProgress(1).GetIslandNum());
        SignIn(t);
        Down(1);
        Press("UISubmit");
        Assert.True(Prompt.IsActive);
        Press("UICancel");
        Assert.False(Prompt.IsActive);
        Host.Seconds(2f);
        Assert.Equal("title", Host.ActiveScene);
        Assert.Equal(3, GameSettings.GetProgress(1).GetIslandNum());

        Press("UISubmit");
        Assert.True(Prompt.IsActive);
        Press("UISubmit");
        Assert.Equal(1, GameSettings.GetProgress(1).GetIslandNum());
        Assert.True(Play.Saved(folder, "PlayerProgress_1.sav", "\"islandNum\":1,"));
        Assert.True(Play.Until(() => Host.ActiveScene == "island_tutorial", 200));
        Play.NoExceptions();
    }

    // The submenus: split screen backs out to the main menu with a message when no gamepad is
    // there; the credits open and close; the control mapper opens from the options and closes
    // back to them.
    [Fact]
    public void SubmenusOpenAndClose() { Isolated.Run(Submenus, Isolated.NewFolder()); }

    static void Submenus(string folder)
    {
        var t = ToTitle(folder);
        SignIn(t);
        Down(3);
        Press("UISubmit");
        Assert.Same(t.multiplayer, t.menu.currentMenu);
        Assert.True(ReInput.players.GetPlayer(1).isPlaying);
        Host.Seconds(1f);
        Assert.Same(t.main, t.menu.currentMenu);
        Assert.False(t.multiplayer.gameObject.activeSelf);
        Assert.True(Prompt.IsActive);
        Assert.False(ReInput.players.GetPlayer(1).isPlaying);

        Down(1);
        Press("UISubmit");
        Assert.True(t.credits.gameObject.activeSelf && t.credits.enabled);
        Assert.False(t.main.gameObject.activeSelf);
        Press("UICancel");
        Assert.False(t.credits.gameObject.activeSelf);
        Assert.Same(t.main, t.menu.currentMenu);
        Assert.True(t.main.gameObject.activeSelf);

        Down(1);
        Press("UISubmit");
        Assert.Same(t.options, t.menu.currentMenu);
        Press("UISubmit");
        Assert.True(t.mapper.gameObject.activeSelf);
        Assert.NotEmpty(Host.Labels(t.mapper));
        Assert.False(t.options.gameObject.activeSelf);
        // The mapper's own close button calls back, as wired in the inspector.
        t.menu.CloseControlMapper();
        Assert.Same(t.options, t.menu.currentMenu);
        Assert.True(t.options.gameObject.activeSelf);
        Play.NoExceptions();
    }

    // Free flight reloads the mods: the game passes through the loading scene, whose screen loads
    // the mod pack on disk, and arrives at the campaign with its mission.
    [Fact]
    public void FreeFlightArrivesWithTheModsLoaded() { Isolated.Run(FreeFlightWithMods, Isolated.NewFolder()); }

    static Text loadingStatus;

    static void ModPack(string folder)
    {
        string missions = Path.Combine(Play.Persistent(folder), "Mod", "Harbour", "Missions");
        Directory.CreateDirectory(missions);
        File.WriteAllText(Path.Combine(missions, "harbour.mission.json"), "{\"name\":\"Harbour raid\",\"site\":{\"worldName\":\"harbour\"}}");
    }

    // The loading scene's objects: the status line and the screen.
    static void LoadingScene(string scene, LoadSceneMode mode)
    {
        if (scene == "loading")
            Play.Object("LoadingScreen", go => go.AddComponent<ModLoadingScreen>().statusText = loadingStatus = Host.Child(go, "Status").AddComponent<Text>());
    }

    static void FreeFlightWithMods(string folder)
    {
        ModPack(folder);
        ToTitle(folder);
        Assert.Empty(GameSettings.Instance.modMissions);
        var scenes = new System.Collections.Generic.List<string>();
        Host.SceneLoaded += (scene, mode) => scenes.Add(scene);
        Host.SceneLoaded += LoadingScene;
        current.menu.BeginGame("Freeflight");
        Assert.True(Play.Until(() => Host.ActiveScene == "campaign", 200));
        Assert.Equal(new[] { "loading", "campaign" }, scenes);
        Assert.Equal("Harbour raid", GameSettings.Instance.modMissions.Single().name);
        Assert.Equal("Loading modpack: Harbour", loadingStatus.text);
        Play.NoExceptions();
    }

    // With nothing waiting, the loading scene goes on to the title (the language menu's route when
    // the language is known); with mods off, free flight skips the loading scene.
    [Fact]
    public void LoadingSceneHandsOnToTheTitle() { Isolated.Run(LoadingToTitle, Isolated.NewFolder()); }

    static void LoadingToTitle(string folder)
    {
        ModPack(folder);
        Assets(Play.Booted(folder));
        Host.SceneLoaded += LoadingScene;
        Host.SceneLoaded += (scene, mode) =>
        {
            if (scene == "language_select")
                Play.Object("LanguageMenu", go => go.AddComponent<LanguageMenu>());
            if (scene == "title")
                current = BuildTitle();
        };
        SceneManager.LoadScene("language_select");
        Assert.True(Play.Until(() => Host.ActiveScene == "title", 200));
        Assert.Single(GameSettings.Instance.modMissions);
        Host.Frame();
        Assert.True(current.menu.customMissionButton.interactable);

        GameSettings.options.mods = false;
        var scenes = new System.Collections.Generic.List<string>();
        Host.SceneLoaded += (scene, mode) => scenes.Add(scene);
        current.menu.BeginGame("Freeflight");
        Assert.True(Play.Until(() => Host.ActiveScene == "campaign", 200));
        Assert.Equal(new[] { "campaign" }, scenes);
        Play.NoExceptions();
    }

    // A scene's transition asks for the next scene by name after its delay; the mode setter in
    // that scene sets the game mode and removes itself.
    [Fact]
    public void SceneTransitionLoadsTheNextScene() { Isolated.Run(Transition, Isolated.NewFolder()); }

    static void Transition(string folder)
    {
        Play.Booted(folder);
        GameObject setter = null;
        Host.SceneLoaded += (scene, mode) =>
        {
            if (scene == "gym")
                Play.Object("Transition", go => go.AddComponent<SceneTransition>().nextSceneName = "credits");
            if (scene == "credits")
                setter = Play.Object("ModeSetter", go => go.AddComponent<GameModeSetter>().mode = GameMode.Endless);
        };
        SceneManager.LoadScene("gym");
        Host.Seconds(0.5f);
        Assert.Equal("gym", Host.ActiveScene);
        Assert.True(Play.Until(() => Host.ActiveScene == "credits", 120));
        Assert.Equal(GameMode.Endless, GameSettings.gameMode);
        Host.Frame();
        Assert.True(setter == null);
        Play.NoExceptions();
    }

    // By build index, immediately: a transition with no scene named goes on to the next index.
    // Asynchronously: requests made while a load runs are queued and run after it, those by index
    // before those by name.
    [Fact]
    public void LoadsQueueWhileLoading() { Isolated.Run(LoadQueue, Isolated.NewFolder()); }

    static void LoadQueue(string folder)
    {
        var settings = Play.Booted(folder);
        var loaded = new System.Collections.Generic.List<string>();
        Host.SceneLoaded += (scene, mode) =>
        {
            loaded.Add(scene);
            if (scene == "gym")
                Play.Object("Transition", go => go.AddComponent<SceneTransition>());
        };
        GameLevel.LoadLevel(15);
        Assert.True(Play.Until(() => Host.ActiveScene == "gym_music", 200));
        Assert.Equal(new[] { "gym", "gym_music" }, loaded);

        settings.asyncLoadLevel = true;
        loaded.Clear();
        GameLevel.LoadLevel("credits");
        GameLevel.LoadLevel("island_pvp");
        GameLevel.LoadLevel(17);
        Assert.True(Play.Until(() => loaded.Count == 3 && Host.ActiveScene == "island_pvp", 300));
        Assert.Equal(new[] { "credits", "demo_buy_the_game", "island_pvp" }, loaded);
        Play.NoExceptions();
    }

    // The message of the day is fetched from its url (a server on this machine) and shown.
    [Fact]
    public void MessageOfTheDayShowsWhatTheServerSends() { Isolated.Run(MessageOfTheDay, Isolated.NewFolder()); }

    static void MessageOfTheDay(string folder)
    {
        var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        probe.Start();
        int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var server = new System.Net.HttpListener();
        server.Prefixes.Add("http://127.0.0.1:" + port + "/");
        server.Start();
        server.BeginGetContext(result =>
        {
            var context = server.EndGetContext(result);
            byte[] body = System.Text.Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath == "/motd" ? "Double rewards this weekend!" : "?");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }, null);
        try
        {
            Host.Reset(folder, folder, "title");
            var text = Play.Object("MOTD", go =>
            {
                go.AddComponent<TextMeshProUGUI>();
                go.AddComponent<TitleMOTD>().url = "http://127.0.0.1:" + port + "/motd";
            }).GetComponent<TMP_Text>();
            var waited = System.Diagnostics.Stopwatch.StartNew();
            while (text.text == "" && waited.Elapsed.TotalSeconds < 10)
            {
                Host.Frame();
                System.Threading.Thread.Sleep(5);
            }
            Assert.Equal("Double rewards this weekend!", text.text);
        }
        finally
        {
            server.Stop();
        }
    }
}
