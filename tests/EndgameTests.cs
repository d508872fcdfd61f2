/*
 * Drives three scripted end-to-end runs of the game through the Host and Play helpers: the
 * tutorial island from its menu to its landing, the end boss through the credits back to boot, and
 * a lone tutorial dialog. Static builders make aircraft and weapon prefabs, register them in
 * GameSettings, and fill each island scene with objects that are wired together by name and path.
 * LoadScenes hooks the host's scene-loaded event, so each scene the game asks for is filled by the
 * matching builder at load time. Each [Fact] hands its run to Isolated.Run with a new folder,
 * which the run passes to Play.Booted and checks save files in with Play.Saved. The static loads
 * list and skipAssistedFlight flag are shared between the runs and the scene builders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The tutorial island, the end boss and the credits: the island scenes hold a Director, the
/// player's controls and HUD, and the scene's own directors; the aircraft are assets built here.
/// </summary>
public class EndgameTests
{
    // ---- The host's part: assets and scene objects as the editor holds them ----

    // A child at a path, made along the way where missing.
    static GameObject Node(GameObject root, string path)
    {
        // Walks one path segment at a time, so each Find looks only at direct children. For
        // "Template/indicator_speed" under the HUD, the first call creates Template and the later
        // calls find it again. This lets many HUD parts share one parent however many paths name
        // it.
        Transform t = root.transform;
        foreach (string name in path.Split('/'))
            t = t.Find(name) ?? Host.Child(t.gameObject, name).transform;
        return t.gameObject;
    }

    /// <summary>
    /// Repeated calls on one path add components to the same object. The flight camera's "Camera"
    /// child gets Camera, Shake and Ascii this way.
    /// </summary>
    static T Add<T>(GameObject root, string path) where T : Component { return Node(root, path).AddComponent<T>(); }

    static RectTransform Rect(Transform parent, string name)
    {
        // The RectTransform is requested in the constructor, so the cast below holds. SetParent
        // with false keeps the local layout values instead of the world position.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    static Material Mat() { return new Material(Shader.Find("Standard")); }

    static Renderer Painted(GameObject root, string path)
    {
        // Gives the renderer its own new Standard material, because the HUD and skysphere parts
        // that use it expect a material to be present.
        var r = Add<MeshRenderer>(root, path);
        r.sharedMaterial = Mat();
        return r;
    }

    // An aircraft asset with the parts the flight, weapon and HUD code find by name.
    static GameObject Aircraft(string name, int team, string shortName)
    {
        // Every aircraft gets a body, collider, flight, team, lock-on, description and death
        // effect, plus an empty "graphics" child.
        var go = Host.Prefab(name);
        go.AddComponent<Rigidbody>();
        go.AddComponent<BoxCollider>();
        var airfoil = go.AddComponent<Airfoil>();
        airfoil.yprSpeed = new Vector3(60f, 60f, 120f);
        // The chained assignment gives the rudders, both elevon sets and the afterburner trails
        // one shared empty array, so none of them is left null.
        airfoil.rudders = airfoil.leftElevons = airfoil.rightElevons = airfoil.afterburnerTrails = new Transform[0];
        go.AddComponent<Destroyable>().team = team;
        go.AddComponent<LockOn>();
        go.AddComponent<Description>().shortName = shortName;
        // Each aircraft's death effect points at a new "Boom" prefab.
        go.AddComponent<Fighter>().deathFX = new DeathFXSettings { boomPrefab = Host.Prefab("Boom") };
        Node(go, "graphics");
        return go;
    }

    // The player's aircraft: weapon groups, each with one mount.
    static GameObject PlayerAircraft(string name)
    {
        // The player flies for team 1, which is the same team that Hit puts on its damage events.
        // Drones and boss parts use team 2.
        var go = Aircraft(name, 1, "TRN");
        var groups = new List<WeaponGroupData>();
        // There are five groups, and each path creates the group and a "mount" child under it.
        // Taking parent gives back the group itself, so every group root holds exactly one mount.
        foreach (string group in new[] { "primary", "secondary", "weapongroup_3", "weapongroup_4", "special" })
            groups.Add(new WeaponGroupData { root = Node(go, group + "/mount").transform.parent });
        var spawner = go.AddComponent<WeaponSpawner>();
        spawner.weaponGroups = groups.ToArray();
        spawner.mods = new AeroMod[0];
        return go;
    }

    static GameObject WeaponAsset(string name, string shortName)
    {
        // Each weapon is two prefabs. The bullet has physics, a Bullet component and a mesh under
        // "graphics", and the weapon refers to it as its bulletPrefab.
        var bullet = Host.Prefab(name + "_bullet");
        bullet.AddComponent<Rigidbody>();
        bullet.AddComponent<BoxCollider>();
        bullet.AddComponent<Bullet>();
        Add<MeshFilter>(bullet, "graphics");
        var go = Host.Prefab(name);
        go.AddComponent<Weapon>().bulletPrefab = bullet;
        // The weapon's short name is what the HUD reports as current. The tutorial checks for
        // "RKT" after it selects Weapon2.
        go.AddComponent<Description>().shortName = shortName;
        return go;
    }

    static Loadout TrainerLoadout()
    {
        var loadout = new Loadout { aeroPrefab = PlayerAircraft("Aeroplane_trainer") };
        // Only the first two slots are filled: the gun in slot 0 and the rocket in slot 1.
        loadout.slotPrefabs[0] = WeaponAsset("gun", "GUN");
        loadout.slotPrefabs[1] = WeaponAsset("rocket", "RKT");
        return loadout;
    }

    // What the settings asset holds for the islands: the resources they load (the catapult's
    // steam, aircraft by name), the mission targets and the dodge every fighter carries.
    static void IslandAssets(params GameObject[] aircraft)
    {
        // Resources are keyed by path. The catapult steam is always present.
        var assets = new Dictionary<string, UnityEngine.Object> { { "modprefabs/steamcatapulteffect", Host.Prefab("SteamCatapultEffect") } };
        foreach (var go in aircraft)
            assets["aeroplane/" + go.name.ToLower()] = go;
        GameSettings.Instance.resourceBundle.Init(assets);
        // There is a single mission target, a Frigate with difficulty 1 and patrols of up to 5.
        var target = ScriptableObject.CreateInstance<EnemyDescription>();
        target.name = "Frigate";
        target.prefab = Host.Prefab("Frigate");
        target.difficulty = 1;
        target.maxPatrolSize = 5;
        GameSettings.Instance.missionTargetDescriptions = new List<EnemyDescription> { target };
        // The dodge prefab needs an AudioSource, the AeroDodge component and a "graphics" child.
        var dodge = Host.Prefab("AeroDodge");
        dodge.AddComponent<AudioSource>();
        dodge.AddComponent<AeroDodge>();
        Node(dodge, "graphics");
        GameSettings.Instance.aeroDodgePrefab = dodge;
    }

    static GameObject ReticlePrefab()
    {
        var go = Host.Prefab("Reticle", true);
        // Target and next reticles are screen-space templates with an "image" child and a
        // "reticle_invalid" child.
        go.AddComponent<WorldToScreen>();
        go.AddComponent<GUITemplate>();
        Node(go, "image");
        Node(go, "reticle_invalid");
        return go;
    }

    static GameObject ArrowPrefab()
    {
        var go = Host.Prefab("Arrow");
        Node(go, "image");
        return go;
    }

    static void Teams()
    {
        // The impact effect is built before the TeamSettings object, because the setup lambda
        // assigns it as the base impact prefab.
        var impact = Host.Prefab("Impact");
        impact.AddComponent<ParticleSystem>();
        impact.AddComponent<MeshRenderer>();
        Play.Object("TeamSettings", go =>
        {
            var teams = go.AddComponent<TeamSettings>();
            teams.baseTeamMaterial = Mat();
            teams.baseDecalMaterial = Mat();
            // There are three 1x1 palettes and three 1x1 decals, one array entry each.
            teams.teamPalettes = new[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
            teams.teamDecals = new[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
            teams.baseImpactEffectPrefab = impact;
        });
    }

    // What every island scene holds: team colours, music, difficulty, the Director with the
    // player's flight camera, controls and HUD.
    static Director Island()
    {
        // Order matters here. The flight camera is built before the controls, which hold a
        // reference to it, and the Director comes last because it takes the finished controls.
        Teams();
        Play.Object("Jukebox", go =>
        {
            go.AddComponent<AudioSource>();
            var jukebox = go.AddComponent<Jukebox>();
            jukebox.gameMusic = new List<AudioClip>();
            jukebox.mixer = GameSettings.Instance.mixer;
        });
        Play.Object("DifficultySettings", go => go.AddComponent<DifficultySettings>());
        Play.Object("Carrier", go =>
        {
            go.AddComponent<BoxCollider>();
            // The carrier's spawn point carries the "Respawn" tag. The carrier's own BoxCollider
            // is what the crash test later sends into the player.
            Add<PlayerSpawnPoint>(go, "SpawnPoint").gameObject.tag = "Respawn";
        });

        var reticle = ReticlePrefab();
        // The reticle canvas prefab holds the bombsight and lock-on parts. Below, a Canvas is
        // added to that prefab and assigned to the camera.
        var canvas = Host.Prefab("ReticleCanvas", true);
        Node(canvas, "reticle_bombsight");
        Add<WorldToScreen>(canvas, "reticle_lockon");
        Node(canvas, "reticle_lockon/graphics");
        var flightCamera = Play.Object("FlightCamera", go =>
        {
            var cam = go.AddComponent<FlightCamera>();
            cam.guiRoots = new Transform[0];
            cam.reticleCanvasPrefab = canvas.AddComponent<Canvas>();
            Add<Camera>(go, "Camera").gameObject.AddComponent<Shake>();
            // Node finds the "Camera" child made on the line above, so the ASCII damage effect
            // sits beside the Camera and Shake. "Far" is nested under that same child.
            cam.damageEffectAscii = Add<AsciiImageEffect.Ascii>(go, "Camera");
            Add<Camera>(go, "Camera/Far");
        }).GetComponent<FlightCamera>();
        var controls = Play.Object("PlayerControls", go =>
        {
            var fc = go.AddComponent<FlightController>();
            fc.flightCamera = flightCamera;
            // All four target and next reticles, for ground and air alike, share one prefab.
            fc.targetReticlePrefab = fc.targetGroundReticlePrefab = fc.nextReticlePrefab = fc.nextGroundReticlePrefab = reticle;
            go.AddComponent<AudioSource>();
            go.AddComponent<PlayerControls>().pausedScreen = Node(go, "Paused").transform;
            Painted(go, "reticle_targettingcone");
            Painted(go, "reticle_targettingcone/outer");
            var hud = Node(go, "HUD");
            var telemetry = go.AddComponent<Telemetry>();
            telemetry.template = Add<GUITemplate>(hud, "Template");
            // These HUD parts are plain named nodes under the telemetry template. Nothing is
            // attached beyond their position in the hierarchy.
            foreach (string part in new[] { "indicator_speed", "indicator_attitude", "indicator_horizon", "indicator_throttle", "indicator_ceiling",
                "indicator_stall", "indicator_incoming", "indicator_lockonwarning", "indicator_divewarning", "bar_hitpoints", "bar_fuel",
                "reticle_flightassist", "flightassist_active", "interaction_prompt/text/icon", "TrackCamera" })
                Node(hud, "Template/" + part);
            Add<GUITemplate>(hud, "Template/indicator_targetDirection");
            Node(hud, "Template/indicator_targetDirection/arrow");
            // The "interaction_prompt/text/icon" path above already created interaction_prompt.
            // Node finds that object here and only adds the template.
            Node(hud, "Template/interaction_prompt").AddComponent<GUITemplate>();
            Add<TextMesh>(hud, "Template/scrap_up");
            Add<TextMesh>(hud, "Template/tech_up");
            Painted(hud, "Template/compass");
            Node(hud, "RightAnchor/WeaponInfo/bar_reload");
            Node(hud, "RightAnchor/special_icon/bar_special");
            Add<MeshFilter>(hud, "RightAnchor/WeaponInfo/weapon_graphics/mesh").gameObject.AddComponent<MeshRenderer>();
            Add<MeshFilter>(hud, "RightAnchor/special_icon/graphics").gameObject.AddComponent<MeshRenderer>();
            telemetry.hudMaterial = Mat();
            telemetry.hudMaterialDark = Mat();
            telemetry.hudMaterialDim = Mat();
            telemetry.newBombsight = Node(go, "Bombsight").transform;
            Painted(go, "Bombsight/graphics");
            // GetComponentInChildren searches depth-first, so it returns the "Camera" child ahead
            // of the "Far" camera nested under it.
            telemetry.cam = flightCamera.GetComponentInChildren<Camera>();
            // Lock-on audio reuses the AudioSource added to this same object earlier.
            telemetry.lockOnAudio = go.GetComponent<AudioSource>();
            var weapons = go.AddComponent<WeaponsController>();
            weapons.gunsight = Node(go, "Gunsight").transform;
            weapons.weaponWheel = Add<HUDWeaponWheel>(go, "WeaponWheel");
            // The wheel and the WeaponsController refer to each other. There are four slots, named
            // slot_1 through slot_4, and each has a mesh at "graphics/mesh".
            weapons.weaponWheel.enableInput = true;
            weapons.weaponWheel.controls = weapons;
            weapons.weaponWheel.slots = new GUITemplate[4];
            for (int i = 0; i < 4; i++)
            {
                weapons.weaponWheel.slots[i] = Add<GUITemplate>(go, "WeaponWheel/slot_" + (i + 1));
                Add<MeshFilter>(go, "WeaponWheel/slot_" + (i + 1) + "/graphics/mesh");
            }
            var reticles = go.AddComponent<ReticleRenderer>();
            reticles.template = telemetry.template;
            // Every arrow kind shares one ArrowPrefab. The mission reticle points at that same
            // prefab, and lostMissile is left as a bare ReticleType.
            reticles.detectedArrowPrefab = reticles.wingmanArrowPrefab = reticles.incomingArrowPrefab = reticles.baseArrowPrefab = ArrowPrefab();
            reticles.lostMissile = new ReticleType();
            reticles.missionReticle = new ReticleType { arrowPrefab = reticles.baseArrowPrefab };
        }).GetComponent<FlightController>();

        return Play.Object("Director", go =>
        {
            var director = go.AddComponent<Director>();
            go.AddComponent<AchievementTracker>();
            // The Director drives a single player, the controls built above.
            director.playerControls = new[] { controls };
            director.whiteIn = Add<FullScreenTransition>(go, "WhiteIn");
            // The transition's image is its own "WhiteIn/Image" child.
            director.whiteIn.whiteIn = Node(go, "WhiteIn/Image").transform;
            var text = Add<TweenText>(go, "MissionText");
            text.waveDisplay = Add<TextMesh>(go, "MissionText/Text");
            director.tweenTexts = new[] { text };
            director.debriefing = Node(go, "Debriefing").transform;
        }).GetComponent<Director>();
    }

    // A damage event as the player's bullet makes it, sent to what it hit.
    static void Hit(GameObject target, int damage = 1000)
    {
        var player = Director.Instance.ActivePlayer.gameObject;
        // The player's GameObject is both owner and bullet, and the event carries team 1 with a
        // default damage of 1000. SendMessage reaches the components on the target object only,
        // not its children.
        target.SendMessage("OnDamage", new DamageEvent { damage = damage, owner = player, team = 1, bullet = player });
    }

    // ---- Tutorial ----

    static RectTransform MenuButton(RectTransform panel, string name, Action click)
    {
        var button = Rect(panel, name);
        // Each button is a RectTransform carrying a Button whose click runs the given action.
        button.gameObject.AddComponent<Button>().onClick.AddListener(click);
        return button;
    }

    static void TutorialScene()
    {
        Island();
        var landing = Play.Object("Landing", go =>
        {
            // The landing strip and the dock are team-1 triggers. The tutorial director and its
            // "end" step both read them.
            go.AddComponent<BoxCollider>().isTrigger = true;
            var strip = go.AddComponent<AirbaseLanding>();
            strip.airbaseParent = go.transform;
            strip.spawnPoint = Node(go, "Spawn").transform;
            strip.team = 1;
        });
        var dock = Play.Object("Dock", go =>
        {
            go.AddComponent<BoxCollider>().isTrigger = true;
            var area = go.AddComponent<DockingArea>();
            area.airbaseParent = go.transform;
            area.team = 1;
        });
        Play.Object("TutorialDirector", go =>
        {
            var tutorial = go.AddComponent<TutorialDirector>();
            // The flag is read while the scene is built, so a run must set it before the level
            // loads.
            tutorial.skipAssistedFlight = skipAssistedFlight;
            tutorial.spawnPoint = Node(go, "Spawn").transform;
            // The player spawns at y = 100.
            tutorial.spawnPoint.position = new Vector3(0, 100, 0);
            tutorial.loadout = TrainerLoadout();
            tutorial.sixAxisCanvas = Rect(go.transform, "SixAxisCanvas");
            tutorial.sixAxisSelection = Rect(tutorial.sixAxisCanvas, "Selection");
            tutorial.sixAxisMenu = tutorial.sixAxisSelection.gameObject.AddComponent<MenuController>();
            tutorial.assistedFlightCanvas = Rect(go.transform, "AssistedFlightCanvas");
            var panel = Rect(tutorial.assistedFlightCanvas, "Panel");
            var menu = panel.gameObject.AddComponent<MenuController>();
            // Assisted is listed first and Manual second. The tutorial run's single UISubmit ends
            // with flightAssist true in the saved options.
            menu.buttons = new List<RectTransform>
            {
                MenuButton(panel, "Assisted", () => tutorial.SetAssistedFlight(true)),
                MenuButton(panel, "Manual", () => tutorial.SetAssistedFlight(false))
            };
            // The menu canvas starts hidden. The tutorial run expects it to be showing once the
            // director starts without the skip flag.
            tutorial.assistedFlightCanvas.gameObject.SetActive(false);
            tutorial.landingTrigger = landing.GetComponent<Collider>();
            tutorial.dockingArea = dock.GetComponent<DockingArea>();
        });

        // The drone prefab is a team-2 aircraft. The target and shoot steps use it as their drone
        // prefab.
        var drone = Aircraft("TargetDrone", 2, "DRN");
        var baseRoot = new GameObject("EnemyBase");
        // The enemy base starts inactive, so its command center is not found by ordinary searches
        // until something turns it on.
        baseRoot.SetActive(false);
        Add<Destroyable>(baseRoot, "CommandCenter").gameObject.AddComponent<CommandCenter>();
        Play.Object("MissionDirector", go =>
        {
            go.AddComponent<MissionDirector>();
            // There are twelve steps in child order: move, throttle, look, target, focus, shoot,
            // weapon, special, dodge, drones, command, end. Their indices 0 to 11 are the values
            // UntilStep waits for.
            Add<TutorialMission_move>(go, "move").sixAxisCamera = Node(go, "move/SixAxisCamera").transform;
            Add<TutorialMission_throttle>(go, "throttle").sixAxisCamera = Node(go, "throttle/SixAxisCamera").transform;
            Add<TutorialMission_look>(go, "look");
            Add<TutorialMission_target>(go, "target").targetDronePrefab = drone;
            Add<TutorialMission_focus>(go, "focus");
            Add<TutorialMission_shoot>(go, "shoot").targetDronePrefab = drone;
            Add<TutorialMission_weapon>(go, "weapon");
            Add<TutorialMission_special>(go, "special");
            Add<TutorialMission_dodge>(go, "dodge");
            Add<TutorialMission_drones>(go, "drones");
            // Passing true includes inactive objects. Without it the lookup would miss the command
            // center inside the hidden base and return null.
            Add<TutorialMission_command>(go, "command").cc = baseRoot.GetComponentInChildren<CommandCenter>(true);
            var end = Add<TutorialMission_end>(go, "end");
            end.landingTrigger = landing.GetComponent<Collider>();
            end.dockingArea = dock.GetComponent<DockingArea>();
        });
    }

    /// <summary>
    /// The step counter lives in the player's permanent data, which is the same object
    /// ResetTutorial acts on.
    /// </summary>
    static int TutorialStep() { return GameSettings.Instance.PlayerPermanentData.tutorialCurrentTaskIndex; }

    // Runs frames, with what the test holds, until the tutorial is on the given step.
    static void UntilStep(int step)
    {
        // Input set before this call stays in force while the game works toward the step, and it
        // is released only after the step is reached. On failure the message names the step the
        // tutorial is stuck on.
        Assert.True(Play.Until(() => TutorialStep() == step), "stuck on step " + TutorialStep());
        Host.ReleaseInput();
    }

    // The scenes the game asked for, in order, as the host loaded them.
    static readonly List<string> loads = new List<string>();

    static void LoadScenes(Action<string> create)
    {
        Host.SceneLoaded += (scene, mode) =>
        {
            // Every scene load is recorded, including the "boot" and "credits" loads. The crash
            // test counts the entries and the boss test looks for "boot".
            loads.Add(scene);
            create(scene);
        };
    }

    // From the title's choice of the tutorial: the assisted-flight menu, the launch, each step
    // ended by its own input or world condition in the scene's order, and the landing that marks
    // the tutorial complete, saves and goes on to the first island.
    [Fact]
    public void TutorialRunsItsStepsToTheLanding()
    {
        Isolated.Run(Tutorial, Isolated.NewFolder());
    }

    static void Tutorial(string folder)
    {
        // The assets, the scene hook and the reset all happen before LoadLevel, so the scene is
        // filled as soon as it loads and the tutorial starts at step 0.
        Play.Booted(folder);
        IslandAssets();
        LoadScenes(scene => { if (scene == "island_tutorial") TutorialScene(); });
        GameSettings.gameMode = GameMode.Tutorial;
        GameSettings.Instance.PlayerPermanentData.ResetTutorial();
        GameLevel.LoadLevel("island_tutorial");
        Assert.True(Play.Until(() => TutorialDirector.Instance != null));
        var tutorial = TutorialDirector.Instance;
        Assert.False(tutorial.sixAxisCanvas.gameObject.activeSelf);
        Assert.True(tutorial.assistedFlightCanvas.gameObject.activeSelf);
        // One second on, there is still no player, because the launch waits for the menu choice.
        Host.Seconds(1);
        Assert.Null(Director.Instance.ActivePlayer);

        Host.PressAction(0, "UISubmit");
        Assert.True(Play.Until(() => Director.Instance.ActivePlayer != null));
        // Assert.True with == null is used here, because a destroyed Unity object compares equal
        // to null without being a null reference.
        Assert.True(tutorial.assistedFlightCanvas == null);
        Assert.True(Play.Saved(folder, "GameOptions.sav", "\"flightAssist\":true"));
        Fighter player = Director.Instance.ActivePlayer;
        // The landing trigger stays closed through the steps and is checked open again once the
        // command step is done.
        Assert.False(tutorial.landingTrigger.enabled);

        Host.Action(0, "Pitch", 1f);
        Host.Action(0, "Roll", 1f);
        UntilStep(1);
        Host.Action(0, "Throttle", -1f);
        UntilStep(2);
        Host.Action(0, "LookHorizontal", 0.5f);
        UntilStep(3);
        // After the look step, the target step has spawned exactly two drones besides the player.
        Host.Frame();
        var targetDrones = Array.FindAll(UnityEngine.Object.FindObjectsOfType<Fighter>(), f => f != player);
        Assert.Equal(2, targetDrones.Length);
        Host.PressAction(0, "Target");
        UntilStep(4);
        // One press of TrackTarget is not enough: the step is still 4 after a frame, and the
        // second press ends it.
        Host.PressAction(0, "TrackTarget");
        Host.Frame();
        Assert.Equal(4, TutorialStep());
        Host.PressAction(0, "TrackTarget");
        UntilStep(5);
        Host.Frame();
        // The shoot step's drone is the one Fighter that is neither the player nor one of the two
        // earlier drones.
        var drone = Array.Find(UnityEngine.Object.FindObjectsOfType<Fighter>(), f => f != player && Array.IndexOf(targetDrones, f) < 0);
        Hit(drone.gameObject);
        UntilStep(6);
        // Weapon2 selects slot 1, the rocket, so the current weapon's short name becomes "RKT".
        Host.PressAction(0, "Weapon2");
        UntilStep(7);
        Assert.Equal("RKT", player.currentWeaponInfo.shortName);
        Host.PressAction(0, "Special");
        UntilStep(8);
        // Roll is held for a frame before Dodge is pressed, so the dodge happens with a direction
        // already set.
        Host.Action(0, "Roll", 1f);
        Host.Frame();
        Host.PressAction(0, "Dodge");
        UntilStep(9);
        // The drones step ends only once the two drones from the target step are destroyed.
        foreach (var target in targetDrones)
            Hit(target.gameObject);
        UntilStep(10);
        Host.Frame();
        var commandCenter = UnityEngine.Object.FindObjectOfType<CommandCenter>();
        // The command center is now found by FindObjectOfType, so the hidden base has been shown.
        // Its team-2 Destroyable takes the player's hit.
        Assert.Equal(2, commandCenter.GetComponent<Destroyable>().team);
        Hit(commandCenter.gameObject);
        UntilStep(11);
        Assert.True(MissionDirector.Instance.missionComplete);

        // The landing strip's trigger is open again, so the engine reports the fighter entering it.
        Assert.True(tutorial.landingTrigger.enabled);
        // This sends the trigger event the engine would raise when the fighter enters the strip.
        tutorial.landingTrigger.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
        Assert.True(Play.Until(() => Host.ActiveScene == "island_1_blue"));
        Assert.True(GameSettings.Instance.PlayerPermanentData.tutorialComplete);
        Assert.True(Play.Saved(folder, "PlayerPermanentProgress.sav", "\"tutorialComplete\":true"));
        // Finishing the tutorial moves on to "island_1_blue", saves tutorialComplete and the
        // achievement, and sets the game mode back to Default.
        Assert.Equal(GameMode.Default, GameSettings.gameMode);
        Assert.True(Play.Saved(folder, "PlayerAchievements.sav", "\"tutorial\":true"));
        Play.NoExceptions();
    }

    /// <summary>
    /// Set only by the crash run, and read by TutorialScene each time the tutorial scene is built,
    /// reloads included.
    /// </summary>
    static bool skipAssistedFlight;

    // The scene's director set to skip the assisted-flight menu: flight assist is turned off and
    // the player launched once. A crash reloads the island, which launches at once and goes on
    // from the step the player was on.
    [Fact]
    public void TutorialWithoutTheMenuLaunchesOnceAndResumesAfterACrash()
    {
        Isolated.Run(TutorialCrash, Isolated.NewFolder());
    }

    static void TutorialCrash(string folder)
    {
        Play.Booted(folder);
        IslandAssets();
        skipAssistedFlight = true;
        LoadScenes(scene => { if (scene == "island_tutorial") TutorialScene(); });
        GameSettings.gameMode = GameMode.Tutorial;
        GameSettings.Instance.PlayerPermanentData.ResetTutorial();
        // Flight assist is forced on first, so the check below shows that the skip turned it off.
        GameSettings.options.flightAssist = true;
        GameLevel.LoadLevel("island_tutorial");
        Assert.True(Play.Until(() => Director.Instance != null && Director.Instance.ActivePlayer != null));
        Host.Seconds(1);
        // There is exactly one Fighter, the player: the menu-free start launched once, and no
        // drones exist before the target step.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Fighter>());
        Assert.False(GameSettings.options.flightAssist);
        Assert.True(Play.Saved(folder, "GameOptions.sav", "\"flightAssist\":false"));
        Host.Action(0, "Pitch", 1f);
        Host.Action(0, "Roll", 1f);
        UntilStep(1);
        Host.Action(0, "Throttle", -1f);
        UntilStep(2);

        var player = Director.Instance.ActivePlayer;
        // The crash is a collision carrying the carrier's collider, sent straight to the player.
        player.SendMessage("OnCollisionEnter", new Collision { collider = GameObject.Find("Carrier").GetComponent<Collider>() });
        // loads[0] is the first tutorial load and loads[1] is the reload after the crash.
        Assert.True(Play.Until(() => loads.Count == 2 && Director.Instance.ActivePlayer != null));
        Assert.Equal("island_tutorial", loads[1]);
        // The tutorial resumes at index 2, the look step, with move switched off and still only
        // one launched Fighter.
        Assert.True(Play.Until(() => UnityEngine.Object.FindObjectOfType<TutorialMission_look>().enabled));
        Assert.Equal(2, TutorialStep());
        Assert.False(UnityEngine.Object.FindObjectOfType<TutorialMission_move>().enabled);
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Fighter>());
        Play.NoExceptions();
    }

    // A tutorial dialog slides in; submit slides it out, then the box is hidden and the dialog's
    // component removed.
    [Fact]
    public void TutorialDialogClosesOnSubmit()
    {
        Isolated.Run(TutorialDialogBox, Isolated.NewFolder());
    }

    static void TutorialDialogBox(string folder)
    {
        Play.Booted(folder);
        GameObject box = null;
        var dialog = Play.Object("Dialog", go =>
        {
            box = Node(go, "Box");
            go.AddComponent<TutorialDialog>().dialogBox = box.transform;
        });
        // Each 1.5 s wait covers a slide. The box is showing after the slide in and hidden after
        // the slide out.
        Host.Seconds(1.5f);
        Assert.True(box.activeSelf);
        Host.PressAction(0, "UISubmit");
        Host.Seconds(1.5f);
        Assert.False(box.activeSelf);
        Assert.Null(dialog.GetComponent<TutorialDialog>());
        Play.NoExceptions();
    }

    // ---- End boss and credits ----

    static Destroyable Part(GameObject root, string path, string shortName)
    {
        // Boss parts are team-2 Destroyables with a short name. The credits' kill list counts
        // kills by that name, so the two "ARM" parts add up to "2 x ARM".
        var part = Add<Destroyable>(root, path);
        part.team = 2;
        part.gameObject.AddComponent<Description>().shortName = shortName;
        return part;
    }

    static void BossScene()
    {
        Island();
        Play.Object("EndBoss", go =>
        {
            var boss = go.AddComponent<MechaBossStages>();
            var ending = go.AddComponent<EndBossGameRules>();
            boss.gameRules = ending;
            boss.mechaAudio = go.AddComponent<AudioSource>();
            boss.jumpjetAnim = go.AddComponent<Animation>();
            boss.mechaShroud = Part(go, "Shroud", "SHROUD");
            var mecha = Node(go, "Mecha");
            // The mecha stands 1000 units away along z.
            mecha.transform.position = new Vector3(0, 0, 1000);
            // The stages and the ending rules share the one mecha root.
            boss.mechaRoot = ending.mechaRoot = mecha.transform;
            // The hull is a team-2 Destroyable with a big explosion, and it starts disabled.
            var hull = mecha.AddComponent<Destroyable>();
            hull.team = 2;
            hull.boom = Host.Prefab("BigBoom");
            hull.enabled = false;
            boss.mecha = mecha.AddComponent<MechaMover>();
            boss.mecha.jumpJets = new[] { Node(mecha, "JumpJet") };
            boss.mechaAI = Add<AITower>(mecha, "Head");
            boss.mechaArms = new[] { Part(mecha, "ArmLeft", "ARM"), Part(mecha, "ArmRight", "ARM") };
            boss.mechaCore = Part(mecha, "Core", "CORE");
            boss.flakTurretDestroyable = Part(mecha, "Flak", "FLAK");
            // The flak AI sits on the same object as the flak Destroyable. The run expects it to
            // be enabled once the jumpjet stage begins.
            boss.flakTurretAI = boss.flakTurretDestroyable.gameObject.AddComponent<AITower>();
            ending.cutsceneCamera = Add<FollowTransform>(go, "CutsceneCamera").transform;
            ending.cutsceneCamera.gameObject.AddComponent<Shake>();
            // The cutscene camera starts inactive. The two teleport nodes mark where the player
            // and the mecha are placed.
            ending.cutsceneCamera.gameObject.SetActive(false);
            ending.cutsceneTeleport = Node(go, "CutscenePlayer").transform;
            ending.mechaTeleport = Node(go, "CutsceneMecha").transform;
        });
    }

    static void CreditsScene()
    {
        Teams();
        Play.Object("Jukebox", go =>
        {
            go.AddComponent<AudioSource>().clip = new AudioClip { length = 180f };
            go.AddComponent<Jukebox>().gameMusic = new List<AudioClip>();
        });
        var environment = ScriptableObject.CreateInstance<EnvironmentSettings>();
        // The environment palette is 1x4 while the sky and water textures are 1x1. Both credits
        // environments use this same asset.
        environment.environmentPalette = new Texture2D(1, 4);
        environment.skyboxTexture = environment.waterTexture = new Texture2D(1, 1);
        var setup = Play.Object("Environment", go =>
        {
            var env = go.AddComponent<EnvironmentSetup>();
            env.settings = environment;
            env.sun = Add<Light>(go, "Sun");
            env.skySphere = Painted(go, "Skysphere").transform;
            env.waterRoot = Node(go, "Water").transform;
            env.skyboxBaseMaterial = env.waterBaseMaterial = env.cloudBaseMaterial = Mat();
            env.clouds = Add<CloudSpawner>(go, "Clouds");
            env.clouds.prefabs = new GameObject[0];
        }).GetComponent<EnvironmentSetup>();
        var camera = Play.Object("CreditsCamera", go =>
        {
            go.AddComponent<FlightCamera>().guiRoots = new Transform[0];
            Add<Camera>(go, "Camera");
            Add<Camera>(go, "Camera/Far");
        }).GetComponent<FlightCamera>();
        // The credits canvas and the stats panel both start inactive.
        var canvas = new GameObject("CreditsCanvas", typeof(RectTransform));
        canvas.SetActive(false);
        var text = Rect(canvas.transform, "Text").gameObject.AddComponent<Text>();
        text.rectTransform.sizeDelta = new Vector2(800, 1000);
        var scroller = canvas.AddComponent<CreditsScroller>();
        scroller.creditsText = text;
        scroller.creditsTextAsset = new TextAsset("Thanks for playing");
        var stats = new GameObject("EndgameStats", typeof(RectTransform));
        stats.SetActive(false);
        var scores = Rect(stats.transform, "Scores");
        // Only the first three score nodes get Text. Thanks and Instructions stay plain nodes.
        foreach (string part in new[] { "OperationSuccess", "left/Kills_P1", "right/Kills_P2", "Thanks", "Instructions" })
            Node(scores.gameObject, part);
        foreach (string label in new[] { "OperationSuccess", "left/Kills_P1", "right/Kills_P2" })
            scores.Find(label).gameObject.AddComponent<Text>();
        var endgame = stats.AddComponent<EndgameStats>();
        endgame.template = scores.gameObject.AddComponent<GUITemplate>();
        endgame.scoreDisplayRoot = scores;
        Play.Object("Credits", go =>
        {
            var credits = go.AddComponent<CreditsSequence>();
            credits.creditsText = text;
            credits.creditsScroller = scroller;
            credits.environmentSetup = setup;
            credits.skyMaterial = Mat();
            credits.waterMaterial = Mat();
            credits.environments = new[] { environment, environment };
            credits.cameraHolder = camera;
            // The credits show two fighter graphics and end on the stats panel built above.
            credits.fighterGraphics = new[] { Node(go, "Fighter1").transform, Node(go, "Fighter2").transform };
            credits.endgameStats = stats.transform;
        });
    }

    // The campaign's last island: the boss's stages to the win, the game recorded as beaten, the
    // credits with the run's stats, and Submit back to the start with the run's progress reset.
    [Fact]
    public void EndBossLeadsToTheCreditsAndBackToTheStart()
    {
        Isolated.Run(Boss, Isolated.NewFolder());
    }

    static void Boss(string folder)
    {
        Play.Booted(folder);
        // The trainer is registered as a loadable resource, as the only starting aircraft and as
        // the default loadout.
        var loadout = TrainerLoadout();
        IslandAssets(loadout.aeroPrefab);
        GameSettings.Instance.startingAeros = new List<GameObject> { loadout.aeroPrefab };
        GameSettings.Instance.defaultLoadout = loadout;
        LoadScenes(scene =>
        {
            if (scene == "island_4_endboss")
                BossScene();
            else if (scene == "credits")
                CreditsScene();
        });
        GameLevel.LoadLevel("island_4_endboss");
        Assert.True(Play.Until(() => Director.Instance != null && Director.Instance.ActivePlayer != null));
        // Seven seconds into the fight the mecha is still hidden; it appears when the shroud
        // falls.
        Host.Seconds(7);
        var boss = UnityEngine.Object.FindObjectOfType<MechaBossStages>();
        Assert.False(boss.mechaRoot.gameObject.activeSelf);

        Hit(boss.mechaShroud.gameObject);
        Host.Frame();
        Assert.Equal(MechaBossStage.Arms, boss.currentStage);
        Assert.True(boss.mechaRoot.gameObject.activeSelf);
        // One arm is not enough: the stage is still Arms a second after the first arm is hit.
        Host.Seconds(4);
        Hit(boss.mechaArms[0].gameObject);
        Host.Seconds(1);
        Assert.Equal(MechaBossStage.Arms, boss.currentStage);
        Hit(boss.mechaArms[1].gameObject);
        // The ground height is read right after the second arm is hit. The core is then expected
        // at exactly groundY + launchHeight, to 3 decimal places.
        float groundY = boss.mechaRoot.position.y;
        Assert.True(Play.Until(() => boss.mechaCore.gameObject.activeSelf));
        Assert.Equal(MechaBossStage.Jumpjet, boss.currentStage);
        Assert.Equal(groundY + boss.mecha.launchHeight, boss.mechaRoot.position.y, 3);
        Assert.True(boss.flakTurretAI.enabled);
        // Destroying the core ends the fight, moves to the credits and saves gameBeaten and its
        // achievement.
        Hit(boss.mechaCore.gameObject);
        Host.Frame();
        Assert.Equal(MechaBossStage.Win, boss.currentStage);
        Assert.True(Play.Until(() => Host.ActiveScene == "credits"));
        Assert.True(Play.Saved(folder, "PlayerPermanentProgress.sav", "\"gameBeaten\":true"));
        Assert.True(Play.Saved(folder, "PlayerAchievements.sav", "\"game_beaten\":true"));

        // The credits scroll by, then the stats of the run come up.
        var stats = UnityEngine.Object.FindObjectOfType<CreditsSequence>().endgameStats;
        Host.Seconds(1);
        // A second into the credits the stats panel is still hidden while the text scrolls. It
        // appears later, and after 3 more seconds the scores are filled in.
        Assert.False(stats.gameObject.activeSelf);
        Assert.True(Play.Until(() => stats.gameObject.activeSelf));
        Host.Seconds(3);
        var scores = stats.GetComponent<EndgameStats>().scoreDisplayRoot;
        // The success line is the slot-1 operation name plus " successful", in capitals; "Alpha"
        // would read "ALPHA SUCCESSFUL".
        Assert.Equal((GameSettings.GetProgress(1).operationName + " successful").ToUpper(), scores.Find("OperationSuccess").GetComponent<Text>().text);
        string kills = scores.Find("left/Kills_P1").GetComponent<Text>().text;
        Assert.Contains("1 x CORE", kills);
        Assert.Contains("2 x ARM", kills);

        // Submit clears slot 1's kill list within a frame. The operation name is read after that
        // reset, and the game then goes to "boot" with that name saved in PlayerProgress_1.sav.
        Host.PressAction(0, "UISubmit");
        Host.Frame();
        Assert.Empty(GameSettings.GetProgress(1).killList);
        string operation = GameSettings.GetProgress(1).operationName;
        Assert.True(Play.Until(() => loads.Contains("boot")));
        Assert.True(Play.Saved(folder, "PlayerProgress_1.sav", operation));
        Play.NoExceptions();
    }
}
