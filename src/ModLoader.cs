/*
 * Finds mod pack folders under a root directory and turns their files into game objects and data.
 * Skin PNGs become skin prefabs, aero JSON files plus OBJ meshes become aircraft prefabs, mission
 * JSON files become MissionData with resolved world and environment paths, and per-OS asset
 * bundles load one after another from a shared queue. Each registered prefab is parented under one
 * inactive, scene-persistent root transform, which GetPrefab and FindPrefab search by name. Init
 * must run first: it resolves the mod paths, creates that root, and creates the hidden
 * MonoBehaviour that hosts every audio, aero and bundle coroutine. Clear unloads tracked bundles
 * and rebuilds the root, which drops every registered prefab.
 */
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System;
using TinyJSON;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;
using SkyRogueModTool;

public class ModLoader
{
    public static string modRootDir;
    public static string modRootDirLegacy;
    /// <summary>
    /// Climbs three directories above the player's data folder into the workshop content folder
    /// named after steam_appid, so each subscribed item's folder is a mod pack root.
    /// </summary>
    public static string steamWorkshopRootDir = Application.dataPath + @"/../../../workshop/content/" + steam_appid + "/";
    public static string steamWorkshopRootDir_Mac = Application.dataPath + @"/../../../../workshop/content/" + steam_appid + "/"; //Basically ditto except .app/Contents/../../3bar thing on mac

