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
    static readonly Shader shader = Shader.Find("Standard");

    // The child at a '/' path under root, made on the way when missing.
    public static GameObject Node(GameObject root, string path)
    {
        Transform t = root.transform;
        foreach (string name in path.Split('/'))
            t = t.Find(name) ?? Host.Child(t.gameObject, name).transform;
        return t.gameObject;
    }

    public static T Add<T>(GameObject root, string path) where T : Component { return Node(root, path).AddComponent<T>(); }

    static Material Mat(string name) { return new Material(shader) { name = name }; }

    static MeshRenderer Rend(GameObject root, string path, string material = "palette")
    {
        var r = Add<MeshRenderer>(root, path);
        r.sharedMaterial = Mat(material);
        return r;
    }

    public static GameObject Bullet(string name, int damage, float speed = 500f)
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

    public static GameObject Weapon(string name, string shortName, GameObject bullet, bool gun = false)
    {
        var p = Host.Prefab(name);
        var w = p.AddComponent<Weapon>();
        w.bulletPrefab = bullet;
        w.rate = 0.1f;
        w.maxClipSize = 4;
        w.isGun = gun;
        p.AddComponent<Description>().shortName = shortName;
        Add<MeshFilter>(p, "graphics");
        return p;
    }

    static readonly string[] groups = { "primary", "secondary", "weapongroup_3", "weapongroup_4", "special" };

    // An aircraft as the Aeroplane resources hold it: flight model, hit points, lock-on, the five
    // weapon group roots with one mount each, and its graphics.
    public static GameObject Aero(string name, string shortName, int hitPoints = 100)
    {
        var p = Host.Prefab(name);
        p.AddComponent<Rigidbody>();
        p.AddComponent<BoxCollider>();
        Rend(p, "graphics");
        var spawner = p.AddComponent<WeaponSpawner>();
        spawner.weaponGroups = groups.Select(g => new WeaponGroupData { root = Node(p, g + "/mount").transform.parent }).ToArray();
        var airfoil = p.AddComponent<Airfoil>();
        airfoil.maxThrust = 3000f;
        airfoil.ceiling = 3000f;
        airfoil.yprSpeed = new Vector3(60f, 30f, 90f);
        p.AddComponent<Destroyable>().hitPoints = hitPoints;
        p.AddComponent<Fighter>();
        p.AddComponent<LockOn>();
        p.AddComponent<Description>().shortName = shortName;
        return p;
    }

    public static GameSettings Settings(string folder)
    {
        var settings = Play.Booted(folder);
        var gun = Weapon("weapon_gun", "Gun", Bullet("bullet_gun", 10), true);
        var aero = Aero("aero_hawk", "Hawk");
        settings.startingAeros = new List<GameObject> { aero };
        settings.defaultLoadout = new Loadout();
        settings.defaultLoadout.slotPrefabs[0] = gun;
        var guiAudio = Host.Prefab("GUIAudio");
        guiAudio.AddComponent<AudioSource>();
        guiAudio.AddComponent<GUIAudio>().sounds = new AudioClip[Enum.GetValues(typeof(GUIAudioKey)).Length];
        settings.guiAudioPrefab = guiAudio;
        settings.resourceBundle.Init(new Dictionary<string, Object>
        {
            { "Aeroplane/aero_hawk", aero },
            { "Weapons/weapon_gun", gun },
            { "ModPrefabs/SteamCatapultEffect", Host.Prefab("SteamCatapultEffect") },
        });
        return settings;
    }

    // The reticle canvas the flight camera raises when the HUD shows.
    static Canvas ReticleCanvas()
    {
        var p = Host.Prefab("ReticleCanvas", true);
        Node(p, "reticle_bombsight");
        Node(Add<WorldToScreen>(p, "reticle_lockon").gameObject, "graphics");
        return p.AddComponent<Canvas>();
    }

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

    static readonly string[] hudLabels = { "airspeed", "altitude", "scrap", "tech", "weapon_shortName", "weapon_clipSize", "weapon_ammo", "weapon_range", "weapon_upgrade", "special_clipSize", "special_name", "aero_name", "scrap_up", "tech_up" };
    static readonly string[] hudNodes = { "indicator_speed", "indicator_attitude", "indicator_horizon", "indicator_throttle", "indicator_ceiling", "indicator_stall", "indicator_incoming", "indicator_lockonwarning", "indicator_divewarning", "indicator_targetDirection/arrow", "bar_hitpoints", "bar_fuel", "reticle_flightassist", "flightassist_active", "interaction_prompt/text/icon", "TrackCamera" };

    // One player's flight camera, and the controls object that flies the fighter with its HUD.
    public static FlightController Controls(int n)
    {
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
            fc.targetReticlePrefab = fc.targetGroundReticlePrefab = Reticle("reticle_target");
            fc.nextReticlePrefab = fc.nextGroundReticlePrefab = Reticle("reticle_next");
            var cone = Rend(go, "reticle_targettingcone", "cone");
            Rend(cone.gameObject, "outer", "cone");

            var template = Add<GUITemplate>(go, "HUD/Telemetry");
            foreach (var label in hudLabels)
                Add<TextMesh>(template.gameObject, label);
            foreach (var node in hudNodes)
                Node(template.gameObject, node);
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
                Add<MeshFilter>(hud, icon);
                Rend(hud, icon);
            }

            var telemetry = go.AddComponent<Telemetry>();
            telemetry.template = template;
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
            reticles.lostMissile = new ReticleType();
            reticles.missionReticle = new ReticleType { arrowPrefab = arrow };
            var player = go.AddComponent<PlayerControls>();
            player.pausedScreen = Node(go, "HUD/Paused").transform;
            player.minimapRoot = Node(go, "HUD/Minimap").transform;
            player.playerNumber = n;
            go.AddComponent<InteractController>();
        }).GetComponent<FlightController>();
    }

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
            jukebox.mixer = GameSettings.Instance.mixer;
            jukebox.gameMusic = new List<AudioClip> { new AudioClip { name = "flight" } };
            jukebox.menuMusic = new AudioClip { name = "menu" };
        });
        Play.Object("DifficultySettings", go => go.AddComponent<DifficultySettings>().enemySet = ScriptableObject.CreateInstance<EnemySet>());
        Play.Object("Carrier", go =>
        {
            for (int i = 1; i <= 2; i++)
            {
                var spawn = Node(go, "SpawnPoint" + i);
                spawn.tag = "Respawn";
                spawn.transform.localPosition = new Vector3(i * 20f, 20f, 0f);
                spawn.AddComponent<PlayerSpawnPoint>().playerNumber = i;
            }
        });
        var controls = Enumerable.Range(1, players).Select(Controls).ToArray();
        return Play.Object("Director", go =>
        {
            go.AddComponent<AudioSource>();
            var d = go.AddComponent<Director>();
            d.playerControls = controls;
            d.whiteIn = Add<FullScreenTransition>(go, "WhiteIn");
            d.whiteIn.whiteIn = Node(go, "WhiteIn/overlay").transform;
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
                board.transform.parent.gameObject.SetActive(false);
                d.scoreDisplays[i] = board.transform;
                var tech = Add<GUITemplate>(go, "TechLevel" + i).gameObject;
                Rend(tech, "techlevel", "hud").gameObject.AddComponent<TextMesh>();
                Add<TextMesh>(tech, "techpoints");
                Add<TextMesh>(tech, "next");
                Rend(tech, "bar_techpoints/fill", "hud");
                tech.SetActive(false);
                d.techLevelDisplays[i] = tech.transform;
            }
            d.debriefing = Node(go, "Debriefing").transform;
            go.AddComponent<AchievementTracker>();
            go.AddComponent<Splitscreen>().enabled = false;
        }).GetComponent<Director>();
    }

    // An enemy aircraft placed in the scene, held in place.
    public static Fighter Enemy(GameObject prefab, Vector3 position, string name = "Bandit")
    {
        var go = Object.Instantiate(prefab, position, Quaternion.identity);
        go.GetComponent<Rigidbody>().isKinematic = true;
        go.GetComponent<Destroyable>().team = 2;
        go.GetComponent<Description>().shortName = name;
        return go.GetComponent<Fighter>();
    }

    public static void NoExceptions()
    {
        string first = Host.Errors.FirstOrDefault(e => e.StartsWith("Exception"));
        Assert.True(first == null, first);
    }

    public static string Text(Transform root, string path) { return root.Find(path).GetComponent<TextMesh>().text; }

    // Loads the island scene the way the campaign does and builds its objects when it loads.
    public static Director Load(int players = 1)
    {
        GameSettings.playerCount = players;
        Director director = null;
        Host.SceneLoaded += (scene, mode) => { if (scene == "island_1_blue") director = Scene(players); };
        UnityEngine.SceneManagement.SceneManager.LoadScene("island_1_blue");
        Host.Frame();
        return director;
    }
}

