using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// World generation, environments, custom missions and free flight: the island scenes' objects
/// built as the engine loads them, and what the game's code places and applies in them.
/// </summary>
public class WorldTests
{
    // ---- the host's part: prefabs, resources and the island scenes' objects ----

    static GameObject Prefab(string name, params Type[] components)
    {
        var prefab = Host.Prefab(name);
        foreach (var type in components)
            prefab.AddComponent(type);
        return prefab;
    }

    static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        var child = Host.Child(parent, name);
        foreach (var type in components)
            child.AddComponent(type);
        return child;
    }

    // The settings asset's resource bundle, as the build packs it.
    static void Resources(params (string path, Object asset)[] assets)
    {
        GameSettings.Instance.resourceBundle.Init(assets.ToDictionary(a => a.path, a => a.asset));
    }

    static Texture2D Texture(params Color[] column)
    {
        var texture = new Texture2D(1, column.Length);
        for (int y = 0; y < column.Length; y++)
            texture.SetPixel(0, y, column[y]);
        return texture;
    }

    // The team colours every island holds, with the impact effect they copy per team.
    static void Teams()
    {
        var impact = Prefab("Impact", typeof(ParticleSystem), typeof(MeshRenderer));
        Play.Object("TeamSettings", go =>
        {
            var teams = go.AddComponent<TeamSettings>();
            teams.baseTeamMaterial = new Material((Shader)null);
            teams.teamPalettes = new Texture2D[3];
            teams.teamDecals = new Texture2D[3];
            teams.baseImpactEffectPrefab = impact;
        });
    }

    static void Difficulty()
    {
        var set = ScriptableObject.CreateInstance<EnemySet>();
        set.enemyList = new List<EnemyDescription>();
        Play.Object("DifficultySettings", go => go.AddComponent<DifficultySettings>().enemySet = set);
    }

    // The island object: continent generator, site generator, overworld and site renderer, with
    // the scenery root and the player's start beside it. build sets the inspector's values.
    static SiteRenderer Island(Action<SkyRogueContinentGenerator, SiteRenderer> build)
    {
        var scenery = new GameObject("Scenery");
        var start = new GameObject("PlayerStart");
        start.transform.position = new Vector3(400, 0, -300);
        SiteRenderer site = null;
        Play.Object("Island", go =>
        {
            var generator = go.AddComponent<SkyRogueContinentGenerator>();
            var sites = go.AddComponent<SiteGenerator>();
            var overworld = go.AddComponent<Overworld>();
            site = go.AddComponent<SiteRenderer>();
            overworld.continentGen = generator;
            overworld.chunkSize = new Vector2(15, 15);
            overworld.maxElevation = 100;
            sites.overworld = overworld;
            sites.continentGenerator = generator;
            site.overworld = overworld;
            site.sceneryRoot = scenery.transform;
            site.playerStartRoot = start.transform;
            build(generator, site);
        });
        return site;
    }

    static List<GameObject> Named(string name)
    {
        return Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name.Replace("(Clone)", "") == name).ToList();
    }

    static RectTransform UI(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return (RectTransform)go.transform;
    }

    // A menu as the title scene holds it: the cursor (MenuController) over the buttons before the
    // list and the list built from its inactive template (a "Text" child), with the menu's own
    // component receiving the clicks.
    static T Menu<T>(int buttonsBefore, Action<T, MenuController, GUITemplateList> build) where T : MonoBehaviour
    {
        T menu = null;
        Play.Object(typeof(T).Name, go =>
        {
            var controller = go.AddComponent<MenuController>();
            controller.eventReceiver = go.transform;
            controller.buttons = new List<RectTransform>();
            for (int i = 0; i < buttonsBefore; i++)
                controller.buttons.Add(UI("Button" + i, go.transform));
            var list = UI("List", go.transform);
            var item = UI("Item", list);
            item.gameObject.SetActive(false);
            UI("Text", item).gameObject.AddComponent<UnityEngine.UI.Text>();
            var templates = list.gameObject.AddComponent<GUITemplateList>();
            templates.template = item.gameObject.AddComponent<GUITemplate>();
            controller.buttons.Add(list);
            menu = go.AddComponent<T>();
            build(menu, controller, templates);
        });
        return menu;
    }

    static List<string> Labels(Component menu)
    {
        return menu.transform.Find("List").GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text).ToList();
    }

    // The player moves the cursor down to the entry with this label and presses submit.
    static void Choose(Component menu, int buttonsBefore, string label)
    {
        Host.Frame();
        for (int i = Labels(menu).IndexOf(label) + buttonsBefore; i > 0; i--)
        {
            Host.PressAction(0, "UIVertical", -1);
            Host.Frame();
        }
        Host.PressAction(0, "UISubmit");
        Host.Frame();
    }

    static string ModPack(string folder)
    {
        return Path.Combine(Play.Persistent(folder), "Mod", "Pack");
    }

    // A mod environment folder: the palette (sun, ambient, fog, cloud), the ground, sky and water
    // pictures and the tree data.
    static void ModEnvironment(string folder, string name, string json)
    {
        string root = Path.Combine(ModPack(folder), "Environments", name);
        Directory.CreateDirectory(root);
        File.WriteAllBytes(Path.Combine(root, "environment.png"), Texture(Color.red, Color.green, Color.magenta, Color.yellow).EncodeToPNG());
        foreach (var file in new[] { "ground.png", "skybox.png", "water.png" })
            File.WriteAllBytes(Path.Combine(root, file), Texture(Color.black).EncodeToPNG());
        File.WriteAllText(Path.Combine(root, "environment.json"), json);
    }

    static EnvironmentSettings BuiltInEnvironment(string name, Color fog)
    {
        var settings = ScriptableObject.CreateInstance<EnvironmentSettings>();
        settings.name = name;
        settings.environmentPalette = Texture(Color.white, Color.gray, fog, Color.white);
        settings.groundPalette = settings.skyboxTexture = settings.waterTexture = Texture(fog);
        return settings;
    }

    // The environment menu of the title scene; the player picks the entry with this label.
    static EnvironmentMenu ChooseEnvironment(string label)
    {
        var menu = Menu<EnvironmentMenu>(0, (m, controller, list) =>
        {
            m.controller = controller;
            m.buttonList = list;
        });
        Choose(menu, 0, label);
        return menu;
    }

    // The island's environment: sun, sky, water and clouds, and the object holding the override
    // and the setup (the override listed first, so it wakes first).
    static void Environment(SiteRenderer site, EnvironmentSettings fallback, params (string scene, EnvironmentSettings settings)[] perScene)
    {
        var sky = new GameObject("Skysphere");
        sky.AddComponent<MeshRenderer>();
        var water = new GameObject("Water");
        Child(water, "Tile", typeof(MeshRenderer));
        var cloud = Prefab("Cloud");
        Child(cloud, "Puff", typeof(MeshRenderer));
        CloudSpawner clouds = null;
        Play.Object("Clouds", go =>
        {
            clouds = go.AddComponent<CloudSpawner>();
            clouds.root = go.transform;
            clouds.prefabs = new[] { cloud };
            clouds.altitudes = new[] { 500f };
            clouds.counts = new[] { new Vector2(4, 5) };
            clouds.size = new Vector2(600, 600);
        });
        Play.Object("Environment", go =>
        {
            var choice = Host.Component<EnvironmentSettingsOverride>(go);
            choice.sceneNames = perScene.Select(p => p.scene).ToArray();
            choice.settings = perScene.Select(p => p.settings).ToArray();
            var setup = Host.Component<EnvironmentSetup>(go);
            setup.settings = fallback;
            setup.sun = new GameObject("Sun").AddComponent<Light>();
            setup.skySphere = sky.transform;
            setup.waterRoot = water.transform;
            setup.clouds = clouds;
            setup.siteRenderer = site;
            setup.overworld = site != null ? site.overworld : null;
            setup.waterBaseMaterial = setup.skyboxBaseMaterial = setup.cloudBaseMaterial = setup.groundBaseMaterial = new Material((Shader)null);
        });
    }

    // The title screen's TitleMenu, only as far as BeginGame goes: its own screen (sign-in, the
    // attract-mode flight) is the title's job, so here it stays asleep.
    static TitleMenu Title()
    {
        var go = new GameObject("TitleMenu");
        go.SetActive(false);
        var title = go.AddComponent<TitleMenu>();
        title.menuRoot = new GameObject("MenuRoot").transform;
        title.whiteOut = new GameObject("WhiteOut").AddComponent<FullScreenTransition>();
        title.whiteOut.whiteIn = new GameObject("White").transform;
        return title;
    }

    // ---- 1. World generation ----

    // A campaign island (the third, with a mission of two fortresses): the continent is generated
    // from the seed and scaled by the difficulty, the sites are placed on it, the spawners in the
    // placed prefabs place theirs, and the continent's maps saved by the generator load back.
    [Fact]
    public void CampaignIslandIsGeneratedAndPopulated()
    {
        Isolated.Run(GenerateIsland, Isolated.NewFolder());
    }

    static void GenerateIsland(string folder)
    {
        Play.Booted(folder);
        var target = ScriptableObject.CreateInstance<EnemyDescription>();
        target.prefab = Prefab("Fortress", typeof(Destroyable), typeof(Description));
        target.shortName = "Fort";
        Resources(("Enemies/Fortress", target));
        // What the campaign left: the third island, with its mission chosen.
        var progress = GameSettings.GetProgress(1);
        progress.islandNum = 3;
        progress.currentMission = new MissionDescription { targetDescriptionName = "Fortress", targetCount = 2 };
        GameSettings.Instance.PlayerPermanentData.tutorialComplete = true;
        // The engine's random state, fixed so that the layout is the same on every run.
        UnityEngine.Random.seed = 1234;

        Teams();
        Difficulty();
        var outpost = Prefab("Outpost");
        var picker = Child(outpost, "Picker").AddComponent<RandomSpawner>();
        picker.possiblePrefabs = new List<GameObject> { Prefab("Hut", typeof(Destroyable)), Prefab("Barn", typeof(Destroyable)) };
        picker.weights = new List<float> { 1, 1 };
        var rig = Prefab("Rig");
        Child(rig, "CraneSpot").AddComponent<PrefabSpawner>().prefab = Prefab("Crane");
        var flak = Prefab("Flak", typeof(TowerBaseSpawner));
        Child(flak, "Gun", typeof(Destroyable));
        flak.GetComponent<TowerBaseSpawner>().landBase = Child(flak, "LandBase").transform;
        flak.GetComponent<TowerBaseSpawner>().seaBase = Child(flak, "SeaBase").transform;
        var grove = Prefab("Grove");
        var trees = grove.AddComponent<TreeSpawner>();
        trees.prefabs = new[] { Prefab("Pine") };
        trees.minCount = 2;
        trees.maxCount = 4;
        Environment(null, BuiltInEnvironment("Blue", Color.blue));
        var site = Island((generator, s) =>
        {
            generator.generateNew = true;
            generator.scaleSizeWithDifficulty = true;
            generator.width = generator.height = 40;
            generator.numCanyons = generator.numPlateaus = 1;
            s.spotPrefabs = new[] { outpost };
            s.seaPrefabs = new[] { rig };
            s.defensePrefabs = new[] { flak };
            s.seaDefensePrefab = flak;
            s.seaPatrolPrefabs = new[] { Prefab("Frigate") };
            s.airShipPrefabs = new[] { Prefab("Zeppelin") };
            s.airbasePrefabs = new[] { Prefab("Airbase") };
            s.carrierPrefabs = new[] { Prefab("Carrier") };
            s.airPatrolPrefabs = new[] { Prefab("Patrol") };
            s.treePrefabs = new[] { grove };
            s.treeCoverage = 0.1f;
            s.landSites = 5;
            s.seaSites = 2;
            s.airbaseCount = 2;
            s.airShipCount = 1;
            s.seaPatrolCount = 1;
        });
        Host.Frames(150);
        Play.NoExceptions();

        // The continent: 40 * sqrt(1.2) cells a side on the third island, sea at its edges.
        var continent = site.GetComponent<SkyRogueContinentGenerator>();
        Assert.Equal(new[] { 44, 44, 44, 44 }, new[] { continent.grid.GetLength(0), continent.grid.GetLength(1), continent.temperatureGrid.GetLength(0), continent.moistureGrid.GetLength(1) });
        Assert.All(continent.grid.Cast<float>(), h => Assert.InRange(h, 0f, 1f));
        Assert.Equal(0f, continent.grid[0, 20]);
        Assert.Equal(SkyRogueContinentGenerator.biomeColors["ocean"], continent.terrainTex.GetPixel(0, 20));
        Assert.True(continent.grid.Cast<float>().Count(h => h > 0) > 44 * 44 / 4);

        // Heights are the grid's times maxElevation (100): land from 10, sea at 0. Counts are the
        // inspector's grown by the difficulty (x1.2 on the third island).
        Func<GameObject, float> y = g => g.transform.position.y;
        var forts = Named("Fortress");
        Assert.Equal(2, forts.Count);
        Assert.All(forts, f => Assert.True(f.GetComponent<CommandCenter>() && f.GetComponent<Description>().shortName == "Fort" && y(f) >= 10 && f.transform.position.z >= 149));
        Assert.Equal(6, Named("Outpost").Count(o => y(o) >= 10));
        var buildings = Named("Hut").Concat(Named("Barn")).ToList();
        Assert.Equal(6, buildings.Count(b => b.transform.parent.name == "Outpost" && b.GetComponent<Destroyable>().team == 2));
        Assert.Equal(2, Named("Rig").Count(r => y(r) == 0 && r.transform.Find("Crane")));
        Assert.Empty(Object.FindObjectsOfType<RandomSpawner>());
        Assert.Empty(Object.FindObjectsOfType<PrefabSpawner>());
        var flaks = Named("Flak");
        Assert.All(flaks, f => Assert.Equal(y(f) <= 0.1f ? "SeaBase" : "LandBase", f.transform.Cast<Transform>().Single(c => c.name.EndsWith("Base")).name));
        Assert.Contains(flaks, f => y(f) == 0);
        Assert.Contains(flaks, f => y(f) >= 10);
        Assert.Equal(2, Named("Airbase").Count + Named("Carrier").Count(c => y(c) == 0));
        Assert.Equal(1, Named("Frigate").Count(f => y(f) == 0));
        Assert.Equal(1, Named("Zeppelin").Count(z => y(z) == 1200));
        Assert.Equal(2, Named("Patrol").Count(p => y(p) == 550));
        Assert.Equal(12, Named("Patrol").Count(p => y(p) == 1100));
        // Patrols moved away from the player's start stay off the grid's first row.
        Assert.All(Named("Patrol"), p => Assert.True(p.transform.position.z > 0));
        Assert.NotEmpty(Named("Grove"));
        Assert.All(Named("Grove"), g => Assert.True(y(g) >= 10 && y(g) < 70 && g.transform.childCount >= 2 && g.transform.childCount <= 3));
        Assert.Empty(Object.FindObjectsOfType<TreeSpawner>());
        Assert.Equal(4, Named("Cloud").Count(c => Math.Abs(y(c) - 500) < 1 && c.transform.parent.name == "Clouds"));

        // The maps saved (as the editor's overworld does) load back into another generator.
        Directory.CreateDirectory(PlatformInterface.GetLegacySavePath());
        continent.SaveToFile("world.json");
        Assert.True(Play.Until(() => File.Exists(Play.Save(folder, "world.json"))));
        Assert.Contains("\"seed\":1234", File.ReadAllText(Play.Save(folder, "world.json")));
        var loaded = Play.Object("Loaded", go => go.AddComponent<SkyRogueContinentGenerator>().worldfile = PlatformInterface.GetLegacySavePath())
            .GetComponent<SkyRogueContinentGenerator>();
        Host.Frame();
        foreach (var (a, b) in new[] { (loaded.grid, continent.grid), (loaded.temperatureGrid, continent.temperatureGrid), (loaded.moistureGrid, continent.moistureGrid) })
            Assert.All(a.Cast<float>().Zip(b.Cast<float>()), p => Assert.Equal(p.First, p.Second, 0.003f));
        Play.NoExceptions();
    }

    // ---- 2. Environments ----

    // The environment menu lists the built-in environments and those of the mod folders, and the
    // player's choice is loaded from its folder; on a campaign island the environment is the one
    // named for the island's scene, whatever was chosen in the menu.
    [Fact]
    public void EnvironmentsAreListedChosenAndApplied()
    {
        Isolated.Run(ChooseAndApplyEnvironments, Isolated.NewFolder());
    }

    static void ChooseAndApplyEnvironments(string folder)
    {
        ModEnvironment(folder, "Dusk", "{\"treePrefabs\":[\"Trees/Palm\"],\"treeCoverage\":0.25}");
        Play.Booted(folder);
        var palm = Prefab("Palm");
        var blue = BuiltInEnvironment("Blue", Color.blue);
        var arid = BuiltInEnvironment("Arid", Color.yellow);
        Resources(("Environments/Blue", blue), ("Environments/Arid", arid), ("ModPrefabs/Trees/Palm", palm));

        var menu = ChooseEnvironment("Dusk");
        Assert.Equal(new[] { "Blue", "Arid", "Dusk" }, Labels(menu));
        var dusk = GameSettings.Instance.customEnvironment;
        Assert.Equal("Dusk", dusk.name);
        Assert.Equal(new[] { Color.red, Color.green, Color.magenta, Color.yellow }, new[] { dusk.GetSunlightColor(), dusk.GetAmbientColor(), dusk.GetFogColor(), dusk.GetCloudColor() });
        Assert.Equal(Color.black, dusk.skyboxTexture.GetPixel(0, 0));
        Assert.Equal(new[] { palm }, dusk.treePrefabs);
        Assert.Equal(0.25f, dusk.treeCoverage);

        GameSettings.GetProgress(1).islandNum = 5;
        Environment(null, blue, ("island_1_blue", blue), ("island_2_arid", arid));
        Host.Frames(10);
        Play.NoExceptions();
        Assert.Equal(Color.yellow, RenderSettings.fogColor);
        Assert.Equal(Color.gray, RenderSettings.ambientLight);
        Assert.Equal(arid.skyboxTexture, GameObject.Find("Skysphere").GetComponent<Renderer>().sharedMaterial.mainTexture);
        Assert.Equal(arid.waterTexture, GameObject.Find("Tile").GetComponent<Renderer>().sharedMaterial.mainTexture);
        Assert.Equal(Color.white, GameObject.Find("Puff").GetComponent<Renderer>().sharedMaterial.GetColor("_Emission"));
    }

    // ---- 3. Custom missions ----

    static void ModMission(string folder, string file, string json)
    {
        string root = Path.Combine(ModPack(folder), "Missions");
        Directory.CreateDirectory(root);
        File.WriteAllText(Path.Combine(root, file), json);
    }

    const string Raid = @"{""name"":""Raid"",""description"":""Hit the bunkers"",""site"":{""worldName"":""Isle"",""environmentName"":""Dusk"",
        ""playerStartPosition"":[3,0,2],""maxElevation"":80,""spawns"":[
        {""position"":[10,0,12],""rotation"":[0,90,0],""spawnType"":""ModPrefab"",""resourceName"":""Buildings/Bunker"",""team"":2,""isMissionObjective"":true},
        {""position"":[14,0,12],""rotation"":[0,0,0],""spawnType"":""ModPrefab"",""resourceName"":""Buildings/Bunker"",""team"":2,""setFlagWhenDestroyed"":""gate""},
        {""position"":[5,300,5],""rotation"":[0,0,0],""spawnType"":""ModPrefab"",""resourceName"":""Props/Balloon"",""team"":1,""setFlagWhenDestroyed"":""pop""},
        {""position"":[20,0,20],""rotation"":[0,0,0],""spawnType"":""ModPrefab"",""resourceName"":""Buildings/Bunker"",""team"":2,""spawnWhenFlagsSet"":[""gate""]}]}}";

    // The custom mission menu lists the mod missions and shows the one under the cursor; the one
    // chosen begins a custom mission, and on the custom mission island its site is rendered in
    // its own environment.
    [Fact]
    public void CustomMissionIsChosenAndItsSiteRendered()
    {
        Isolated.Run(PlayCustomMission, Isolated.NewFolder());
    }

    static void PlayCustomMission(string folder)
    {
        ModEnvironment(folder, "Dusk", "{\"treePrefabs\":[\"Trees/Palm\"],\"treeCoverage\":0.25}");
        ModMission(folder, "raid.mission.json", Raid);
        ModMission(folder, "patrol.mission.json", "{\"name\":\"Patrol\",\"description\":\"Fly around\",\"site\":{\"maxElevation\":10,\"spawns\":[]}}");
        Play.Booted(folder);
        var bunker = Prefab("Bunker", typeof(Destroyable));
        bunker.GetComponent<Destroyable>().dontUseTeamMaterial = true;
        Resources(("ModPrefabs/Buildings/Bunker", bunker), ("ModPrefabs/Props/Balloon", Prefab("Balloon")), ("ModPrefabs/Trees/Palm", Prefab("Palm")));
        // The mods are loaded as the settings loader does.
        GameSettings.Instance.TryLoadMods();

        var title = Title();
        var menu = Menu<CustomMissionMenu>(1, (m, controller, list) =>
        {
            m.controller = controller;
            m.missionList = list;
            m.titleMenu = title;
            m.template = UI("Details", m.transform).gameObject.AddComponent<GUITemplate>();
            UI("Name", m.template.transform).gameObject.AddComponent<UnityEngine.UI.Text>();
        });
        Assert.Equal(new[] { "Patrol", "Raid" }, Labels(menu).OrderBy(l => l));
        Host.Frame();
        Assert.Equal("", menu.transform.Find("Details/Name").GetComponent<UnityEngine.UI.Text>().text);
        Choose(menu, 1, "Raid");
        Assert.Equal("Raid", menu.transform.Find("Details/Name").GetComponent<UnityEngine.UI.Text>().text);
        Assert.Equal("Raid", GameSettings.Instance.customMission.name);
        Assert.True(Play.Until(() => Host.ActiveScene == "campaign", 200));

        // The campaign's launch; the island scene holds the continent (its maps set in the
        // inspector), the site renderer and the environment.
        var height = new Texture2D(24, 24);
        height.SetPixels(Enumerable.Repeat(new Color(0.5f, 0.5f, 0.5f), 24 * 24).ToArray());
        Host.SceneLoaded += (scene, mode) =>
        {
            if (scene != "island_custommission")
                return;
            var site = Island((generator, s) => generator.terrainTex = generator.tempTex = generator.moistTex = height);
            Environment(site, null);
        };
        GameLevel.LoadLevel("island_custommission");
        Assert.True(Play.Until(() => Host.ActiveScene == "island_custommission", 200));
        Host.Frames(200);
        Play.NoExceptions();

        Assert.Equal(Color.magenta, RenderSettings.fogColor);
        var bunkers = Named("Bunker");
        Assert.Equal(2, bunkers.Count);
        var objective = bunkers.Single(b => b.GetComponent<CommandCenter>() != null);
        Assert.Equal(Overworld.HexToWorldPosition(new Vector3(10, 40, 12), new Vector2(15, 15)), objective.transform.position);
        Assert.Equal(90, objective.transform.eulerAngles.y, 3);
        Assert.Equal("gate", bunkers.Single(b => b != objective).GetComponent<CustomMissionSetFlagWhenDestroyed>().flag);
        // The balloon has no Destroyable, so it takes no flag and the render goes on.
        Assert.Equal(300, Named("Balloon").Single().transform.position.y);
        Assert.Null(Named("Balloon").Single().GetComponent<CustomMissionSetFlagWhenDestroyed>());
        Assert.Equal(Overworld.HexToWorldPosition(new Vector3(3, 0, 2), new Vector2(15, 15)), GameObject.Find("PlayerStart").transform.position);
        Assert.NotEmpty(Named("Palm"));
    }

    // In a custom mission, the keep destroyed sets its flag and the spawn waiting on that flag
    // appears where the mission places it.
    [Fact]
    public void CustomMissionFlagSpawnsWhatWaitsOnIt()
    {
        Isolated.Run(BreachWall, Isolated.NewFolder());
    }

    static void BreachWall(string folder)
    {
        ModMission(folder, "siege.mission.json", @"{""name"":""Siege"",""site"":{""playerStartPosition"":[0,0,0],""maxElevation"":10,""spawns"":[
            {""position"":[4,0,4],""rotation"":[0,0,0],""spawnType"":""ModPrefab"",""resourceName"":""Keep"",""team"":2,""setFlagWhenDestroyed"":""wall_down""},
            {""position"":[8,0,6],""rotation"":[0,0,0],""spawnType"":""ModPrefab"",""resourceName"":""Keep"",""team"":2,""spawnWhenFlagsSet"":[""wall_down""]}]}}");
        Play.Booted(folder);
        var keep = Prefab("Keep", typeof(Destroyable));
        keep.GetComponent<Destroyable>().dontUseTeamMaterial = true;
        Resources(("ModPrefabs/Keep", keep));
        GameSettings.Instance.TryLoadMods();
        Title().SetupGameMode("CustomMission");
        // As the custom mission menu sets it.
        GameSettings.Instance.customMission = GameSettings.Instance.modMissions.Single(m => m.name == "Siege");
        Host.SceneLoaded += (scene, mode) =>
        {
            if (scene == "island_custommission")
                Environment(Island((generator, s) => generator.terrainTex = generator.tempTex = generator.moistTex = new Texture2D(24, 24)), BuiltInEnvironment("Blue", Color.blue));
        };
        GameLevel.LoadLevel("island_custommission");
        Assert.True(Play.Until(() => Host.ActiveScene == "island_custommission", 200));
        Host.Frames(10);

        Named("Keep").Single().SendMessage("OnDamage", new DamageEvent { damage = 100, team = 1 });
        Host.Frame();
        Play.NoExceptions();
        Assert.Equal(Overworld.HexToWorldPosition(new Vector3(8, 0, 6), new Vector2(15, 15)), Named("Keep").Single().transform.position);
    }

    // A custom mission's environment comes from the mission alone: one naming a built-in
    // environment gets that one, one naming none keeps the island's own, even when another was
    // chosen in the environment menu.
    [Fact]
    public void CustomMissionEnvironmentComesFromTheMission()
    {
        Isolated.Run(MissionEnvironments, Isolated.NewFolder());
    }

    static void MissionEnvironments(string folder)
    {
        ModEnvironment(folder, "Dusk", "{}");
        ModMission(folder, "snowy.mission.json", "{\"name\":\"Snowy\",\"site\":{\"environmentName\":\"Snow\",\"spawns\":[]}}");
        ModMission(folder, "plain.mission.json", "{\"name\":\"Plain\",\"site\":{\"spawns\":[]}}");
        Play.Booted(folder);
        Resources(("ModPrefabs/Environments/Snow", BuiltInEnvironment("Snow", Color.white)));
        GameSettings.Instance.TryLoadMods();
        ChooseEnvironment("Dusk");
        Title().SetupGameMode("CustomMission");
        foreach (var (mission, fog) in new[] { ("Snowy", Color.white), ("Plain", Color.blue) })
        {
            // As the custom mission menu sets it.
            GameSettings.Instance.customMission = GameSettings.Instance.modMissions.Single(m => m.name == mission);
            Environment(null, BuiltInEnvironment("Blue", Color.blue));
            Assert.Equal(fog, RenderSettings.fogColor);
        }
        Play.NoExceptions();
    }

    // ---- 4. Free flight ----

    // Free flight chosen on the title after picking an environment: the free-flight island is
    // generated at the first island's difficulty with no mission, in the chosen environment
    // with its trees.
    [Fact]
    public void FreeFlightIslandIsInTheChosenEnvironment()
    {
        Isolated.Run(FlyFreely, Isolated.NewFolder());
    }

    static void FlyFreely(string folder)
    {
        ModEnvironment(folder, "Dusk", "{\"treePrefabs\":[\"Trees/Palm\"],\"treeCoverage\":0.5}");
        Play.Booted(folder);
        var tower = Prefab("Tower", typeof(Destroyable));
        tower.GetComponent<Destroyable>().dontUseTeamMaterial = true;
        var target = ScriptableObject.CreateInstance<EnemyDescription>();
        target.prefab = Prefab("Fortress");
        Resources(("ModPrefabs/Trees/Palm", Prefab("Palm")), ("Enemies/Fortress", target));
        var progress = GameSettings.GetProgress(1);
        progress.islandNum = 5;
        progress.currentMission = new MissionDescription { targetDescriptionName = "Fortress", targetCount = 3 };
        GameSettings.Instance.PlayerPermanentData.tutorialComplete = true;

        ChooseEnvironment("Dusk");
        Title().BeginGame("Freeflight");
        Assert.True(Play.Until(() => Host.ActiveScene == "loading", 200));

        // After the mod reload, the campaign's launch; the island scene holds the continent, the
        // site renderer with its own trees, and the environment.
        Host.SceneLoaded += (scene, mode) =>
        {
            if (scene != "island_freeflight")
                return;
            Difficulty();
            var site = Island((generator, s) =>
            {
                generator.generateNew = true;
                generator.scaleSizeWithDifficulty = true;
                generator.width = generator.height = 30;
                s.commandPrefabs = new[] { tower };
                s.spotPrefabs = new[] { Prefab("Outpost") };
                s.landSites = 4;
                s.treePrefabs = new[] { Prefab("Oak") };
            });
            Environment(site, null);
        };
        GameLevel.LoadLevel("island_freeflight");
        Assert.True(Play.Until(() => Host.ActiveScene == "island_freeflight", 200));
        Host.Frames(300);
        Play.NoExceptions();

        Assert.Equal(Color.magenta, RenderSettings.fogColor);
        Assert.Equal(Color.red, GameObject.Find("Sun").GetComponent<Light>().color);
        Assert.Equal(Color.yellow, GameObject.Find("Puff").GetComponent<Renderer>().sharedMaterial.GetColor("_Emission"));
        Assert.Equal(30, Object.FindObjectOfType<SkyRogueContinentGenerator>().width);
        Assert.Single(Named("Tower"));
        Assert.Empty(Named("Fortress"));
        Assert.Equal(4, Named("Outpost").Count);
        Assert.NotEmpty(Named("Palm"));
        Assert.Empty(Named("Oak"));
    }
}
