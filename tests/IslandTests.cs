/*
 * Builds the island mission scene in code and drives it with simulated input to check flight,
 * upgrades, combat, damage rules, AI, landing, respawn, pause and the end of the island. Island
 * supplies the builders. Settings boots the game settings with one aircraft, a gun, a rocket tech
 * and the enemy set, and registers them in the resource bundle. Load sets the player count, fixes
 * the random seed and loads "island_1_blue", building the scene through Scene once it loads. Pilot
 * and Tower read GameSettings.Instance, so Settings must run before them and before Load. Tests
 * then wait for the launch with Launched and fight with Fire, Hit and HitBy, which press Fire or
 * send the trigger message directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The island mission: the scene's objects as the island scene holds them (Director, players'
/// controls, cameras and HUD, carrier, team settings, music), the aircraft and weapon prefabs, and
/// the physics messages the engine would send.
/// </summary>
public static class Island
{
    /// <summary>
    /// Found once and shared by every material Mat makes.
    /// </summary>
    static readonly Shader shader = Shader.Find("Standard");

    // The child at a '/' path under root, made on the way when missing.
    public static GameObject Node(GameObject root, string path)
    {
        // An existing child of that name is reused, so calling Node twice with one path, as
        // Controls and Scene do, returns the same object.
        Transform t = root.transform;
        foreach (string name in path.Split('/'))
            t = t.Find(name) ?? Host.Child(t.gameObject, name).transform;
        return t.gameObject;
    }

    /// <summary>
    /// Makes the path, then adds a component of type T to its last node. Each call adds another
    /// component, even on a node that already has one.
    /// </summary>
    public static T Add<T>(GameObject root, string path) where T : Component { return Node(root, path).AddComponent<T>(); }

    /// <summary>
    /// Each call makes a new material on the Standard shader with the given name.
    /// </summary>
    static Material Mat(string name) { return new Material(shader) { name = name }; }

    /// <summary>
    /// Adds a MeshRenderer at the path with a fresh material, named "palette" unless another name
    /// is given.
    /// </summary>
    static MeshRenderer Rend(GameObject root, string path, string material = "palette")
    {
        var r = Add<MeshRenderer>(root, path);
        r.sharedMaterial = Mat(material);
        return r;
    }

    /// <summary>
    /// A bullet prefab tagged "Bullet", with gravity off, a trigger sphere collider, the given
    /// damage and speed (50000 by default) and a range of 2000. The gun's bullet does 60, so two
    /// hits bring a 100-point aircraft down: 100 → 40 → dead.
    /// </summary>
    public static GameObject Bullet(string name, int damage, float speed = 50000f)
    {
        var p = Host.Prefab(name);
        p.tag = "Bullet";
        p.AddComponent<Rigidbody>().useGravity = false;
        p.AddComponent<SphereCollider>().isTrigger = true;
        var b = p.AddComponent<Bullet>();
        b.damage = damage;
        b.speed = speed;
        b.range = 2000f;
        Add<MeshFilter>(p, "graphics");
        return p;
    }

    /// <summary>
    /// A weapon prefab firing the given bullet, with a rate of 0.1, a clip of 10 and accuracy 2.
    /// Its short name is what the HUD and the weapon wheel show, and gun marks it as a gun.
    /// </summary>
    public static GameObject Weapon(string name, string shortName, GameObject bullet, bool gun = false)
    {
        var p = Host.Prefab(name);
        var w = p.AddComponent<Weapon>();
        w.bulletPrefab = bullet;
        w.rate = 0.1f;
        w.maxClipSize = 10;
        w.isGun = gun;
        w.accuracy = 2f;
        p.AddComponent<Description>().shortName = shortName;
        Add<MeshFilter>(p, "graphics");
        return p;
    }

    /// <summary>
    /// The group order sets the weapon group indexes, from primary at 0 to special at 4.
    /// </summary>
    static readonly string[] groups = { "primary", "secondary", "weapongroup_3", "weapongroup_4", "special" };

    // An aircraft as the Aeroplane resources hold it: flight model, hit points, lock-on, the five
    // weapon group roots with one mount each, and its graphics.
    public static GameObject Aero(string name, string shortName, int hitPoints = 100)
    {
        var p = Host.Prefab(name);
        var body = p.AddComponent<Rigidbody>();
        body.mass = 3f;
        body.drag = 2f;
        p.AddComponent<BoxCollider>();
        Rend(p, "graphics");
        var spawner = p.AddComponent<WeaponSpawner>();
        // Node makes each group root with a "mount" child, and the group's root is that child's
        // parent. A spawned weapon then sits at "primary/mount", where LaunchAndFlight finds the
        // gun.
        spawner.weaponGroups = groups.Select(g => new WeaponGroupData { root = Node(p, g + "/mount").transform.parent }).ToArray();
        var airfoil = p.AddComponent<Airfoil>();
        airfoil.maxThrust = 15000f;
        airfoil.wingArea = 150f;
        airfoil.ceiling = 3000f;
        airfoil.yprSpeed = new Vector3(60f, 30f, 90f);
        var destroyable = p.AddComponent<Destroyable>();
        destroyable.hitPoints = hitPoints;
        // With destroyOnKill off, Combat expects the killed aircraft's object to stay, its
        // Destroyable disabled with an AirfoilCorpse added while its Fighter is gone.
        destroyable.destroyOnKill = false;
        p.AddComponent<Fighter>().deathFX = new DeathFXSettings { boomPrefab = Host.Prefab("Boom") };
        p.AddComponent<LockOn>();
        p.AddComponent<Description>().shortName = shortName;
        return p;
    }

    /// <summary>
    /// Boots the settings for the folder with mouse controls off. The one aircraft serves as both
    /// the player's starting aircraft and the "Bandit" enemy, so every kill of it pays its
    /// KillReward: 100 cash, 50 tech points and 500 threat.
    /// </summary>
    public static GameSettings Settings(string folder)
    {
        var settings = Play.Booted(folder);
        settings.mouseControls = false;
        var gun = Weapon("weapon_gun", "Gun", Bullet("bullet_gun", 60), true);
        var aero = Aero("aero_hawk", "Hawk");
        settings.startingAeros = new List<GameObject> { aero };
        var reward = aero.AddComponent<KillReward>();
        reward.cash = 100;
        reward.techPoints = 50;
        reward.threat = 500;
        var bandit = ScriptableObject.CreateInstance<EnemyDescription>();
        bandit.prefab = aero;
        bandit.shortName = "Bandit";
        bandit.difficulty = 1;
        // The bandit is the only entry of the endless enemy set, and the difficulty settings built
        // by Scene take this set.
        bandit.maxPatrolSize = 2;
        settings.endlessEnemySet = ScriptableObject.CreateInstance<EnemySet>();
        settings.endlessEnemySet.enemyList = new List<EnemyDescription> { bandit };
        settings.defaultLoadout = new Loadout();
        // Slot 0 of the default loadout holds the gun. Tests put other weapons into slot 1, the
        // second group, and slot 4, the special.
        settings.defaultLoadout.slotPrefabs[0] = gun;
        var rocket = Weapon("weapon_rocket", "Rocket", Bullet("bullet_rocket", 80));
        // The rocket is a secondary-weapon item reachable through a tech with no prerequisites;
        // the Death test expects "tech_rocket" in the save after research.
        rocket.AddComponent<AircraftItem>().slot = AircraftSlot.SecondaryWeapon;
        var tech = ScriptableObject.CreateInstance<Tech>();
        tech.name = "tech_rocket";
        tech.prefab = rocket;
        tech.prereqs = new List<Tech>();
        var guiAudio = Host.Prefab("GUIAudio");
        guiAudio.AddComponent<AudioSource>();
        // The sounds array is sized to the number of GUIAudioKey values, so every key indexes
        // within it.
        guiAudio.AddComponent<GUIAudio>().sounds = new AudioClip[Enum.GetValues(typeof(GUIAudioKey)).Length];
        settings.guiAudioPrefab = guiAudio;
        // Each prefab and the tech is registered under a folder-style key with its name.
        settings.resourceBundle.Init(new Dictionary<string, Object>
        {
            { "Aeroplane/aero_hawk", aero },
            { "Weapons/weapon_gun", gun },
            { "Weapons/weapon_rocket", rocket },
            { "Techs/tech_rocket", tech },
            { "ModPrefabs/SteamCatapultEffect", Host.Prefab("SteamCatapultEffect") },
        });
        return settings;
    }

    // The reticle canvas the flight camera raises when the HUD shows.
    static Canvas ReticleCanvas()
    {
        // The lock-on reticle's WorldToScreen maps onto this canvas' RectTransform. A "graphics"
        // child is made under it and a "reticle_bombsight" child beside it.
        var p = Host.Prefab("ReticleCanvas", true);
        Node(p, "reticle_bombsight");
        var lockOn = Add<WorldToScreen>(p, "reticle_lockon");
        lockOn.activeCanvas = (RectTransform)p.transform;
        Node(lockOn.gameObject, "graphics");
        return p.AddComponent<Canvas>();
    }

    /// <summary>
    /// A world-anchored reticle with name and target labels. LaunchAndFlight expects one label_name
    /// to read "Bandit" once the enemy is detected.
    /// </summary>
    static GameObject Reticle(string name)
    {
        var p = Host.Prefab(name);
        p.AddComponent<WorldToScreen>();
        p.AddComponent<GUITemplate>();
        Node(p, "image");
        Node(p, "reticle_invalid");
        Add<TextMesh>(p, "label_name");
        Add<TextMesh>(p, "label_target");
        return p;
    }

    /// <summary>
    /// Text labels made as TextMesh children of the telemetry template.
    /// </summary>
    static readonly string[] hudLabels = { "airspeed", "altitude", "scrap", "tech", "weapon_shortName", "weapon_clipSize", "weapon_ammo", "weapon_range", "weapon_upgrade", "special_clipSize", "special_name", "aero_name", "scrap_up", "tech_up" };
    /// <summary>
    /// Plain nodes under the template; a path with '/' also makes its parents.
    /// </summary>
    static readonly string[] hudNodes = { "indicator_speed", "indicator_attitude", "indicator_horizon", "indicator_throttle", "indicator_ceiling", "indicator_stall", "indicator_incoming", "indicator_lockonwarning", "indicator_divewarning", "indicator_targetDirection/arrow", "bar_hitpoints", "bar_fuel", "reticle_flightassist", "flightassist_active", "interaction_prompt/text/icon", "TrackCamera" };

    // One player's flight camera, and the controls object that flies the fighter with its HUD.
    public static FlightController Controls(int n)
    {
        // The WorldCamera child holds the camera, the shake, the audio listener and a FarCamera
        // below it. world() later finds it by that name, and CoopRespawn reads its viewport rect.
        var camera = Play.Object("FlightCamera" + n, go =>
        {
            var fc = go.AddComponent<FlightCamera>();
            var world = Node(go, "WorldCamera");
            world.AddComponent<Camera>();
            world.AddComponent<Shake>();
            world.AddComponent<AudioListener>();
            Add<Camera>(world, "FarCamera");
            fc.reticleCanvasPrefab = ReticleCanvas();
            fc.damageEffectAscii = world.AddComponent<AsciiImageEffect.Ascii>();
        }).GetComponent<FlightCamera>();

        return Play.Object("PlayerControls" + n, go =>
        {
            go.AddComponent<AudioSource>();
            var fc = go.AddComponent<FlightController>();
            fc.playerNumber = n;
            fc.flightCamera = camera;
            // Target and next reticles each share one prefab for air and ground.
            fc.targetReticlePrefab = fc.targetGroundReticlePrefab = Reticle("reticle_target");
            fc.nextReticlePrefab = fc.nextGroundReticlePrefab = Reticle("reticle_next");
            var cone = Rend(go, "reticle_targettingcone", "cone");
            Rend(cone.gameObject, "outer", "cone");

            // Add makes both HUD and Telemetry in one call. HUD, the template's parent, is taken
            // up again below to hold the weapon info and the wheel.
            var template = Add<GUITemplate>(go, "HUD/Telemetry");
            foreach (var label in hudLabels)
                Add<TextMesh>(template.gameObject, label);
            foreach (var node in hudNodes)
                Node(template.gameObject, node);
            // Node reuses "indicator_targetDirection" and "interaction_prompt" made by the list
            // above, so these components land on those same nodes. EndOfIsland expects the prompt
            // to become active at the dock.
            Node(template.gameObject, "indicator_targetDirection").AddComponent<GUITemplate>();
            Node(template.gameObject, "interaction_prompt").AddComponent<GUITemplate>();
            Node(template.gameObject, "interaction_prompt").AddComponent<Shake>();
            Add<TextMesh>(template.gameObject, "interaction_prompt/text");
            Rend(template.gameObject, "compass", "compass");
            var hud = template.transform.parent.gameObject;
            Node(hud, "RightAnchor/WeaponInfo/bar_reload");
            Node(hud, "RightAnchor/special_icon/bar_special");
            foreach (var icon in new[] { "RightAnchor/WeaponInfo/weapon_graphics/mesh", "RightAnchor/special_icon/graphics" })
            {
                // Each icon gets a MeshFilter and then a MeshRenderer with the palette material,
                // on the same node.
                Add<MeshFilter>(hud, icon);
                Rend(hud, icon);
            }

            var telemetry = go.AddComponent<Telemetry>();
            telemetry.template = template;
            // The telemetry's camera is the WorldCamera child of this player's flight camera.
            telemetry.cam = world(camera);
            telemetry.hudMaterial = Mat("hud");
            telemetry.hudMaterialDark = Mat("hud_dark");
            telemetry.hudMaterialDim = Mat("hud_dim");
            telemetry.lockOnAudio = go.AddComponent<AudioSource>();
            telemetry.newBombsight = Rend(go, "bombsight/graphics", "hud").transform.parent;

            var weapons = go.AddComponent<WeaponsController>();
            weapons.gunsight = Node(go, "HUD/gunsight").transform;
            var wheel = Add<HUDWeaponWheel>(hud, "WeaponWheel");
            wheel.controls = weapons;
            wheel.selectedGUI = Node(wheel.gameObject, "selected").transform;
            // Four wheel slots, slot_1 to slot_4, each with a short name, an upgrade label and a
            // mesh. With only the gun loaded, LaunchAndFlight expects slot_1 to read "Gun" and
            // slot_2 to be hidden.
            wheel.slots = Enumerable.Range(1, 4).Select(i => Add<GUITemplate>(wheel.gameObject, "slot_" + i)).ToArray();
            foreach (var slot in wheel.slots)
            {
                Add<TextMesh>(slot.gameObject, "shortName");
                Add<TextMesh>(slot.gameObject, "weapon_upgrade");
                Add<MeshFilter>(slot.gameObject, "graphics/mesh");
            }
            weapons.weaponWheel = wheel;

            var reticles = go.AddComponent<ReticleRenderer>();
            reticles.template = template;
            reticles.detectedReticlePrefab = Reticle("reticle_detected");
            var arrow = Host.Prefab("arrow");
            Node(arrow, "graphics");
            reticles.detectedArrowPrefab = reticles.incomingArrowPrefab = reticles.wingmanArrowPrefab = reticles.baseArrowPrefab = arrow;
            // Both reticle types start fresh; only the mission reticle gets the arrow.
            reticles.lostMissile = new ReticleType();
            reticles.missionReticle = new ReticleType { arrowPrefab = arrow };
            var player = go.AddComponent<PlayerControls>();
            // The pause screen is "HUD/Paused", the path the Pause test looks up; a minimap root
            // sits beside it.
            player.pausedScreen = Node(go, "HUD/Paused").transform;
            player.minimapRoot = Node(go, "HUD/Minimap").transform;
            player.playerNumber = n;
            go.AddComponent<InteractController>();
        }).GetComponent<FlightController>();
    }

    /// <summary>
    /// Finds the "WorldCamera" child that Controls made.
    /// </summary>
    static Camera world(FlightCamera camera) { return camera.transform.Find("WorldCamera").GetComponent<Camera>(); }

    // The island scene: its shared objects, the carrier with one spawn point per player, the
    // players' controls and the Director.
    public static Director Scene(int players = 1)
    {
        Play.Object("TeamSettings", go =>
        {
            var team = go.AddComponent<TeamSettings>();
            team.baseTeamMaterial = Mat("palette");
            team.baseDecalMaterial = Mat("decal");
            // Three palette and three decal slots are made, each left empty.
            team.teamPalettes = new Texture2D[3];
            team.teamDecals = new Texture2D[3];
            var impact = Host.Prefab("Impact");
            impact.AddComponent<ParticleSystem>();
            impact.AddComponent<MeshRenderer>();
            team.baseImpactEffectPrefab = impact;
        });
        Play.Object("Jukebox", go =>
        {
            for (int i = 0; i < 3; i++)
                go.AddComponent<AudioSource>();
            var jukebox = go.AddComponent<Jukebox>();
            // The mixer comes from GameSettings.Instance, so Settings must already have run.
            jukebox.mixer = GameSettings.Instance.mixer;
            jukebox.gameMusic = new List<AudioClip> { new AudioClip { name = "flight" } };
            jukebox.menuMusic = new AudioClip { name = "menu" };
        });
        Play.Object("DifficultySettings", go => go.AddComponent<DifficultySettings>().enemySet = GameSettings.Instance.endlessEnemySet);
        Play.Object("Carrier", go =>
        {
            // Two spawn points are always made, whatever the player count. They stand 20 apart on
            // x at height 600, relative to the carrier: (20, 600, 0) and (40, 600, 0).
            for (int i = 1; i <= 2; i++)
            {
                var spawn = Node(go, "SpawnPoint" + i);
                spawn.tag = "Respawn";
                spawn.transform.localPosition = new Vector3(i * 20f, 600f, 0f);
                spawn.AddComponent<PlayerSpawnPoint>().playerNumber = i;
            }
            // Dock and landing both belong to team 1 and spawn at SpawnPoint1, found among the
            // children just made. The landing refers to the dock, whose cost the end-of-island and
            // landing-fee tests read.
            var dock = Add<DockingArea>(go, "Dock");
            dock.airbaseParent = go.transform;
            dock.spawnPoint = go.transform.Find("SpawnPoint1");
            dock.team = 1;
            dock.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            var landing = Add<AirbaseLanding>(go, "Landing");
            landing.airbaseParent = go.transform;
            landing.spawnPoint = dock.spawnPoint;
            landing.dockingArea = dock;
            landing.team = 1;
        });
        // Controls receives player numbers 1 to players; with the default of one player the array
        // has a single entry.
        var controls = Enumerable.Range(1, players).Select(Controls).ToArray();
        return Play.Object("Director", go =>
        {
            go.AddComponent<AudioSource>();
            var d = go.AddComponent<Director>();
            d.playerControls = controls;
            d.whiteIn = Add<FullScreenTransition>(go, "WhiteIn");
            d.whiteIn.whiteIn = Node(go, "WhiteIn/overlay").transform;
            // The Director's per-player arrays are sized for two players, even when only one
            // plays.
            d.tweenTexts = new TweenText[2];
            d.scoreDisplays = new Transform[2];
            d.techLevelDisplays = new Transform[2];
            for (int i = 0; i < 2; i++)
            {
                d.tweenTexts[i] = Add<TweenText>(go, "Tween" + i);
                d.tweenTexts[i].waveDisplay = Add<TextMesh>(go, "Tween" + i + "/text");
                var board = Add<GUITemplate>(go, "Scores" + i + "/board").gameObject;
                foreach (var label in new[] { "Kills", "Progress", "Farthest", "Deaths", "KilledBy", "Time", "RespawnMessage", "RespawnTime" })
                    Add<TextMesh>(board, "right/content/" + label);
                Node(board, "left");
                Node(board, "right/content/bar_progress");
                Node(board, "label_instructions");
                // The board's parent, "Scores i", starts inactive. The Death test expects the
                // board active in the hierarchy once the scoreboard shows.
                board.transform.parent.gameObject.SetActive(false);
                d.scoreDisplays[i] = board.transform;
                var tech = Add<GUITemplate>(go, "TechLevel" + i).gameObject;
                Rend(tech, "techlevel", "hud").gameObject.AddComponent<TextMesh>();
                Add<TextMesh>(tech, "techpoints");
                Add<TextMesh>(tech, "next");
                Rend(tech, "bar_techpoints/fill", "hud");
                // The tech level display starts hidden; Death reads its "techlevel" text after the
                // debriefing.
                tech.SetActive(false);
                d.techLevelDisplays[i] = tech.transform;
            }
            var debriefing = Add<DebriefingMenu>(go, "Debriefing");
            debriefing.statsTemplate = debriefing.gameObject.AddComponent<GUITemplate>();
            foreach (var label in new[] { "Kills", "AirKills", "GroundKills", "IslandNum", "KillList" })
                Add<TextMesh>(debriefing.gameObject, label);
            // The debriefing starts hidden; EndOfIsland waits for it to become active and reads
            // its GroundKills.
            debriefing.gameObject.SetActive(false);
            d.debriefing = debriefing.transform;
            var chooser = Add<TechChooser>(go, "TechChooser");
            chooser.pivot = Node(go, "TechChooser/Frame/Pivot").transform;
            chooser.label_techlevel = Add<TextMesh>(go, "TechChooser/techlevel");
            chooser.label_stats = Add<TextMesh>(go, "TechChooser/stats");
            chooser.label_research = Add<TextMesh>(go, "TechChooser/research");
            chooser.label_loadoutStats = Add<TextMesh>(go, "TechChooser/loadout");
            // The research screen starts hidden. The Pause test turns it on by hand to check that
            // Pause is ignored while it is open.
            chooser.gameObject.SetActive(false);
            d.techChooser = chooser;
            go.AddComponent<AchievementTracker>();
            var reinforcements = go.AddComponent<ReinforcementSpawner>();
            reinforcements.levelGainText = Node(go, "Reinforcements").transform;
            // The interval multiplier falls from 1 at threat level 0 to 0.5 at level 5, with flat
            // tangents at both keys.
            reinforcements.intervalMultiplierPerThreatLevel = new AnimationCurve(new Keyframe(0f, 1f, 0f, 0f), new Keyframe(5f, 0.5f, 0f, 0f));
            go.AddComponent<Splitscreen>().enabled = false;
            go.AddComponent<SkyRoguePlayer>();
        }).GetComponent<Director>();
    }

    // An enemy aircraft placed in the scene, held in place.
    public static Fighter Enemy(GameObject prefab, Vector3 position, string name = "Bandit")
    {
        // The aircraft is made kinematic so it holds its place until a test frees it, as
        // GuidedMissile does. Team 2 is the enemy side. The prefab's name replaces the "(Clone)"
        // name, so Combat finds the kill under "aero_hawk" in the aeropedia.
        var go = Object.Instantiate(prefab, position, Quaternion.identity);
        go.GetComponent<Rigidbody>().isKinematic = true;
        go.GetComponent<Destroyable>().team = 2;
        go.name = prefab.name;
        go.GetComponent<Description>().shortName = name;
        return go.GetComponent<Fighter>();
    }

    public static void NoExceptions()
    {
        // Takes the first logged error that begins with "Exception" and fails with it as the
        // message; errors of other kinds pass.
        string first = Host.Errors.FirstOrDefault(e => e.StartsWith("Exception"));
        Assert.True(first == null, first);
    }

    // An enemy type flown by an AI brain with the given behaviour, armed with the gun.
    public static EnemyDescription Pilot(string name, int team, AIBehaviour behaviour, AIMission mission = AIMission.None)
    {
        // The AI brain prefab skips the grace period. The description flies the starting aircraft,
        // with a new Loadout built from the default loadout.
        var brain = Host.Prefab("ai_" + name);
        var ai = brain.AddComponent<AIFlyer>();
        ai.behaviour = behaviour;
        ai.mission = mission;
        ai.skipGracePeriod = true;
        var desc = ScriptableObject.CreateInstance<EnemyDescription>();
        desc.prefab = GameSettings.Instance.startingAeros[0];
        desc.aiPrefab = brain;
        desc.shortName = name;
        desc.loadout = new Loadout(GameSettings.Instance.defaultLoadout);
        return desc;
    }

    // The island's terrain, as far as the AI reads it.
    public static void Terrain()
    {
        Play.Object("Overworld", go =>
        {
            // The Overworld is added but disabled. Its bounds are 20000 wide on each axis, centred
            // on the origin, so they reach 10000 either way.
            var world = go.AddComponent<Overworld>();
            world.enabled = false;
            world.terrainBounds = new Bounds(Vector3.zero, Vector3.one * 20000f);
        });
    }

    // A ground object of the scene: hit points, a collider and a name; its reward pays cash.
    public static Destroyable Target(string name, int team, int hitPoints, Transform parent = null, Action<GameObject> build = null)
    {
        // The build action runs after the standard components, so it can change the KillReward
        // (tech points, cash) or add more. When parent is given, the object goes under it, as the
        // subsection and proxy checks need.
        return Play.Object(name, go =>
        {
            var d = go.AddComponent<Destroyable>();
            d.team = team;
            d.hitPoints = hitPoints;
            go.AddComponent<BoxCollider>();
            go.AddComponent<Description>().shortName = name;
            go.AddComponent<KillReward>().cash = 10;
            if (build != null)
                build(go);
        }, parent).GetComponent<Destroyable>();
    }

    // A turret on the ground with the gun, aimed by its AI.
    public static Weapon Tower(Vector3 position)
    {
        // gun is captured by the build action and returned once Target has built the tower. The
        // tower has 200 hit points on team 2, a Turret child aimed by AITower at a check rate of
        // 1, and a copy of the default slot 0 gun under the Turret. The gun's owner is the tower
        // object, which HitBy uses to find its rounds.
        Weapon gun = null;
        Target("Tower", 2, 200, null, go =>
        {
            go.transform.position = position;
            Add<AITower>(go, "Turret").targetCheckRate = 1f;
            gun = Object.Instantiate(GameSettings.Instance.defaultLoadout.slotPrefabs[0], Node(go, "Turret").transform).GetComponent<Weapon>();
            gun.owner = go.transform;
        });
        return gun;
    }

    // The player's fighter off the catapult, with its controls back.
    public static Fighter Launched(Director director, int player = 0)
    {
        // Waits until the player's fighter exists and is no longer launching, failing if that does
        // not happen within the bound of 600.
        Assert.True(Play.Until(() => director.players[player] != null && !director.players[player].launching, 600));
        return director.players[player];
    }

    // What the engine sends a bullet that touches the target's collider.
    public static void Hit(Bullet bullet, Component target) { bullet.SendMessage("OnTriggerEnter", target.GetComponent<Collider>()); }

    // The next round the tower fires strikes the victim.
    public static void HitBy(Weapon tower, Component victim)
    {
        // Polls for any bullet owned by the tower, sends it into the victim and runs a frame. With
        // the gun's 60 damage, two calls bring a 100-point fighter down, as Death and CoopRespawn
        // rely on.
        Bullet shot = null;
        Assert.True(Play.Until(() => (shot = Object.FindObjectsOfType<Bullet>().FirstOrDefault(b => b.owner == tower.owner.gameObject)) != null, 600));
        Hit(shot, victim);
        Host.Frame();
    }

    public static Bullet Fire(int player = 0)
    {
        // The bullets are recorded before the press so that only rounds made by it count. Single
        // fails unless exactly one new bullet's owner is tagged "Player". player indexes the input
        // from 0, so Fire(1) is the second player.
        var before = Object.FindObjectsOfType<Bullet>();
        Host.PressAction(player, "Fire");
        Host.Seconds(0.15f);
        return Object.FindObjectsOfType<Bullet>().Except(before).Single(b => b.owner.CompareTag("Player"));
    }

    /// <summary>
    /// Reads the TextMesh at a path below root.
    /// </summary>
    public static string Text(Transform root, string path) { return root.Find(path).GetComponent<TextMesh>().text; }

    // Loads the island scene the way the campaign does and builds its objects when it loads.
    public static Director Load(int players = 1)
    {
        // The player count is set before the scene loads, and the random seed is fixed at 1 so
        // each run draws the same random numbers.
        GameSettings.playerCount = players;
        UnityEngine.Random.seed = 1;
        Director director = null;
        // Builds the scene when "island_1_blue" loads and keeps its Director. Handlers the test
        // added earlier receive the same load.
        Host.SceneLoaded += (scene, mode) => { if (scene == "island_1_blue") director = Scene(players); };
        UnityEngine.SceneManagement.SceneManager.LoadScene("island_1_blue");
        // One frame passes before the Director is returned; it stays null unless the handler saw
        // "island_1_blue".
        Host.Frame();
        return director;
    }
}

public class IslandTests
{
    // The Director launches the player from the carrier with the default loadout, the
    // catapult throws the fighter off after four seconds, the stick pitches it, the camera follows
    // and the HUD reads speed, altitude, the target and the weapons.
    [Fact]
    public void LaunchAndFlight() { Isolated.Run(LaunchAndFlightBody, Isolated.NewFolder()); }

    static void LaunchAndFlightBody(string folder)
    {
        var settings = Island.Settings(folder);
        // A propeller whose spinning blade starts hidden behind its still one.
        var prop = Host.Child(settings.startingAeros[0], "prop");
        // The propeller goes onto the starting aircraft prefab before Load, so the launched
        // fighter has it.
        var propeller = prop.AddComponent<Propeller>();
        propeller.staticPropMesh = Host.Child(prop, "static").transform;
        propeller.stages = new[] { new PropellerStage { propMesh = Host.Child(prop, "blade").transform, maxSpin = 10, speed = 1 } };
        propeller.stages[0].propMesh.gameObject.SetActive(false);
        var director = Island.Load();
        Host.Frame();
        var fighter = director.players[0];
        // The launched aircraft is named "Player", and its primary mount holds the default gun.
        Assert.Equal("Player", fighter.name);
        Assert.Equal("weapon_gun", fighter.transform.Find("primary/mount").GetChild(0).name);

        // Held on the catapult, then thrown off along its nose.
        var body = fighter.GetComponent<Rigidbody>();
        // At three seconds the fighter is still kinematic and rooted in the carrier. By 4.5 s it
        // has no parent and its velocity points forward.
        Host.Seconds(3f);
        Assert.True(body.isKinematic);
        Assert.Equal(director.Carrier, fighter.transform.root);
        Host.Seconds(1.5f);
        Assert.Null(fighter.transform.parent);
        Assert.True(Vector3.Dot(body.velocity, fighter.transform.forward) > 0);
        // With the engine running the spinning blade shows instead of the still one.
        Assert.True(fighter.transform.Find("prop/blade").gameObject.activeSelf);
        Assert.False(fighter.transform.Find("prop/static").gameObject.activeSelf);

        // After two more seconds of flight, a full pitch for one second must turn the nose by more
        // than 10 degrees.
        Host.Seconds(2f);
        var before = fighter.transform.forward;
        Host.Action(0, "Pitch", 1f);
        Host.Seconds(1f);
        Host.Action(0, "Pitch", 0f);
        Assert.True(Vector3.Angle(before, fighter.transform.forward) > 10f);

        // An enemy comes into radar range: the HUD picks it as the target and marks it.
        var bandit = Island.Enemy(settings.startingAeros[0], fighter.transform.position + fighter.transform.forward * 800f);
        Host.Seconds(0.5f);
        var controls = director.playerControls[0];
        // Half a second later the camera is within 10 of the fighter.
        Assert.True(Vector3.Distance(controls.flightCamera.transform.position, fighter.transform.position) < 10f);
        // A camera's fog layer that asks for the fog already on leaves it on for the other cameras.
        RenderSettings.fog = true;
        // The fog layer goes onto the far camera, and fog must still be on after a frame.
        controls.flightCamera.transform.Find("WorldCamera/FarCamera").gameObject.AddComponent<FogLayer>();
        Host.Frame();
        Assert.True(RenderSettings.fog);
        var hud = controls.transform.Find("HUD");
        // Airspeed and altitude show as whole numbers cut toward zero by the int cast, so a speed
        // of 87.9 reads "87".
        Assert.Equal(((int)body.velocity.magnitude).ToString(), Island.Text(hud, "Telemetry/airspeed"));
        Assert.Equal(((int)fighter.transform.position.y).ToString(), Island.Text(hud, "Telemetry/altitude"));
        // With only the gun loaded, both the telemetry and the first wheel slot read "Gun", and
        // the second slot is hidden.
        Assert.Equal("Gun", Island.Text(hud, "Telemetry/weapon_shortName"));
        Assert.Equal("Gun", Island.Text(hud, "WeaponWheel/slot_1/shortName"));
        Assert.False(hud.Find("WeaponWheel/slot_2").gameObject.activeSelf);
        // The bandit is the guided target, labelled with its name and marked by a detected reticle
        // anchored to it.
        Assert.Equal(bandit.transform, fighter.guidedTarget);
        Assert.Contains(Object.FindObjectsOfType<TextMesh>(), t => t.name == "label_name" && t.text == "Bandit");
        Assert.Contains(Object.FindObjectsOfType<WorldToScreen>(), w => w.name == "reticle_detected(Clone)" && w.worldParent == bandit.transform);

        // Two enemies lock on and one lets go: the lock-on warning stays on for the other.
        var other = Island.Enemy(settings.startingAeros[0], fighter.transform.position + fighter.transform.forward * 900f);
        // The alerts go straight to the fighter and its children; bandit's alert ends while the
        // other's remains.
        fighter.BroadcastMessage("OnLockOnAlert", bandit);
        fighter.BroadcastMessage("OnLockOnAlert", other);
        fighter.BroadcastMessage("OnLockOnAlertEnded", bandit);
        Host.Frames(3);
        Assert.True(hud.Find("Telemetry/indicator_lockonwarning").gameObject.activeSelf);

        // The best target is the nearest enemy other than the one already targeted.
        var near = Island.Enemy(settings.startingAeros[0], fighter.transform.position + fighter.transform.forward * 300f);
        Host.Frame();
        // near, at 300, is closer than bandit at 800 and other at 900, so GetBestTarget(false)
        // must return it.
        Assert.Same(near.transform, fighter.GetBestTarget(false));
        Island.NoExceptions();
    }


    // The levels bought in the aerolab come on when the Director spawns the aircraft and its
    // weapons; the aircraft's key has an alias, under which its level is saved.
    [Fact]
    public void BoughtUpgradesApplyAtLaunch() { Isolated.Run(BoughtUpgradesBody, Isolated.NewFolder()); }

    static void BoughtUpgradesBody(string folder)
    {
        var settings = Island.Settings(folder);
        var aeroUpgrader = settings.startingAeros[0].AddComponent<AeroUpgrader>();
        aeroUpgrader.upgradePrefabKey = "Aeroplane_Rogue";
        aeroUpgrader.upgradeCosts = new List<int> { 200 };
        // One upgrade entry adds 50 hit points. With the level set below, the fighter is expected
        // at 100 + 50 = 150.
        aeroUpgrader.aeroUpgradeStats = new List<AeroData> { new AeroData { hitPoints = 50 } };
        var gun = settings.defaultLoadout.slotPrefabs[0];
        var gunUpgrader = gun.AddComponent<WeaponUpgrader>();
        // Likewise, the spawned gun's clip is expected at its base of 10 plus 5, that is 15.
        gunUpgrader.upgradeStats = new List<WeaponData> { new WeaponData { maxClipSize = 5 } };
        gunUpgrader.upgradeCosts = new List<int> { 100 };
        // The levels are written into player 1's progress before Load, so they are in place when
        // the fighter and its weapons spawn.
        GameSettings.GetProgress(1).upgrades["aeroplane_aerowing"] = 2;
        GameSettings.GetProgress(1).upgrades["weapon_gun"] = 2;

        var director = Island.Load();
        Host.Frames(2);
        var fighter = director.players[0];
        Assert.Equal(150, fighter.GetComponent<Destroyable>().hitPoints);
        Assert.Equal(gun.GetComponent<Weapon>().maxClipSize + 5, fighter.transform.Find("primary/mount").GetChild(0).GetComponent<Weapon>().maxClipSize);
        Island.NoExceptions();
    }

    // The gun fires the active group, two hits kill the enemy through its Destroyable, and
    // the kill pays cash, tech points and an aeropedia entry; its threat calls in reinforcements.
    [Fact]
    public void Combat() { Isolated.Run(CombatBody, Isolated.NewFolder()); }

    static void CombatBody(string folder)
    {
        var settings = Island.Settings(folder);
        var director = Island.Load();
        var fighter = Island.Launched(director);
        // The bandit is placed 300 ahead, then 0.2 s pass before firing.
        var bandit = Island.Enemy(settings.startingAeros[0], fighter.transform.position + fighter.transform.forward * 300f);
        Host.Seconds(0.2f);

        // The first press fires one player round, owned by the fighter's object.
        var bullet = Island.Fire();
        Assert.Equal(fighter.gameObject, bullet.owner);
        Island.Hit(bullet, bandit);
        var destroyable = bandit.GetComponent<Destroyable>();
        // The gun's 60 damage leaves the 100-point bandit at 40, and the second shot kills it.
        Assert.Equal(40, destroyable.currentHitPoints);
        Host.Seconds(0.2f);
        Island.Hit(Island.Fire(), bandit);
        Host.Frame();

        // bandit == null uses Unity's destroyed-object equality: the Fighter component is gone,
        // while the Destroyable stays, disabled, with an AirfoilCorpse added.
        Assert.True(bandit == null);
        Assert.False(destroyable.enabled);
        Assert.NotNull(destroyable.GetComponent<AirfoilCorpse>());
        var progress = GameSettings.GetProgress(1);
        // The kill pays the KillReward from Settings: 100 cash and 50 tech points, with "+100"
        // shown on scrap_up.
        Assert.Equal(100, progress.cash);
        Assert.Equal(1, progress.missionAirKills);
        Assert.Equal(1, progress.killList["Bandit"]);
        var permanent = settings.PlayerPermanentData;
        Assert.Equal(50, permanent.techPoints);
        Assert.Equal(1, permanent.aeropedia.entries["aero_hawk"].kills);
        Assert.Equal("+100", Island.Text(director.playerControls[0].transform, "HUD/Telemetry/scrap_up"));

        var reinforcements = director.GetComponent<ReinforcementSpawner>();
        // The kill's threat of 500 is expected to raise the threat level to 1 and bring a team-2
        // patrol spawner. A frame later a live team-2 Bandit is in the scene.
        Assert.Equal(1, reinforcements.threatLevel);
        var patrol = Object.FindObjectOfType<WingmanSpawner>();
        Assert.Equal(2, patrol.team);
        Host.Frame();
        Assert.Contains(Object.FindObjectsOfType<Destroyable>(), d => d.team == 2 && d.enabled && d.GetComponent<Description>().shortName == "Bandit");
        Island.NoExceptions();
    }

    // Guided weapons fire only when locked (with the option on), the missile homes on the locked
    // target and alerts it; the special slot's boost spends its ammo.
    [Fact]
    public void GuidedMissileAndSpecial() { Isolated.Run(GuidedMissileAndSpecialBody, Isolated.NewFolder()); }

    static void GuidedMissileAndSpecialBody(string folder)
    {
        var settings = Island.Settings(folder);
        // The missile does 100 damage at speed 5000 under continuous force, homes by infrared on
        // air targets, has a 30 degree cone and turns at most 5.
        var missile = Island.Bullet("bullet_missile", 100, 5000f);
        missile.GetComponent<Bullet>().continuousForce = true;
        var guidance = missile.AddComponent<GuidedMissile>();
        guidance.guidance = GuidanceMethod.Infrared;
        guidance.aspect = GuidanceAspect.Air;
        guidance.targettingCone = 30f;
        guidance.maxTurnSpeed = 5f;
        // The missile fills slot 1, the second group, which the Weapon2 action selects below.
        settings.defaultLoadout.slotPrefabs[1] = Island.Weapon("weapon_missile", "Missile", missile);
        var boost = Host.Prefab("special_boost");
        boost.AddComponent<AudioSource>();
        var dodge = boost.AddComponent<AeroDodge>();
        dodge.forwardBoost = true;
        // The boost has two charges and pushes forward with a force of 100000.
        dodge.maxAmmo = 2;
        dodge.dodgeForce = 100000f;
        boost.AddComponent<Description>().shortName = "Boost";
        Island.Add<MeshFilter>(boost, "graphics");
        settings.defaultLoadout.slotPrefabs[4] = boost;
        // The lock-on requirement is a global option, set before Load so it applies from the
        // start.
        GameSettings.options.requireLockOn = true;

        var director = Island.Load();
        var fighter = Island.Launched(director);
        var hud = director.playerControls[0].transform.Find("HUD");
        Host.PressAction(0, "Weapon2");
        Host.Frames(2);
        Assert.Equal("Missile", Island.Text(hud, "Telemetry/weapon_shortName"));

        // Behind the fighter the target cannot be locked, so nothing fires.
        var bandit = Island.Enemy(settings.startingAeros[0], fighter.transform.position - fighter.transform.forward * 300f);
        Host.Seconds(0.3f);
        // The bandit behind is still the guided target. Only the lock is missing, and no
        // GuidedMissile exists after the press.
        Assert.Equal(bandit.transform, fighter.guidedTarget);
        Host.PressAction(0, "Fire");
        Host.Frames(2);
        Assert.Empty(Object.FindObjectsOfType<GuidedMissile>());

        // Once moved 300 ahead, the bandit is locked within 0.2 s.
        bandit.transform.position = fighter.transform.position + fighter.transform.forward * 300f;
        Host.Seconds(0.2f);
        var lockOn = fighter.GetComponent<LockOn>();
        Assert.True(lockOn.isLockedOn);
        // Switched to another target in range, as the AI does, the lock follows the new target.
        var second = Island.Enemy(settings.startingAeros[0], fighter.transform.position + fighter.transform.forward * 250f);
        fighter.guidedTarget = second.transform;
        Host.Seconds(0.2f);
        Assert.Same(second.transform, lockOn.guidedTarget);
        // The second enemy is destroyed and the guided target set back to bandit before firing.
        Object.Destroy(second.gameObject);
        fighter.guidedTarget = bandit.transform;
        Host.Seconds(0.2f);
        var shot = Island.Fire().GetComponent<GuidedMissile>();
        Assert.Equal(bandit.transform, shot.guidedTarget);
        // The missile takes the locked target and appears in the bandit's incomingMissiles.
        Assert.Contains(shot.gameObject, bandit.incomingMissiles);
        // The target flies off to the right and the missile turns after it.
        var right = fighter.transform.right;
        var banditBody = bandit.GetComponent<Rigidbody>();
        // The bandit's flight model is turned off and its body freed, so the set velocity alone
        // moves it: 30 per second along the fighter's right.
        bandit.GetComponent<Airfoil>().enabled = false;
        banditBody.useGravity = banditBody.isKinematic = false;
        banditBody.velocity = right * 30f;
        Host.Seconds(1f);
        Assert.Equal(bandit.transform, shot.guidedTarget);
        // After one second the missile's forward must lean toward that right, with a dot product
        // above 0.02.
        Assert.True(Vector3.Dot(shot.transform.forward, right) > 0.02f);
        Island.Hit(shot.GetComponent<Bullet>(), bandit);
        Host.Frame();
        Assert.True(bandit == null);

        // The boost fires once per second while its two charges last.
        var body = fighter.GetComponent<Rigidbody>();
        // There are three presses a little over a second apart. Only the first two add more than
        // 20 to the forward speed, and the clip reads x1, x0, x0, from Math.Max(0, 1 - i) for i =
        // 0, 1, 2.
        for (int i = 0; i < 3; i++)
        {
            float speed = Vector3.Dot(body.velocity, fighter.transform.forward);
            Host.PressAction(0, "Special");
            Host.Seconds(0.3f);
            Assert.Equal(i < 2, Vector3.Dot(body.velocity, fighter.transform.forward) > speed + 20f);
            Assert.Equal("x" + Math.Max(0, 1 - i), Island.Text(hud, "Telemetry/special_clipSize"));
            Host.Seconds(1f);
        }
        Island.NoExceptions();
    }

    // A laser shot fired through the weapons controller shows its beam along the fighter's aim for
    // its duration and is gone after.
    [Fact]
    public void LaserBeam() { Isolated.Run(LaserBeamBody, Isolated.NewFolder()); }

    static void LaserBeamBody(string folder)
    {
        var settings = Island.Settings(folder);
        var beam = Island.Bullet("bullet_laser", 30, 1000f);
        // The beam lasts 0.5 s and draws through a LineRenderer on a "beam" child.
        beam.AddComponent<LaserBullet>().duration = 0.5f;
        Host.Child(beam, "beam").AddComponent<LineRenderer>();
        // The laser replaces the gun in slot 0, so the Fire press shoots it.
        settings.defaultLoadout.slotPrefabs[0] = Island.Weapon("weapon_laser", "Laser", beam, true);

        var director = Island.Load();
        var fighter = Island.Launched(director);
        var shot = Island.Fire();
        Assert.NotNull(shot.GetComponentInChildren<LineRenderer>());
        // The shot is placed under the fighter rather than left free in the scene.
        Assert.Same(fighter.transform, shot.transform.parent);
        // At 0.25 s the shot still exists; at 0.5 s, its duration, it is gone.
        Host.Seconds(0.25f);
        Assert.False(shot == null);
        Host.Seconds(0.25f);
        Assert.True(shot == null);
        Island.NoExceptions();
    }

    // Damage rules: a part standing in for its owner passes hits on; an object with subsections
    // takes no plain hits and dies with its last subsection, crediting that shot; a player's kill
    // of its own side pays nothing; ramming hurts both aircraft.
    [Fact]
    public void DamageRules() { Isolated.Run(DamageRulesBody, Isolated.NewFolder()); }

    static void DamageRulesBody(string folder)
    {
        var settings = Island.Settings(folder);
        var director = Island.Load();
        var fighter = Island.Launched(director);
        var progress = GameSettings.GetProgress(1);

        var ship = Island.Target("Ship", 2, 100);
        // Hull is built as a 1-point target under Ship, then its Destroyable is removed at once.
        // Only the proxy takes its hits and passes them on to Ship: 100 - 60 = 40.
        var hull = Island.Target("Hull", 2, 1, ship.transform);
        Object.DestroyImmediate(hull);
        hull.gameObject.AddComponent<DestroyableProxy>().owner = ship.gameObject;
        Island.Hit(Island.Fire(), hull);
        Assert.Equal(40, ship.currentHitPoints);

        Destroyable[] turrets = null;
        // Fort's build action makes two 50-point turrets under it and lists them as its
        // subsections.
        var fort = Island.Target("Fort", 2, 100, null, go =>
        {
            turrets = new[] { Island.Target("TurretA", 2, 50, go.transform), Island.Target("TurretB", 2, 50, go.transform) };
            go.GetComponent<Destroyable>().subsections = turrets.ToList();
        });
        Island.Hit(Island.Fire(), fort);
        // A plain hit on the fort leaves its 100 points untouched.
        Assert.Equal(100, fort.currentHitPoints);
        // The gun's 60 kills the first 50-point turret, and the test expects no cash for it.
        Island.Hit(Island.Fire(), turrets[0]);
        Assert.Equal(0, progress.cash);
        // Killing the last turret kills the fort a frame later. The pay of 10 and the ground kill
        // are the fort's, credited to that shot.
        Island.Hit(Island.Fire(), turrets[1]);
        Host.Frame();
        Assert.False(fort.enabled);
        Assert.Equal(10, progress.cash);
        Assert.Equal(1, progress.killList["Fort"]);
        Assert.Equal(1, progress.missionGroundKills);

        // Depot is on team 1, the player's side. Killing it pays nothing, so cash stays at 10.
        var friendly = Island.Target("Depot", 1, 50);
        Island.Hit(Island.Fire(), friendly);
        Host.Frame();
        Assert.False(friendly.enabled);
        Assert.Equal(10, progress.cash);

        var bandit = Island.Enemy(settings.startingAeros[0], fighter.transform.position + fighter.transform.forward * 5f);
        Host.Frame();
        // The bandit, 5 ahead, is rammed by sending OnCollisionEnter to the fighter. The test
        // accepts either game over or the player gone.
        fighter.SendMessage("OnCollisionEnter", new Collision { collider = bandit.GetComponent<Collider>() });
        Host.Frame();
        Assert.True(bandit == null);
        Assert.True(director.gameOver || director.players[0] == null);
        Island.NoExceptions();
    }

    // The enemy airbase puts a patrol at its zone and scrambles a fighter at the player,
    // whose AI closes in and shoots; the tower turns its gun on the player and fires; an allied
    // escort joins the player.
    [Fact]
    public void Enemies() { Isolated.Run(EnemiesBody, Isolated.NewFolder()); }

    static void EnemiesBody(string folder)
    {
        Island.Settings(folder);
        // The bandit pilot fights in the air, while the escort follows on an Escort mission.
        var bandit = Island.Pilot("Bandit", 2, AIBehaviour.AirCombat);
        var escort = Island.Pilot("Escort", 1, AIBehaviour.Follow, AIMission.Escort);
        AirbaseSpawner spawner = null;
        Weapon towerGun = null;
        // Runs on the scene load inside Island.Load. It places the terrain, a patrol zone 3000
        // ahead at height 600, the enemy airbase 900 ahead, the tower and a wingman spawner with
        // the escort.
        Host.SceneLoaded += (scene, mode) =>
        {
            Island.Terrain();
            Play.Object("PatrolZone", go => go.transform.position = new Vector3(0f, 600f, 3000f)).AddComponent<PatrolZone>();
            Island.Target("Airbase", 2, 500, null, go =>
            {
                go.transform.position = new Vector3(0f, 600f, 900f);
                spawner = Island.Add<AirbaseSpawner>(go, "Spawner");
                spawner.team = 2;
                spawner.spawnPoint = Island.Node(go, "Pad").transform;
                spawner.fighterDescription = bandit;
                // The airbase keeps one patroller and at most two aircraft, with a spawn rate of
                // 2, launching from a helipad.
                spawner.patrolCount = 1;
                spawner.maxCount = 2;
                spawner.spawnRate = 2f;
                spawner.isHelipad = true;
            });
            towerGun = Island.Tower(new Vector3(200f, 0f, 500f));
            Play.Object("Wingmen", go =>
            {
                go.transform.position = new Vector3(-1500f, 600f, 0f);
                go.AddComponent<WingmanSpawner>().descriptions = new[] { escort };
            });
        };
        var director = Island.Load();
        Host.Seconds(0.5f);
        var zone = Object.FindObjectOfType<PatrolZone>();
        // Half a second in, exactly one patroller is in the zone's list, within zoneSize of its
        // centre, on team 2.
        var patrol = Assert.Single(zone.patrollers);
        Assert.True(Vector3.Distance(patrol.transform.position, zone.transform.position) <= zone.zoneSize);
        Assert.Equal(2, patrol.team);

        var fighter = Island.Launched(director);
        // The scrambled fighter is the one team-2 AI puppet that is not the patroller; Single
        // fails if there are more or none.
        var scrambled = Object.FindObjectsOfType<AIFlyer>().Select(a => a.puppet).Single(p => p != patrol.transform && p.GetComponent<Destroyable>().team == 2);
        var ai = scrambled.GetComponentInChildren<AIFlyer>();
        var turret = towerGun.transform.parent;
        // Once the tower has fired, its turret must point within 10 degrees of the player.
        Assert.True(Play.Until(() => Object.FindObjectsOfType<Bullet>().Any(b => b.owner == towerGun.owner.gameObject), 600));
        Assert.True(Vector3.Angle(turret.forward, fighter.transform.position - turret.position) < 10f);
        // The scrambled AI must take the player as its combat target and fire, within a bound of
        // 1800.
        Assert.True(Play.Until(() => ai.combatTarget == fighter.transform && Object.FindObjectsOfType<Bullet>().Any(b => b.owner == scrambled.gameObject), 1800));

        var wingman = Object.FindObjectsOfType<AIFlyer>().Single(a => a.mission == AIMission.Escort);
        Assert.Equal(fighter.transform, wingman.protectTarget);
        Assert.Equal(1, wingman.puppet.GetComponent<Destroyable>().team);

        // Told to follow, the scrambled fighter takes the player as its leader.
        scrambled.BroadcastMessage("OnAICommandFollow", fighter.transform);
        // The command arrives as a broadcast to the scrambled aircraft and its children, and sets
        // the AI's protect target at once.
        Assert.Same(fighter.transform, ai.protectTarget);

        // A patroller given a behaviour tree flies by it.
        var leaf = new AINode { nodeType = AINodeType.Leaf, leafType = AINodeLeafType.FindTarget };
        leaf.visualNode = new TreeNode { data = leaf };
        var patrolAI = patrol.GetComponentInChildren<AIFlyer>();
        patrolAI.aiTree = ScriptableObject.CreateInstance<AITree>();
        patrolAI.aiTree.treeRoot = leaf;
        Host.Seconds(1f);

        // While the player is down the escort flies on without a leader.
        var wreck = fighter.gameObject;
        // The wreck is crashed again a frame after the first crash, and within two seconds it is
        // destroyed.
        Arena.Crash(wreck);
        Host.Frame();
        Arena.Crash(wreck);
        Host.Seconds(2f);
        Assert.True(wreck == null);
        Island.NoExceptions();
    }

    // The command centre falls and the mission is complete; docking at the carrier ends
    // the island, the debriefing counts the kills, and Submit saves the progress and goes on to
    // the campaign.
    [Fact]
    public void EndOfIsland() { Isolated.Run(EndOfIslandBody, Isolated.NewFolder()); }

    static void EndOfIslandBody(string folder)
    {
        Island.Settings(folder);
        var director = Island.Load();
        var fighter = Island.Launched(director);
        // HQ has 60 hit points, so one gun hit destroys it.
        var hq = Island.Target("HQ", 2, 60, null, go => go.AddComponent<CommandCenter>());
        var dock = Object.FindObjectOfType<DockingArea>();
        // Landing costs 100 before the mission is done, and 0 once it is complete.
        Assert.Equal(100, dock.cost);
        Island.Hit(Island.Fire(), hq);
        Host.Seconds(0.2f);
        Assert.True(director.EndIslandOnLanding);
        Assert.Equal(0, dock.cost);
        Assert.Equal(Localization.Get("mission_complete"), director.tweenTexts[0].waveDisplay.text);

        // Entering the dock trigger shows the interaction prompt, and UISubmit starts the landing.
        dock.SendMessage("OnTriggerEnter", fighter.GetComponent<Collider>());
        Host.Frame();
        var controls = director.playerControls[0].transform;
        Assert.True(controls.Find("HUD/Telemetry/interaction_prompt").gameObject.activeSelf);
        Host.PressAction(0, "UISubmit");
        Host.Frame();
        Assert.True(fighter.isLanding);
        Assert.True(Play.Until(() => director.debriefing.gameObject.activeSelf, 400));
        // The debriefing counts the HQ as one ground kill, and the fighter is gone three seconds
        // later.
        Assert.Equal("1", Island.Text(director.debriefing, "GroundKills"));
        Host.Seconds(3f);
        Assert.True(fighter == null);

        Host.PressAction(0, "UISubmit");
        Assert.True(Play.Until(() => Host.ActiveScene == "campaign", 200));
        // The progress save is awaited after the campaign loads. Both saves must record island 2
        // as reached.
        Assert.True(Play.Until(() => System.IO.File.Exists(Play.Save(folder, "PlayerProgress_1.sav")), 200));
        Assert.Contains("\"islandNum\":2", System.IO.File.ReadAllText(Play.Save(folder, "PlayerProgress_1.sav")));
        Assert.Contains("\"maxIslandNumReached\":2", System.IO.File.ReadAllText(Play.Save(folder, "PlayerPermanentProgress.sav")));
        Island.NoExceptions();
    }

    // The tower shoots the player down; the scoreboard names the killer, the game over
    // counts the tech points up to a new level, the research screen takes the new tech, and the
    // run starts again from the campaign.
    [Fact]
    public void Death() { Isolated.Run(DeathBody, Isolated.NewFolder()); }

    static void DeathBody(string folder)
    {
        Island.Settings(folder);
        Weapon tower = null;
        // The tower is rebuilt on every scene load, at x 200, 900 ahead.
        Host.SceneLoaded += (scene, mode) => tower = Island.Tower(new Vector3(200f, 0f, 900f));
        var director = Island.Load();
        var fighter = Island.Launched(director);
        // The radar's reward gives 5 tech points, checked right after its kill.
        var radar = Island.Target("Radar", 2, 50, null, go => go.GetComponent<KillReward>().techPoints = 5);
        Island.Hit(Island.Fire(), radar);
        Assert.Equal(5, GameSettings.Instance.PlayerPermanentData.techPoints);

        // Each tower hit does 60, so the second brings the 100-point fighter down.
        Island.HitBy(tower, fighter);
        // The hit of 60 distorts the view at 0.64 of full strength, fading over 0.76 s.
        Assert.InRange(director.playerControls[0].flightCamera.damageEffectAscii.amount, 0.6f, 0.64f);
        Island.HitBy(tower, fighter);
        Assert.Null(director.players[0]);
        // The controls have no parent once the fighter is gone, and cash stays at 0.
        Assert.Null(director.playerControls[0].transform.parent);
        Assert.Equal(0, GameSettings.GetProgress(1).cash);
        Host.Seconds(3.2f);
        var board = director.scoreDisplays[0];
        Assert.True(board.gameObject.activeInHierarchy);
        Assert.Equal("Tower", Island.Text(board, "right/content/KilledBy"));
        Assert.Equal("1", Island.Text(board, "right/content/Deaths"));
        Assert.Contains("Radar", Island.Text(board, "right/content/Kills"));

        // The debriefing must end within the bound of 600. The tech level display then reads "1".
        Assert.True(Play.Until(() => director.debriefingOver, 600));
        Assert.Equal("1", Island.Text(director.techLevelDisplays[0], "techlevel"));
        // The first UISubmit opens the research screen and the second returns to the campaign. The
        // permanent save must then name tech_rocket and count one death.
        Host.PressAction(0, "UISubmit");
        Host.Frames(3);
        Assert.True(director.techChooser.gameObject.activeSelf);
        Host.PressAction(0, "UISubmit");
        Assert.True(Play.Until(() => Host.ActiveScene == "campaign", 200));
        var saved = System.IO.File.ReadAllText(Play.Save(folder, "PlayerPermanentProgress.sav"));
        Assert.Contains("tech_rocket", saved);
        Assert.Contains("\"deaths\":1", saved);
        Island.NoExceptions();
    }

    // In co-op, the two players split the screen, side by side with the vertical split
    // option and stacked without it; when one is shot down the other plays on and the fallen one
    // comes back by the island's respawn rule: paying from the shared cash, after the other
    // player's kills, or after a countdown.
    [Theory]
    [InlineData("Pay")]
    [InlineData("Kills")]
    [InlineData("Countdown")]
    public void CoopRespawn(string rule) { Isolated.Run(CoopRespawnBody, Isolated.NewFolder() + "|" + rule); }

    static void CoopRespawnBody(string argument)
    {
        // Isolated.Run passes one string, so the folder and the rule travel together as
        // "folder|rule" and are split here.
        var settings = Island.Settings(argument.Split('|')[0]);
        var rule = (RespawnRules)Enum.Parse(typeof(RespawnRules), argument.Split('|')[1]);
        settings.features.coopRespawnRules = rule;
        GameSettings.gameMode = GameMode.Coop_Splitscreen;
        // Pay and Kills run with the vertical split and Countdown without it, so both layouts are
        // checked.
        bool vertical = rule != RespawnRules.Countdown;
        GameSettings.options.verticalSplit = vertical;
        Weapon tower = null;
        Host.SceneLoaded += (scene, mode) => tower = Island.Tower(new Vector3(200f, 0f, 900f));
        var director = Island.Load(2);
        var first = Island.Launched(director);
        Island.Launched(director, 1);
        Camera[] cameras = director.playerControls.Select(c => c.flightCamera.WorldCamera).ToArray();
        // Viewport rects start at the bottom left. Side by side, player 1 takes the left half and
        // player 2 the right. Stacked, player 1 takes the top half (y from 0.5) and player 2 the
        // bottom.
        Assert.Equal(vertical ? new Rect(0f, 0f, 0.5f, 1f) : new Rect(0f, 0.5f, 1f, 0.5f), cameras[0].rect);
        Assert.Equal(vertical ? new Rect(0.5f, 0f, 0.5f, 1f) : new Rect(0f, 0f, 1f, 0.5f), cameras[1].rect);

        // Two tower hits bring player 1 down while player 2 plays on, so the game is not over.
        Island.HitBy(tower, first);
        Island.HitBy(tower, first);
        Assert.Null(director.players[0]);
        Assert.False(director.gameOver);
        var board = director.scoreDisplays[0];
        // RespawnTime shows what the fallen player waits on: the fee, the number of kills or the
        // seconds.
        var wait = Island.Text(board, "right/content/RespawnTime");
        if (rule == RespawnRules.Pay)
        {
            Assert.Equal("500", wait);
            // UISubmit with no cash leaves player 1 down after 4 s. Player 2 then kills a bank
            // worth 500, and the next UISubmit pays all 500, leaving 0.
            Host.PressAction(0, "UISubmit");
            Host.Seconds(4f);
            Assert.Null(director.players[0]);
            var bank = Island.Target("Bank", 2, 50, null, go => go.GetComponent<KillReward>().cash = 500);
            Island.Hit(Island.Fire(1), bank);
            Host.PressAction(0, "UISubmit");
            Host.Frame();
            Assert.Equal(0, GameSettings.GetProgress(1).cash);
        }
        else if (rule == RespawnRules.Kills)
        {
            Assert.Equal("2", wait);
            for (int i = 0; i < 2; i++)
                Island.Hit(Island.Fire(1), Island.Target("Hut" + i, 2, 50));
            Host.Frame();
        }
        else
            Assert.Equal("20", wait);
        // The countdown gets a bound of 1300, against 200 for the others. Player 1 returns with
        // one respawn counted and launches again.
        Assert.True(Play.Until(() => director.players[0] != null, rule == RespawnRules.Countdown ? 1300 : 200));
        Assert.Equal(1, director.respawnCount);
        Island.Launched(director);
        Island.NoExceptions();
    }

    // The pause action stops time and shows the pause screen, and again resumes; it is
    // ignored while the research screen is open; pulling out the player's controller pauses too,
    // and quitting from the pause screen goes to the title.
    [Fact]
    public void Pause() { Isolated.Run(PauseBody, Isolated.NewFolder()); }

    static void PauseBody(string folder)
    {
        Island.Settings(folder);
        // A gamepad is connected before Load so that it can be pulled out later.
        var joystick = Host.Connect("Gamepad");
        var director = Island.Load();
        var fighter = Island.Launched(director);
        var screen = director.playerControls[0].transform.Find("HUD/Paused").gameObject;
        Assert.False(screen.activeSelf);
        Host.PressAction(0, "Pause");
        Host.Frame();
        // The position is read after the pause frame. A second of paused time must leave it
        // unchanged, with timeScale at 0.
        var position = fighter.transform.position;
        Host.Seconds(1f);
        Assert.True(screen.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(position, fighter.transform.position);
        Host.PressAction(0, "Pause");
        Host.Frames(2);
        Assert.False(screen.activeSelf);
        // After resuming, the fighter must have moved within two frames.
        Assert.NotEqual(position, fighter.transform.position);

        // With the research screen opened by hand, Pause leaves the pause screen hidden.
        director.techChooser.gameObject.SetActive(true);
        Host.PressAction(0, "Pause");
        Host.Frame();
        Assert.False(screen.activeSelf);
        director.techChooser.gameObject.SetActive(false);

        Host.Disconnect(joystick);
        // Disconnecting the gamepad shows the pause screen at once, and TryQuit then reaches the
        // title.
        Assert.True(screen.activeSelf);
        director.TryQuit();
        Assert.True(Play.Until(() => Host.ActiveScene == "title", 200));
        Island.NoExceptions();
    }

    // Other flyers: a level bomber with no target yet flies on, then finds the friendly
    // depot and bombs it from its second group; a drone round fired by the player turns into an
    // escort flying with the player, its kills credited to the player.
    [Fact]
    public void BomberAndDrone() { Isolated.Run(BomberAndDroneBody, Isolated.NewFolder()); }

    static void BomberAndDroneBody(string folder)
    {
        var settings = Island.Settings(folder);
        // The drone round does no damage. Its DroneSpawner makes a team-1 Follow pilot and has a
        // DroneEffect prefab.
        var round = Island.Bullet("bullet_drone", 0, 5000f);
        var drones = round.AddComponent<DroneSpawner>();
        drones.droneDescription = Island.Pilot("Drone", 1, AIBehaviour.Follow);
        drones.effectPrefab = Host.Prefab("DroneEffect");
        settings.defaultLoadout.slotPrefabs[1] = Island.Weapon("weapon_drone", "Drone", round);
        var bomber = Island.Pilot("Bomber", 2, AIBehaviour.LevelBombing);
        // The bomb has speed 0 and gravity on. It fills slot 1 of the bomber's own loadout, its
        // second group.
        var bomb = Island.Bullet("bomb", 100, 0f);
        bomb.GetComponent<Rigidbody>().useGravity = true;
        bomber.loadout.slotPrefabs[1] = Island.Weapon("weapon_bomb", "Bomb", bomb);
        Host.SceneLoaded += (scene, mode) =>
        {
            Island.Terrain();
            // The bomber spawner stands 3300 ahead at height 600, turned 180 degrees about y so it
            // faces back toward the origin.
            Play.Object("Bombers", go =>
            {
                go.transform.position = new Vector3(0f, 600f, 3300f);
                go.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
                var spawner = go.AddComponent<WingmanSpawner>();
                spawner.team = 2;
                spawner.descriptions = new[] { bomber };
            });
        };
        var director = Island.Load();
        var fighter = Island.Launched(director);
        // Weapon2 selects the drone weapon in slot 1, and the press fires one round.
        Host.PressAction(0, "Weapon2");
        Host.Frames(2);
        Host.PressAction(0, "Fire");
        Host.Seconds(2f);
        // Two seconds later exactly one AI flyer is on team 1: the drone, on an escort mission
        // protecting the player, with the player's object as its killerOverride.
        var drone = Object.FindObjectsOfType<AIFlyer>().Single(a => a.puppet.GetComponent<Destroyable>().team == 1);
        Assert.Equal(AIMission.Escort, drone.mission);
        Assert.Equal(fighter.transform, drone.protectTarget);
        Assert.Equal(fighter.gameObject, drone.puppet.GetComponent<Fighter>().killerOverride);

        // The depot sits on the ground 1500 ahead. Within the bound of 4000 the bomber must drop a
        // round, with the depot as its combat target.
        var depot = Island.Target("Depot", 1, 100, null, go => go.transform.position = new Vector3(0f, 0f, 1500f));
        var bombs = Object.FindObjectsOfType<AIFlyer>().Single(a => a.behaviour == AIBehaviour.LevelBombing);
        Assert.True(Play.Until(() => Object.FindObjectsOfType<Bullet>().Any(b => b.owner == bombs.puppet.gameObject), 4000));
        Assert.Equal(depot.transform, bombs.combatTarget);

        // Three wingmen spawn at their formation slots around the leader's spawn point.
        WingmanSpawner wingmen = null;
        Play.Object("Wingmen", go =>
        {
            go.transform.position = new Vector3(0f, 600f, -3000f);
            wingmen = go.AddComponent<WingmanSpawner>();
            wingmen.team = 2;
            wingmen.descriptions = new[] { bomber, bomber, bomber };
        });
        Host.Frame();
        // The slot of wingman index 1 is the spawner's position plus GetOffset for that index and
        // the spawner's spacing. One frame later some fighter must be within 20 of it.
        var slot = wingmen.transform.position + WingmanSpawner.GetOffset(wingmen.transform, 1, wingmen.spacing);
        Assert.Contains(Object.FindObjectsOfType<Fighter>(), f => Vector3.Distance(f.transform.position, slot) < 20f);

        // A round whose firer crashes, wreck and all, before it turns is removed without a drone.
        Arena.Crash(drone.puppet.gameObject);
        Host.PressAction(0, "Fire");
        Host.Seconds(0.2f);
        Assert.Single(Object.FindObjectsOfType<DroneSpawner>());
        // The player is crashed twice, a frame apart. Two seconds on, the wreck, the round's
        // spawner and every team-1 AI are gone.
        var wreck = fighter.gameObject;
        Arena.Crash(wreck);
        Host.Frame();
        Arena.Crash(wreck);
        Host.Seconds(2f);
        Assert.True(wreck == null);
        Assert.Empty(Object.FindObjectsOfType<DroneSpawner>());
        Assert.DoesNotContain(Object.FindObjectsOfType<AIFlyer>(), a => a.puppet.GetComponent<Destroyable>().team == 1);
        Island.NoExceptions();
    }

    // Landing before the mission is done: the carrier's deck takes only a player who can pay the
    // docking fee from the shared cash; in co-op the landed player is launched again at once and
    // the next landing costs more.
    [Fact]
    public void LandingFee() { Isolated.Run(LandingFeeBody, Isolated.NewFolder()); }

    static void LandingFeeBody(string folder)
    {
        var settings = Island.Settings(folder);
        GameSettings.gameMode = GameMode.Coop_Splitscreen;
        var director = Island.Load(2);
        var fighter = Island.Launched(director);
        Island.Launched(director, 1);
        var landing = Object.FindObjectOfType<AirbaseLanding>();
        // Three seconds in, with no cash, the landing trigger does not start a landing.
        Host.Seconds(3f);
        landing.SendMessage("OnTriggerEnter", fighter.GetComponent<Collider>());
        Assert.False(fighter.isLanding);

        var bandit = Island.Enemy(settings.startingAeros[0], fighter.transform.position + fighter.transform.forward * 300f);
        Host.Frame();
        // Two hits kill the bandit for 100 cash, which the next landing spends: 100 → 0.
        Island.Hit(Island.Fire(), bandit);
        Island.Hit(Island.Fire(), bandit);
        Assert.Equal(100, GameSettings.GetProgress(1).cash);
        landing.SendMessage("OnTriggerEnter", fighter.GetComponent<Collider>());
        Assert.True(fighter.isLanding);
        Assert.Equal(0, GameSettings.GetProgress(1).cash);
        // 5.2 s after landing, the old fighter is gone and player 1 flies again. One landing is
        // counted, and the dock's cost has risen from 100 to 200.
        Host.Seconds(5.2f);
        Assert.True(fighter == null);
        Assert.NotNull(director.players[0]);
        Assert.Equal(1, director.landingCount);
        var dock = Object.FindObjectOfType<DockingArea>();
        Assert.Equal(200, dock.cost);

        // While one player docks, the other's interaction at the dock is refused free of charge.
        fighter = Island.Launched(director);
        // Player 2 kills a bank worth 500, bringing the shared cash to 500.
        var bank = Island.Target("Bank", 2, 50, null, go => go.GetComponent<KillReward>().cash = 500);
        Island.Hit(Island.Fire(1), bank);
        var docking = director.players[1];
        // Player 2 enters the dock and lands on UISubmit.
        dock.SendMessage("OnTriggerEnter", docking.GetComponent<Collider>());
        Host.Frame();
        Host.PressAction(1, "UISubmit");
        Host.Frame();
        Assert.True(docking.isLanding);
        // Player 1's request during that landing is refused, so cash stays at 300: the 500 less
        // player 2's fee of 200.
        dock.SendMessage("OnTriggerEnter", fighter.GetComponent<Collider>());
        Host.Frame();
        Host.PressAction(0, "UISubmit");
        Host.Frame();
        Assert.False(fighter.isLanding);
        Assert.Equal(300, GameSettings.GetProgress(1).cash);
        Island.NoExceptions();
    }
}
