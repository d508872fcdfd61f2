/*
 * Tests of the game's mod loading, each run through Isolated.Run with a fresh temporary folder as
 * its argument. The helpers write mod packs to disk (aero JSON, an OBJ mesh, PNG skins,
 * placeholder audio), and Booted fills the settings asset with the base aircraft, base skin,
 * prompt canvas and a stock aircraft whose values the mod aircraft inherit. LoadMods then runs the
 * game's own load coroutine to its completion callback. Each test writes files first, then boots
 * and loads, except the previewer test, which writes a pack after boot and reloads with R. The
 * bundle test also hands hand-built placeholder prefabs straight to the bundle loader.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SkyRogueModTool;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Mods: the test writes the mod folders and holds what the settings asset and the scenes hold;
/// the game's own loaders build the mod content.
/// </summary>
public class ModTests
{
    /// <summary>
    /// Order matters: Aero gives these transform ids 2 to 6, and Aircraft sizes weaponGroups to
    /// match, so group 4 is "special", as the flying test checks.
    /// </summary>
    static readonly string[] Mounts = { "primary", "secondary", "weapongroup_3", "weapongroup_4", "special" };

    /// <summary>
    /// Mod packs go under Persistent/Mod; the legacy folder used by ModPacksLoad is the folder's
    /// own Mod directory, outside Persistent.
    /// </summary>
    static string Pack(string folder, string name) { return Path.Combine(folder, "Persistent", "Mod", name); }

    static void Write(string path, string text)
    {
        // File.WriteAllText does not create missing parent folders, so the pack's subfolders are
        // made first; an existing folder is left as it is.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    static void Png(string path, Color color)
    {
        // A 2×2 texture of one color, so any pixel read back (the tests read 0,0) gives that
        // color.
        var texture = new Texture2D(2, 2);
        texture.SetPixels(new[] { color, color, color, color });
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, texture.EncodeToPNG());
    }

    // An aero file: the root, a graphics child with the pack's mesh "hull" and the five mounts.
    static string Aero(string shortName, string template, string components, string more = "")
    {
        // Transform ids: 0 is the root, 1 is "graphics" whose meshName "hull" names
        // Meshes/hull.obj in the pack, and 2 to 6 are the mounts, e.g. "special" gets id 6.
        var transforms = new List<string> { "\"0\": {\"id\": 0, \"name\": \"root\"}", Proxy(1, "graphics", ", \"meshName\": \"hull\"") };
        for (int i = 0; i < Mounts.Length; i++)
            transforms.Add(Proxy(i + 2, Mounts[i], ""));
        // Plain concatenation with no escaping, so names must not contain quotes; `more` is
        // inserted right after templateName and so must begin with a comma, while `components` is
        // placed raw inside the components braces.
        return "{\"shortName\": \"" + shortName + "\", \"templateName\": \"" + template + "\"" + more +
            ", \"components\": {" + components + "}, \"transforms\": {" + string.Join(", ", transforms) + "}}";
    }

    static string Proxy(int id, string name, string more)
    {
        // Each proxy hangs off the root (parentID 0) one unit forward; `more` is appended before
        // the closing brace and must begin with a comma.
        return "\"" + id + "\": {\"id\": " + id + ", \"name\": \"" + name + "\", \"parentID\": 0, \"position\": [0,0,1], \"rotation\": [0,0,0], \"scale\": [1,1,1]" + more + "}";
    }

    static void HawkPack(string pack)
    {
        // Field values are strings: "1,2,3" must become Vector3(1,2,3) and "22.5" must stay 22.5
        // under any locale; skinName is expected back as the chassis's defaultSkinName.
        Write(Path.Combine(pack, "Aeros", "Hawk.aero.json"), Aero("Hawk", "Aeroplane_stock",
            "\"Airfoil\": {\"fields\": {\"maxSpeed\": \"250\", \"yprSpeed\": \"1,2,3\", \"wingArea\": \"22.5\"}}, \"AeroUpgrader\": {\"fields\": {\"upgradePrefabKey\": \"Hawk\"}}",
            ", \"engineAudio\": \"engine.ogg\", \"skinName\": \"Red Tiger\""));
        // Three vertices and one face, so the loaded mesh is checked for a vertexCount of 3.
        Write(Path.Combine(pack, "Meshes", "hull.obj"), "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
        // The clip file holds only the four header characters; the tests check the clip's name,
        // not its sound.
        Write(Path.Combine(pack, "Audio", "engine.ogg"), "OggS");
    }

    // A flyable aircraft: the base that mod aeros are built on, and the stock aircraft.
    static GameObject Aircraft(string name)
    {
        var prefab = Host.Prefab(name);
        prefab.AddComponent<Rigidbody>();
        var airfoil = prefab.AddComponent<Airfoil>();
        // Each engine sound gets its own child, so the two AudioSource fields point at different
        // sources.
        airfoil.engineAudio = Host.Child(prefab, "engine").AddComponent<AudioSource>();
        airfoil.engineAudioHigh = Host.Child(prefab, "engine_high").AddComponent<AudioSource>();
        prefab.AddComponent<Destroyable>();
        prefab.AddComponent<Fighter>();
        prefab.AddComponent<Description>().shortName = name;
        prefab.AddComponent<LoadoutChassis>();
        var spawner = prefab.AddComponent<WeaponSpawner>();
        // One fresh WeaponGroupData per mount, so every group index from 0 to 4 has an entry.
        spawner.weaponGroups = new WeaponGroupData[Mounts.Length];
        for (int i = 0; i < Mounts.Length; i++)
            spawner.weaponGroups[i] = new WeaponGroupData();
        return prefab;
    }

    static Transform Part(GameObject parent, string name) { return Host.Child(parent, name).transform; }

    // The settings asset's prefabs and resources that mod loading reads, and the scene's team
    // materials.
    static GameSettings Booted(string folder)
    {
        // Play.Booted gives the settings asset; the lines below replace or add the parts mod
        // loading reads.
        var settings = Play.Booted(folder);
        settings.baseAeroPrefab = Aircraft("BaseAero");

        var skin = Host.Prefab("BaseSkin");
        skin.AddComponent<Description>();
        // The skin's graphics and decals renderers get blank materials; a loaded skin is checked
        // for its PNG as the main texture of these.
        Host.Child(skin, "graphics").AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
        Host.Child(skin, "decals").AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
        settings.baseSkinPrefab = skin;

        // Mod errors are checked later as "Prompt.Print:" log lines, so the settings carry a
        // prompt canvas with its text and button parts.
        var prompt = Host.Prefab("PromptCanvas");
        var script = prompt.AddComponent<Prompt>();
        prompt.AddComponent<GUITemplate>();
        Host.Child(prompt, "Text").AddComponent<Text>();
        script.singleButton = Part(prompt, "single");
        script.twoButton = Part(prompt, "two");
        script.pauseGameOverlay = Part(prompt, "pause");
        settings.promptCanvasPrefab = prompt;

        // The stock values 1234, 111 and 77 differ from anything in the mod files, so a test can
        // tell an inherited value (thrust 1234, hit points 77) from one the file sets (max speed
        // 250).
        var stock = Aircraft("Aeroplane_stock");
        Host.Child(stock, "graphics").AddComponent<MeshFilter>().sharedMesh = new Mesh();
        stock.GetComponent<Airfoil>().maxThrust = 1234;
        stock.GetComponent<Airfoil>().maxSpeed = 111;
        stock.GetComponent<Destroyable>().hitPoints = 77;
        // The resource key matches the templateName "Aeroplane_stock" in the aero files and the
        // GameResources.Load call in ModPacksLoad.
        settings.resourceBundle.Init(new Dictionary<string, Object> { { "Aeroplane/Aeroplane_stock", stock } });
        settings.startingAeros = new List<GameObject> { stock };

        Play.Object("TeamSettings", go =>
        {
            var team = go.AddComponent<TeamSettings>();
            team.baseTeamMaterial = new Material((Shader)null);
            team.baseDecalMaterial = new Material((Shader)null);
            // Three entries per team array, so the team numbers used in the spawns (2 and 1) are
            // in range.
            team.teamPalettes = new[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
            team.teamDecals = new[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
            team.impactEffectPrefabs = new GameObject[3];
        });
        return settings;
    }

    // The loading scene's part: its status text and bar, and the game's mod load run to the end.
    static GameObject LoadMods(GameSettings settings)
    {
        // The Text and Slider stand for the loading screen's status line and progress bar and are
        // checked after the load.
        var screen = Play.Object("Loading", go =>
        {
            go.AddComponent<Text>();
            Host.Child(go, "bar").AddComponent<Slider>();
        });
        var text = screen.GetComponent<Text>();
        bool completed = false;
        // The coroutine runs on the Text component because it is a MonoBehaviour on a scene
        // object; the last argument is the completion callback that sets the flag the next line
        // waits on.
        text.StartCoroutine(settings.TryLoadModsAsync(text, screen.GetComponentInChildren<Slider>(), null, () => completed = true));
        // On timeout the failure message lists the errors logged so far.
        Assert.True(Play.Until(() => completed), string.Join("\n", Host.Errors));
        // One more frame after completion before the screen is inspected.
        Host.Frame();
        return screen;
    }

    // Files read on another thread (audio clips, bundles) arrive after some real time.
    static void Await(System.Func<bool> done)
    {
        // At most 5000 tries, each a frame plus a 1 ms sleep, so a read that never finishes ends
        // in the plain assertion below rather than hanging.
        for (int i = 0; i < 5000 && !done(); i++)
        {
            Host.Frame();
            System.Threading.Thread.Sleep(1);
        }
        Assert.True(done());
    }

    /// <summary>
    /// A substring match against any logged line, so callers pass only the distinctive part of a
    /// message.
    /// </summary>
    static bool Logged(string text) { return Host.Log.Exists(line => line.Contains(text)); }

    // A pack in the mod folder and one in the legacy folder, loaded as the loading scene
    // loads them; the mod aircraft replaces the stock one it is mapped to and flies.
    [Fact]
    public void ModPacksLoadAndTheirAircraftReplacesAStockOneAndFlies()
    {
        // The body is a static method and gets the folder as its argument, since Isolated.Run runs
        // it in a fresh load context and locals cannot be captured.
        Isolated.Run(ModPacksLoad, Isolated.NewFolder());
    }

    static void ModPacksLoad(string folder)
    {
        string pack = Pack(folder, "hawks");
        HawkPack(pack);
        Png(Path.Combine(pack, "Skins", "Red_Tiger.png"), Color.red);
        Png(Path.Combine(pack, "Skins", "Red_Tiger_DECAL.png"), Color.white);
        Write(Path.Combine(pack, "Missions", "strike.mission.json"), "{\"name\": \"Strike\", \"musicFilename\": \"theme.ogg\", " +
            "\"site\": {\"worldName\": \"isle\", \"environmentName\": \"dusk\", \"playerStartPosition\": [0,100,0], \"maxElevation\": 50, \"spawns\": []}}");
        Write(Path.Combine(pack, "Audio", "theme.ogg"), "OggS");
        Png(Path.Combine(pack, "Environments", "dusk", "environment.png"), Color.blue);
        // A legacy pack holding only a skin; it is expected to load after "hawks", so the status
        // text ends on "old" and its skin comes second.
        Png(Path.Combine(folder, "Mod", "old", "Skins", "Blue.png"), Color.blue);
        // The replacement map sends the stock template to Hawk.aero, which is why loading
        // "Aeroplane/Aeroplane_stock" below yields a fighter named Hawk.aero.
        Write(Play.Save(folder, "ReplacementSettings.cfg.json"), "{\"aeros\": {\"Aeroplane_stock\": \"Hawk.aero\"}}");

        var settings = Booted(folder);
        // Field values are written with dots; a decimal-comma locale reads them the same.
        var culture = CultureInfo.CurrentCulture;
        // Under de-DE the comma is the decimal separator, so a culture-dependent parse would
        // misread "22.5"; the old culture is put back straight after loading.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        var screen = LoadMods(settings);
        CultureInfo.CurrentCulture = culture;
        Assert.Equal("Loading modpack: old", screen.GetComponent<Text>().text);
        Assert.Equal(1f, screen.GetComponentInChildren<Slider>().value);

        var hawk = Assert.Single(settings.modAeros);
        var mission = Assert.Single(settings.modMissions);
        var airfoil = hawk.GetComponent<Airfoil>();
        // Audio clips arrive after some real time, so both clips are awaited before anything is
        // read from them.
        Await(() => airfoil.engineAudio.clip != null && mission.music != null);
        Assert.Equal("Hawk.aero", hawk.name);
        // The lookup takes the lowercase file name and still finds the prefab, so it ignores case.
        Assert.Same(hawk, ModLoader.FindPrefab("hawk.aero.json"));
        // The built prefab is kept inactive, so it does not itself fly in the scene.
        Assert.False(hawk.activeSelf);
        Assert.Equal("Hawk", hawk.GetComponent<Description>().shortName);
        Assert.Equal(1234f, airfoil.maxThrust);
        Assert.Equal(250f, airfoil.maxSpeed);
        Assert.Equal(new Vector3(1, 2, 3), airfoil.yprSpeed);
        Assert.Equal(22.5f, airfoil.wingArea);
        Assert.Equal(77, hawk.GetComponent<Destroyable>().hitPoints);
        Assert.Equal("Hawk", hawk.GetComponent<AeroUpgrader>().upgradePrefabKey);
        Assert.Equal("Red Tiger", hawk.GetComponent<LoadoutChassis>().defaultSkinName);
        Assert.Equal(3, hawk.transform.Find("graphics").GetComponent<MeshFilter>().sharedMesh.vertexCount);
        // The "special" transform, id 6 in the file, must be the root of weapon group 4, the index
        // of "special" in Mounts.
        Assert.Same(hawk.transform.Find("special"), hawk.GetComponent<WeaponSpawner>().weaponGroups[4].root);
        Assert.EndsWith("/hawks/Audio/engine.ogg", airfoil.engineAudio.clip.name);
        Assert.Contains(hawk, settings.GetAvailableAeros());

        // Skin names are "skin_" plus the file name with underscores as spaces: Red_Tiger.png
        // gives "skin_Red Tiger"; the _DECAL file joins that skin rather than making its own.
        Assert.Equal(new[] { "skin_Red Tiger", "skin_Blue" }, settings.modSkins.ConvertAll(s => s.name));
        var tiger = settings.modSkins[0].transform;
        Assert.Equal(Color.red, ((Texture2D)tiger.Find("graphics").GetComponent<Renderer>().sharedMaterial.mainTexture).GetPixel(0, 0));
        Assert.Equal(Color.white, ((Texture2D)tiger.Find("decals").GetComponent<Renderer>().sharedMaterial.mainTexture).GetPixel(0, 0));
        // Blue.png has no decal file beside it, so its skin has no decals child.
        Assert.Null(settings.modSkins[1].transform.Find("decals"));

        Assert.Equal("Strike", mission.name);
        Assert.EndsWith("/hawks/Audio/theme.ogg", mission.music.name);
        // The environment's PNG is plain blue, and its sunlight color is expected to be that blue.
        Assert.Equal(Color.blue, mission.GetEnvironment().GetSunlightColor());

        var enemy = ScriptableObject.CreateInstance<EnemyDescription>();
        enemy.prefab = GameResources.Load("Aeroplane/Aeroplane_stock") as GameObject;
        // Team 2 at height 100; after one simulated second the fighter must have moved more than 5
        // units forward along z from 0.
        var fighter = AirbaseSpawner.SpawnFighter(enemy, new Vector3(0, 100, 0), Quaternion.identity, 2);
        Assert.Equal("Hawk.aero", fighter.name);
        Host.Seconds(1);
        Assert.True(fighter.transform.position.z > 5, fighter.transform.position.ToString());
        Assert.Equal(250f, fighter.GetComponent<Airfoil>().maxSpeed);
        Play.NoExceptions();
    }

    // The mod previewer lists the aircraft in its chooser and R reloads the mod folder.
    [Fact]
    public void ModPreviewerShowsModAircraftAndReloadsThem()
    {
        Isolated.Run(ModPreviewer, Isolated.NewFolder());
    }

    static void ModPreviewer(string folder)
    {
        var settings = Booted(folder);
        FighterChooser chooser = null;
        Play.Object("ModPreviewer", go =>
        {
            var chooserObject = Host.Child(go, "chooser");
            chooser = chooserObject.AddComponent<FighterChooser>();
            chooser.pivot = Part(chooserObject, "pivot");
            chooser.label_stats = Host.Child(chooserObject, "stats").AddComponent<TextMesh>();
            chooser.label_chassisStats = Host.Child(chooserObject, "chassis").AddComponent<TextMesh>();
            chooser.bar_durability = Part(chooserObject, "durability");
            chooser.bar_speed = Part(chooserObject, "speed");
            chooser.bar_maneuver = Part(chooserObject, "maneuver");
            chooser.bar_acceleration = Part(chooserObject, "acceleration");
            var controls = go.AddComponent<ModPreviewerControls>();
            controls.aeroGraphics = Part(go, "aero");
            controls.chooserGraphics = chooserObject.transform;
            controls.fighterChooser = chooser;
        });
        // Before any pack is written only the stock aircraft from startingAeros is offered.
        Host.Frames(3);
        Assert.Single(chooser.choicePrefabs);

        HawkPack(Pack(folder, "hawks"));
        Host.PressKey(KeyCode.R);
        Host.Frames(3);
        // The hawk is expected second, after the stock aircraft.
        var hawk = chooser.choicePrefabs[1];
        Assert.Equal("Hawk.aero", hawk.name);
        // The chooser names the pivot child for each choice by its index, so "1" shows the hawk's
        // 3-vertex mesh.
        Assert.Equal(3, chooser.pivot.Find("1").GetComponent<MeshFilter>().sharedMesh.vertexCount);

        // The hawk is rewritten as "Hawk II" and a second pack is added, so the second reload must
        // replace one aircraft and add another.
        Write(Path.Combine(Pack(folder, "hawks"), "Aeros", "Hawk.aero.json"), Aero("Hawk II", "Aeroplane_stock", ""));
        Write(Path.Combine(Pack(folder, "kites"), "Aeros", "Kite.aero.json"), Aero("Kite", "Aeroplane_stock", ""));
        Host.PressKey(KeyCode.R);
        Host.Frames(3);
        // Unity's overloaded == treats a destroyed object as null, so this checks that the old
        // prefab was destroyed on reload.
        Assert.True(hawk == null);
        // The chooser's order is not checked, so the names are sorted before comparing.
        Assert.Equal(new[] { "Aeroplane_stock", "Hawk.aero", "Kite.aero" }, chooser.choicePrefabs.ConvertAll(p => p.name).OrderBy(n => n));
        Assert.Equal("Hawk II", chooser.choicePrefabs.Find(p => p.name == "Hawk.aero").GetComponent<Description>().shortName);
        Assert.Equal(3, chooser.pivot.childCount);
        // A reload that left the old prefabs registered would log "already exists" errors; none
        // are allowed.
        Assert.Empty(Host.Errors.FindAll(e => e.Contains("already exists")));
        Play.NoExceptions();
    }

    // The loaders' error paths: a broken aero file, an unknown template, component or field value,
    // a file without a root; a pack with nothing to load; the load runs once, and not with mods off.
    [Fact]
    public void BrokenModFilesAreReportedAndTheRestLoads()
    {
        Isolated.Run(BrokenMods, Isolated.NewFolder());
    }

    static void BrokenMods(string folder)
    {
        string pack = Pack(folder, "broken");
        // Truncated JSON that cannot be parsed.
        Write(Path.Combine(pack, "Aeros", "bad.aero.json"), "{\"shortName\": ");
        // Four faults in one file: an unknown template, an unknown component, and "fast" as a
        // number; the valid "900" beside it must still be applied.
        Write(Path.Combine(pack, "Aeros", "odd.aero.json"), Aero("Odd", "Aeroplane_missing",
            "\"Nonsense\": {\"fields\": {}}, \"Airfoil\": {\"fields\": {\"maxSpeed\": \"fast\", \"maxThrust\": \"900\"}}"));
        // A file with no transforms has no root to build on.
        Write(Path.Combine(pack, "Aeros", "rootless.aero.json"), "{\"shortName\": \"Rootless\", \"transforms\": {}}");
        // An empty pack, expected to prompt the hint about a misplaced ModPack folder.
        Directory.CreateDirectory(Pack(folder, "hollow"));

        var settings = Booted(folder);
        LoadMods(settings);
        var odd = Assert.Single(settings.modAeros);
        Assert.Equal("odd.aero", odd.name);
        // Neither "fast" nor the stock's 111: the unknown template leaves the stock values out.
        Assert.Equal(100f, odd.GetComponent<Airfoil>().maxSpeed);
        Assert.Equal(900f, odd.GetComponent<Airfoil>().maxThrust);
        Assert.True(Logged("Prompt.Print: Couldn't load " + Path.Combine(pack, "Aeros", "bad.aero.json")));
        Assert.True(Logged("Prompt.Print: Couldn't load " + Path.Combine(pack, "Aeros", "rootless.aero.json")));
        Assert.True(Logged("Prompt.Print: Mod Error: odd.aero unrecognized template name Aeroplane_missing"));
        Assert.True(Logged("Prompt.Print: " + Path.Combine(pack, "Aeros", "odd.aero.json") + " : Unknown component name 'Nonsense'"));
        Assert.Contains("Error: Failed to set field: maxSpeed = fast", Host.Errors);
        Assert.True(Logged("Prompt.Print: Did you put the 'ModPack' folder in the wrong place?"));

        // A second load must keep the same single prefab, not build or add another.
        LoadMods(settings);
        Assert.Same(odd, Assert.Single(settings.modAeros));

        // After ResetMods and with the mods option off, loading must build nothing.
        settings.ResetMods();
        GameSettings.options.mods = false;
        LoadMods(settings);
        Assert.Empty(settings.modAeros);
        Play.NoExceptions();
    }

    // A pack's language is offered beside the built-in ones and loads, falling back to
    // English for the keys it lacks.
    [Fact]
    public void ModLanguageIsOfferedAndLoads()
    {
        Isolated.Run(ModLanguage, Isolated.NewFolder());
    }

    static void ModLanguage(string folder)
    {
        // The language code "xx" comes from the file name; the file supplies only a display name
        // and one string.
        Write(Path.Combine(Pack(folder, "pirates"), "Localization", "xx.localization.json"),
            "{\"language_name\": \"Pirate\", \"day_x\": \"Arr, day {0}\"}");
        var settings = Booted(folder);
        LoadMods(settings);

        LanguageSelector selector = null;
        Play.Object("Language", go =>
        {
            selector = go.AddComponent<LanguageSelector>();
            selector.arrows = Part(go, "arrows");
            selector.template = go.AddComponent<GUITemplate>();
            Host.Child(go, "Value").AddComponent<Text>();
        });
        Host.Frame();
        // The mod language must come after at least one built-in language in the selector's list.
        int index = selector.keys.IndexOf("xx");
        Assert.True(index > 0);
        Assert.Equal("Pirate", selector.displayKeys[index]);

        Assert.True(GameSettings.options.SetLanguage("xx"));
        Assert.Equal("xx", GameSettings.options.language);
        Assert.Equal("Arr, day 3", string.Format(Localization.Get("day_x"), 3));
        // "cost" is absent from the pack, so the English text is returned.
        Assert.Equal("Cost", Localization.Get("cost"));
        Play.NoExceptions();
    }

    // A bundle pack is read and handed to the bundle loader; the placeholders of a loaded
    // bundle's aero and weapon prefabs become the game's components.
    [Fact]
    public void BundlePackPlaceholdersBecomeGameComponents()
    {
        Isolated.Run(BundlePack, Isolated.NewFolder());
    }

    static void BundlePack(string folder)
    {
        // Bundles are read from ModPack/lin inside the pack.
        string bundles = Path.Combine(Pack(folder, "bundled"), "ModPack", "lin");
        // The file holds only the header text and is no real bundle, so the loader's null-bundle
        // error is expected below.
        Write(Path.Combine(bundles, "jets"), "UnityFS");
        Write(Path.Combine(bundles, "jets.manifest"), "ManifestFileVersion: 0");
        var settings = Booted(folder);
        LoadMods(settings);
        Await(() => Logged("Finished loading all bundles in ModPack: " + Path.Combine(bundles, "jets")));
        Assert.True(Logged("Loading asset bundle at path: " + Path.Combine(bundles, "jets")));
        // The .manifest file beside the bundle must not be loaded as a bundle.
        Assert.False(Logged("Loading asset bundle at path: " + Path.Combine(bundles, "jets.manifest")));
        Assert.Contains("Error: 'bundle' was null, didn't try to load any assets", Host.Errors);

        // A prefab built by hand from the placeholder components a bundle's aero prefab would
        // carry, given to the loader directly.
        var jet = Host.Prefab("jet.aero");
        jet.AddComponent<Rigidbody>();
        jet.AddComponent<CustomAirfoil>().wingArea = 20;
        jet.AddComponent<CustomFighter>().radarRange = 3000;
        jet.AddComponent<CustomDestroyable>().hitPoints = 150;
        var swing = jet.AddComponent<CustomSwingWing>();
        swing.maxWingSwing = 50;
        swing.wingLeft = Part(jet, "wing_left");
        swing.wingRight = Part(jet, "wing_right");
        jet.AddComponent<CustomAeroUpgrader>().aeroUpgradeStats = new List<CustomAeroData> { new CustomAeroData { hitPoints = 25 } };
        var prop = Host.Child(jet, "prop");
        prop.AddComponent<CustomPropeller>().stages = new[] { new PropellerStage { propMesh = Part(prop, "blade"), maxSpin = 10, speed = 1 } };
        jet.AddComponent<CustomAeroTemplate>().templateName = "Aeroplane_stock";
        jet.AddComponent<Description>();
        jet.AddComponent<LoadoutChassis>();
        foreach (string mount in Mounts)
            Host.Child(jet, mount);

        var aero = SkyRogueModLoader.LoadAeroCustomPrefab(jet);
        Assert.Equal(20f, aero.GetComponent<Airfoil>().wingArea);
        Assert.Equal(3000f, aero.GetComponent<Fighter>().radarRange);
        // Expected 77, the stock template's value, rather than the placeholder's 150.
        Assert.Equal(77, aero.GetComponent<Destroyable>().hitPoints);
        Assert.Equal(50f, aero.GetComponent<SwingWing>().maxWingSwing);
        Assert.Equal(25, aero.GetComponent<AeroUpgrader>().aeroUpgradeStats[0].hitPoints);
        // The propeller stage must point at the blade of the built object, so references to
        // children carry over.
        Assert.Same(aero.transform.Find("prop/blade"), aero.transform.Find("prop").GetComponent<Propeller>().stages[0].propMesh);

        var bomblet = Host.Prefab("bomblet");
        bomblet.AddComponent<CustomBullet>().damage = 5;
        var rocket = Host.Prefab("rocket");
        rocket.AddComponent<CustomBullet>().damage = 40;
        rocket.AddComponent<CustomBulletAOE>().radius = 6;
        rocket.AddComponent<CustomGuidedMissile>().lockOnSpeed = 12;
        rocket.AddComponent<CustomMIRVSpawner>().delay = 2;
        rocket.GetComponent<CustomWeapon>().bulletPrefab = bomblet;
        var rockets = Host.Prefab("rockets.weapon");
        rockets.AddComponent<CustomAircraftItem>().cost = 300;
        rockets.AddComponent<CustomWeaponUpgrader>().upgradeStats = new List<CustomWeaponData> { new CustomWeaponData { damage = 10 } };
        rockets.GetComponent<CustomWeapon>().bulletPrefab = rocket;
        rockets.AddComponent<CustomMIRVSpawner>();

        var objects = SkyRogueModLoader.LoadWeaponCustomPrefab(rockets);
        // The weapon comes first, then its bullet, then that bullet's own bullet prefab.
        Assert.Equal(new[] { "rockets.weapon", "rocket", "bomblet" }, objects.ConvertAll(o => o.name));
        var weapon = objects[0];
        Assert.Equal(300, weapon.GetComponent<AircraftItem>().cost);
        Assert.Same(objects[1], weapon.GetComponent<Weapon>().bulletPrefab);
        Assert.Equal(10, weapon.GetComponent<WeaponUpgrader>().upgradeStats[0].damage);
        Assert.Equal(40, objects[1].GetComponent<Bullet>().damage);
        Assert.Equal(6f, objects[1].GetComponent<BulletAOE>().radius);
        Assert.Equal(12f, objects[1].GetComponent<GuidedMissile>().lockOnSpeed);
        Assert.Equal(2f, objects[1].GetComponent<MIRVSpawner>().delay);
        // A weapon without a bullet prefab loads on its own.
        var laser = Host.Prefab("laser.weapon");
        laser.AddComponent<CustomAircraftItem>().cost = 10;
        laser.AddComponent<CustomWeapon>();
        Assert.Equal(new[] { "laser.weapon" }, SkyRogueModLoader.LoadWeaponCustomPrefab(laser).ConvertAll(o => o.name));

        // One frame passes before the placeholders are checked.
        Host.Frame();
        var built = new[] { aero, aero.transform.Find("prop").gameObject, objects[0], objects[1], objects[2] };
        // Of all the Custom components, only CustomAeroTemplate may remain on the built aero, its
        // propeller and the weapon objects.
        Assert.Equal(new[] { "CustomAeroTemplate" }, built.SelectMany(o => o.GetComponents<MonoBehaviour>()).Select(c => c.GetType().Name).Where(n => n.StartsWith("Custom")));

        // The converted aero must fly like a stock one and set the right wing to the expected
        // swing angle.
        var fighter = AirbaseSpawner.SpawnFighter(aero, new Vector3(0, 100, 0), Quaternion.identity, 1, null, null);
        Host.Seconds(1);
        Assert.True(fighter.transform.position.z > 5, fighter.transform.position.ToString());
        Assert.Equal(Quaternion.Euler(0, 25, 0), fighter.GetComponent<SwingWing>().wingRight.localRotation);
        Play.NoExceptions();
    }
}