public class IslandTests
{
    // Job 1: the Director launches the player from the carrier with the default loadout, the
    // catapult throws the fighter off after four seconds, the stick pitches it, the camera follows
    // and the HUD reads speed, altitude, the target and the weapons.
    [Fact]
    public void LaunchAndFlight() { Isolated.Run(LaunchAndFlightBody, Isolated.NewFolder()); }

    static void LaunchAndFlightBody(string folder)
    {
        var settings = Island.Settings(folder);
        var director = Island.Load();
        Host.Frame();
        var fighter = director.players[0];
        Assert.Equal("Player", fighter.name);
        Assert.Equal("weapon_gun", fighter.transform.Find("primary/mount").GetChild(0).name);

        // Held on the catapult, then thrown off along its nose.
        var body = fighter.GetComponent<Rigidbody>();
        Host.Seconds(3f);
        Assert.True(body.isKinematic);
        Assert.Equal(director.Carrier, fighter.transform.root);
        Host.Seconds(1.5f);
        Assert.Null(fighter.transform.parent);
        Assert.True(Vector3.Dot(body.velocity, fighter.transform.forward) > 0);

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
        Assert.True(Vector3.Distance(controls.flightCamera.transform.position, fighter.transform.position) < 10f);
        var hud = controls.transform.Find("HUD");
        Assert.Equal(((int)body.velocity.magnitude).ToString(), Island.Text(hud, "Telemetry/airspeed"));
        Assert.Equal(((int)fighter.transform.position.y).ToString(), Island.Text(hud, "Telemetry/altitude"));
        Assert.Equal("Gun", Island.Text(hud, "Telemetry/weapon_shortName"));
        Assert.Equal("Gun", Island.Text(hud, "WeaponWheel/slot_1/shortName"));
        Assert.False(hud.Find("WeaponWheel/slot_2").gameObject.activeSelf);
        Assert.Equal(bandit.transform, fighter.guidedTarget);
        Assert.Contains(Object.FindObjectsOfType<TextMesh>(), t => t.name == "label_name" && t.text == "Bandit");
        Island.NoExceptions();
    }

}