    /// <summary>
    /// Chosen on each read from the running platform, so only macOS players get the deeper path.
    /// </summary>
    public static string SteamModRootDir
    {
        get
        {
            if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                return steamWorkshopRootDir_Mac;
            }
            else
            {
                return steamWorkshopRootDir;
            }
        }
    }

    public static Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Appended directly to a mod pack root that has no trailing separator, e.g. "/Mods/Pack" +
    /// skinsDir gives "/Mods/Pack/Skins/".
    /// </summary>
    public const string skinsDir = "/Skins/";
    public const string aerosDir = "/Aeros/";
    public const string meshesDir = "/Meshes/";
    public const string texturesDir = "/Textures/";
    public const string missionsDir = "/Missions/";
    public const string worldsDir = "/Worlds/";
    public const string environmentsDir = "/Environments/";
    public const string localizationDir = "/Localization/";
    public const string scriptsDir = "/Scripts/";

    public const int steam_appid = 381020;

    /// <summary>
    /// Set by InitModResourceRoot. The object is inactive, so every prefab parented here stays
    /// inactive in the hierarchy and runs no behaviours until it is instantiated elsewhere.
    /// </summary>
    public static Transform modResourceRoot;

    /// <summary>
    /// Any MonoBehaviour on a persistent object; it is used only to run this class's coroutines,
    /// which stop if its object is destroyed.
    /// </summary>
    private static MonoBehaviour coroutineHost;

    public delegate void OnLoadComplete(List<GameObject> objects);
    /// <summary>
    /// Turns a freshly loaded bundle into the ModPackContents that DoAssetBundleLoad marks loaded
    /// and hands to OnAssetBundleLoaded.
    /// </summary>
    public delegate ModPackContents AssetBundlePreLoad(AssetBundle bundle);
    public delegate void OnAssetBundleLoaded(AssetBundle bundle, ModPackContents contents);

    /// <summary>
    /// Transform.Find matches the exact, case-sensitive name of a direct child, so
    /// AddResourcePrefab's duplicate check is case-sensitive too. Returns null when nothing
    /// matches.
    /// </summary>
    public static GameObject GetPrefab(string name)
    {
        Transform prefabTransform = modResourceRoot.Find(name);
        if (prefabTransform != null)
        {
            return prefabTransform.gameObject;
        }
        return null;
    }

    /// <summary>
    /// Case-insensitive linear scan of the root's direct children. Replace removes every ".json",
    /// so "Jet.aero.json" becomes "jet.aero", which matches the name LoadAeroFile gives an aero
    /// built from that file.
    /// </summary>
    public static GameObject FindPrefab(string name)
    {
        if (name.EndsWith(".json"))
        {
            name = name.Replace(".json", String.Empty);
        }

        name = name.ToLower();

        foreach (Transform child in modResourceRoot)
        {
            if (name == child.name.ToLower())
            {
                return child.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Parented under the persistent, inactive root, so the new object survives scene loads and
    /// stays inactive without its own DontDestroyOnLoad call.
    /// </summary>
    public static GameObject CreateEmptyPrefab(string name)
    {
        GameObject obj = new GameObject(name);
        obj.transform.SetParent(modResourceRoot);
        return obj;
    }

    /// <summary>
    /// Hashes the file's bytes into a 16-byte MD5 digest. File.OpenRead throws if the file is
    /// missing or locked.
    /// </summary>
    public static byte[] GenerateMD5(string filename)
    {
        using (MD5 md5 = MD5.Create())
        {
            using (var stream = File.OpenRead(filename))
            {
                return md5.ComputeHash(stream);
            }
        }
    }

    public static void CompareFiles(string filename1, string filename2)
    {
    }

    /// <summary>
    /// Returns everything after the first "/&lt;steam_appid&gt;/" segment, e.g.
    /// ".../content/&lt;steam_appid&gt;/123/Skins/a.png" gives "123/Skins/a.png". Only forward
    /// slashes match, so a path using backslashes returns null.
    /// </summary>
    public static string GetWorkshopRelativePath(string path)
    {
        Match m = Regex.Match(path, @"\/" + steam_appid.ToString() + @"\/(.+?)$");
        if (m.Success)
        {
            return m.Groups[1].ToString();
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Same as GetWorkshopRelativePath but anchored on a case-sensitive "/Mod/" segment, e.g.
    /// "/game/Mod/Pack/x.json" gives "Pack/x.json".
    /// </summary>
    public static string GetGameRelativePath(string path)
    {
        Match m = Regex.Match(path, @"\/Mod\/(.+?)$");
        if (m.Success)
        {
            return m.Groups[1].ToString();
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the text of capture group 1 on the first match, or null when the pattern does not
    /// match.
    /// </summary>
    public static string GetRegex(string input, string pattern)
    {
        Match m = Regex.Match(input, pattern);
        if (m.Success)
        {
            return m.Groups[1].ToString();
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Order matters: the paths must be set before InitModDirectory creates modRootDir, and the
    /// resource root and coroutine host must exist before any Load call registers prefabs or starts
    /// coroutines.
    /// </summary>
    public static void Init()
    {
        modRootDir = GameSettings.Platform.GetModPath();
        modRootDirLegacy = PlatformInterface.GetLegacyModPath();

        InitModDirectory();
        InitModResourceRoot();
        InitCoroutineHost();
        InitScriptingEngine();
    }

    /// <summary>
    /// CreateDirectory also creates any missing parent folders.
    /// </summary>
    public static void InitModDirectory()
    {
        if (!Directory.Exists(modRootDir))
        {
            Directory.CreateDirectory(modRootDir);
        }
    }

    /// <summary>
    /// Idempotent while the root is alive. A scene object already named ModResourceRoot is reused
    /// as it is; only a newly created one is marked to persist across scene loads. Both cases are
    /// deactivated.
    /// </summary>
    public static void InitModResourceRoot()
    {
        if (modResourceRoot != null)
        {
            return;
        }

        string modResourceRootName = "ModResourceRoot";
        GameObject modResourceRootObj = GameObject.Find(modResourceRootName);
        if (modResourceRootObj == null)
        {
            modResourceRootObj = new GameObject();
            modResourceRootObj.name = modResourceRootName;
            UnityEngine.Object.DontDestroyOnLoad(modResourceRootObj);
        }
        modResourceRootObj.SetActive(false);
        modResourceRoot = modResourceRootObj.transform;
    }

    /// <summary>
    /// Every bundle loaded through DoAssetBundleLoad is recorded here so that Clear can unload it.
    /// </summary>
    static List<AssetBundle> loadedBundles = new List<AssetBundle>();
    //Will remove Asset bundles that are in use, which can break the game!!
    public static void Clear()
    {
        // Unload(true) also destroys the objects that were loaded from each bundle.
        if (loadedBundles == null)
        {
            loadedBundles = new List<AssetBundle>();
        }
        for (int i = 0; i < loadedBundles.Count; i++)
        {
            AssetBundle b = loadedBundles[i];
            if (b != null)
            {
                b.Unload(true);
                UnityEngine.Object.DestroyImmediate(loadedBundles[i]);
            }
        }
        loadedBundles.Clear();

        //Clear cache and resource root
        Caching.ClearCache();
        // Destroying the root also destroys every registered prefab under it. The destroyed
        // transform then compares equal to null, so InitModResourceRoot builds a fresh root.
        if (modResourceRoot != null)
        {
            UnityEngine.Object.DestroyImmediate(modResourceRoot.gameObject);
        }
        InitModResourceRoot();
    }

    //coroutine host functions
    static void InitCoroutineHost()
    {
        if (coroutineHost != null)
        {
            GameObject.Destroy(coroutineHost.gameObject);
        }

        GameObject modLoaderObject = new GameObject();
        modLoaderObject.name = "ModLoader";
        GameObject.DontDestroyOnLoad(modLoaderObject);

        HackMenuPlayer modLoaderMono = modLoaderObject.AddComponent<HackMenuPlayer>();
        coroutineHost = modLoaderMono;
        Debug.Log("Coroutine host created");
    }

    /// <summary>
    /// Lazily recreates the host if it was never made or was destroyed, so loads started before
    /// Init or after a scene purge still run.
    /// </summary>
    static Coroutine StartCoroutine(IEnumerator co)
    {
        if (coroutineHost == null)
        {
            InitCoroutineHost();
        }

        if (coroutineHost != null)
        {
            return coroutineHost.StartCoroutine(co);
        }
        else
        {
            Debug.LogError("Tried to start coroutine without coroutine host!");
            return null;
        }
    }

    static void InitScriptingEngine()
    {
        Debug.Log("ModLoader: Scripting engine initialized");
    }

    //Loads skin texture from the given path and uses the base prefab to create a new skin prefab
    //If that skin has a matching decal (same name), apply the decal as well
    //Ignores decals without a matching skin
    public static GameObject LoadSkinFile(string modRoot, string path, string[] decalPaths, GameObject basePrefab)
    {
        GameObject outputObj = null;

        //Ignore decals for now
        if (path.EndsWith("_DECAL.png"))
        {
            return outputObj;
        }

        Texture2D skinTexture = Utils.LoadTextureFromFile(path);

        string skinName = PathToSkinName(path);

        if (skinTexture != null)
        {
            outputObj = GameObject.Instantiate(basePrefab, Vector3.zero, Quaternion.identity);
            outputObj.name = "skin_" + skinName;
            // Renderer.material gives this instance its own material copy, so the base prefab's
            // material keeps its texture.
            outputObj.transform.Find("graphics").GetComponent<MeshRenderer>().material.mainTexture = skinTexture;

            outputObj.GetComponent<Description>().shortName = skinName;

            bool foundDecal = false;
            //Now find the matching decal (if any)
            foreach (string decalPath in decalPaths)
            {
                // E.g. skin "Red_Tiger.png" gives "Red Tiger", and decal "Red_Tiger_DECAL.png"
                // gives "Red Tiger DECAL", which becomes "Red Tiger" after the Replace, so the two
                // pair up.
                string decalName = PathToSkinName(decalPath);
                decalName = decalName.Replace(" DECAL", String.Empty);
                if (decalName == skinName)
                {
                    //found!
                    Texture2D decalTexture = Utils.LoadTextureFromFile(decalPath);
                    outputObj.transform.Find("decals").GetComponent<MeshRenderer>().material.mainTexture = decalTexture;
                    foundDecal = true;
                    break;
                }
            }

            if (!foundDecal)
            {
                // Without a matching decal the empty decals child is removed. Destroy is deferred
                // to the end of the frame.
                GameObject.Destroy(outputObj.transform.Find("decals").gameObject);
            }

            Debug.Log("Successfully loaded skin: " + outputObj.name);

            outputObj.SetActive(false);
        }
        return outputObj;
    }

    /// <summary>
    /// Skins for one mod pack. Names are "skin_" plus the file's pretty name, so a same-named skin
    /// already registered is logged by AddResourcePrefab and left unregistered, yet it is still
    /// returned.
    /// </summary>
    public static List<GameObject> ModPackLoadSkins(string modPackRoot, GameObject basePrefab)
    {
        List<GameObject> output = new List<GameObject>();
        string modSkinsDir = modPackRoot + skinsDir;
        if (Directory.Exists(modSkinsDir))
        {
            string[] modSkinPaths = Directory.GetFiles((modPackRoot + skinsDir), "*.png", SearchOption.TopDirectoryOnly);
            string[] modDecalPaths = Directory.GetFiles((modPackRoot + skinsDir), "*_DECAL.png", SearchOption.TopDirectoryOnly);

            foreach (string modSkinPath in modSkinPaths)
            {
                //skip decals
                GameObject skinObj = LoadSkinFile(modPackRoot, modSkinPath, modDecalPaths, basePrefab);
                if (skinObj != null)
                {
                    output.Add(skinObj);
                    AddResourcePrefab(skinObj);
                }
            }
        }

        return output;
    }

    //Outer loop of loading all skins in the mods root dir
    public static List<GameObject> LoadSkins(string rootDir, GameObject basePrefab)
    {
        List<GameObject> output = new List<GameObject>();
        string[] modsPaths = GetAllModPackRoots(rootDir);
        foreach (string modPath in modsPaths)
        {
            string modSkinsDir = modPath + skinsDir;
            if (Directory.Exists(modSkinsDir))
            {
                string[] modSkinPaths = Directory.GetFiles(modPath + skinsDir, "*.png", SearchOption.TopDirectoryOnly);
                string[] modDecalPaths = Directory.GetFiles(modPath + skinsDir, "*_DECAL.png", SearchOption.TopDirectoryOnly);

                foreach (string modSkinPath in modSkinPaths)
                {
                    //skip decals
                    GameObject skinObj = LoadSkinFile(modPath, modSkinPath, modDecalPaths, basePrefab);
                    if (skinObj != null)
                    {
                        output.Add(skinObj);
                        AddResourcePrefab(skinObj);
                    }
                }
            }
        }

        return output;
    }

    /// <summary>
    /// Only a prefab whose exact name is new is made persistent and moved under the root. A
    /// duplicate is logged and left where it is, still active or inactive as it was and not marked
    /// to persist.
    /// </summary>
    public static void AddResourcePrefab(GameObject prefab)
    {
        GameObject existingPrefabTest = GetPrefab(prefab.name);
        if (existingPrefabTest == null)
        {
            GameObject.DontDestroyOnLoad(prefab); //Make sure they don't get deallocated between scenes
            prefab.transform.SetParent(modResourceRoot);
        }
        else
        {
            Debug.LogError("ModLoader.AddResourcePrefab(): tried to add prefab that already exists: " + prefab.name);
        }
    }

    /// <summary>
    /// E.g. "Red_Tiger.png" becomes "Red Tiger". Replace strips ".png" or ".PNG" wherever it
    /// appears, not only at the end.
    /// </summary>
    public static string PathToSkinName(string path)
    {
        //Pretty printing
        string name = Path.GetFileName(path);
        name = name.Replace('_', ' ');
        name = name.Replace(".png", String.Empty);
        name = name.Replace(".PNG", String.Empty);

        return name;
    }

    /// <summary>
    /// Each immediate subfolder of baseDir counts as one mod pack; the returned paths have no
    /// trailing separator. A missing base gives an empty array, and the catch covers the folder
    /// vanishing between the check and the listing.
    /// </summary>
    public static string[] GetAllModPackRoots(string baseDir)
    {
        try
        {
            if (Directory.Exists(baseDir))
            {
                return Directory.GetDirectories(baseDir);
            }
            else
            {
                return new string[0];
            }
        }
        catch (DirectoryNotFoundException) 
        {
            Debug.Log("No mods loaded, can't find modpack root: "+ baseDir);
            return new string[0];
        }
    }

    /// <summary>
    /// Only files directly inside each pack folder are listed, not files in Skins, Aeros or other
    /// subfolders. Other IO exceptions from GetFiles propagate.
    /// </summary>
    public static List<string> GetAllModPackFiles(string baseDir, string searchPattern)
    {
        List<string> output = new List<string>();
        foreach (string modPackRoot in GetAllModPackRoots(baseDir))
        {
            output.AddRange(Directory.GetFiles(modPackRoot, searchPattern, SearchOption.TopDirectoryOnly));
        }
        return output;
    }

    /// <summary>
    /// Missions that fail to load are skipped. Music loads on a coroutine, so mission.music is
    /// still unset when this list returns and is filled in later by the callback.
    /// </summary>
    public static List<MissionData> ModPackLoadMissions(string modPackRoot)
    {
        List<MissionData> output = new List<MissionData>();

        string modMissionsDir = modPackRoot + missionsDir;
        string modWorldDir = modPackRoot + worldsDir;
        string modEnvironmentDir = modPackRoot + environmentsDir;

        if (Directory.Exists(modMissionsDir))
        {
            string[] missionPaths = Directory.GetFiles(modMissionsDir, "*.mission.json", SearchOption.TopDirectoryOnly);
            foreach (string missionPath in missionPaths)
            {
                MissionData mission = LoadMission(missionPath);
                if (mission == null)
                {
                    continue;
                }

                if (!String.IsNullOrEmpty(mission.musicFilename))
                {
                    string mPath = modPackRoot + "/Audio/" + mission.musicFilename;
                    LoadAudioClip(mPath, (AudioClip clip) =>
                    {
                        mission.music = clip;
                        Debug.Log("Loaded mission music: " + mPath);
                    });
                }

                // E.g. pack "/Mods/P" with worldName "Isle" gives "/Mods/P/Worlds/Isle/".
                // mission.site must be non-null or this line throws.
                mission.site.fullPath = modWorldDir + mission.site.worldName + "/";
                Debug.Log("Loaded mission environment: " + mission.site.environmentName);
                //Ignore defaults
                if (!String.IsNullOrEmpty(mission.site.environmentName))
                {
                    mission.site.environmentFullPath = modEnvironmentDir + mission.site.environmentName + "/";
                }
                else
                {
                    mission.site.environmentFullPath = null;
                }

                Debug.Log("Loaded mission: " + mission.fullPath);
                Debug.Log("Loaded mission site: " + mission.site.fullPath);

                output.Add(mission);
            }
        }
        return output;
    }

    /// <summary>
    /// Same per-mission steps as ModPackLoadMissions, run for every mod pack under rootDir, with
    /// one less log line.
    /// </summary>
    public static List<MissionData> LoadMissions(string rootDir)
    {
        List<MissionData> output = new List<MissionData>();

        string[] modsPaths = GetAllModPackRoots(rootDir);
        foreach (string modPath in modsPaths)
        {
            string modMissionsDir = modPath + missionsDir;
            string modWorldDir = modPath + worldsDir;
            string modEnvironmentDir = modPath + environmentsDir;

            if (Directory.Exists(modMissionsDir))
            {
                string[] missionPaths = Directory.GetFiles(modMissionsDir, "*.mission.json", SearchOption.TopDirectoryOnly);
                foreach (string missionPath in missionPaths)
                {
                    MissionData mission = LoadMission(missionPath);
                    if (mission == null)
                    {
                        continue;
                    }

                    if (!String.IsNullOrEmpty(mission.musicFilename))
                    {
                        string mPath = modPath + "/Audio/" + mission.musicFilename;
                        LoadAudioClip(mPath, (AudioClip clip) =>
                        {
                            mission.music = clip;
                            Debug.Log("Loaded mission music: " + mPath);
                        });
                    }

                    mission.site.fullPath = modWorldDir + mission.site.worldName + "/";
                    //Ignore defaults
                    if (!String.IsNullOrEmpty(mission.site.environmentName))
                    {
                        mission.site.environmentFullPath = modEnvironmentDir + mission.site.environmentName + "/";
                    }
                    else
                    {
                        mission.site.environmentFullPath = null;
                    }

                    Debug.Log("Loaded mission: " + mission.fullPath);

                    output.Add(mission);
                }
            }
        }
        return output;
    }

    /// <summary>
    /// Returns null when LoadFromFile fails. On success it records the source path on the mission
    /// for later logs and lookups.
    /// </summary>
    public static MissionData LoadMission(string fullPath)
    {
        MissionData missionData = LoadFromFile<MissionData>(fullPath);
        if (missionData != null)
        {
            missionData.fullPath = fullPath;
        }
        return missionData;
    }

    /// <summary>
    /// Collects the paths of "*.localization.json" files in the pack's Localization folder; none of
    /// the files are read here.
    /// </summary>
    public static List<string> ModPackLoadLocalizations(string modPackRoot)
    {
        List<string> output = new List<string>();

        string modLocalizationDir = modPackRoot + localizationDir;

        if (Directory.Exists(modLocalizationDir))
        {
            string[] localizationPaths = Directory.GetFiles(modLocalizationDir, "*.localization.json", SearchOption.TopDirectoryOnly);
            foreach (string localizationPath in localizationPaths)
            {
                output.Add(localizationPath);
            }
        }
        return output;
    }

    /// <summary>
    /// Returns at once. Unity runs a coroutine up to its first yield inside StartCoroutine, so when
    /// there are no aero files the handler is called before this method returns.
    /// </summary>
    public static void LoadAerosAsync(string rootDir, GameObject baseAeroPrefab, OnLoadComplete completeHandler)
    {
        StartCoroutine(DoLoadAeros(rootDir, baseAeroPrefab, completeHandler));
    }

    /// <summary>
    /// Waits one frame after each aero file to spread the parsing and mesh import over frames. The
    /// handler is called once, with every aero that loaded, after all packs are scanned.
    /// </summary>
    static IEnumerator DoLoadAeros(string rootDir, GameObject baseAeroPrefab, OnLoadComplete completeHandler)
    {
        List<GameObject> aeros = new List<GameObject>();
        string[] modPackDirectories = GetAllModPackRoots(rootDir);
        foreach (string modPackRoot in modPackDirectories)
        {
            string modPackAerosDir = modPackRoot + aerosDir;
            if (Directory.Exists(modPackAerosDir))
            {
                string[] aeroJsons = Directory.GetFiles(modPackAerosDir, "*.aero.json", SearchOption.TopDirectoryOnly);
                foreach (string aeroFile in aeroJsons)
                {
                    GameObject aero = LoadAeroFile(modPackRoot, aeroFile, baseAeroPrefab);
                    if (aero != null)
                    {
                        aeros.Add(aero);
                        AddResourcePrefab(aero);
                    }

                    yield return Utils.waitForEndOfFrame;
                }
            }
        }
        if (completeHandler != null)
        {
            completeHandler(aeros);
        }
    }

    /// <summary>
    /// Runs the pack's loaders in sequence: aeros, skins, missions, localizations, scripts.
    /// Everything except mission music and engine audio is ready when it returns.
    /// </summary>
    public static ModPackContents LoadModPack(string modPackRoot, GameObject baseAeroPrefab, GameObject baseSkinPrefab)
    {
        ModPackContents output = new ModPackContents();

        output.aeros = ModPackLoadAeros(modPackRoot, baseAeroPrefab);
        output.skins = ModPackLoadSkins(modPackRoot, baseSkinPrefab);
        output.missions = ModPackLoadMissions(modPackRoot);
        output.localizationPaths = ModPackLoadLocalizations(modPackRoot);

        string modScriptDir = modPackRoot + scriptsDir;
        if (Directory.Exists(modScriptDir))
        {
            string[] scriptPaths = Directory.GetFiles(modScriptDir, "*.cs", SearchOption.TopDirectoryOnly);
            foreach (string scriptPath in scriptPaths)
            {
                Type scriptType = LoadScript(scriptPath);
                if (scriptType != null)
                {
                    output.scriptTypes.Add(scriptType);
                }
            }
        }

        return output;
    }

    /// <summary>
    /// Aeros from one pack's Aeros folder. Each successful one is registered under the resource
    /// root as well as returned.
    /// </summary>
    public static List<GameObject> ModPackLoadAeros(string modPackRoot, GameObject baseAeroPrefab)
    {
        List<GameObject> output = new List<GameObject>();
        string modPackAerosDir = modPackRoot + aerosDir;
        if (Directory.Exists(modPackAerosDir))
        {
            string[] aeroJsons = Directory.GetFiles(modPackAerosDir, "*.aero.json", SearchOption.TopDirectoryOnly);
            foreach (string aeroFile in aeroJsons)
            {
                GameObject aero = LoadAeroFile(modPackRoot, aeroFile, baseAeroPrefab);
                if (aero != null)
                {
                    output.Add(aero);
                    AddResourcePrefab(aero);
                }
            }
        }
        return output;
    }

    /// <summary>
    /// Same loop as DoAssetBundleLoad's sibling DoLoadAeros, but synchronous, with no frame waits
    /// and no completion handler.
    /// </summary>
    [Obsolete("use ModPackLoadAeros instead")]
    public static List<GameObject> LoadAeros(string rootDir, GameObject baseAeroPrefab)
    {
        List<GameObject> output = new List<GameObject>();
        string[] modPackDirectories = GetAllModPackRoots(rootDir);
        foreach (string modPackRoot in modPackDirectories)
        {
            string modPackAerosDir = modPackRoot + aerosDir;

            if (Directory.Exists(modPackAerosDir))
            {
                string[] aeroJsons = Directory.GetFiles(modPackAerosDir, "*.aero.json", SearchOption.TopDirectoryOnly);
                foreach (string aeroFile in aeroJsons)
                {
                    GameObject aero = LoadAeroFile(modPackRoot, aeroFile, baseAeroPrefab);
                    if (aero != null)
                    {
                        output.Add(aero);
                        AddResourcePrefab(aero);
                    }
                }
            }
        }

        return output;
    }

    /// <summary>
    /// Builds one inactive aero prefab from a JSON file, or returns null after prompting when
    /// parsing fails or no root transform exists. baseAeroPrefab must carry Description,
    /// LoadoutChassis, Airfoil and WeaponSpawner, the last with at least five weapon groups. The
    /// name is the file name minus its last extension, e.g. "jet.aero.json" gives "jet.aero".
    /// </summary>
    public static GameObject LoadAeroFile(string modPackRoot, string aeroFile, GameObject baseAeroPrefab)
    {
        Stopwatch modLoadingStopwatch = new Stopwatch();
        modLoadingStopwatch.Start();

        string jsonString = Utils.LoadTextFile(aeroFile);

        ModdingObject moddingObject = new ModdingObject();

        try
        {
            // TinyJSON parses the text into a variant tree and then maps it onto the ModdingObject
            // fields. Malformed JSON throws here and is caught below.
            JSON.MakeInto(JSON.Load(jsonString), out moddingObject);
        }
        //Parse failure
        catch (Exception e)
        {
            Prompt.Print("Couldn't load " + aeroFile + "!\n" +
                        "Please edit the file and correct any errors.\n" +
                        "Error message: " + e.Message);
            return null;
        }

        Transform transformRoot = LoadAero(modPackRoot, moddingObject);
        if (transformRoot == null)
        {
            Prompt.Print("Couldn't load " + aeroFile + "!\n" +
                        "There might not be any transforms, or no root transform (ID=0)");
            return null;
        }
        string file = Path.GetFileName(aeroFile);
        string filename = Path.ChangeExtension(file, null);

        GameObject rootObject = GameObject.Instantiate(baseAeroPrefab, Vector3.zero, Quaternion.identity);
        rootObject.name = filename;

        // The built tree is attached at the prefab's origin with identity rotation and unit scale,
        // whatever pose it had in the scene.
        transformRoot.parent = rootObject.transform;
        transformRoot.localPosition = Vector3.zero;
        transformRoot.localRotation = Quaternion.identity;
        transformRoot.localScale = Vector3.one;

        Description desc = rootObject.GetComponent<Description>();
        desc.shortName = moddingObject.shortName;
        desc.fullName = moddingObject.fullName;
        desc.description = moddingObject.description;

        // Resolves the template name through an alias table before looking for "Aeroplane/<name>".
        // An unknown name keeps the base prefab's stats and prompts only when a name was given.
        string templateName = SkyRogueModLoader.GetAlias(moddingObject.templateName);

        GameObject newPrefab = GameResources.Load("Aeroplane/" + templateName, ".prefab") as GameObject;
        if (newPrefab != null)
        {
            //Because templates are prefabs
            LoadTemplate(rootObject, newPrefab);
        }
        else
        {
            if (!String.IsNullOrEmpty(moddingObject.templateName))
            {
                Prompt.Print("Mod Error: "+ rootObject.name + " unrecognized template name " + moddingObject.templateName, String.Empty);
            }
        }

        //Load aero parameters
        LoadoutChassis loadout = rootObject.GetComponent<LoadoutChassis>();
        loadout.defaultSkinName = moddingObject.skinName;

        if (transformRoot != null)
        {
            // GetComponentsInChildren includes transformRoot itself, but its parent is now
            // rootObject, so only its direct children move up. This lets transform.Find below,
            // which searches direct children only, reach "primary" and the other mount points. The
            // array is taken before any reparenting.
            Transform[] allChildren = transformRoot.GetComponentsInChildren<Transform>();
            foreach (Transform child in allChildren)
            {
                if (child.parent == transformRoot)
                {
                    child.parent = rootObject.transform;
                }
            }
        }

        //Afterburner setup
        Airfoil gamePlane = rootObject.GetComponent<Airfoil>();
        gamePlane.afterburnerTrail = Utils.FindInHierarchy(rootObject.transform, "afterburner");

        //Weapon spawners
        WeaponSpawner spawner = rootObject.GetComponent<WeaponSpawner>();
        // Group slots 0 to 4 map to fixed child names. A missing child leaves that group's root
        // null.
        spawner.weaponGroups[0].root = rootObject.transform.Find("primary");
        spawner.weaponGroups[1].root = rootObject.transform.Find("secondary");
        spawner.weaponGroups[2].root = rootObject.transform.Find("weapongroup_3");
        spawner.weaponGroups[3].root = rootObject.transform.Find("weapongroup_4");
        spawner.weaponGroups[4].root = rootObject.transform.Find("special");
        //Custom audio
        if (!String.IsNullOrEmpty(moddingObject.engineAudio))
        {
            // Clips are assigned later by a coroutine. The high clip is cleared only when a base
            // engine clip is given without a high one; with no base clip neither source is
            // touched.
            LoadAudioClip(modPackRoot + "/Audio/" + moddingObject.engineAudio, gamePlane.engineAudio);
            if (!String.IsNullOrEmpty(moddingObject.engineAudioHigh))
            {
                LoadAudioClip(modPackRoot + "/Audio/" + moddingObject.engineAudioHigh, gamePlane.engineAudioHigh);
            }
            else
            {
                gamePlane.engineAudioHigh.clip = null;
            }
        }

        //Parse component mod parameters
        foreach (string componentName in moddingObject.components.Keys)
        {
            var component = moddingObject.components[componentName];
            component.AddComponentFromData(rootObject, aeroFile, componentName);
        }

        modLoadingStopwatch.Stop();
        Debug.Log("Successfully loaded aero: " + transformRoot.gameObject.name + " time elapsed (ms): " + modLoadingStopwatch.ElapsedMilliseconds);

        // Deactivated so the prefab runs nothing; the callers register it under the resource root.
        rootObject.SetActive(false);
        return rootObject;
    }

    //Get path root to use asset bundle (which are OS-dependent)
    public static string GetAssetBundleRoot(string baseName)
    {
        string osString = "win";
        if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            osString = "mac";
        }
        else if (Application.platform == RuntimePlatform.LinuxPlayer)
        {
            osString = "lin";
        }
        return baseName + "/" + osString + "/";
    }

    public static string GetAssetBundleName(string baseName, string assetBundleName)
    {
        return GetAssetBundleRoot(baseName) + assetBundleName;
    }

    /// <summary>
    /// Full paths of the files directly in the folder. Every file except ".manifest" and ".meta" is
    /// treated as a bundle; a missing folder gives an empty list.
    /// </summary>
    public static List<string> GetAssetBundleNames(string modpackRoot)
    {
        List<string> assetBundleNames = new List<string>();
        if (!Directory.Exists(modpackRoot))
        {
            return assetBundleNames;
        }

        string[] allFiles = Directory.GetFiles(modpackRoot);
        foreach (string assetBundlePath in allFiles)
        {
            //Ignore known permutations that aren't asset bundles
            if (!(assetBundlePath.EndsWith(".manifest")  || assetBundlePath.EndsWith(".meta")))
            {
                assetBundleNames.Add(assetBundlePath);
            }
        }

        return assetBundleNames;
    }

    //Cannot do in on mod init because asset bundle loads are asynchronous
    static List<string> assetBundleLoadQueue = new List<string>();
    /// <summary>
    /// Bundles come from "&lt;pack&gt;/ModPack/&lt;os&gt;/". Returns false without queuing when
    /// that folder is missing, and prompts only if errorIfNotFound is set. Otherwise the paths are
    /// appended to the shared queue and the load chain starts.
    /// </summary>
    public static bool LoadAssetBundleModPack(string modPackRoot, OnAssetBundleLoaded onLoaded, bool errorIfNotFound = false)
    {
        string modPackBundleRoot = modPackRoot + "/" + GetAssetBundleRoot("ModPack");
        if (!Directory.Exists(modPackBundleRoot))
        {
            if (errorIfNotFound)
            {
                Prompt.Print("Did you put the 'ModPack' folder in the wrong place?" + "\n" +
                    "Can't find bundle root: " + modPackBundleRoot, String.Empty);
            }
            return false;
        }
        Debug.Log("Loading asset bundles from: " + modPackBundleRoot);
        List<string> assetBundlePaths = GetAssetBundleNames(modPackBundleRoot);
        for (int i = 0; i < assetBundlePaths.Count; i++)
        {
            assetBundleLoadQueue.Add(assetBundlePaths[i]);
        }
        LoadNextInQueue(onLoaded);
        return true;
    }

    /// <summary>
    /// Pops the head of the shared queue. The chain moves on only from DoAssetBundleLoad, so if the
    /// popped path is empty or missing no coroutine starts and the remaining entries wait for the
    /// next call.
    /// </summary>
    static void LoadNextInQueue(OnAssetBundleLoaded onLoaded)
    {
        if (assetBundleLoadQueue.Count > 0)
        {
            string nextBundleName = assetBundleLoadQueue[0];
            assetBundleLoadQueue.RemoveAt(0);
            LoadAssetBundleAtPath(nextBundleName, onLoaded);
        }
    }

    static void LoadAssetBundleAtPath(string bundleName, OnAssetBundleLoaded onLoaded)
    {
        if (String.IsNullOrEmpty(bundleName) || !File.Exists(bundleName))
        {
            return;
        }

        Debug.Log("Loading asset bundle at path: " + bundleName);

        StartCoroutine(DoAssetBundleLoad(bundleName, SkyRogueModLoader.LoadSkyRogueAssetBundle, onLoaded)); 
    }

    /// <summary>
    /// Loads one bundle at a time: the next queued bundle starts only after this one has been
    /// processed and handed to onLoaded. The bundle is also recorded in loadedBundles so that Clear
    /// can unload it.
    /// </summary>
    private static IEnumerator DoAssetBundleLoad(string assetBundlePath, AssetBundlePreLoad loadFunction, OnAssetBundleLoaded onLoaded)
    {
        WWW loader = new WWW("file:///" + assetBundlePath);
        yield return loader;
        ModPackContents output = loadFunction(loader.assetBundle);
        output.loaded = true;
        loadedBundles.Add(loader.assetBundle);
        onLoaded(loader.assetBundle, output);
        if (assetBundleLoadQueue.Count == 0)
        {
            Debug.Log("Finished loading all bundles in ModPack: " + assetBundlePath);
        } 
        else
        {
            LoadNextInQueue(onLoaded);
        }
    }

    /// <summary>
    /// Swaps a placeholder component T on aero for a real Y, copying the shared fields across, and
    /// returns the new Y. When T is absent it returns null, and logs an error only if
    /// requireComponent is set.
    /// </summary>
    public static Y AddCustomComponent<T, Y>(GameObject aero, bool requireComponent = true) where T : Component
                                                                                           where Y : Component
    {
        T customComponent = aero.GetComponent<T>();
        if (customComponent != null)
        {
            Y output = AddComponentFromCustom<Y>(aero, customComponent);
            return output;
        }
        else
        {
            if (requireComponent)
            {
                Debug.LogError("ERROR: expected component on a custom prefab: "+ typeof(T).ToString());
            }
        }
        return null;
    }

    /// <summary>
    /// Same swap for every T found on aero or its children, each replaced on its own GameObject.
    /// requireComponent has no effect here.
    /// </summary>
    public static void AddCustomComponentsInChildren<T, Y>(GameObject aero, bool requireComponent = true) where T : Component
                                                                            where Y : Component
    {
        T[] components = aero.GetComponentsInChildren<T>();

        foreach (T component in components)
        {
            if (component != null)
            {
                AddComponentFromCustom<Y>(component.gameObject, component);
            }
        }
    }

    //Adds copy of field and property data from customComponent to a new instance of type T on aero
    private static T AddComponentFromCustom<T>(GameObject aero, Component customComponent) where T : Component
    {
        T outputC;
        outputC = aero.AddComponent<T>();

        Utils.CopySharedFields(customComponent, outputC);

        MonoBehaviour monoC = outputC as MonoBehaviour;
        monoC.enabled = true;
        GameObject.Destroy(customComponent); //remove the placeholder

        return outputC;
    }

    //Loads a template (an aero prefab) to the root of the game object
    public static void LoadTemplate(GameObject host, GameObject template)
    {
        Airfoil templateAero = template.GetComponent<Airfoil>();
        Destroyable templateDestroyable = template.GetComponent<Destroyable>();
        LoadoutChassis templateChassis = template.GetComponent<LoadoutChassis>();
        AeroUpgrader templateUpgrader = template.GetComponent<AeroUpgrader>();

        Airfoil aero = host.GetComponent<Airfoil>();
        aero.maxThrust = templateAero.maxThrust;
        aero.maxSpeed = templateAero.maxSpeed;
        aero.throttleYprScalar = templateAero.throttleYprScalar;
        aero.yprSpeed = templateAero.yprSpeed;
        aero.throttleChangeSpeed = templateAero.throttleChangeSpeed;
        aero.stallAirspeed = templateAero.stallAirspeed;

        Destroyable destroyable = host.GetComponent<Destroyable>();
        destroyable.hitPoints = templateDestroyable.hitPoints;

        LoadoutChassis loadout = host.GetComponent<LoadoutChassis>();
        loadout.baseAvionics = templateChassis.baseAvionics;
        loadout.basePayload = templateChassis.basePayload;

        AeroUpgrader upgrader = host.GetComponent<AeroUpgrader>();
        if (upgrader != null && templateUpgrader != null)
        {
            upgrader.upgradePrefabKey = templateUpgrader.upgradePrefabKey;
            upgrader.upgradeCosts = templateUpgrader.upgradeCosts;
            upgrader.aeroUpgradeStats = templateUpgrader.aeroUpgradeStats;
        }
    }

    /// <summary>
    /// Each key is looked up as a component type name on baseObj. Keys with no matching component
    /// are skipped, and each value must be a Dictionary&lt;string, object&gt; or the cast throws.
    /// </summary>
    public static void LoadComponents(GameObject baseObj, ComponentDictionary componentData)
    {
        foreach (string key in componentData.Keys)
        {
            Component typedComponent = baseObj.GetComponent(key);
            if (typedComponent != null)
            {
                Dictionary<string, object> data = (Dictionary<string, object>)componentData[key];
                Utils.CopySharedFields(data, typedComponent);
            }
        }
    }

    //Helpers to convert ID data (which are used for storage) to actual reference data (which are used in game engine)
    private static void TranslateComponentData(Hashtable data)
    {
        foreach (string key in data.Keys)
        {
            string value = data[key].ToString();
            //Until generics work in JSON parsing, we rely on prepended text to supply necessary meta info
            if (!String.IsNullOrEmpty(value) && value.StartsWith("Transform:"))
            {
                string valueInt = value.Substring("Transform:".Length - 1);
                int id;
                if (Int32.TryParse(valueInt, out id))
                {
                }
            }
        }
    }

    /// <summary>
    /// Any failure, a missing file or a parse error alike, is logged as file-not-found and gives
    /// default(T), which is null for class types such as MissionData.
    /// </summary>
    public static T LoadFromFile<T>(string path)
    {
        try
        {
            StreamReader reader = new StreamReader(path);
            String jsonString = reader.ReadToEnd();
            reader.Close();
            return SerializedData.BaseData.Load<T>(jsonString);
        }
        catch
        {
            Debug.LogError("Couldn't load data (file not found): " + path);
            return default(T);
        }
    }

    /// <summary>
    /// Returns the same root so the call can be chained.
    /// </summary>
    public static Transform AddDescription(ModdingObject moddingObject, Transform root)
    {
        Description desc = root.gameObject.AddComponent<Description>();
        desc.shortName = moddingObject.shortName;
        desc.fullName = moddingObject.fullName;
        desc.description = moddingObject.description;
        return root;
    }

    /// <summary>
    /// Two passes. The first creates one GameObject per proxy, so every parent exists whatever
    /// order the entries come in. The second wires up parents and local poses. The result is the
    /// object for the proxy with id 0, or null if there is none.
    /// </summary>
    public static Transform LoadAero(string modPackRoot, ModdingObject modObj)
    {
        Dictionary<TransformProxy, Transform> proxyTransforms = new Dictionary<TransformProxy, Transform>();

        //Create basic gameplay object
        foreach (TransformProxy proxyTransform in modObj.transforms.Values)
        {
            //Load graphics object
            GameObject transformObj = new GameObject();
            transformObj.name = proxyTransform.name;
            
            // MeshFilter and MeshRenderer are added only for proxies that name a mesh. Otherwise
            // the object is an empty pivot or a prefab mount.
            if (!String.IsNullOrEmpty(proxyTransform.meshName))
            {
                transformObj.AddComponent<MeshFilter>();
                MeshRenderer meshRend = transformObj.AddComponent<MeshRenderer>();

                if (!String.IsNullOrEmpty(proxyTransform.meshName))
                {
                    LoadMesh(modPackRoot, proxyTransform.meshName, transformObj.transform);
                }
                //Assign team materials
                if (transformObj.name == "decals")
                {
                    meshRend.sharedMaterial = TeamSettings.Instance.teamDecalMaterials[1];
                }
                else
                {
                    meshRend.sharedMaterial = TeamSettings.Instance.teamMaterials[1];
                }
            }
            if (!String.IsNullOrEmpty(proxyTransform.prefabName))
            {
                PrefabSpawner prefabSpawner = transformObj.AddComponent<PrefabSpawner>();
                // The spawned prefab is resolved now from "ModPrefabs/<name>"; an unknown name
                // leaves the spawner's prefab null.
                prefabSpawner.prefab = (GameResources.Load("ModPrefabs/" + proxyTransform.prefabName, ".prefab") as GameObject);
            }

            proxyTransforms[proxyTransform] = transformObj.transform;
        }

        Transform rootTransform = null;
        //Create transform structure
        foreach (KeyValuePair<TransformProxy, Transform> kvp in proxyTransforms)
        {
            TransformProxy proxyTransform = kvp.Key;
            Transform gameTransform = kvp.Value;
            //Root transform is special
            if (proxyTransform.id == 0)
            {
                rootTransform = gameTransform;
                AddDescription(modObj, rootTransform); //also root gets descriptions
            }
            if (proxyTransform.HasParent())
            {
                TransformProxy parentTransform = modObj.transforms[proxyTransform.parentID];
                Transform gameParent = proxyTransforms[parentTransform];
                gameTransform.parent = gameParent;

                // Only parented transforms take the stored pose, so the root keeps the default
                // pose and LoadAeroFile sets its pose after reparenting. Rotation values are Euler
                // angles in degrees.
                gameTransform.localPosition = new Vector3((float)proxyTransform.position[0], (float)proxyTransform.position[1], (float)proxyTransform.position[2]);
                gameTransform.localRotation = Quaternion.Euler((float)proxyTransform.rotation[0], (float)proxyTransform.rotation[1], (float)proxyTransform.rotation[2]);
                gameTransform.localScale = new Vector3((float)proxyTransform.scale[0], (float)proxyTransform.scale[1], (float)proxyTransform.scale[2]);
            }
        }

        return rootTransform;
    }

    /// <summary>
    /// E.g. pack "/Mods/P" and meshName "wing" give "/Mods/P/Meshes/wing.obj".
    /// </summary>
    public static void LoadMesh(string modPackRoot, string meshName, Transform hostTransform)
    {
        string loadMeshFromFile = modPackRoot + meshesDir + meshName + ".obj";
        LoadMesh(loadMeshFromFile, hostTransform);
    }

    /// <summary>
    /// Does nothing for an empty path or a null host. The host needs a MeshFilter, which LoadAero
    /// adds before calling this. A missing file only logs an error.
    /// </summary>
    public static void LoadMesh(string loadMeshFromFile, Transform hostTransform)
    {
        if (!String.IsNullOrEmpty(loadMeshFromFile) && hostTransform != null)
        {
            MeshFilter meshFilter = hostTransform.GetComponent<MeshFilter>();

            if (File.Exists(loadMeshFromFile))
            {
                Mesh loadedMesh = null;

                if (loadedMesh == null)
                {
                    ShinObjImporter importer = new ShinObjImporter();

                    // An import exception prompts here, then leaves loadedMesh null, so the
                    // vertex-limit prompt below also shows and the method returns without touching
                    // the filter.
                    try
                    {
                        loadedMesh = importer.ImportFile(loadMeshFromFile);
                    }
                    catch 
                    {
                        Prompt.Print("Error parsing .obj file " + loadMeshFromFile, "Mesh import error");
                    }

                    if (loadedMesh == null)
                    {
                        Prompt.Print("Error loading .obj mesh " + loadMeshFromFile + ", make sure it's 65000 verts or less.", "Mesh import error");
                        return;
                    }
                }

                if (loadedMesh != null)
                {
                    // The mesh is named after the file, e.g. "wing.obj" gives "wing".
                    loadedMesh.name = Path.GetFileNameWithoutExtension(loadMeshFromFile);
                    meshFilter.mesh = loadedMesh;
                }
            }
            else
            {
                Debug.LogError("Loading mesh failed: file not found: " + loadMeshFromFile);
            }
        }
    }

    /// <summary>
    /// Returns at once. onComplete runs later on the coroutine host, and only when the clip loads.
    /// </summary>
    public static void LoadAudioClip(string path, Action<AudioClip> onComplete)
    {
        StartCoroutine(DoLoadAudioClip(path, onComplete));
    }

    /// <summary>
    /// hostSource is captured by the callback and gets the clip once it loads; until then it keeps
    /// whatever clip it already had.
    /// </summary>
    public static void LoadAudioClip(string path, AudioSource hostSource)
    {
        StartCoroutine(DoLoadAudioClip(path, (AudioClip clip) => { hostSource.clip = clip; })); 
    }

    /// <summary>
    /// The request is decoded as Ogg Vorbis regardless of file extension. The using block disposes
    /// the request after the callback. Exceptions thrown while decoding or inside onComplete are
    /// caught and shown as a prompt.
    /// </summary>
    private static IEnumerator DoLoadAudioClip(string path, Action<AudioClip> onComplete)
    {
        using (var www = UnityWebRequestMultimedia.GetAudioClip("file:///" + path, AudioType.OGGVORBIS))
        {
            yield return www.SendWebRequest();
            try
            {
                // Covers transport failures such as a file that cannot be read, after which no
                // clip is delivered.
                if (www.isNetworkError)
                {
                    Prompt.Print("Couldn't load modded audio file: " + path +
                                "\n(remember: only .ogg is supported!)");
                }
                else
                {
                    AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
                    // The clip is named by its full path, which makes it easy to trace in logs
                    // which file a clip came from.
                    clip.name = path;
                    onComplete(clip);
                }
            }
            catch (Exception e)
            {
                Prompt.Print("Error while loading audio file (" + path + "): " + e.Message );
            }
        }
    }

    public static Type LoadScript(string path)
    {
        Type outputType = null;
        string name = Path.GetFileNameWithoutExtension(path);

        return outputType;
    }

    //Publically callable from Unity or elsewhere
    public static void ExecuteMethodOnLoadedScripts(string methodName)
    {
    }

    /// <summary>
    /// Each subfolder of a pack's Environments folder counts as one environment. The full paths
    /// from every pack come back in one list, and packs without the folder are skipped.
    /// </summary>
    public static List<string> GetEnvironmentPaths(string rootDir)
    {
        List<string> output = new List<string>();

        foreach (string modPath in GetAllModPackRoots(rootDir))
        {
            string modEnvDir = modPath + environmentsDir;
            if (Directory.Exists(modEnvDir))
            {
                string[] modEnvironments = Directory.GetDirectories(modEnvDir);
                output.AddRange(modEnvironments);
            }
        }

        return output;
    }
}
