/*
 * Builds a flight scene in code and drives it with simulated input to check the duel mini-game.
 * Arena assembles the shared pieces. Booted registers aircraft prefabs in the settings' resource
 * bundle, Aero builds an aircraft prefab, and Controls builds one player's camera and HUD-bearing
 * controller. Director adds the jukebox, spawn points and the Director with the game's rules, and
 * Crash delivers a ground collision. DuelTests uses these in two facts: one flies a single duel
 * aircraft under cowboy controls in free flight, the other loads the title and duel scenes through
 * a scene-loaded handler and plays two rounds. Booted must run before anything that reads
 * GameSettings.Instance, such as the jukebox's mixer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The island's flight set-up as the mini-game scenes hold it: the Director, a jukebox, the
// players' spawn points, controls and cameras, and aircraft prefabs in the build's resources.
public static class Arena
{
    /// <summary>
    /// Boots the settings for the test folder and registers each given aircraft under "aeroplane/"
    /// plus its prefab name, next to the catapult effect. The same aircraft become the starting
    /// aircraft, in the order given. With no aircraft the bundle holds only the effect and the
    /// starting list is empty.
    /// </summary>
    public static GameSettings Booted(string folder, params GameObject[] aeros)
    {
        var settings = Play.Booted(folder);
        var assets = new Dictionary<string, UnityEngine.Object> { ["modprefabs/steamcatapulteffect"] = Host.Prefab("SteamCatapultEffect") };
        foreach (var aero in aeros)
            assets["aeroplane/" + aero.name] = aero;
        settings.resourceBundle.Init(assets);
        // The starting list is built from the same array, so aircraft index 0 is both the first
        // registered and the first starting aircraft.
        settings.startingAeros = aeros.ToList();
        return settings;
    }

    // An aircraft: body, hull, flight model, fighter, lock-on and weapon mounts; the graphics
    // hold a smoke emitter.
    public static GameObject Aero(string name, int hitPoints = 100)
    {
        var aero = Host.Prefab(name);
        var body = aero.AddComponent<Rigidbody>();
        // Gravity is off on the body, so a placed aircraft does not drop under gravity while a
        // test waits on it.
        body.useGravity = false;
        aero.AddComponent<BoxCollider>();
        var hull = aero.AddComponent<Destroyable>();
        hull.hitPoints = hitPoints;
        hull.dontUseTeamMaterial = true;
        aero.AddComponent<Airfoil>();
        aero.AddComponent<Fighter>().deathFX.boomPrefab = Host.Prefab("Boom");
        aero.AddComponent<LockOn>();
        aero.AddComponent<Description>().shortName = name;
#pragma warning disable 618
        // emissionRate is an obsolete property, so warning 618 is silenced around it. The smoke
        // child sits under a "graphics" child, which Duelist reuses for its kill count. The duel
        // test expects its rate at 0 on a flying aircraft and above 0 after a crash.
        Host.Child(Host.Child(aero, "graphics"), "smoke").AddComponent<ParticleSystem>().emissionRate = 10f;
#pragma warning restore 618
        var spawner = aero.AddComponent<WeaponSpawner>();
        // Each of the five named groups gets its own child of the aircraft as its root, in this
        // order, so group indexes follow the array: primary is 0 and special is 4.
        spawner.weaponGroups = new[] { "primary", "secondary", "weapongroup_3", "weapongroup_4", "special" }
            .Select(g => new WeaponGroupData { root = Host.Child(aero, g).transform }).ToArray();
        return aero;
    }

    /// <summary>
    /// Walks a '/' path one name at a time and creates each missing child, so a deep node such as
    /// "interaction_prompt/text/icon" makes its parents on the way. An existing child of the same
    /// name is reused rather than duplicated, which is why "compass" can be listed and then fetched
    /// again below.
    /// </summary>
    static Transform Path(GameObject root, string path)
    {
        Transform t = root.transform;
        foreach (var part in path.Split('/'))
            t = t.Find(part) ?? Host.Child(t.gameObject, part).transform;
        return t;
    }

    // One player's camera and controls: flight controller, HUD telemetry (its template hidden),
    // player controls; the aircraft they fly may be set in the scene.
    public static FlightController Controls(int player, Transform puppet = null, Action<GameObject> more = null)
    {
        // The camera object is built first so that the controls below can take its FlightCamera.
        // When puppet is given, it becomes both the camera's pilot and the controller's puppet.
        var camera = Play.Object("FlightCamera" + player, go =>
        {
            // The reticle canvas, with its bombsight and lock-on reticles, becomes the camera's
            // reticle canvas prefab. The lock-on reticle's WorldToScreen maps onto this canvas'
            // RectTransform.
            var canvas = Host.Prefab("ReticleCanvas", true);
            Host.Child(canvas, "reticle_bombsight");
            var lockon = Host.Child(canvas, "reticle_lockon");
            Host.Child(lockon, "graphics");
            lockon.AddComponent<WorldToScreen>().activeCanvas = (RectTransform)canvas.transform;
            go.AddComponent<FlightCamera>().reticleCanvasPrefab = canvas.AddComponent<Canvas>();
            go.GetComponent<FlightCamera>().pilot = puppet;
            var cam = Host.Child(go, "Camera");
            cam.AddComponent<Camera>();
            cam.AddComponent<Shake>();
            go.GetComponent<FlightCamera>().damageEffectAscii = cam.AddComponent<AsciiImageEffect.Ascii>();
            // Only player 1's camera carries the MainCamera tag, so Camera.main resolves to that
            // camera when two players are present.
            cam.tag = player == 1 ? "MainCamera" : "Untagged";
            Host.Child(cam, "Far").AddComponent<Camera>();
        });
        return Play.Object("Controls" + player, go =>
        {
            var controls = go.AddComponent<FlightController>();
            controls.playerNumber = player;
            controls.puppet = puppet;
            var reticle = Host.Prefab("Reticle");
            reticle.AddComponent<WorldToScreen>();
            reticle.AddComponent<GUITemplate>();
            Host.Child(reticle, "graphics");
            Host.Child(reticle, "image");
            Host.Child(reticle, "reticle_invalid");
            // One reticle prefab serves as all four target and next reticles, for both air and
            // ground.
            controls.targetReticlePrefab = controls.targetGroundReticlePrefab = controls.nextReticlePrefab = controls.nextGroundReticlePrefab = reticle;
            controls.flightCamera = camera.GetComponent<FlightCamera>();
            var hud = Host.Child(go, "HUD");
            var template = Host.Child(hud, "Template");
            // The telemetry template is kept inactive. Its children are made along paths below,
            // and a repeated path returns the node that already exists.
            template.SetActive(false);
            foreach (var path in new[] { "indicator_speed", "indicator_attitude", "indicator_horizon", "indicator_throttle", "indicator_ceiling",
                "indicator_stall", "indicator_incoming", "indicator_lockonwarning", "indicator_divewarning", "bar_hitpoints", "bar_fuel",
                "reticle_flightassist", "flightassist_active", "interaction_prompt/text/icon", "TrackCamera", "compass" })
                Path(template, path);
            Path(template, "indicator_targetDirection").gameObject.AddComponent<GUITemplate>();
            Path(template, "interaction_prompt").gameObject.AddComponent<GUITemplate>();
            Path(template, "scrap_up").gameObject.AddComponent<TextMesh>();
            Path(template, "tech_up").gameObject.AddComponent<TextMesh>();
            Path(template, "compass").gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            // These nodes hang from the HUD itself under RightAnchor, beside the template rather
            // than inside it.
            Path(hud, "RightAnchor/WeaponInfo/bar_reload");
            Path(hud, "RightAnchor/special_icon/bar_special");
            Path(hud, "RightAnchor/WeaponInfo/weapon_graphics/mesh").gameObject.AddComponent<MeshFilter>();
            Path(hud, "RightAnchor/special_icon/graphics").gameObject.AddComponent<MeshFilter>();
            var telemetry = go.AddComponent<Telemetry>();
            telemetry.template = template.AddComponent<GUITemplate>();
            telemetry.lockOnAudio = go.AddComponent<AudioSource>();
            telemetry.hudMaterial = new Material((Shader)null);
            telemetry.hudMaterialDim = new Material((Shader)null);
            telemetry.hudMaterialDark = new Material((Shader)null);
            var sight = Host.Child(go, "Bombsight");
            Host.Child(sight, "graphics").AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            telemetry.newBombsight = sight.transform;
            go.AddComponent<PlayerControls>().pausedScreen = Host.Child(go, "Paused").transform;
            Host.Child(go, "reticle_targettingcone");
            go.AddComponent<AudioSource>();
            var reticles = go.AddComponent<ReticleRenderer>();
            reticles.template = telemetry.template;
            var arrow = Host.Prefab("Arrow");
            Host.Child(arrow, "graphics");
            // Reflection sets every public field of ReticleRenderer whose name ends in
            // "ReticlePrefab" to the same reticle, so such fields need no listing. The two
            // ReticleType fields and the arrow prefabs are set by hand below.
            foreach (var field in typeof(ReticleRenderer).GetFields().Where(f => f.Name.EndsWith("ReticlePrefab")))
                field.SetValue(reticles, reticle);
            reticles.lostMissile.reticlePrefab = reticles.missionReticle.reticlePrefab = reticle;
            reticles.detectedArrowPrefab = reticles.wingmanArrowPrefab = reticles.incomingArrowPrefab = reticles.baseArrowPrefab = reticles.missionReticle.arrowPrefab = arrow;
            // more runs last, on the finished controls object, so its extra components
            // (CowboyControls in the duel test) come after FlightController, Telemetry and the
            // rest.
            if (more != null)
                more(go);
        }).GetComponent<FlightController>();
    }

    static TweenText Text(int player)
    {
        // One TweenText per player, whose wave display is a TextMesh on a "wave" child. Director
        // later makes a "score" child under the same object.
        return Play.Object("Text" + player, go => go.AddComponent<TweenText>().waveDisplay = Host.Child(go, "wave").AddComponent<TextMesh>()).GetComponent<TweenText>();
    }

    // The scene's jukebox, spawn points and the Director launching the given number of players,
    // with the game's rules on its object (their components before or after the Director's).
    public static Director Director(int players, Action<GameObject> rules, bool rulesFirst = false)
    {
        // The jukebox takes its mixer from GameSettings.Instance, so Booted must already have run.
        // Its single track is 60 seconds long.
        Play.Object("Jukebox", go =>
        {
            for (int i = 0; i < 3; i++)
                go.AddComponent<AudioSource>();
            var jukebox = go.AddComponent<Jukebox>();
            jukebox.mixer = GameSettings.Instance.mixer;
            jukebox.gameMusic = new List<AudioClip> { new AudioClip { name = "flight", length = 60f } };
        });
        var controls = new FlightController[players];
        var texts = new TweenText[players];
        // Players are numbered from 1 and stored at index p - 1. With players = 0, as in the
        // cowboy test, no spawn point or controls are made and the Director gets empty arrays.
        for (int p = 1; p <= players; p++)
        {
            // p is copied into n because lambdas capture variables, and a for-loop variable is a
            // single variable shared by every pass.
            int n = p;
            Play.Object("Spawn" + p, go =>
            {
                go.tag = "Respawn";
                // Spawn points stand 400 apart on x at height 500: player 1 at (400, 500, 0),
                // player 2 at (800, 500, 0).
                go.transform.position = new Vector3(n * 400f, 500f, 0f);
                go.AddComponent<PlayerSpawnPoint>().playerNumber = n;
            });
            controls[p - 1] = Controls(p);
            texts[p - 1] = Text(p);
        }
        return Play.Object("Director", go =>
        {
            // rulesFirst decides whether the rules' components go on before the Director or after
            // it and its transition and tracker. By default they come after, so a rules action can
            // fetch the Director with GetComponent, as the cowboy test does.
            if (rulesFirst)
                rules(go);
            var director = go.AddComponent<Director>();
            director.playerControls = controls;
            director.tweenTexts = texts;
            // Each score display is a new "score" child under that player's TweenText object.
            director.scoreDisplays = texts.Select(t => Host.Child(t.gameObject, "score").transform).ToArray();
            director.whiteIn = go.AddComponent<FullScreenTransition>();
            director.whiteIn.whiteIn = Host.Child(go, "white").transform;
            go.AddComponent<AchievementTracker>();
            if (!rulesFirst)
                rules(go);
        }).GetComponent<Director>();
    }

    // The engine's collision of an aircraft with the ground.
    public static void Crash(GameObject aero)
    {
        // An existing "Ground" object is reused, so crashing a wreck a second time, as the island
        // tests do, sends the same collider.
        var ground = GameObject.Find("Ground") ?? Play.Object("Ground", go => go.AddComponent<BoxCollider>());
        // The aircraft receives OnCollisionEnter directly, with the ground's BoxCollider as the
        // other collider.
        aero.SendMessage("OnCollisionEnter", new Collision { collider = ground.GetComponent<Collider>() });
    }
}

public class DuelTests
{
    // The duel aircraft: a kill count on its graphics, a gun and a charged cannon mounted.
    static GameObject Duelist()
    {
        // Built on Arena.Aero with its default 100 hit points. The kill-count TextMesh goes under
        // the graphics child that Aero already made.
        var aero = Arena.Aero("duelist");
        aero.AddComponent<CowboyFighter>();
        Host.Child(aero.transform.Find("graphics").gameObject, "killcount").AddComponent<TextMesh>();
        foreach (var group in new[] { "primary", "secondary" })
            FoxRunTests.Group(aero, group, FoxRunTests.BulletPrefab(group + "_shot"), 0.1f);
        return aero;
    }

    // Cowboy controls on a duel aircraft set in the scene: the gun fires while Fire is held, a tap
    // on Target thrusts, Special charges the cannon and fires it on release once charged, and a
    // damaged aircraft heals after ten quiet seconds.
    [Fact]
    public void CowboyControlsFireChargeAndHeal() { Isolated.Run(Cowboy, Isolated.NewFolder()); }

    static void Cowboy(string folder)
    {
        var aero = Duelist();
        // Booting registers the prefab. The duelist flown here is an instance of it placed at
        // height 500, not one spawned by the Director.
        Arena.Booted(folder, aero);
        var duelist = Object.Instantiate(aero, new Vector3(0, 500, 0), Quaternion.identity);
        var charge = Host.Prefab("Charge");
        charge.AddComponent<AudioSource>();
        charge.AddComponent<ParticleSystem>();
        Host.Child(charge, "glow").AddComponent<ParticleSystem>();
        var ready = Host.Prefab("Ready");
        // Player 1's controls fly the placed duelist. CowboyControls is added through more, after
        // the standard control components, with the charge and ready effect prefabs.
        Arena.Controls(1, duelist.transform, go =>
        {
            var cowboy = go.AddComponent<CowboyControls>();
            cowboy.secondaryChargeEffectPrefab = charge;
            cowboy.secondaryChargeReadyPrefab = ready;
        });
        // The Director gets no controls or spawn points of its own. Free flight is set through the
        // rules action, which runs after the Director has been added.
        Arena.Director(0, go => go.GetComponent<Director>().freeFlight = true);
        Host.MousePosition(new Vector3(Screen.width / 2, Screen.height / 2, 0));
        Host.Frames(2);
        // Collects the live bullets of one kind fired by the duelist, matching the "(Clone)"
        // suffix Unity gives instantiated objects.
        Bullet[] Shots(string name) { return Object.FindObjectsOfType<Bullet>().Where(b => b.name == name + "(Clone)" && b.owner == duelist).ToArray(); }

        Host.Action(0, "Fire", 1f);
        Host.Seconds(0.5f);
        Host.Action(0, "Fire", 0f);
        // Holding Fire for half a second must give between 3 and 6 primary shots: a range, not an
        // exact count.
        Assert.InRange(Shots("primary_shot").Length, 3, 6);

        var airfoil = duelist.GetComponent<Airfoil>();
        // The throttle is read before the Target tap, so the next frame can show that it rose.
        float throttle = airfoil.throttle;
        Host.PressAction(0, "Target");
        Host.Frame();
        Assert.True(airfoil.throttle > throttle);

        Host.PressAction(0, "Special");
        Host.Action(0, "Special", 1f);
        // Special is pressed and then held at full. At 0.5 s the charge effect exists but the
        // ready effect does not. By 1.1 s exactly one ready effect has appeared.
        Host.Seconds(0.5f);
        Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Charge(Clone)");
        Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name == "Ready(Clone)");
        Host.Seconds(0.6f);
        Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "Ready(Clone)");
        // Releasing after the ready effect fires exactly one secondary shot within two frames and
        // removes the charge effect.
        Host.Action(0, "Special", 0f);
        Host.Frames(2);
        Assert.Single(Shots("secondary_shot"));
        Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name == "Charge(Clone)");
        // Held past the fire window the charge fizzles; the release then fires nothing.
        Host.PressAction(0, "Special");
        Host.Action(0, "Special", 1f);
        Host.Seconds(2f);
        Host.Action(0, "Special", 0f);
        Host.Frames(2);
        Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name == "Charge(Clone)");
        // The count still includes the first secondary shot, so a total of one means the second
        // release added none.
        Assert.Single(Shots("secondary_shot"));
        Play.NoExceptions();

        var hull = duelist.GetComponent<Destroyable>();
        // A primary shot is made to hit the duelist itself. The assert expects 25 of the 100 hit
        // points gone, leaving 75.
        Shots("primary_shot")[0].SendMessage("OnTriggerEnter", duelist.GetComponent<Collider>());
        Assert.Equal(75, hull.currentHitPoints);
        // Nine seconds later nothing has healed. The return to 100 must then finish within the
        // bound of 200 given to Play.Until.
        Host.Seconds(9f);
        Assert.Equal(75, hull.currentHitPoints);
        Assert.True(Play.Until(() => hull.currentHitPoints == 100, 200));
        Play.NoExceptions();
    }

    /// <summary>
    /// Builds the duel scene's objects when it loads: split-screen PvP mode, then a two-player
    /// Director. Its rules end the duel at a score of 2, and its own TweenText shows the round
    /// messages checked later.
    /// </summary>
    static void DuelScene()
    {
        Play.Object("GameModeSetter", go => go.AddComponent<GameModeSetter>().mode = GameMode.PvP_Splitscreen);
        Arena.Director(2, go =>
        {
            go.AddComponent<DuelGameRules>().maxScore = 2;
            go.AddComponent<TweenText>().waveDisplay = Host.Child(go, "score").AddComponent<TextMesh>();
        });
    }

    // Once both players join, the title starts the two-player duel; each crash scores for the
    // other player and the round starts again with the scores kept; at the top score the duel
    // ends and goes to the title.
    [Fact]
    public void DuelScoresRoundsUntilTheTopScore() { Isolated.Run(Duel, Isolated.NewFolder()); }

    static void Duel(string folder)
    {
        Arena.Booted(folder, Duelist());
        // Builds each scene's objects as it loads. The title gets CowboyTitle with its P1, P2 and
        // instructions graphics; the duel scene gets its Director. Other scenes get nothing.
        Host.SceneLoaded += (scene, mode) =>
        {
            if (scene == "duel_title")
                Play.Object("CowboyTitle", go =>
                {
                    go.AddComponent<AudioSource>();
                    var title = go.AddComponent<CowboyTitle>();
                    title.P1Graphics = Host.Child(go, "P1").transform;
                    title.P2Graphics = Host.Child(go, "P2").transform;
                    title.singleplayerInstructions = Host.Child(go, "instructions").transform;
                });
            else if (scene == "duel")
                DuelScene();
        };
        // A leftover score of 1 to 1 is stored before the title loads; two frames later the test
        // expects the title to have deleted it.
        PlayerPrefs.SetString("duel_score", "{\"score\":{\"1\":1,\"2\":1}}");
        SceneManager.LoadScene("duel_title");
        Host.Frames(2);
        Assert.False(PlayerPrefs.HasKey("duel_score"));
        // Player 1 joining alone does not start the duel; player 2 joining does.
        Host.PressAction(0, "UISubmit");
        Host.Seconds(6f);
        Assert.Equal("duel_title", Host.ActiveScene);
        Host.PressAction(1, "UISubmit");
        // The active scene switches only after both joins, within the bound of 400; the player
        // count is then 2.
        Assert.True(Play.Until(() => Host.ActiveScene == "duel", 400));
        Host.Frames(5);
        Assert.Equal(2, GameSettings.playerCount);

        // Each round, once launched, player 2 crashes, which scores for player 1; the first round
        // starts again with the score kept, the second reaches the top score.
        for (int round = 1; round <= 2; round++)
        {
            // Each round allows seven seconds for both players to be launched before the Director
            // is read.
            Host.Seconds(7f);
            // Director.Instance is read again each round because the restart brings a new
            // Director.
            var director = Director.Instance;
            Assert.Equal(2, director.PlayerCount);
            // players[1] is player 2's fighter, the one that crashes, so every round scores for
            // player 1.
            var victim = director.players[1];
#pragma warning disable 618
            // GetComponentInChildren returns the first ParticleSystem under the victim. Its
            // emission is 0 in flight and above 0 after the crash.
            var smoke = victim.GetComponentInChildren<ParticleSystem>();
            Assert.Equal(0f, smoke.emissionRate);
            Arena.Crash(victim.gameObject);
            Assert.True(smoke.emissionRate > 0f);
#pragma warning restore 618
            Host.Frame();
            if (round == 1)
            {
                // After round one the stored score is 1 for player 1 and 0 for player 2, so the 1
                // to 1 stored earlier did not carry over. Spaces are stripped before comparing.
                Assert.Equal("{\"score\":{\"1\":1,\"2\":0}}", PlayerPrefs.GetString("duel_score").Replace(" ", ""));
                Assert.Equal("X\n\n\nScratch One!\n\n\n", director.GetComponent<TweenText>().waveDisplay.text);
                // A new Director appears within the bound of 400 while the scene is still "duel":
                // the round restarts without leaving the duel scene.
                Assert.True(Play.Until(() => Director.Instance != director, 400));
                Assert.Equal("duel", Host.ActiveScene);
            }
        }
        // After round two, player 1's two points read XX with the winner message, and the stored
        // score has been deleted.
        Assert.Equal("XX\n\n\nWinner!\n\n\n", Director.Instance.GetComponent<TweenText>().waveDisplay.text);
        Assert.False(PlayerPrefs.HasKey("duel_score"));
        // The duel scene stays for nine seconds, then moves to the title within the bound of 200.
        Host.Seconds(9f);
        Assert.Equal("duel", Host.ActiveScene);
        Assert.True(Play.Until(() => Host.ActiveScene == "title", 200));
        Play.NoExceptions();
    }
}
