/*
 * Holds the game's shared asset references and tuning constants, and runs startup. Init starts
 * InitRoutine on ThreadQueuer. The routine loads options and profile, waits for both, sets up
 * platform, graphics and input, starts async loads of permanent data, per-mode progress and
 * per-player options, and waits until every slot is filled. Then InitInstance sets language, mod
 * lists, the Rewired manager and audio. Static fields (options, profile, gameMode, playerCount,
 * Platform) are shared by static helpers, while save data lives on the instance reached through
 * Instance. Mods are added to the mod lists by TryLoadModsAsync, and island numbers map to scenes
 * through a sparse dictionary.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;
using System.IO;
using Rewired;
using Debug = UnityEngine.Debug;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Rewired.Utils;
using Rewired.Integration.UnityUI;

/// <summary>
/// A single asset whose Awake stores it as the singleton; static helpers reach its instance data
/// through Instance, so it must be loaded before InitRoutine runs.
/// </summary>
public class GameSettings : ScriptableObject
{
    [Header ("Features")]
    public bool mouseControls = true;
    public bool asyncLoadLevel = false;
    /// <summary>
    /// features.uniqueProgressPerGameMode decides whether progress lookups use the current game
    /// mode or always fall back to Default.
    /// </summary>
    public GameFeatures features;

    [Header("Audio")]
    public AudioMixer mixer;
    public AudioMixerGroup soundMixerGroup;
    public GameObject gameLevelPrefab;
    public GameObject guiAudioPrefab;

    [Header("Base Prefabs")]
    public GameObject baseAeroPrefab;
    public GameObject baseSkinPrefab;
    public EnemyDescription baseEnemyDescription;

    [Header("New Game Settings")]
    public Loadout defaultLoadout;
    public List<GameObject> startingWeaponPrefabs;
	public List<GameObject> startingSkinPrefabs;
    /// <summary>
    /// Always placed first in the pool returned by GetAvailableAeros, ahead of unlocked and mod
    /// aeros.
    /// </summary>
    public List<GameObject> startingAeros;

    [Header("Misc prefabs")]
    public GameObject aeroDodgePrefab;
    public GameObject defaultBoom;
    public GameObject defaultBigBoom;
    public DeathFXSettings defaultDeathFX;
    public GameObject rewiredManagerPrefab;

    public EnemySet endlessEnemySet;

    /// <summary>
    /// Replaced by ReplacementSettings.Load after mod loading when options.mods is on; if that load
    /// throws, the previous value is kept.
    /// </summary>
    public ReplacementSettings replacementSettings;
    public List<EnemyDescription> missionTargetDescriptions;

    [Header("PCG Names")]
    public TextAsset islandNamesFile;
    public TextAsset operationAdjectivesFile;
    public TextAsset operationNounsFile;
    /// <summary>
    /// GetIslandNamesForLevel reads indices 0, 1 and 2 for the blue, arid and snow scenes, so this
    /// array needs at least three entries.
    /// </summary>
    public TextAsset[] islandNamesFilePerBiome;

    public InputPlatform inputPlatform;
    /// <summary>
    /// The InputSpriteTable property returns the first entry whose platform equals the platform
    /// reported by Platform.
    /// </summary>
    public InputSpriteTable[] inputSpriteTables;

    public MissionData customMission;
    /// <summary>
    /// Only set by LoadCustomMission, and only when the given path exists on disk.
    /// </summary>
    public string customMissionFilename;

    public EnvironmentSettings customEnvironment;

    /// <summary>
    /// operationAdjectives and operationNouns are filled in InitInstance by splitting their text
    /// assets on newlines, one entry per line.
    /// </summary>
    [HideInInspector] public string[] islandNames;
    [HideInInspector] public string[] operationAdjectives;
    [HideInInspector] public string[] operationNouns;

    public TextAsset[] localizations;
    public ResourceBundle resourceBundle;
    public GameObject promptCanvasPrefab;
    public GameObject switchSafetyPromptPrefab;
    public Font[] gameFontHack;
    public Font fallbackFont;

    [Header("Mod stuff")]
    public List<GameObject> modAeros = new List<GameObject>();
    public List<GameObject> modSkins = new List<GameObject>();
    public List<GameObject> modWeapons = new List<GameObject>();
    public List<MissionData> modMissions = new List<MissionData>();

    public ITopLevelMenu currentMenu;

    /// <summary>
    /// Sized to playerCount by SetupReady; IsReadyToLaunch reads every slot, so SetupReady must run
    /// first in multiplayer.
    /// </summary>
    public bool[] ready;
    public FlightModelSettings flightModel;

    /// <summary>
    /// Null until the LazyLoad callback in LoadPermanentData runs; SaveDataLoaded waits on it.
    /// </summary>
    private PlayerPermanentProgress _playerPermanentData;
    /// <summary>
    /// Keyed by each mode in uniqueProgressGameModes, each value an array of maxPlayers slots
    /// indexed by player number minus one.
    /// </summary>
    private Dictionary<GameMode, PlayerProgress[]> _gameModeplayerDatas;
    private PlayerOptions[] _playerSettings;
    public bool hackCanPause = true; // needed to avoid pause menu during raptor animations

    /// <summary>
    /// Assigned in Awake; Instance logs an error when it is still null but returns it anyway, so
    /// callers must handle null.
    /// </summary>
    private static GameSettings singleton;

    public static GameSettings Instance
    {
        get
        {
            if (singleton == null)
            {
                Debug.LogError("GameSettings instance is null but something is accessing it!");
            }

            return singleton;
        }
    }

    public void Awake()
    {
        singleton = this;
    }

    /// <summary>
    /// The format places an empty string before the space and another after the version text, so
    /// the result starts with a space.
    /// </summary>
    public static string versionName
    {
        get
        {
            string multiplayerTest = string.Empty;
            return string.Format("{0} {1}{2}", string.Empty, "1.3.3", multiplayerTest);
        }
    }

    public const bool debug = true;
    public const bool demo = false;
    /// <summary>
    /// Set by InitBeforeSettings from the presence of steam_appid.txt next to the game folder.
    /// </summary>
    public static bool steamBuild = false;
    public const int demoMaxTech = 8;
    public const int demoMaxIsland = 4;
    public const string demoBuyScene = "demo_buy_the_game";
    public static bool doubleAmmo = false;
    public static bool instantLockOn = false;
    public static bool reverseYprBonus = false;
    public static bool disableNavMeshLand = true;
    public static bool quickIslandGeneration = false;
    public static bool twoButtonZoom = true;
    public const bool newProgression = true; //always true
    public const bool loadoutMenuOnLanding = true;

    //booth
    public const bool booth = false;
    public const float boothResetDelay = 120f;
    public const string boothResetScene = "title";

    public static bool disableStalling = false;
    public static bool musicDisabled = false;

    /// <summary>
    /// Stays 0 until InitGame raises it to 1; SaveGame and SetupReady use it as the number of
    /// active players.
    /// </summary>
    public static int playerCount = 0;
    public const int maxPlayers = 2;

    /// <summary>
    /// Both are replaced by the LazyLoad callbacks in LoadSettingsFromFile; the two flags below
    /// record completion for SettingsLoaded.
    /// </summary>
    public static PlayerProfile profile = new PlayerProfile();
    public static GameOptions options = new GameOptions();
    static bool profileLoaded = false;
    static bool optionsLoaded = false;

    //cool values, don't touch
    public const float buttonHoldDelay = 0.2f;
    public const float interactHoldDelay = 1.0f;
    public const float criticalHitMultiplier = 3.0f;
    public const float autoTargetAngleNext = 20f;
    public const float autoTargetAngleCurrent = 30f;
    public const int autoTargetRange = 100;
    public const float autoTargetFocusDelay = 0.1f;
    public const float aiGracePeriod = 10f;
    public const float defaultRespawnTime = 20f;
    public const int killsForRespawnMin = 2;
    public const int killsForRespawnMax = 10;
    public const int respawnCost = 500;

    /// <summary>
    /// Created by InitPlatform, which Init calls only when this is still null, so a ResetGame keeps
    /// the existing platform.
    /// </summary>
    public static PlatformInterface Platform { get; private set; }

    public static GameMode gameMode = GameMode.Default;
    public static MultiplayerMode multiplayerMode = MultiplayerMode.Singleplayer;
    public static MultiplayerMethod multiplayerMethod = MultiplayerMethod.None;

    public const TechLevelProgressionType techLevelProgressionType = TechLevelProgressionType.Arithmetic;
    public const int techLevelProgressionAmount = 2;

	public const string BLUE_ISLAND_SCENE = "island_1_blue";
	public const string ARID_ISLAND_SCENE = "island_2_arid";
	public const string SNOW_ISLAND_SCENE = "island_3_snow";
	public const string ENDBOSS_ISLAND_SCENE = "island_4_endboss";
	/// <summary>
	/// Highest island number; islandNumToSceneName maps it to the end-boss scene and
	/// GetDefaultLevelForIslandNum clamps anything at or above it there.
	/// </summary>
	public const int maxIsland = 13;

    /// <summary>
    /// LoadProgressData creates one progress array per entry; GetModeForPlayerProgress maps any
    /// mode not listed here to Default.
    /// </summary>
    public static readonly List<GameMode> uniqueProgressGameModes = new List<GameMode>()
    {
        GameMode.Default,
        GameMode.Endless,
        GameMode.Coop_Splitscreen
    };

    /// <summary>
    /// initBegun blocks re-entry while InitRoutine is still running; initialized is set only when
    /// the routine finishes.
    /// </summary>
    static bool initBegun = false;
    static bool resumeInit = false;
    static bool initialized = false;

    public static bool isInitialized
    {
        get
        {
            return initialized;
        }
    }

    /// <summary>
    /// In the editor this is always true; in a player it needs Platform to have been created by
    /// InitPlatform.
    /// </summary>
    public static bool CanPlaySplitscreen
    {
        get
        {
            if (Application.isEditor)
            {
                return true;
            }

            return Platform.CanPlaySplitscreen();
        }
    }

    /// <summary>
    /// Tests the same three modes that uniqueProgressGameModes lists, but checks them directly
    /// rather than through that list.
    /// </summary>
    public static bool CanMakeProgress
    {
        get
        {
            return gameMode == GameMode.Default ||
                gameMode == GameMode.Endless ||
                gameMode == GameMode.Coop_Splitscreen;
        }
    }

    public delegate void InitCompleted();

    /// <summary>
    /// Creates the platform layer and runs its first-frame setup; Init calls this only when
    /// Platform is null.
    /// </summary>
    public static void InitPlatform()
    {
        Platform = PlatformInterface.Create();
        Platform.InitOnFrameOne();
    }

    /// <summary>
    /// Clearing initialized lets Init run again; if an earlier InitRoutine is still running,
    /// initBegun makes Init ignore the call and onComplete never fires.
    /// </summary>
    public static void ResetGame(Action onComplete)
    {
        initialized = false;
        Init(onComplete);
    }

    /// <summary>
    /// Returns without calling onComplete in edit mode, when already initialized, or while another
    /// init is running; callers waiting on the callback get nothing in those cases.
    /// </summary>
    public static void Init(Action onComplete)
    {
        if (Application.isEditor && !Application.isPlaying)
        {
            return;
        }

        if (initialized)
        {
            Debug.LogWarning("GameSettings already initialized, ignoring...");
            return;
        }

        if (initBegun)
        {
            Debug.LogWarning("Gamesettings is already currently being initialized, ignoring...");
            return;
        }

        Debug.Log("^_^ initializing GameSettings!  version: " + versionName);

        initBegun = true;

        if (Platform == null)
        {
            InitPlatform();
        }

        // A ScriptableObject cannot start coroutines itself, so the routine is hosted on the
        // ThreadQueuer instance, which must be initialized first.
        ThreadQueuer.Init();
        ThreadQueuer.Instance.StartCoroutine(InitRoutine(onComplete));
    }

    /// <summary>
    /// The order matters: InitGame reads options for graphics and nav mesh settings, so options
    /// must be loaded first; InitInstance needs options.language and the loaded save data.
    /// WaitUntil checks its condition once per frame, so a load whose callback never fires stalls
    /// init.
    /// </summary>
    static IEnumerator InitRoutine(Action onComplete)
    {
        InitBeforeSettings();
        LoadSettingsFromFile();
        yield return new WaitUntil(() => SettingsLoaded());

        InitGame();
        // Relies on the singleton already being set by Awake; the three loads start asynchronous
        // work and return at once.
        Instance.LoadPermanentData();
        Instance.LoadProgressData();
        Instance.LoadPlayerSettingsData();
        yield return new WaitUntil(() => Instance.SaveDataLoaded());

        Instance.InitInstance();
        Debug.Log("^_^ GameSettings finished init!");
        // initialized is set before onComplete runs, so the callback already sees isInitialized as
        // true.
        initialized = true;
        initBegun = false;

        if (onComplete != null)
        {
            onComplete();
        }
    }

    static void InitBeforeSettings()
    {
        // On macOS players the data path sits inside the app bundle, so the file is also looked
        // for one level further up.
        steamBuild = File.Exists(Application.dataPath + "/../steam_appid.txt") ||
            (Application.platform == RuntimePlatform.OSXPlayer && File.Exists(Application.dataPath + "/../../steam_appid.txt"));

        // A platform exception is only logged, so init carries on with settings loading even if
        // the platform step failed.
        try
        {
            Platform.InitBeforeSettings();
        }
        catch(Exception ex)
        {
            Debug.LogError("Platform.InitBeforeSettings() error: " + ex.Message);
        }
    }

    static void InitGame()
    {
        if (playerCount <= 0)
        {
            playerCount = 1;
        }

        // Needs the loaded options, which is why InitGame runs only after SettingsLoaded.
        RefreshGraphicsSettings();

		// When the check finds a matching folder, nav mesh generation is switched off and saved,
		// so it stays off in later sessions too.
		if(!options.disableNavMeshGeneration && NavMeshCrashedLastSession())
		{
			options.disableNavMeshGeneration = true;
			options.Save();
			Debug.Log("Disabling nav mesh generation because a crash was detected");
		}

        try
        {
            Platform.Init();
        }
        catch(Exception ex)
        {
            Debug.LogError("Platform.Init() error: " + ex.Message);
        }

        // Input setup follows Platform.Init so it runs after the platform's own init step.
        InputHelper.Init();
    }

    public static void RefreshGraphicsSettings()
    {
        Debug.Log("Refreshing graphics settings");
        Application.targetFrameRate = -1; // Disable fixed framerate to smooth vsync stutter

        // The stored resolution is applied only when both sides meet the minimum; a width or
        // height below it, such as 0 from fresh defaults, leaves the current resolution alone.
        if (options.resolutionWidth >= GameOptions.minResolutionWidth && options.resolutionHeight >= GameOptions.minResolutionHeight)
        {
            Screen.SetResolution(options.resolutionWidth, options.resolutionHeight, options.fullscreen);
        }

        // Picks quality index 1 for low graphics and index 0 otherwise; the indices refer to the
        // project's quality level list.
        if (options.lowGraphics)
        {
            QualitySettings.SetQualityLevel(1);
        }
        else
        {
            QualitySettings.SetQualityLevel(0);
        }

        // A vSyncCount of 1 waits for every vertical blank; 0 turns vsync off.
        if (options.vSync)
        {
            QualitySettings.vSyncCount = 1;
        }
        else
        {
            QualitySettings.vSyncCount = 0;
        }
    }

    public static Vector2 ApplyDeadzone(Vector2 input)
    {
        return input;
    }

    /// <summary>
    /// Loads the scene named "fatalerror"; LoadPermanentData calls this when permanent progress
    /// cannot be loaded.
    /// </summary>
    public static void FatalError()
    {
        Application.LoadLevel("fatalerror");
    }

    /// <summary>
    /// Each load sets its loaded flag either in its callback or in the catch block, so
    /// SettingsLoaded can become true even after an exception. A null result from either load is
    /// replaced by defaults.
    /// </summary>
    public static void LoadSettingsFromFile()
    {
        try
        {
            GameOptions.LazyLoad((GameOptions loadedObject) =>
            {
                options = loadedObject;
                if (options == null)
                {
                    options = new GameOptions();
                }
                Debug.Log("^_^ options loaded");
                optionsLoaded = true;
            });
        }
        catch (Exception e)
        {
            Debug.LogError("GameOptions.sav either can't be found or is corrupt! Resetting to defaults. Error: " + e.Message);
            options = new GameOptions();
            optionsLoaded = true;
        }

		try
		{
			PlayerProfile.LazyLoad((PlayerProfile loadedObject) =>
			{
				profile = loadedObject;
				if (profile == null)
				{
					profile = new PlayerProfile();
				}
				Debug.Log("^_^ profile loaded");
				profileLoaded = true;
			});
		}
		catch(Exception e)
		{
			Debug.LogError("PlayerProfile.sav either can't be found or is corrupt! Resetting to defaults. Error: " + e.Message);
			profile = new PlayerProfile();
			profileLoaded = true;
		}
    }

    /// <summary>
    /// Endless mode wraps island numbers before picking a scene; every other mode uses the direct
    /// mapping.
    /// </summary>
    public static string GetLevelForIslandNum(int islandNum)
    {
        if (gameMode == GameMode.Endless)
        {
            return GetEndlessLevelForIslandNum(islandNum);
        }
        return GetDefaultLevelForIslandNum(islandNum);
    }

    /// <summary>
    /// Sparse mapping in which each island number uses the scene of the nearest key at or below it;
    /// for example islands 5 to 8 use the arid scene.
    /// </summary>
    public static Dictionary<int, string> islandNumToSceneName = new Dictionary<int, string>()
    {
        {1, BLUE_ISLAND_SCENE },
        {5, ARID_ISLAND_SCENE },
        {9, SNOW_ISLAND_SCENE },
        {maxIsland, ENDBOSS_ISLAND_SCENE },
    };

	// returns -1 if not found
	public static int GetIslandNumForLevel(string level)
	{
		// Matches when the scene name contains the given text, so a partial name such as
		// "island_2" returns 5; the first match found wins.
		foreach(var kvp in islandNumToSceneName)
		{
			if(kvp.Value.Contains(level))
			{
				return kvp.Key;
			}
		}
		return -1;
	}

    /// <summary>
    /// Islands above 12 wrap into 1..12: island 13 gives 13 % 12 + 1 = 2 (blue scene) and island 24
    /// gives 0 + 1 = 1. Island 12 itself maps to the snow scene, so endless never reaches the
    /// end-boss scene.
    /// </summary>
    static string GetEndlessLevelForIslandNum(int islandNum)
    {
        int maxLevel = 12;
        int actualIslandNum = islandNum;
        if (islandNum > maxLevel)
        {
            actualIslandNum = (islandNum % (maxLevel)) + 1;
        }
        return GetDefaultLevelForIslandNum(actualIslandNum);
    }

    /// <summary>
    /// Numbers below 1 are treated as 1, numbers at or above the largest key return the end-boss
    /// scene, and anything else scans down to the nearest key. For example 4 scans 4, 3, 2, 1 and
    /// returns the blue scene; 9 hits its key directly.
    /// </summary>
    static string GetDefaultLevelForIslandNum(int islandNum)
    {
        if (islandNum < 1) islandNum = 1;

        List<int> customLevelIDs = new List<int>();
        foreach (int key in islandNumToSceneName.Keys)
        {
            customLevelIDs.Add(key);
        }
        int[] levelKeys = customLevelIDs.ToArray();

        int maxIslandID = Mathf.Max(levelKeys);
        if (islandNum >= maxIslandID)
        {
            return islandNumToSceneName[maxIslandID];
        }
        for (int i = islandNum; i >= 1; i--)
        {
            if (islandNumToSceneName.ContainsKey(i))
            {
                return islandNumToSceneName[i];
            }
        }
        return islandNumToSceneName[1];
    }

	/// <summary>
	/// Only exact matches on the three biome scene names pick a per-biome file; any other level,
	/// including the end-boss scene, uses islandNamesFile. Each newline-separated line becomes one
	/// name.
	/// </summary>
	public string[] GetIslandNamesForLevel(string levelName)
	{
		TextAsset namesFile = islandNamesFile;
		if(levelName == BLUE_ISLAND_SCENE)
		{
			namesFile = islandNamesFilePerBiome[0];
		}
		else if(levelName == ARID_ISLAND_SCENE)
		{
			namesFile = islandNamesFilePerBiome[1];
		}
		else if(levelName == SNOW_ISLAND_SCENE)
		{
			namesFile = islandNamesFilePerBiome[2];
		}
		string[] names = namesFile.text.Split('\n');
		return names;
	}

    // nullity could occur if called before save data is loaded at the start of gameplay
    // playerNumber is 1-based
    public static PlayerProgress GetProgress(int playerNumber = 1)
    {
        // Out-of-range player numbers such as 0 or 3 log a warning and return null instead of
        // indexing outside the array.
        if (GameSettings.Instance == null
            || GameSettings.Instance.GameModePlayerDatas == null
            || playerNumber < 1 || playerNumber > maxPlayers)
        {
            Debug.LogWarningFormat("GetProgress() returned null: mode {0} playerNumber {1}", gameMode, playerNumber);
            return null;
        }

        PlayerProgress[] dataArray = GetAllPlayersProgress();
        // The mode-specific array is picked by GetModeForPlayerProgress, and the 1-based player
        // number is turned into an array index.
        return dataArray[playerNumber - 1];
    }

    /// <summary>
    /// Returns the stored array itself, so writing to an element changes the loaded progress for
    /// that mode.
    /// </summary>
    public static PlayerProgress[] GetAllPlayersProgress()
    {
        if (GameSettings.Instance == null
            || GameSettings.Instance.GameModePlayerDatas == null)
        {
            return null;
        }

        GameMode mode = GetModeForPlayerProgress();
        return GameSettings.Instance.GameModePlayerDatas[mode];
    }

    /// <summary>
    /// Needs Instance to be non-null, since it reads features. With per-mode progress on, Endless
    /// returns Endless, while a mode outside uniqueProgressGameModes returns Default.
    /// </summary>
    static GameMode GetModeForPlayerProgress()
    {
        // save data is the same across all game modes
        if (!GameSettings.Instance.features.uniqueProgressPerGameMode)
        {
            return GameMode.Default;
        }

        GameMode mode = GameMode.Default;
        if (GameSettings.IsUniqueProgressGameMode(gameMode))
        {
            mode = gameMode;
        }
        return mode;
    }

    public static bool IsUniqueProgressGameMode(GameMode mode)
    {
        return uniqueProgressGameModes.Contains(mode);
    }

	/// <summary>
	/// Player options are not split by game mode: one slot per player, with a 1-based player number
	/// and null outside 1..maxPlayers.
	/// </summary>
	public static PlayerOptions GetSettings(int playerNumber)
    {
        if (GameSettings.Instance == null || GameSettings.Instance.PlayerSettingsDatas == null
            || playerNumber < 1 || playerNumber > maxPlayers)
        {
            return null;
        }

        return GameSettings.Instance.PlayerSettingsDatas[playerNumber - 1];
    }

    /// <summary>
    /// Replaces both player slots of the currently resolved mode with fresh progress and saves each
    /// one immediately; other modes' progress is untouched.
    /// </summary>
    public static void ResetAllPlayerProgressInCurrentGameMode()
    {
        GameMode mode = GetModeForPlayerProgress();

        for (int playerNum = 1; playerNum <= maxPlayers; playerNum++)
        {
            int playerIndex = playerNum - 1;
            GameSettings.Instance.GameModePlayerDatas[mode][playerIndex] = new PlayerProgress();
            GameSettings.Instance.GameModePlayerDatas[mode][playerIndex].Save(playerNum);
        }
    }

	public InputSpriteTable InputSpriteTable
	{
		get
		{
            // Reading this property also overwrites the inputPlatform field with the platform's
            // current answer; it returns null when no table matches.
            inputPlatform = Platform.GetInputPlatform();
            foreach(var inputSpriteTable in inputSpriteTables)
            {
                if(inputSpriteTable.platform == inputPlatform)
                {
                    return inputSpriteTable;
                }
            }
            return null;
		}
	}

    /// <summary>
    /// Runs after all save data is loaded: language first, then name lists, mod list reset, mouse
    /// and Rewired setup, volumes, and finally the achievement check.
    /// </summary>
    public void InitInstance()
    {
        if (Application.isEditor && !Application.isPlaying)
        {
            return;
        }

        // An empty language counts as unset. The platform may choose one itself; if not, the
        // fallback language is applied only when the platform's InitGameSettingsOnFirstButtonPress
        // returns true.
        if (String.IsNullOrEmpty(GameSettings.options.language))
        {
            bool automaticSelectionSuccessful = GameSettings.Platform.TryAutoSelectLanguage();
            if (!automaticSelectionSuccessful)
            {
                if (GameSettings.Platform.InitGameSettingsOnFirstButtonPress())
                {
                    options.SetLanguage(Localization.fallbackLanguage);
                }
            }
        }

        if (!Localization.IsLanguageLoaded)
        {
            options.SetLanguage(options.language);
        }
        else
        {
            Debug.Log("didn't set language on startup because I think it's already loaded");
        }

        operationAdjectives = operationAdjectivesFile.text.Split('\n');
        operationNouns = operationNounsFile.text.Split('\n');

        // Only clears the lists and prepares ModLoader; mod content itself is loaded later by
        // TryLoadModsAsync or TryLoadMods.
        modSkins.Clear();
        modAeros.Clear();
        modWeapons.Clear();
        modMissions.Clear();
        ModLoader.Init();

        mouseControls = true; //set true so menus are mouse navigable by default
        InputHelper.RefreshMouse(mouseControls);

        // A manager is created only when none exists yet, which avoids a second one after
        // ResetGame; UpdateRewiredSettings runs once a manager is present.
        Rewired.InputManager rewiredManager = FindObjectOfType<Rewired.InputManager>();
        if (rewiredManager == null)
        {
            GameObject rewiredObject = Instantiate(rewiredManagerPrefab);
            rewiredObject.name = "RewiredInputManager";
        }
        InputHelper.UpdateRewiredSettings();

        LoadVolumeOptions();

		// so pause button doesn't bring up pause menu on boss introduction
		hackCanPause = true;

        AchievementTracker.OnTechChosen();
    }

    /// <summary>
    /// Each argument of the form "option:name" sets the public GameOptions field of that name to
    /// true through reflection. An unknown name or a non-bool field throws, and the error is caught
    /// and logged for that argument only.
    /// </summary>
    void ProcessCommandLine()
    {
        string[] args = Environment.GetCommandLineArgs();
        foreach (string arg in args)
        {
            //option:toggle
            if (arg.StartsWith("option:"))
            {
                try
                {
                    string[] split = arg.Split(new char[] { ':' });
                    string optionName = split[1].Trim();
                    FieldInfo fi = typeof(GameOptions).GetField(optionName);
                    fi.SetValue(options, true);
                    UnityEngine.Debug.LogFormat("Command line option: set '{0}'", optionName);
                }
                catch (Exception e)
                {
                    Debug.LogErrorFormat("Malformed command line arg: '{0}'  error: {1}", arg, e.Message);
                }
            }
        }
    }

    public void SetupReady()
    {
        ready = new bool[playerCount];
    }

    /// <summary>
    /// One player is always ready; with two or more players every slot set up by SetupReady must be
    /// true.
    /// </summary>
    public bool IsReadyToLaunch()
    {
        if (playerCount < 2)
        {
            return true;
        }

        for (int i = 0; i < ready.Length; i++)
        {
            if (!ready[i])
            {
                return false;
            }
        }

        return true;
    }

    public void LoadVolumeOptions()
    {
        // Music playback follows the option: the jukebox source starts if it is stopped and the
        // option is on, and stops otherwise.
        bool musicEnabled = options.IsMusicEnabled();

        if (mixer == null)
        {
            Debug.LogError("Tried to set volume, but mixer is null!");
        }

        if (Jukebox.Instance != null)
        {
            AudioSource source = Jukebox.Instance.GetComponent<AudioSource>();

            if (musicEnabled)
            {
                if (!source.isPlaying)
                {
                    source.Play();
                }
            }
            else
            {
                source.Stop();
            }
        }

        float m = (float)options.musicVolume;
        float s = (float)options.sfxVolume;

        // normalized 0..1 float values to db
        // units are ~decibels for audio mixer sliders
        // -20db to 0db served no real function. zoom into 0..1 for plenty more detail
        float musicDb = Mathf.Lerp(-20f, 0f, m);
        if (m <= 0f)
        {
            musicDb = -80f;
        }
        mixer.SetFloat("MusicVolume", musicDb);

        float sfxDb = Mathf.Lerp(-20f, 0f, s);
        if (s <= 0f)
        {
            sfxDb = -80f;
        }
        mixer.SetFloat("SfxVolume", sfxDb);
    }

    /// <summary>
    /// Also clears ModLoader's own state, so ModsLoaded turns false and the next TryLoadModsAsync
    /// loads everything again.
    /// </summary>
    public void ResetMods()
    {
        ModLoader.Clear();
        modAeros.Clear();
        modSkins.Clear();
        modWeapons.Clear();
        modMissions.Clear();
    }

    /// <summary>
    /// Goes through the synchronous TryLoadMods path, not the coroutine.
    /// </summary>
    public void ReloadMods()
    {
        ResetMods();
        TryLoadMods();
    }

    void OnModAerosLoaded(List<GameObject> objects)
    {
        modAeros = objects;
        Debug.Log("Modded aeros loaded");
    }

    [Obsolete("use async mod loading instead")]
    public void TryLoadMods()
    {
        Debug.Log("Beginning non-async mod loading...");

        // Loads only when mods are enabled and neither aeros nor skins are present yet; local mods
        // come first, then the Steam root when Steam is up.
        bool willLoadModInfo = modAeros.Count == 0 && modSkins.Count == 0;

        if(options.mods && willLoadModInfo )
        {
            modAeros.Clear();
            modSkins.Clear();
            modWeapons.Clear();
            modMissions.Clear();
            modAeros.AddRange(ModLoader.LoadAeros(ModLoader.modRootDir, baseAeroPrefab));
            modSkins.AddRange(ModLoader.LoadSkins(ModLoader.modRootDir, baseSkinPrefab));
            modMissions.AddRange(ModLoader.LoadMissions(ModLoader.modRootDir));

            if (SteamManager.Initialized)
            {
                string rootDir = ModLoader.SteamModRootDir;
                Debug.Log("Loading Steam Workshop mods from: " + rootDir);
                modAeros.AddRange(ModLoader.LoadAeros(rootDir, baseAeroPrefab));
                modSkins.AddRange(ModLoader.LoadSkins(rootDir, baseSkinPrefab));
                modMissions.AddRange(ModLoader.LoadMissions(rootDir));
            }

            try
            {
                // A failed load keeps the current replacementSettings and only logs a warning.
                replacementSettings = ReplacementSettings.Load<ReplacementSettings>();
            }
            catch
            {
                Debug.LogWarning("Custom Enemy Settings not found, or corrupted");
            };
        }
    }

    public bool ModsLoaded
    {
        get
        {
            return modAeros.Count > 0 || modSkins.Count > 0 || modMissions.Count > 0 || modWeapons.Count > 0;
        }
    }

    /// <summary>
    /// Loads mod packs one per frame so the status text, progress bar and spinner can update
    /// between packs. Directories are gathered from the local root, the legacy root when it
    /// differs, and the Steam Workshop root. Completed is invoked even when mods are off or already
    /// loaded.
    /// </summary>
    public IEnumerator TryLoadModsAsync(Text statusText, Slider progressBar, Transform spinner, InitCompleted completed)
    {
        if (options.mods && !ModsLoaded )
        {
            ResetMods();

            List<string> modPackDirectories = new List<string>();

            Debug.Log("Loading local mods from: " + ModLoader.modRootDir);
            var localModPackDirectories = ModLoader.GetAllModPackRoots(ModLoader.modRootDir);
            modPackDirectories.AddRange(localModPackDirectories);

            // also check for mods from wrong case (earlier version of app)
            if(ModLoader.modRootDirLegacy != ModLoader.modRootDir)
            {
                Debug.Log("Loading local mods from legacy path: " + ModLoader.modRootDirLegacy);
                var localModPackDirectoriesLegacy = ModLoader.GetAllModPackRoots(ModLoader.modRootDirLegacy);
                modPackDirectories.AddRange(localModPackDirectoriesLegacy);
            }

            List<UInt64> subscribedItemIds = new List<UInt64>();
			if (SteamManager.Initialized)
            {
                string rootDir = ModLoader.steamWorkshopRootDir;
                if (Application.platform == RuntimePlatform.OSXPlayer)
                {
                    rootDir = ModLoader.steamWorkshopRootDir_Mac;
                }

                Debug.Log("Loading Steam Workshop mods from: " + rootDir);
                var steamRootModPackDirectories = ModLoader.GetAllModPackRoots(rootDir);
                modPackDirectories.AddRange(steamRootModPackDirectories);

                // Steam is asked first for the count, then for an array of that size, and the IDs
                // are kept so unsubscribed workshop folders can be skipped below.
                var num = Steamworks.SteamUGC.GetNumSubscribedItems();
                var publishedFileIDs = new Steamworks.PublishedFileId_t[num];
                Steamworks.SteamUGC.GetSubscribedItems(publishedFileIDs, num);

                var itemIdBuilder = new StringBuilder("subscribed item ids: ");
                subscribedItemIds = new List<UInt64>((int)num);
                for (int i = 0; i < (int)num; i++)
                {
                    var subscribedItemsWorkshopId = publishedFileIDs[i];
                    UInt64 subscribedItemsWorkshopIdUInt = subscribedItemsWorkshopId.m_PublishedFileId;
                    subscribedItemIds.Add(subscribedItemsWorkshopIdUInt);
                    itemIdBuilder.Append(subscribedItemsWorkshopIdUInt.ToString());
                    itemIdBuilder.Append(", ");
                }
                Debug.Log(itemIdBuilder.ToString());
            }

            int progressCounter = 0;
            foreach (string modPackRoot in modPackDirectories)
            {
                string modPackShortName = ModLoader.GetGameRelativePath(modPackRoot);
                string statusMessage = "Loading...";
                // An empty game-relative path means the pack is not under the game folder, so its
                // workshop-relative path is parsed as the numeric item ID and checked against the
                // subscribed list.
                if (!String.IsNullOrEmpty(modPackShortName))
                {
                    statusMessage = "Loading modpack: " + modPackShortName;
                }
                else
                {
                    string workshopModPackShortName = ModLoader.GetWorkshopRelativePath(modPackRoot);
                    UInt64 workshopID = UInt64.Parse(workshopModPackShortName);
                    if (!subscribedItemIds.Contains(workshopID))
                    {
                        Debug.Log("Found Steam modpack but not loading because you've unsubscribed: " + workshopModPackShortName);
                        continue;
                    }
                    statusMessage = "Loading Steam modpack: " + workshopModPackShortName;
                }

                statusText.text = statusMessage;
                Debug.Log(statusMessage);

                // In the editor exceptions are left uncaught so they surface directly; in players
                // a failing pack is logged and reported with a prompt, and loading moves on to the
                // next pack.
                if (Application.isEditor)
                {
                    LoadModPack(modPackRoot);
                }
                else
                {
                    try
                    {
                        LoadModPack(modPackRoot);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError("Couldn't load modpack: " + modPackShortName + " error message: " + ex.Message + "\n" + ex.StackTrace);
                        Prompt.Print("Couldn't load modpack: " + modPackShortName + ", Check output_log.txt", string.Empty, null, false);
                    }
                }


                yield return Utils.waitForEndOfFrame;

                progressCounter++;
                if (progressBar != null)
                {
                    // Progress is packs handled so far over all directories found; with three
                    // packs the bar reads about 0.33, 0.67, then 1.0.
                    float progress = (float)progressCounter / (float)modPackDirectories.Count;
                    progressBar.value = progress;
                }
                if (spinner != null)
                {
                    // Turns the spinner 20 degrees clockwise per pack as a simple activity cue.
                    spinner.Rotate(0, 0, -20f);
                }
            }

            // Enemy replacement settings are reloaded after all packs; a failed load keeps the
            // current value.
            try
            {
                replacementSettings = ReplacementSettings.Load<ReplacementSettings>();
            }
            catch
            {
                Debug.LogWarning("Custom Enemy Settings not found, or corrupted");
            }
        }
        if (completed != null)
        {
            completed.Invoke();
        }
    }

    /// <summary>
    /// Callback from ModLoader.LoadAssetBundleModPack; asset-bundle weapons arrive only through
    /// this path.
    /// </summary>
    void OnAssetBundleLoaded(AssetBundle bundle, ModPackContents assetBundleContents)
    {
        modAeros.AddRange(assetBundleContents.aeros);
        modSkins.AddRange(assetBundleContents.skins);
        modWeapons.AddRange(assetBundleContents.weapons);
        modMissions.AddRange(assetBundleContents.missions);
    }

    void LoadModPack(string modPackRoot)
    {
        // Loose-file contents are read first and their localization files registered. The asset
        // bundle is then loaded, told whether the loose contents were empty, and the loose aeros,
        // skins and missions are appended to the mod lists.
        ModPackContents modContents = ModLoader.LoadModPack(modPackRoot, baseAeroPrefab, baseSkinPrefab);
        Localization.AddLocalizationFiles(modContents.localizationPaths);
        bool assetBundleIncludesContents = modContents.IsEmpty;
        ModLoader.LoadAssetBundleModPack(modPackRoot, OnAssetBundleLoaded, assetBundleIncludesContents);
        modAeros.AddRange(modContents.aeros);
        modSkins.AddRange(modContents.skins);
        modMissions.AddRange(modContents.missions);
    }

    /// <summary>
    /// A missing file leaves customMissionFilename unchanged.
    /// </summary>
    public void LoadCustomMission(string filename)
    {
        if (File.Exists(filename))
        {
            customMissionFilename = filename;
        }
    }

	/// <summary>
	/// Starts the three loads and returns at once; slots read null until their callbacks fill them,
	/// so GetProgress and GetSettings may return null meanwhile.
	/// </summary>
	public void ReloadSaveData()
    {
        LoadPermanentData();
		LoadProgressData();
		LoadPlayerSettingsData();
    }

	private void LoadPermanentData()
	{
		try
		{
			// Clearing the field first keeps SaveDataLoaded false until the new load completes;
			// both loaded and default data then get Init.
			_playerPermanentData = null;
			PlayerPermanentProgress.LazyLoad((PlayerPermanentProgress loadedObject) =>
				{
					_playerPermanentData = loadedObject;
					if (_playerPermanentData == null)
					{
						_playerPermanentData = new PlayerPermanentProgress();
					}
					_playerPermanentData.Init();
					Debug.Log("^_^ loaded permanentdata");
				});
		}
		catch (Exception e)
		{
			// A throw here is treated as unrecoverable and sends the game to the fatal error
			// scene.
			Debug.LogErrorFormat("Couldn't load permanent progress! Possible corrupted save. Error: \n{0}\n{1}", e.Message, e.StackTrace);
			GameSettings.FatalError();
		}
	}

	private void LoadProgressData()
    {
        // Creates fresh arrays for every mode before queuing, so all six slots (three modes, two
        // players) exist and start as null.
        _gameModeplayerDatas = new Dictionary<GameMode, PlayerProgress[]>();

        var loadActions = new ActionQueue();

        foreach (GameMode mode in uniqueProgressGameModes)
        {
            _gameModeplayerDatas[mode] = new PlayerProgress[maxPlayers];
            for (int i = 1; i <= maxPlayers; i++)
            {
                // The for-loop variable is shared across iterations, so the copy gives each queued
                // lambda its own player number.
                int playerNumber = i;
                loadActions.Add((System.Action onComplete) =>
                {
                    try
                    {
                        PlayerProgress.LazyLoad((PlayerProgress loadedObject) =>
                        {
                            if (loadedObject != null)
                            {
                                _gameModeplayerDatas[mode][playerNumber - 1] = loadedObject;
                            }
                            else
                            {
                                _gameModeplayerDatas[mode][playerNumber - 1] = new PlayerProgress();
                                Debug.LogFormat("PlayerProgress not found or load failed, creating defaults for player {0} mode {1}", playerNumber, mode);
                            }

                            // onComplete is called on the success, null and exception paths alike,
                            // so the queue is always signalled for this slot.
                            onComplete();
                        }, mode, playerNumber);
                    }
                    catch (Exception e)
                    {
                        Debug.LogErrorFormat("Couldn't load progress for player {0}, possible corrupted save: {1}", playerNumber, e);
                        _gameModeplayerDatas[mode][playerNumber - 1] = new PlayerProgress();
                        onComplete();
                    }
                });
            }
        }

        loadActions.Start(null);
    }

    private void LoadPlayerSettingsData()
    {
        _playerSettings = new PlayerOptions[2];

        var loadActions = new ActionQueue();

        for (int i = 1; i <= maxPlayers; i++)
        {
            int playerNumber = i;

            loadActions.Add( (System.Action onComplete) =>
                {
                    try
                    {
                        PlayerOptions.LazyLoad((PlayerOptions loadedObject) =>
                        {
                            if (loadedObject != null)
                            {
                                _playerSettings[playerNumber - 1] = loadedObject;
                            }
                            else
                            {
                                _playerSettings[playerNumber - 1] = new PlayerOptions();
                                Debug.Log("PlayerOptions not found or load failed, creating defaults for player " + playerNumber);
                            }

                            onComplete();
                        }, playerNumber);
                    }
                    catch (Exception e)
                    {
                        Debug.LogErrorFormat("Couldn't load options for player {0}, possible corrupted save: {1}", playerNumber, e);
                        _playerSettings[playerNumber - 1] = new PlayerOptions();
                        onComplete();
                    }
                });
        }

        loadActions.Start(null);
    }

    public static bool SettingsLoaded()
    {
        return optionsLoaded && profileLoaded;
    }

    /// <summary>
    /// Becomes true only when every progress slot of every mode and both player option slots are
    /// non-null; the load methods fill each slot with loaded data or defaults.
    /// </summary>
    private bool SaveDataLoaded()
    {
        if (_playerPermanentData == null
            || GameModePlayerDatas == null
            || _playerSettings == null)
        {
            return false;
        }

        foreach (var progressArray in GameModePlayerDatas.Values)
        {
            if (progressArray == null)
            {
                return false;
            }

            foreach (var data in progressArray)
            {
                if (data == null)
                {
                    return false;
                }
            }
        }

        foreach (var data in _playerSettings)
        {
            if (data == null)
            {
                return false;
            }
        }

        return true;
    }

    public List<GameObject> GetAvailableAeros()
    {
        List<GameObject> pool = new List<GameObject>();

        pool.AddRange(startingAeros);
        // Unlocked aeros are loaded by name from the "Aeroplane/" resource folder and added after
        // the starting aeros; mod aeros follow only when mods are enabled.
        foreach (string fileName in PlayerPermanentData.unlockedAeroNames)
        {
			GameObject prefab = GameResources.Load("Aeroplane/" + fileName, ".prefab") as GameObject;
            pool.Add(prefab);
        }

        if (options.mods)
        {
            pool.AddRange(modAeros);
        }

        return pool;
    }

    public List<GameObject> GetAvailableWeaponPrefabs()
    {
        var techPrefabs = new List<GameObject>();

        techPrefabs.AddRange(startingWeaponPrefabs);
		techPrefabs.AddRange(startingSkinPrefabs);
        var unlockedTechs = GameSettings.Instance.PlayerPermanentData.GetTechs();
        // Only unlocked techs whose prefab carries an AircraftItem component are offered, after
        // the starting weapons and skins.
        foreach (Tech tech in unlockedTechs)
        {
            if (tech.prefab.GetComponent<AircraftItem>() != null)
            {
                techPrefabs.Add(tech.prefab);
            }
        }

        if (options.mods)
        {
            techPrefabs.AddRange(modWeapons);
			techPrefabs.AddRange(modSkins);
        }

        return techPrefabs;
    }

    /// <summary>
    /// Saves progress for the first playerCount players under the current progress mode, skipping
    /// any null slot, then saves permanent data.
    /// </summary>
    public void SaveGame()
    {
        for (int i = 0; i < playerCount; i++)
        {
            int playerNum = i + 1;
            PlayerProgress playerData = GameSettings.GetProgress(playerNum);
            if (playerData != null)
            {
                playerData.Save(playerNum);
            }
        }
        PlayerPermanentData.Save();
    }

    public PlayerPermanentProgress PlayerPermanentData
    {
        get
        {
            return _playerPermanentData;
        }
    }

	public Dictionary<GameMode, PlayerProgress[]> GameModePlayerDatas
    {
        get
        {
            return _gameModeplayerDatas;
		}
	}

	public PlayerOptions[] PlayerSettingsDatas
	{
		get
		{
			return _playerSettings;
		}
	}

	/// <summary>
	/// Coop splitscreen always uses a generated mission; Default and Endless do so only once the
	/// tutorial is complete.
	/// </summary>
	public bool ShouldLoadGeneratedMission()
	{
		if(PlayerPermanentData.tutorialComplete)
		{
			if(gameMode == GameMode.Default || gameMode == GameMode.Endless)
			{
				return true;
			}
		}

		if(gameMode == GameMode.Coop_Splitscreen)
		{
			return true;
		}

		return false;
	}

    public void BeginGameTimer()
    {
        // only used by player 1 (if still used)
        PlayerProgress playerData = GameSettings.GetProgress(1);
        if (playerData != null)
        {
            // Only the first call sets the start time, because afterwards gameStartTime is above
            // zero.
            if (playerData.gameStartTime <= 0)
            {
                playerData.gameStartTime = Time.time;
            }
        }
        else
        {
            Debug.LogError("BeginGameTimer() : PlayerDatas not yet initialized!");
        }
    }

    /// <summary>
    /// Seconds elapsed since BeginGameTimer recorded Time.time for player 1; needs that player's
    /// progress to be loaded.
    /// </summary>
    public double GetGameTimer()
    {
        return Time.time - GetProgress(1).gameStartTime; // only used by player 1 (if still used)
    }

    public void TryClearSaveData()
    {
        // After confirmation, this resets progress for the current mode, every player's options
        // and the permanent data, then loads scene index 0.
        Prompt.Confirm(Localization.Get("clear_save_data_confirm"), Localization.Get("warning"), () =>  // sensitive data, confirm
        {
            ResetAllPlayerProgressInCurrentGameMode();
			PlayerOptions.ResetAllPlayers();
            ResetSaveData();
            GameLevel.LoadLevel(0);
        }, true);
    }

    public void ResetSaveData()
    {
        // The in-memory permanent data is replaced with a new object before the saved file is
        // destroyed.
        this._playerPermanentData = new PlayerPermanentProgress();
        this._playerPermanentData.DestroySave();
    }

	public static bool NavMeshCrashedLastSession()
	{
		DateTime d = System.DateTime.Now;
		string year = d.Year.ToString();
		string month = d.Month.ToString("00");
		// Looks for folders directly inside the data folder whose names start with the current
		// year, a two-digit month and a dash, and contain an underscore. Only the current month is
		// checked, and any match counts as a crash, as InitGame treats it.
		var outputDirs = Directory.GetDirectories(Application.dataPath, year + "-" + month + "-*_*", SearchOption.TopDirectoryOnly);
		if(outputDirs.Length > 0)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
}
