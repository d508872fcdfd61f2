/*
 * Tests that boot each case in its own folder through Isolated.Run, build scene objects with
 * Play.Object so their fields are set before they wake, drive frames and input through Host, and
 * then check scene changes, save files and component state. When a scene's own objects are needed,
 * a Host.SceneLoaded handler builds them as that scene loads. Each test ends with
 * Play.NoExceptions, so any exception logged in Host.Errors during the run fails it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Components the scenes hold as they are: each runs its messages in a plausible scene.
public class SceneComponentTests
{
    // The booth menu's island button writes the preset progress and loadout and loads the island;
    // the demo menu shows the version, and its cancel quits to the shop page.
    [Fact]
    public void BoothAndDemoMenus() { Isolated.Run(Menus, Isolated.NewFolder()); }

    static void Menus(string folder)
    {
        // The one aero prefab serves as the mission target's prefab and as the aircraft of every
        // booth loadout, which is why "booth_aero" turns up in the loadout name, the upgrades and
        // PlayerOptions_1.sav.
        var aero = Arena.Aero("booth_aero");
        var settings = Arena.Booted(folder, aero);
        var target = ScriptableObject.CreateInstance<EnemyDescription>();
        target.name = "target";
        target.prefab = aero;
        settings.missionTargetDescriptions = new List<EnemyDescription> { target };
        // Built active and then switched off by hand, so extra.activeSelf being true after the
        // next frame shows that the booth menu turned it back on.
        var extra = Play.Object("BoothOnly", go => { });
        extra.SetActive(false);
        // The title is built inactive and never activated here, so its TitleMenu and transition
        // don't wake; the booth only holds a reference to it.
        var title = new GameObject("Title");
        title.SetActive(false);
        title.AddComponent<TitleMenu>().whiteOut = title.AddComponent<FullScreenTransition>();
        title.GetComponent<FullScreenTransition>().whiteIn = Host.Child(title, "white").transform;
        var button = Play.Object("BoothMenu", go =>
        {
            var booth = go.AddComponent<BoothMenu>();
            booth.titleMenu = title.GetComponent<TitleMenu>();
            booth.boothOnlyStuff = new[] { extra.transform };
            // Four loadouts, each with the same aero.
            booth.loadouts = Enumerable.Range(0, 4).Select(i => new Loadout { aeroPrefab = aero }).ToArray();
            // The test clicks this button through onClick.Invoke, which calls Play_Blue without
            // moving the menu cursor.
            var b = Host.Child(go, "blue").AddComponent<Button>();
            b.onClick.AddListener(booth.Play_Blue);
        }).GetComponentInChildren<Button>();
        Host.Frame();
        Assert.True(extra.activeSelf);
        button.onClick.Invoke();
        Assert.True(GameSettings.disableStalling);
        Assert.Equal("booth_aero", GameSettings.GetSettings(1).CurrentLoadoutName);
        Assert.Equal(2, GameSettings.GetProgress(1).upgrades["booth_aero"]);
        // The island must load within 200 frames; the save files are checked only after that.
        Assert.True(Play.Until(() => Host.ActiveScene == "island_1_blue", 200));
        Assert.True(File.Exists(Play.Save(folder, "PlayerProgress_1.sav")));
        Assert.Contains("booth_aero", Play.Read(folder, "PlayerOptions_1.sav"));

        // Builds the DemoMenu when the demo buy scene loads, with its version text on the same
        // object.
        Host.SceneLoaded += (scene, mode) =>
        {
            if (scene == GameSettings.demoBuyScene)
                Play.Object("DemoMenu", go => go.AddComponent<DemoMenu>().versionText = go.AddComponent<Text>());
        };
        SceneManager.LoadScene(GameSettings.demoBuyScene);
        Host.Frames(2);
        Assert.Equal(GameSettings.versionName, Object.FindObjectOfType<DemoMenu>().versionText.text);
        // Cancel is checked by two results: the host records a quit request and an opened URL.
        // Submit then has to lead back to the title.
        Host.PressAction(0, "UICancel");
        Host.Frame();
        Assert.True(Host.QuitRequested);
        Assert.NotNull(Host.OpenedUrl);
        Host.PressAction(0, "UISubmit");
        Assert.True(Play.Until(() => Host.ActiveScene == "title", 200));

        // The GameMaster scene's loader brings in its default scene once.
        int loads = 0;
        // Counts loads of the default scene; with exactly 1 after five frames, the loader brought
        // it in once and did not load it again on later frames.
        Host.SceneLoaded += (scene, mode) =>
        {
            if (scene == SceneLoader.masterSceneName)
                Play.Object("SceneLoader", go => go.AddComponent<SceneLoader>());
            else if (scene == SceneLoader.defaultSceneName)
                loads++;
        };
        SceneManager.LoadScene(SceneLoader.masterSceneName);
        Host.Frames(5);
        Assert.Equal(1, loads);
        Play.NoExceptions();
    }

    /// <summary>
    /// Three vertices and no triangles are enough here, because the assertions read only
    /// mesh.uv[0].
    /// </summary>
    static Mesh Quad()
    {
        return new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.forward } };
    }

    // The overworld: the day/night clock starts from the saved time and drives the sun, and runs
    // on while the character moves; the renderer draws the land around the focus, coloured from
    // the palette by biome; a colorizer follows its colour index.
    [Fact]
    public void OverworldPrototype() { Isolated.Run(Overworld, Isolated.NewFolder()); }

    static void Overworld(string folder)
    {
        Play.Booted(folder);
        Host.Resource("Effects/effect_fullscreenfade_fromblack", Host.Prefab("fade"));
        // The saved clock time is noon, so after two frames the sun is expected at 90 degrees on x
        // with the clock's full max_sunlight intensity.
        PlayerPrefs.SetString("currentTime", new DateTime(2000, 1, 1, 12, 0, 0).Ticks.ToString());
        RenderSettings.skybox = new Material((Shader)null);
        var palette = Play.Object("Palette", go => go.AddComponent<PaletteTexture>()).GetComponent<PaletteTexture>();
        var chunk = Host.Prefab("Hex");
        Host.Child(chunk, "hex_piece_1").AddComponent<MeshFilter>().sharedMesh = Quad();
        var world = Play.Object("Overworld", go =>
        {
            var gen = go.AddComponent<SkyRogueContinentGenerator>();
            // Disabled, so its Start and Update don't run, and the grids below are filled by hand.
            gen.enabled = false;
            gen.width = gen.height = 4;
            gen.grid = new float[4, 4];
            gen.temperatureGrid = new float[4, 4];
            gen.moistureGrid = new float[4, 4];
            // Only two cells have height. Cell (1,1) at 0.5, warm (0.6) and wet (0.9), is the
            // swamp cell, and cell (2,1) at 0.9 and cold (0.1) is the snow cell. Every other cell
            // stays 0 and is sea, which is why exactly two hexes are awaited under the scenery.
            gen.grid[1, 1] = 0.5f;
            gen.temperatureGrid[1, 1] = 0.6f;
            gen.moistureGrid[1, 1] = 0.9f;
            gen.grid[2, 1] = 0.9f;
            gen.temperatureGrid[2, 1] = 0.1f;
            var overworld = go.AddComponent<global::Overworld>();
            overworld.continentGen = gen;
            overworld.chunkPrefab = chunk;
            overworld.scenery = Host.Child(go, "Scenery").transform;
        }).GetComponent<global::Overworld>();
        var sun = Play.Object("Sun", go => go.AddComponent<Light>()).GetComponent<Light>();
        var clock = Play.Object("DayNight", go => go.AddComponent<DayNightCycle>().sunlight = sun).GetComponent<DayNightCycle>();
        Play.Object("Character", go =>
        {
            // The character is its own renderer focus, so the land is drawn around its position.
            go.transform.position = new Vector3(1, 0, 1);
            var controller = go.AddComponent<OverworldController>();
            controller.overworld = world;
            controller.dayNight = clock;
            var renderer = go.AddComponent<OverworldRenderer>();
            renderer.focus = go.transform;
            renderer.focusRadius = 8;
        });
        var colorized = Play.Object("Colorized", go =>
        {
            go.AddComponent<MeshFilter>().sharedMesh = Quad();
            var c = go.AddComponent<PaletteColorizer>();
            c.palette = palette;
            // The index starts at 6 and is set to 3 below; one frame later uv[0] has to match the
            // new palette offset.
            c.colorIndex = 6;
        });
        Host.Frames(2);
        Assert.Equal(90f, sun.transform.eulerAngles.x, 1);
        Assert.Equal(clock.max_sunlight, sun.intensity, 3);
        Assert.Equal(palette.GetColorOffset(6), colorized.GetComponent<MeshFilter>().mesh.uv[0]);
        colorized.GetComponent<PaletteColorizer>().colorIndex = 3;
        Host.Frame();
        Assert.Equal(palette.GetColorOffset(3), colorized.GetComponent<MeshFilter>().mesh.uv[0]);

        // Land cells become coloured hexes under the scenery; the sea stays empty.
        Assert.True(Play.Until(() => world.scenery.childCount == 2, 60));
        // Reads uv[0] of the first child of the hex named "(x,y)" under the scenery.
        Vector2 Uv(string cell) { return world.scenery.Find(cell).GetChild(0).GetComponent<MeshFilter>().mesh.uv[0]; }
        Assert.Equal(palette.GetColorOffset(world.GetBiomeColorIndex("swamp")), Uv("(1,1)"));
        Assert.Equal(palette.GetColorOffset(world.GetBiomeColorIndex("snow")), Uv("(2,1)"));

        // Moving the character adds twice the clock's own pace.
        var before = clock.gameTime;
        // First measures how many game seconds pass in one second with no input. With the axis
        // held, the clock must advance three times that, its own pace plus twice more. For
        // example, 60 game seconds standing still means about 180 while moving, compared at zero
        // decimals.
        Host.Seconds(1f);
        double still = (clock.gameTime - before).TotalSeconds;
        Host.Axis("Horizontal_1", 1f);
        before = clock.gameTime;
        Host.Seconds(1f);
        Assert.Equal(still * 3, (clock.gameTime - before).TotalSeconds, 0);

        // Bay doors swing open, then back shut when closed again.
        var bay = Play.Object("BayDoors", go =>
        {
            var doors = go.AddComponent<BayDoors>();
            doors.leftDoor = Host.Child(go, "left").transform;
            doors.rightDoor = Host.Child(go, "right").transform;
            // At 100 per second, two seconds open the doors and two more close them again; the
            // left door then has to be within 0 to 2 degrees of shut.
            doors.openSpeed = 100f;
        }).GetComponent<BayDoors>();
        bay.open = true;
        Host.Seconds(2f);
        bay.open = false;
        Host.Seconds(2f);
        Assert.InRange(Mathf.DeltaAngle(0f, bay.leftDoor.eulerAngles.z), 0f, 2f);
        Play.NoExceptions();
    }

    // The input debug screen shows the player's sticks on its circles; Christmas puts its fighter,
    // weapons and enemy first; the backend caller runs queued calls at the platform's rate, in
    // unscaled time.
    [Fact]
    public void DebugScreenChristmasAndBackend() { Isolated.Run(Debugging, Isolated.NewFolder()); }

    static void Debugging(string folder)
    {
        var settings = Arena.Booted(folder, Arena.Aero("aero"));
        // The first starting aero is placed 500 units up as the player's aircraft.
        var aircraft = Object.Instantiate(settings.startingAeros[0], new Vector3(0, 500, 0), Quaternion.identity);
        // Four circles, each with a "dot" child that InputDebug moves. A Roll of 0.5 puts circle
        // 0's dot at x 0.25, and a Throttle of -1 puts circle 2's dot at y -0.5, half the axis
        // value in both cases.
        var circles = Enumerable.Range(0, 4).Select(i => Play.Object("circle" + i, go =>
        {
            go.AddComponent<DebugInputCircle>();
            Host.Child(go, "dot");
        }).GetComponent<DebugInputCircle>()).ToArray();
        Arena.Controls(1, aircraft.transform, go =>
        {
            var debug = go.AddComponent<InputDebug>();
            debug.controls = go.GetComponent<FlightController>();
            debug.stickCircle = circles;
        });
        Arena.Director(0, go => go.GetComponent<Director>().freeFlight = true);
        var rotator = Play.Object("rotator", go => go.AddComponent<DebugInputRotator>());
        Host.Action(0, "Roll", 0.5f);
        Host.Action(0, "Throttle", -1f);
        Host.Frames(3);
        Assert.Equal(new Vector3(0.25f, 0, 0), circles[0].transform.GetChild(0).localPosition);
        Assert.Equal(new Vector3(0, -0.5f, 0), circles[2].transform.GetChild(0).localPosition);
        Assert.True(circles[3].gameObject.activeSelf);
        Assert.Equal(Quaternion.identity, rotator.transform.rotation);

        var enemies = ScriptableObject.CreateInstance<EnemySet>();
        // The difficulty settings and their enemy set are built first, so the Xmas settings find
        // them when they wake and can add their enemy there.
        Play.Object("Difficulty", go => go.AddComponent<DifficultySettings>().enemySet = enemies);
        var santa = Host.Prefab("santa");
        var xmas = Play.Object("Xmas", go =>
        {
            var x = go.AddComponent<XmasSettings>();
            x.isXmas = true;
            x.santaFighter = santa;
            x.santaWeapons = new[] { Host.Prefab("snowballs") };
            x.santaEnemy = ScriptableObject.CreateInstance<EnemyDescription>();
        }).GetComponent<XmasSettings>();
        // Once Xmas wakes, the santa fighter has to be the first starting aero, the snowballs the
        // first weapon, and the santa enemy the last in the enemy list.
        Assert.Same(santa, settings.startingAeros[0]);
        Assert.Equal("snowballs", settings.startingWeaponPrefabs[0].name);
        Assert.Same(xmas.santaEnemy, enemies.enemyList.Last());

        int calls = 0;
        // With time scale 0, the calls can only move on in unscaled time. Of the two queued calls,
        // one runs on the first frame and the second only after another 0.12 seconds.
        Time.timeScale = 0f;
        BackendCaller.Call(default(BackendService), () => calls++);
        BackendCaller.Call(default(BackendService), () => calls++);
        Host.Frame();
        Assert.Equal(1, calls);
        Host.Seconds(0.12f);
        Assert.Equal(2, calls);
        Play.NoExceptions();
    }
}
