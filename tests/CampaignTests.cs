/*
 * Drives the campaign flow end to end. Booted stocks a fresh settings asset with a small set of
 * prefabs and assets, launches the game on a save folder and registers a SceneLoaded handler that
 * builds the campaign scene's objects each time "campaign" loads. EnterCampaign then loads that
 * scene and returns its CampaignMenu, and Press feeds player 0's input actions. The tests check
 * the texts of the GUI templates, the scene the game moves to and the JSON in the save files.
 * Tests with two steps run both through Isolated.Run on one folder, so the second boot reads what
 * the first saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The campaign scene and what it leads to: the hub, warp, hangar, aerolab, aeropedia and research.
// The host's part: the game's resources (aircraft, weapons, a skin, techs, an enemy) and the
// objects of the campaign scene, built when the game loads it.
public class CampaignTests
{
    // ---- resources the bundle and the settings asset hold

    static GameObject Graphics(GameObject parent, string name = "graphics", string material = "palette")
    {
        // Adds a child with an empty mesh and a renderer whose material is named after the
        // argument; items, aircraft, the skin, the enemy and the slot controls all get one.
        var g = Host.Child(parent, name);
        g.AddComponent<MeshFilter>().sharedMesh = new Mesh();
        g.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = material };
        return g;
    }

    static GameObject Item(string name, AircraftSlot slot, int payload)
    {
        // Every item gets avionics 1 and a Description whose shortName is the prefab name.
        var item = Host.Prefab(name);
        item.AddComponent<Description>().shortName = name;
        var a = item.AddComponent<AircraftItem>();
        a.slot = slot;
        a.payload = payload;
        a.avionics = 1;
        Graphics(item);
        return item;
    }

    // A weapon with one upgrade level: +5 clip for 100 scrap.
    static GameObject Weapon(string name, AircraftSlot slot, int payload)
    {
        // The bullet prefab is named after the weapon, for example weapon_gun_bullet.
        var bullet = Host.Prefab(name + "_bullet");
        bullet.AddComponent<Bullet>();
        var item = Item(name, slot, payload);
        var weapon = item.AddComponent<Weapon>();
        weapon.bulletPrefab = bullet;
        // Base clip of 10; one purchased level adds 5, giving the 15 that the aerolab and the next
        // start expect.
        weapon.maxClipSize = 10;
        var upgrader = item.AddComponent<WeaponUpgrader>();
        upgrader.upgradeStats = new List<WeaponData> { new WeaponData { maxClipSize = 5 } };
        upgrader.upgradeCosts = new List<int> { 100 };
        return item;
    }

    // An aircraft with payload and avionics 4 and one upgrade level: +50 armour for 200 scrap.
    static GameObject Aero(string name)
    {
        // Rigidbody, collider, Destroyable, Airfoil and Fighter give the prefab what a flying
        // aircraft holds, although no test here flies it.
        var aero = Host.Prefab(name);
        aero.AddComponent<Rigidbody>();
        aero.AddComponent<BoxCollider>();
        // Base hit points 100; one purchased level adds 50, so the aerolab shows "-> 150" and the
        // next start reads 150.
        aero.AddComponent<Destroyable>().hitPoints = 100;
        var airfoil = aero.AddComponent<Airfoil>();
        airfoil.maxThrust = 6000;
        airfoil.yprSpeed = new Vector3(40, 40, 40);
        aero.AddComponent<Fighter>();
        aero.AddComponent<Description>().shortName = name;
        var chassis = aero.AddComponent<LoadoutChassis>();
        // Payload 4 is what the hangar test measures items against: the missile (2) fits, the bomb
        // (9) does not.
        chassis.basePayload = 4;
        chassis.baseAvionics = 4;
        aero.AddComponent<WeaponSpawner>();
        var upgrader = aero.AddComponent<AeroUpgrader>();
        // The key is the prefab name, and the saved upgrade levels appear under that name, as
        // "Aeroplane_Alpha":2.
        upgrader.upgradePrefabKey = name;
        upgrader.upgradeCosts = new List<int> { 200 };
        upgrader.aeroUpgradeStats = new List<AeroData> { new AeroData { hitPoints = 50 } };
        Graphics(aero);
        return aero;
    }

    static T Asset<T>(string name) where T : ScriptableObject
    {
        var asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        return asset;
    }

    // Weapons: a gun, a missile unlocked by research, a bomb too heavy for any chassis, a skin;
    // aircraft: Alpha to start with, Beta unlocked by research; one enemy as the mission target.
    static void Stock(GameSettings settings)
    {
        var gun = Weapon("weapon_gun", AircraftSlot.PrimaryWeapon, 1);
        var missile = Weapon("weapon_missile", AircraftSlot.SecondaryWeapon, 2);
        // Payload 9 is above every chassis' 4, so the bomb is offered but can never be assigned.
        var bomb = Weapon("weapon_bomb", AircraftSlot.SecondaryWeapon, 9);
        var skin = Item("skin_red", AircraftSlot.Skin, 0);
        Graphics(skin, "decals", "decal");
        var alpha = Aero("Aeroplane_Alpha");
        var beta = Aero("Aeroplane_Beta");
        var techMissile = Asset<Tech>("tech_missile");
        techMissile.prefab = missile;
        var techBeta = Asset<Tech>("tech_beta");
        techBeta.prefab = beta;
        // The research test expects the missile listed before Beta.
        techBeta.sortOrder = 1;
        var bomber = Host.Prefab("bomber");
        bomber.AddComponent<Description>().shortName = "Bomber";
        Graphics(bomber);
        var enemy = Asset<EnemyDescription>("enemy_bomber");
        enemy.prefab = bomber;
        // With the bomber at difficulty 1, the tests see as many bombers as the mission's
        // difficulty: 3 on island 1 and 11 on island 5.
        enemy.difficulty = 1;
        enemy.maxPatrolSize = 20;

        // Keys are "<folder>/<prefab name>"; the game looks the assets up under these folders, so
        // a different prefix would leave them unfound.
        var bundle = new Dictionary<string, Object>();
        foreach (var item in new[] { gun, missile, bomb, skin })
            bundle["Weapons/" + item.name] = item;
        bundle["Aeroplane/" + alpha.name] = alpha;
        bundle["Aeroplane/" + beta.name] = beta;
        bundle["Techs/tech_missile"] = techMissile;
        bundle["Techs/tech_beta"] = techBeta;
        bundle["Enemies/enemy_bomber"] = enemy;
        bundle["ModPrefabs/Airships/bomber"] = bomber;
        settings.resourceBundle.Init(bundle);

        // Only Alpha is owned at the start, and Beta needs tech_beta; the gun and the bomb are
        // owned, while the missile needs tech_missile.
        settings.startingAeros = new List<GameObject> { alpha };
        settings.startingWeaponPrefabs = new List<GameObject> { gun, bomb };
        settings.startingSkinPrefabs = new List<GameObject> { skin };
        // The gun in slot 0 of the default loadout is the weapon the hangar refuses to remove and
        // the one the loadout keeps after the hangar test.
        settings.defaultLoadout.slotPrefabs[0] = gun;
        settings.missionTargetDescriptions = new List<EnemyDescription> { enemy };
        // Warp must be enabled for the warp menu to replace the hub in the endless tests.
        settings.features.warpEnabled = true;
        settings.guiAudioPrefab = Host.Prefab("GUIAudio");
        // One sound slot per GUIAudioKey value, all left null.
        settings.guiAudioPrefab.AddComponent<GUIAudio>().sounds = new AudioClip[Enum.GetValues(typeof(GUIAudioKey)).Length];
    }

    // Boots as the start does with the stocked settings, in the mode the title menu would choose;
    // the campaign scene's objects are created whenever the game loads it.
    static GameSettings Booted(string folder, GameMode mode = GameMode.Default)
    {
        // A new settings asset per boot, so a second boot in the same folder sees only what was
        // saved on disk.
        var settings = Boot.CreateSettings();
        Stock(settings);
        Boot.Launch(Path.Combine(folder, "Data"), Play.Persistent(folder), settings);
        // Registered after Launch but before any frame runs, so the campaign scene is built on its
        // first load and on every reload, as after a warp.
        Host.SceneLoaded += (scene, _) => { if (scene == "campaign") CampaignScene(); };
        Assert.True(Host.RunUntil(() => GameSettings.isInitialized && Host.ActiveScene != Boot.Scenes[0], 600));
        // English texts are required because the tests compare strings such as "Day 1" and "Final
        // day".
        Assert.True(GameSettings.options.SetLanguage("en"));
        // The mode is set after the boot has finished, where the title menu would set it.
        GameSettings.gameMode = mode;
        return settings;
    }

    // ---- the campaign scene

    static RectTransform Rect(string name, Transform parent)
    {
        // worldPositionStays is false, so the child takes the parent's space without keeping its
        // world placement.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    static GUITemplate Template(string name, Transform parent, params string[] keys)
    {
        // A Text child per key; Text(template, key) below reads them by name through
        // Utils.FindInHierarchy.
        var root = Rect(name, parent);
        foreach (var key in keys)
            Rect(key, root).gameObject.AddComponent<Text>();
        return root.gameObject.AddComponent<GUITemplate>();
    }

    static RectTransform Button(string name, Transform parent, Action onClick, params string[] keys)
    {
        // The listener is added here in code, where a scene would hold the same wiring in the
        // inspector.
        var button = Template(name, parent, keys).gameObject.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return (RectTransform)button.transform;
    }

    static MenuController Menu(Transform at, params RectTransform[] buttons)
    {
        // Buttons are kept in the given order; in these tests a UIVertical press with sign -1
        // moves one entry down the list.
        var menu = at.gameObject.AddComponent<MenuController>();
        menu.buttons = new List<RectTransform>(buttons);
        return menu;
    }

    static TextMesh Label(string name, Transform parent) { return Host.Child(parent.gameObject, name).AddComponent<TextMesh>(); }

    static T Chooser<T>(string name, Transform parent) where T : Chooser
    {
        // The chooser's object starts inactive and is shown when its menu is opened; the pivot and
        // the loadout stats label are its children.
        var go = Host.Child(parent.gameObject, name);
        go.SetActive(false);
        var chooser = go.AddComponent<T>();
        chooser.pivot = Host.Child(go, "pivot").transform;
        chooser.label_loadoutStats = Label("loadout", go.transform);
        return chooser;
    }

    // A menu control that sends its message to the recipient when submitted.
    static RectTransform Control(string name, Transform parent, Component recipient, string message, string argument)
    {
        // The shortName and upgradeLevel Text children are what the assigner fills for a slot.
        var control = Template(name, parent, "shortName", "upgradeLevel").gameObject.AddComponent<GUIControl>();
        control.recipient = recipient.transform;
        control.message = message;
        control.argument = argument;
        return (RectTransform)control.transform;
    }

    // The hangar: the aircraft chooser above the slot assigner, whose menu holds a "done" control
    // and a control per loadout slot; the item chooser of a slot hands the choice back to it.
    static MenuList HangarScene(Transform parent)
    {
        var hangar = Host.Child(parent.gameObject, "hangar");
        // The hangar starts hidden and becomes active when the hub's loadout button is submitted.
        hangar.SetActive(false);
        hangar.AddComponent<AudioSource>();
        var list = hangar.AddComponent<MenuList>();
        var fighters = Chooser<FighterChooser>("fighters", hangar.transform);
        fighters.gameObject.SetActive(true);
        fighters.parentMenu = parent;
        fighters.menuList = list;
        fighters.label_stats = Label("stats", fighters.transform);
        fighters.label_chassisStats = Label("chassis", fighters.transform);
        // The four stat bars share one transform.
        fighters.bar_durability = fighters.bar_speed = fighters.bar_maneuver = fighters.bar_acceleration = Host.Child(fighters.gameObject, "bar").transform;

        var slots = Host.Child(hangar, "assigner");
        slots.AddComponent<AudioSource>();
        var assigner = slots.AddComponent<GUISlotAssigner>();
        var controls = Host.Child(slots, "controls").transform;
        // "done" is entry 0 and sends Finish to the aircraft chooser; slot controls follow as
        // entries 1 to 7 with the arguments "0" to "6". Example: after picking the aircraft, two
        // presses down reach slot_2, whose argument "1" is the slot index the hangar test checks.
        var buttons = new List<RectTransform> { Control("done", slots.transform, fighters, "Finish", "") };
        for (int i = 0; i < 7; i++)
        {
            // Each slot control gets a graphics child with a further "mesh" child under it.
            buttons.Add(Control("slot_" + (i + 1), controls, assigner, "ActivateSlotChooser", i.ToString()));
            Graphics(Graphics(buttons[i + 1].gameObject), "mesh");
        }
        // The slot menu starts disabled; in the tests the first submit in the hangar picks the
        // aircraft, and only then do presses move over the slots.
        assigner.controller = Menu(slots.transform, buttons.ToArray());
        assigner.controller.enabled = false;
        assigner.fighterChooser = fighters;
        assigner.emptyItem = Item("empty", AircraftSlot.Any, 0);
        // Reads GameSettings.Instance, so the scene can only be built after the boot has
        // initialized the settings.
        assigner.defaultSkin = GameSettings.Instance.startingSkinPrefabs[0];
        assigner.fighterGraphics = Host.Child(hangar, "preview").transform;
        assigner.clearButtonInstruction = Host.Child(slots, "clear").transform;
        assigner.loadoutInfo = Template("info", slots.transform, "chassis", "payload_max", "avionics_max", "bar_avionics", "bar_payload");
        // Submitting in the item chooser sends AssignItemToSlot to the assigner's object, which is
        // how a chosen item returns to the slot.
        assigner.selectedSlotChooser = Chooser<Chooser>("items", hangar.transform);
        var handBack = assigner.selectedSlotChooser.gameObject.AddComponent<GUIControl>();
        handBack.recipient = slots.transform;
        handBack.message = "AssignItemToSlot";
        // The order is the aircraft chooser first, then the slot assigner.
        list.choosers = new[] { fighters.transform, slots.transform };
        return list;
    }

    // The director with what every scene here holds beside it. It launches no player: the
    // campaign has none, and research comes after the last player is down.
    static void Stage(Action<GameObject> build)
    {
        Play.Object("Director", go =>
        {
            var fade = go.AddComponent<FullScreenTransition>();
            fade.whiteIn = Host.Child(go, "white").transform;
            var director = go.AddComponent<Director>();
            director.freeFlight = true;
            director.whiteIn = fade;
            go.AddComponent<AchievementTracker>();
            var difficulty = go.AddComponent<DifficultySettings>();
            // Island 1 gets 3 and each further island adds 2, so island 5 gets 3 + 2 × 4 = 11, the
            // bomber counts read by the hub and warp tests.
            difficulty.startDifficulty = 3;
            difficulty.difficultyPerIsland = 2;
            go.AddComponent<Jukebox>();
            var team = go.AddComponent<TeamSettings>();
            team.baseTeamMaterial = new Material((Shader)null) { name = "palette" };
            team.teamPalettes = new Texture2D[3];
            team.teamDecals = new Texture2D[3];
            build(go);
        });
    }

    // The hub for player 1 with its panels, its buttons (wired as the inspector would), the warp
    // menu, the hangar, the aerolab and the aeropedia.
    static void CampaignScene()
    {
        Stage(go => { });
        // Play.Object returns the GameObject, so the Camera is added to the same object as the
        // CameraOrbit.
        var camera = Play.Object("Main Camera", go => go.AddComponent<CameraOrbit>()).AddComponent<Camera>();
        var loadoutCamera = new GameObject("Loadout Camera").AddComponent<Camera>();

        Play.Object("Campaign", go =>
        {
            go.AddComponent<HackMenuPlayer>().playerNumber = 1;
            var hub = go.AddComponent<CampaignMenu>();
            hub.playerNumber = 1;
            hub.mainCamera = camera;
            hub.loadoutCamera = loadoutCamera;
            hub.currentSkin = GameSettings.Instance.startingSkinPrefabs[0];
            hub.playerAirCarrier = Host.Child(go, "carrier").transform;
            hub.playerGraphics = new[] { Host.Child(go, "p1").transform, Host.Child(go, "p2").transform };
            hub.quitPrompt = Rect("quit", go.transform);
            hub.readyPrompt = Rect("ready", go.transform);

            hub.menuRoot = Host.Child(go, "menu").transform;
            hub.root = Rect("root", hub.menuRoot);
            hub.topPanelTemplate = Template("top", hub.root, "scrap", "tech", "DayName", "OperationName", "TechLevel", "TechLevelBar", "ProgressBar", "CanAchieveSkyRogue");
            hub.missionTemplate = Template("mission", hub.root, "TargetList");
            hub.buttonRoot = Rect("buttons", hub.root);
            // Menu order launch, loadout, aerolab, aeropedia: a submit with no move launches, and
            // one, two or three presses down reach the hangar, the aerolab or the aeropedia.
            Menu(hub.buttonRoot, Button("launch", hub.buttonRoot, hub.OnLaunch), Button("loadout", hub.buttonRoot, hub.OnLoadout),
                Button("aerolab", hub.buttonRoot, hub.OnAerolab), Button("aeropedia", hub.buttonRoot, hub.OnAeropedia));
            // Found again by name because the Button helper returns only the RectTransform.
            hub.aerolabButton = hub.buttonRoot.Find("aerolab").GetComponent<Button>();
            hub.aeropediaButton = hub.buttonRoot.Find("aeropedia").GetComponent<Button>();
            hub.preflightChooser = HangarScene(go.transform);
            hub.aerolabChooser = Chooser<WorkshopChooser>("aerolab", go.transform);
            hub.aerolabChooser.parentMenu = go.transform;
            hub.aerolabChooser.label_stats = Label("stats", hub.aerolabChooser.transform);
            hub.aerolabChooser.label_upgradeStats = Label("upgrade", hub.aerolabChooser.transform);
            hub.aerolabChooser.label_cost = Label("cost", hub.aerolabChooser.transform);
            hub.aerolabChooser.label_player_scrap = Label("scrap", hub.aerolabChooser.transform);
            // The same prefab serves as the upgrade effect and the in-loadout overlay.
            hub.aerolabChooser.upgradeEffect = hub.aerolabChooser.inLoadoutOverlayPrefab = Host.Prefab("effect");

            var canvas = Host.Child(go, "aeropedia");
            canvas.SetActive(false);
            hub.aeropediaCanvas = canvas.AddComponent<Canvas>();
            var pedia = canvas.AddComponent<AeropediaMenu>();
            pedia.campaignMenu = hub;
            pedia.entryTemplate = Template("entry", canvas.transform, "Name", "Kills", "KilledBy");
            pedia.enemyTemplate = Template("enemy", canvas.transform);
            pedia.rewardsTemplate = Template("rewards", canvas.transform);
            pedia.itemTemplate = Template("item", canvas.transform, "ItemText");
            pedia.descriptionRoot = Rect("description", canvas.transform);
            // The aeropedia menu and the hub share one chooser, which the aeropedia test reads
            // through the hub.
            pedia.aeropediaChooser = hub.aeropediaChooser = Chooser<Chooser>("entries", go.transform);

            // The warp menu: a day button per region, what it costs in tech points and the cash it
            // brings.
            var warp = Template("warp", go.transform, "techPoints");
            warp.gameObject.SetActive(false);
            hub.warpMenuRoot = warp.gameObject.AddComponent<WarpMenu>();
            // Index 0 is day 1 at no cost or bonus; index 1 is the arid island at 4 tech points
            // with 500 cash. From 10 points a warp there leaves 6; with 2 points it cannot be
            // paid.
            hub.warpMenuRoot.warpLevels = new[] { GameSettings.BLUE_ISLAND_SCENE, GameSettings.ARID_ISLAND_SCENE };
            hub.warpMenuRoot.warpCosts = new[] { 0, 4 };
            hub.warpMenuRoot.warpCashBonus = new[] { 0, 500 };
            var days = Rect("days", warp.transform);
            // The days menu starts on day_1; one press down selects day_5.
            Menu(days, Button("day_1", days, () => hub.Warp(0), "Text", "cost"), Button("day_5", days, () => hub.Warp(1), "Text", "cost"));
            hub.warpMenuRoot.warpButtons = new[] { days.GetChild(0).GetComponent<Button>(), days.GetChild(1).GetComponent<Button>() };
        });
    }

    static CampaignMenu EnterCampaign()
    {
        // Waits for the scene and its CampaignMenu, then lets 1.1 seconds of game time pass before
        // the hub is read.
        GameLevel.LoadLevel("campaign");
        Assert.True(Play.Until(() => Host.ActiveScene == "campaign" && Object.FindObjectOfType<CampaignMenu>() != null));
        Host.Seconds(1.1f);
        return Object.FindObjectOfType<CampaignMenu>();
    }

    static void Press(string action, float sign = 1f)
    {
        // Player 0's action; sign -1 means down or left. The four frames after it let the game
        // handle the press before the next step.
        Host.PressAction(0, action, sign);
        Host.Frames(4);
    }

    /// <summary>
    /// Finds the descendant named key anywhere under the template, not only among its direct
    /// children.
    /// </summary>
    static string Text(Component template, string key) { return Utils.FindInHierarchy(template.transform, key).GetComponent<Text>().text; }

    // ---- 1. the campaign hub

    // The hub makes the day's mission at the difficulty DifficultySettings gives island 1, fills
    // its panels, and the launch button asks for the island's scene.
    [Fact]
    public void HubGeneratesTheMissionAndLaunchesTheIsland()
    {
        Isolated.Run(Hub, Isolated.NewFolder());
    }

    static void Hub(string folder)
    {
        Booted(folder);
        var hub = EnterCampaign();
        Assert.False(hub.warpMenuRoot.gameObject.activeSelf);
        var progress = GameSettings.GetProgress(1);
        // Difficulty 3 is DifficultySettings' start for island 1; with the bomber's difficulty 1
        // that makes three targets.
        Assert.Equal(3, progress.currentMission.difficulty);
        Assert.Equal(3, progress.currentMission.targetCount);
        // The target list joins the count and the enemy's shortName.
        Assert.Equal("3x Bomber", Text(hub.missionTemplate, "TargetList"));
        Assert.Equal("Day 1", Text(hub.topPanelTemplate, "DayName"));
        Assert.Equal(progress.operationName.ToUpper(), Text(hub.topPanelTemplate, "OperationName"));

        // No move before the submit, so the first entry, launch, is submitted.
        Press("UISubmit");
        Assert.True(Play.Until(() => Host.ActiveScene == GameSettings.BLUE_ISLAND_SCENE, 300));
        Play.NoExceptions();
    }

    // Free flight and custom missions show no mission and launch their own scenes; on the final
    // day the mission is unknown; quitting from the prompt asks for the title.
    [Fact]
    public void HubModesAndQuit()
    {
        // Isolated.Run passes one string, so the folder and the mode name are joined with "|" and
        // split again in HubMode.
        foreach (var run in new[] { "Freeflight", "CustomMission", "Default" })
            Isolated.Run(HubMode, Isolated.NewFolder() + "|" + run);
    }

    static void HubMode(string argument)
    {
        var mode = Enum.Parse<GameMode>(argument.Split('|')[1]);
        var settings = Booted(argument.Split('|')[0], mode);
        settings.customMission = new MissionData { name = "Test run" };
        // At maxIsland the default mode shows the final day and hides the target list behind
        // "???".
        GameSettings.GetProgress(1).islandNum = GameSettings.maxIsland;
        var hub = EnterCampaign();
        string day = Text(hub.topPanelTemplate, "DayName");
        if (mode == GameMode.Default)
        {
            Assert.Equal("Final day", day);
            Assert.Equal("???", Text(hub.missionTemplate, "TargetList"));
            // Cancel opens the quit prompt, and a submit there confirms and leads to the title
            // scene.
            Press("UICancel");
            Assert.True(hub.quitPrompt.gameObject.activeSelf);
            Press("UISubmit");
            Assert.True(Play.Until(() => Host.ActiveScene == "title", 300));
        }
        else
        {
            // A custom mission shows the name set on settings.customMission as its day text.
            Assert.Equal(mode == GameMode.Freeflight ? "Free flight" : "Test run", day);
            Assert.False(hub.missionTemplate.gameObject.activeSelf);
            Press("UISubmit");
            Assert.True(Play.Until(() => Host.ActiveScene == (mode == GameMode.Freeflight ? "island_freeflight" : "island_custommission"), 300));
        }
        Play.NoExceptions();
    }

    // ---- 2. warp

    // With island 5 reached before, the warp menu replaces the hub at the start of an endless
    // run; warping to day 5 takes 4 of the 10 tech points, brings 500 in cash, saves, and the
    // campaign scene comes back on day 5 with the cash to spend. With progress shared by every
    // mode, the run is saved to the shared file and is back at the next start.
    [Fact]
    public void WarpMovesTheRunToALaterIsland()
    {
        string folder = Isolated.NewFolder();
        Isolated.Run(Warp, folder);
        Isolated.Run(EndlessComesBack, folder);
    }

    static void Warp(string folder)
    {
        Booted(folder, GameMode.Endless);
        // 10 tech points and island 5 reached are what make the warp menu open at the start of the
        // endless run.
        GameSettings.Instance.PlayerPermanentData.techPoints = 10;
        GameSettings.Instance.PlayerPermanentData.maxIslandNumReached = 5;
        var hub = EnterCampaign();
        Assert.True(hub.warpMenuRoot.gameObject.activeSelf);
        Assert.False(hub.menuRoot.gameObject.activeSelf);
        // Read before any move, so the day_5 button already carries its day text.
        Assert.Equal("Day 5", Text(hub.warpMenuRoot.warpButtons[1], "Text"));

        // Down moves from day_1 to day_5, which the submit then buys.
        Press("UIVertical", -1f);
        Press("UISubmit");
        // A warp reloads the campaign, so the test waits for a CampaignMenu other than the old
        // one.
        Assert.True(Play.Until(() => Object.FindObjectOfType<CampaignMenu>() != hub && Object.FindObjectOfType<CampaignMenu>() != null, 300));
        Assert.Equal("campaign", Host.ActiveScene);
        hub = Object.FindObjectOfType<CampaignMenu>();
        Host.Seconds(0.5f);
        Assert.False(hub.warpMenuRoot.gameObject.activeSelf);
        Assert.Equal("Endless day 5", Text(hub.topPanelTemplate, "DayName"));
        Assert.Equal("500", Text(hub.topPanelTemplate, "scrap"));
        // 10 − 4 = 6 tech points remain after the warp.
        Assert.Equal("6", Text(hub.topPanelTemplate, "tech"));
        Assert.Equal("11x Bomber", Text(hub.missionTemplate, "TargetList"));
        // Progress lives in the per-player file; tech points and cash are in the permanent file,
        // which is shared by every mode.
        Assert.True(Play.Saved(folder, "PlayerProgress_1.sav", "\"islandNum\":5,", "\"hasWarped\":true"));
        Assert.True(Play.Saved(folder, "PlayerPermanentProgress.sav", "\"techPoints\":6,", "\"cash\":500,"));
        Play.NoExceptions();
    }

    static void EndlessComesBack(string folder)
    {
        // The same folder, now with fresh settings, must restore the endless run from disk.
        Booted(folder, GameMode.Endless);
        var hub = EnterCampaign();
        Assert.Equal("Endless day 5", Text(hub.topPanelTemplate, "DayName"));
        Assert.Equal("500", Text(hub.topPanelTemplate, "scrap"));
        Play.NoExceptions();
    }

    // A warp the tech points cannot pay for is shown disabled; the warp to day 1 keeps the run
    // on island 1 and shows the hub in the same scene.
    [Fact]
    public void WarpToDayOneStays()
    {
        Isolated.Run(WarpToDayOne, Isolated.NewFolder());
    }

    static void WarpToDayOne(string folder)
    {
        Booted(folder, GameMode.Endless);
        GameSettings.Instance.PlayerPermanentData.techPoints = 2;
        GameSettings.Instance.PlayerPermanentData.maxIslandNumReached = 5;
        var hub = EnterCampaign();
        // The day 5 button is still shown, only not interactable, because 2 points cannot pay 4.
        Assert.True(hub.warpMenuRoot.warpButtons[1].gameObject.activeSelf);
        Assert.False(hub.warpMenuRoot.warpButtons[1].interactable);
        // Day 1 is selected by default and costs 0.
        Press("UISubmit");
        Host.Seconds(1);
        // Warping to day 1 keeps the same CampaignMenu, so the scene was not reloaded.
        Assert.Same(hub, Object.FindObjectOfType<CampaignMenu>());
        Assert.False(hub.warpMenuRoot.gameObject.activeSelf);
        Assert.True(hub.menuRoot.gameObject.activeSelf);
        Assert.Equal("Endless day 1", Text(hub.topPanelTemplate, "DayName"));
        // hasWarped is set even for day 1, although the points stay at 2.
        Assert.True(GameSettings.GetProgress(1).hasWarped);
        Assert.Equal("2", Text(hub.topPanelTemplate, "tech"));
        Play.NoExceptions();
    }

    // ---- 3. hangar

    // In the hangar the player picks Beta, opens its first secondary slot, is refused the bomb
    // (payload 9 of 4), takes the missile and is done: PlayerOptions_1.sav holds the loadout, and
    // at the next start it is player 1's current loadout.
    [Fact]
    public void HangarSavesTheChosenLoadout()
    {
        string folder = Isolated.NewFolder();
        Isolated.Run(Hangar, folder);
        Isolated.Run(LoadoutComesBack, folder);
    }

    static void Unlock(params string[] techs)
    {
        // Adds each named tech, then re-runs Init on the permanent data before the campaign is
        // entered.
        foreach (var tech in techs)
            GameSettings.Instance.PlayerPermanentData.AddTech(Tech.GetTech(tech));
        GameSettings.Instance.PlayerPermanentData.Init();
    }

    static void Hangar(string folder)
    {
        Booted(folder);
        Unlock("tech_missile", "tech_beta");
        var hub = EnterCampaign();
        // One press down selects the loadout button, opening the hangar.
        Press("UIVertical", -1f);
        Press("UISubmit");
        Assert.True(hub.preflightChooser.gameObject.activeSelf);
        var fighters = hub.preflightChooser.GetComponentInChildren<FighterChooser>();
        var assigner = hub.preflightChooser.GetComponentInChildren<GUISlotAssigner>();
        // One step right moves the aircraft chooser from Alpha to Beta.
        Press("UIHorizontal");
        Assert.Equal("Aeroplane_Beta", fighters.currentSelectedPrefab.name);
        Press("UISubmit");
        // Two presses down pass from "done" over slot_1 to slot_2, the first secondary slot, index
        // 1.
        Press("UIVertical", -1f);
        Press("UIVertical", -1f);
        Press("UISubmit");
        Assert.True(assigner.selectedSlotChooser.gameObject.activeSelf);
        // One step right shows the bomb in the item chooser.
        Press("UIHorizontal");
        Assert.Equal("weapon_bomb", assigner.selectedSlotChooser.currentSelectedPrefab.name);
        // The bomb's payload of 9 is above Beta's 4, so slot 1 stays empty and the chooser stays
        // open.
        Press("UISubmit");
        Assert.Null(assigner.loadout.slotPrefabs[1]);
        Press("UIHorizontal");
        // One more step right reaches the missile, payload 2, which fits; the chooser closes on
        // assignment.
        Press("UISubmit");
        Assert.False(assigner.selectedSlotChooser.gameObject.activeSelf);
        Assert.Equal("weapon_missile", assigner.loadout.slotPrefabs[1].name);
        // Two presses up return from slot_2 to "done", whose Finish closes the hangar and saves
        // the loadout.
        Press("UIVertical");
        Press("UIVertical");
        Press("UISubmit");
        Assert.False(hub.preflightChooser.gameObject.activeSelf);
        Assert.True(Play.Saved(folder, "PlayerOptions_1.sav", "Aeroplane_Beta", "weapon_missile"));
        Play.NoExceptions();
    }

    // The last weapon cannot be taken off.
    [Fact]
    public void HangarKeepsAWeapon()
    {
        Isolated.Run(KeepWeapon, Isolated.NewFolder());
    }

    static void KeepWeapon(string folder)
    {
        Booted(folder);
        var hub = EnterCampaign();
        Press("UIVertical", -1f);
        Press("UISubmit");
        Press("UISubmit");
        var assigner = hub.preflightChooser.GetComponentInChildren<GUISlotAssigner>();
        Press("UIVertical", -1f);
        Press("UIAltAction");
        Assert.Equal("weapon_gun", assigner.loadout.slotPrefabs[0].name);
        Play.NoExceptions();
    }

    static void LoadoutComesBack(string folder)
    {
        Booted(folder);
        var loadout = GameSettings.GetSettings(1).GetCurrentLoadout();
        Assert.Equal("Aeroplane_Beta", loadout.aeroPrefab.name);
        // Slot 0 keeps the gun from the default loadout; only slot 1 was changed in the hangar.
        Assert.Equal("weapon_gun", loadout.slotPrefabs[0].name);
        Assert.Equal("weapon_missile", loadout.slotPrefabs[1].name);
        // The third slot was never filled and stays null after the reload.
        Assert.Null(loadout.slotPrefabs[2]);
    }

    // ---- 4. aerolab

    // With 300 in scrap the player buys Alpha's next level (200), is sold no third level, and
    // buys the gun's next level (100). The levels are saved, and at the next start they are what the
    // aircraft and the weapon are upgraded to.
    [Fact]
    public void AerolabBuysUpgrades()
    {
        string folder = Isolated.NewFolder();
        Isolated.Run(BuyUpgrades, folder);
        Isolated.Run(UpgradesComeBack, folder);
    }

    static void BuyUpgrades(string folder)
    {
        Booted(folder);
        // Both cash and bankCash are set to 300, the amount the purchases below spend.
        GameSettings.GetProgress(1).cash = GameSettings.GetProgress(1).bankCash = 300;
        var hub = EnterCampaign();
        Press("UIVertical", -1f);
        Press("UIVertical", -1f);
        Press("UISubmit");
        var lab = hub.aerolabChooser;
        Assert.True(lab.gameObject.activeSelf);
        // One step left selects Alpha in the aerolab chooser.
        Press("UIHorizontal", -1f);
        Assert.Equal("Aeroplane_Alpha", lab.currentSelectedPrefab.name);
        Assert.EndsWith(" 200", lab.label_cost.text);
        // The upgrade preview is 100 + 50 = 150 hit points.
        Assert.StartsWith("-> 150\n\n", lab.label_upgradeStats.text);
        // Buying Alpha's level costs 200, leaving 100; it was the only level, so the cost now
        // shows "----".
        Press("UISubmit");
        Assert.EndsWith(" ----", lab.label_cost.text);
        // A second submit buys nothing, which the unchanged cash of 100 confirms.
        Press("UISubmit");
        Assert.Equal(100, GameSettings.GetProgress(1).cash);
        Press("UIHorizontal");
        Assert.Equal("weapon_gun", lab.currentSelectedPrefab.name);
        // The gun's preview is 10 + 5 = 15 rounds.
        Assert.StartsWith("-> 15\n\n", lab.label_upgradeStats.text);
        // The gun's level costs 100, taking the scrap from 100 to 0.
        Press("UISubmit");
        Assert.EndsWith(" 0", lab.label_player_scrap.text);
        // One purchase each takes both entries to level 2 in the save, with cash at 0.
        Assert.True(Play.Saved(folder, "PlayerProgress_1.sav", "\"upgrades\":{\"Aeroplane_Alpha\":2,\"weapon_gun\":2}", "\"cash\":0,"));
        // Cancel leaves the aerolab and shows the hub's root again.
        Press("UICancel");
        Assert.False(lab.gameObject.activeSelf);
        Assert.True(hub.root.gameObject.activeSelf);
        Play.NoExceptions();
    }

    static void UpgradesComeBack(string folder)
    {
        Booted(folder);
        var alpha = Loadout.GetAeroPrefab("Aeroplane_Alpha");
        Assert.Equal(2, alpha.GetComponent<AeroUpgrader>().GetUpgradeLevel());
        // Level 2 read back from disk gives Alpha 100 + 50 hit points.
        Assert.Equal(150, alpha.GetComponent<Fighter>().GetUpgradedData().hitPoints);
        // Level 2 also gives the gun 10 + 5 rounds per clip.
        Assert.Equal(15, AircraftItem.GetItemPrefab("weapon_gun").GetComponent<Weapon>().GetWeaponData().maxClipSize);
    }

    // ---- 5. aeropedia

    // Three bombers shot down and one death by a bomber are counted in the permanent progress
    // (a death by an enemy never shot down is not); at the next start the aeropedia lists the
    // bomber with its counts, then the aircraft and weapons known.
    [Fact]
    public void AeropediaListsEnemiesAndTechs()
    {
        string folder = Isolated.NewFolder();
        Isolated.Run(CountKills, folder);
        Isolated.Run(ReadAeropedia, folder);
    }

    static void CountKills(string folder)
    {
        Booted(folder);
        var aeropedia = GameSettings.Instance.PlayerPermanentData.aeropedia;
        var bomber = new GameObject("bomber");
        // This death comes before any bomber is shot down and is not counted; the later one is, so
        // killedBy ends at 1.
        aeropedia.OnPlayerDeath(new DamageEvent { owner = bomber });
        for (int i = 0; i < 3; i++)
            aeropedia.OnPlayerKill(null, new DamageEvent { victim = bomber });
        aeropedia.OnPlayerDeath(new DamageEvent { owner = bomber });
        // The tower is never shot down, so this death adds no entry at all.
        aeropedia.OnPlayerDeath(new DamageEvent { owner = new GameObject("tower") });
        GameSettings.Instance.SaveGame();
        // Entries are keyed by the GameObject's name: three kills of "bomber" and one counted
        // death.
        Assert.True(Play.Saved(folder, "PlayerPermanentProgress.sav", "\"aeropedia\":{\"entries\":{\"bomber\":{\"kills\":3,\"killedBy\":1}}}"));
    }

    static void ReadAeropedia(string folder)
    {
        Booted(folder);
        // Researching the missile makes it one of the known items listed in the aeropedia.
        Unlock("tech_missile");
        var hub = EnterCampaign();
        Assert.True(hub.aeropediaButton.interactable);
        // Three presses down select the aeropedia button.
        for (int i = 0; i < 3; i++)
            Press("UIVertical", -1f);
        Press("UISubmit");
        var pedia = hub.aeropediaCanvas.GetComponent<AeropediaMenu>();
        // The first list holds the enemies with an entry, here only the bomber.
        Assert.Equal(new[] { "bomber" }, hub.aeropediaChooser.choicePrefabs.ConvertAll(p => p.name));
        Assert.Equal("'Bomber' ", Text(pedia.entryTemplate, "Name"));
        Assert.Equal("3", Text(pedia.entryTemplate, "Kills"));
        Assert.Equal("1", Text(pedia.entryTemplate, "KilledBy"));
        // Down moves to the list of known aircraft and weapons: Alpha, the two starting weapons,
        // then the researched missile.
        Press("UIVertical", -1f);
        Assert.Equal(new[] { "Aeroplane_Alpha", "weapon_gun", "weapon_bomb", "weapon_missile" }, hub.aeropediaChooser.choicePrefabs.ConvertAll(p => p.name));
        Assert.False(pedia.enemyTemplate.gameObject.activeSelf);
        // One step left shows an item with payload 2, which only the missile has.
        Press("UIHorizontal", -1f);
        Assert.StartsWith("Payload: <color=#fec737>2</color>", Text(pedia.itemTemplate, "ItemText"));
        Press("UICancel");
        Assert.True(hub.root.gameObject.activeSelf);
        Play.NoExceptions();
    }

    // ---- 6. research

    // After the island the research chooser offers the techs not yet researched; choosing the
    // missile adds the tech, unlocks the weapon for the hangar, saves, and the game goes on to the
    // campaign.
    [Fact]
    public void ResearchUnlocksTheChosenTech()
    {
        Isolated.Run(Research, Isolated.NewFolder());
    }

    static void Research(string folder)
    {
        Booted(folder);
        // Registered in addition to Booted's handler, and only for the blue island, which is built
        // as research finds it.
        Host.SceneLoaded += (scene, _) =>
        {
            if (scene != GameSettings.BLUE_ISLAND_SCENE)
                return;
            // The island as research finds it: the game is over and the chooser is open.
            Stage(go =>
            {
                var director = go.GetComponent<Director>();
                // The director is set as after the game has ended, with the research chooser
                // already open.
                director.gameOver = true;
                director.debriefing = Host.Child(go, "debriefing").transform;
                director.techChooser = Chooser<TechChooser>("research", go.transform);
                director.techChooser.gameObject.SetActive(true);
                director.techChooser.label_stats = Label("stats", director.techChooser.transform);
                director.techChooser.label_research = Label("research", director.techChooser.transform);
            });
        };
        // The island is loaded directly, with no mission flown.
        GameLevel.LoadLevel(GameSettings.BLUE_ISLAND_SCENE);
        Assert.True(Play.Until(() => Object.FindObjectOfType<TechChooser>() != null));
        var research = Object.FindObjectOfType<TechChooser>();
        Host.Frames(4);
        // Both techs are still unresearched, so both items are offered, the missile first.
        Assert.Equal(new[] { "weapon_missile", "Aeroplane_Beta" }, research.choicePrefabs.ConvertAll(p => p.name));
        Assert.DoesNotContain(AircraftItem.GetItemPrefab("weapon_missile"), GameSettings.Instance.GetAvailableWeaponPrefabs());
        // The submit takes the first choice, the missile.
        Press("UISubmit");
        Assert.Contains(Tech.GetTech("tech_missile"), GameSettings.Instance.PlayerPermanentData.GetTechs());
        Assert.Contains(AircraftItem.GetItemPrefab("weapon_missile"), GameSettings.Instance.GetAvailableWeaponPrefabs());
        // The tech and the unlocked item are both saved to the permanent file; the weapon is also
        // added to the progress' unlocked weapon names.
        Assert.True(Play.Saved(folder, "PlayerPermanentProgress.sav", "\"techNames\":[\"tech_missile\"]", "\"itemNames\":{\"weapon_missile\":1}"));
        Assert.Contains("weapon_missile", GameSettings.GetProgress(1).unlockedWeaponNames);
        Assert.True(Play.Until(() => Host.ActiveScene == "campaign", 300));
        Play.NoExceptions();
    }
}
