/*
 * Places a site's buildings, defenses, patrols and scenery on a continent height grid, either by
 * building the layout from the continent seed and the inspector counts, or by spawning the entries
 * of a saved SiteData. Start picks the path: a mission file or a custom mission goes through
 * Render, otherwise the procedural pass runs in stages (command centers, land sites, sea sites,
 * airbases, patrol zones, sea patrols, airships, bonfires, trees). Generate repeats that pass for
 * the next site. Grid spots carry a cell column in x, a height in y and a cell row in z; the
 * occupied array and a usedSpots list keep later stages off cells that earlier stages took. Many
 * placements are only queued as SpawnDefinitions and are instantiated one per frame by
 * DoLazySpawns once the pass ends. Saved spawns that wait on flags are held back until SetFlag has
 * seen every one of their flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


/* Note: this component loads generated sites and generates data, or loads site data and
 * renders it within the game.
 */

public class SiteRenderer : MonoBehaviour
{
    /// <summary>
    /// The six neighbour steps of a hex cell, as (column, row) deltas; GetHexSpots adds them to a
    /// cell to list its neighbours for the coast and bonfire tests.
    /// </summary>
    public static readonly Vector2[] hexOffsets = { new Vector2(0, 1), new Vector2(1, 0), new Vector2(0, -1), new Vector2(-1, -1), new Vector2(-1, 0), new Vector2(-1, 1) };
    /// <summary>
    /// Same six steps as hexOffsets, kept per instance; SurroundSpot walks them in order, wrapping
    /// from the last back to the first, to ring a centre cell with buildings.
    /// </summary>
    private readonly Vector2[] offsets = {
                                              new Vector2(0, 1),
                                              new Vector2(1, 0),
                                              new Vector2(0, -1),
                                              new Vector2(-1, -1),
                                              new Vector2(-1, 0),
                                              new Vector2(-1, 1),
                                        };

    /// <summary>
    /// When set, Start parses this text as a MissionData and renders its site instead of generating
    /// one.
    /// </summary>
    public TextAsset missionDataFile;
    public Transform sceneryRoot;
    public Overworld overworld;
    public GameObject[] commandPrefabs;
    public GameObject[] spotPrefabs;
    public GameObject[] seaPrefabs;
    public GameObject[] seaPatrolPrefabs;
    public GameObject[] airShipPrefabs;
    public GameObject[] airbasePrefabs;
    public GameObject[] carrierPrefabs;
    public GameObject[] airPatrolPrefabs;
    public GameObject[] defensePrefabs;
    public GameObject seaDefensePrefab;
    public List<GameObject> popcornLandPrefabs;
    public List<GameObject> popcornSeaPrefabs;
    public GameObject[] bonfirePrefabs;

    /// <summary>
    /// Number of bonfires asked of ChooseRegularSpots when the bonfire pass runs.
    /// </summary>
    public int bonfireCount = 0;

    [Header("Tree spawning")] public GameObject[] treePrefabs;

    /// <summary>
    /// LoadMission replaces this with the mission's target count and commandPrefabs with the
    /// mission target's single prefab.
    /// </summary>
    public int commandCenters = 1;
    public float commandSpacing = 20.0f;
    public int landSites = 100;
    public int seaSites = 10;
    public int minSiteSize = 1;
    public int maxSiteSize = 1;
    public int defenseCount = 1;
	/// <summary>
	/// Clamped to 0–10 before use, so a value of 15 still gives at most ten airbase spots.
	/// </summary>
	public int airbaseCount = 5;
	public int airShipCount = 5;
	public float airbaseSpacing = 5;
	public float airpatrolSpacing = 5;

	public int airPatrolCount = 5;
	/// <summary>
	/// Air patrols over command centers fly at half this height; those over land sites fly at the
	/// full value.
	/// </summary>
	public float airPatrolElevation = 1100.0f;
    public float airshipElevation = 1200.0f;
    public int seaPatrolCount = 2;

    /// <summary>
    /// Compared with bonfireChance &gt;= Random.value, so at 1 the bonfire pass always runs and at
    /// 0.5 it runs about half the time.
    /// </summary>
    [Range(0f, 1f)] public float bonfireChance = 0.5f;

    public int extraObjectiveDefenses = 2;

    public Transform playerStartRoot;

    public bool overrideStartPosition = false;

    /// <summary>
    /// Share of valid tree cells kept by SpawnTrees; the rest are removed at random before
    /// spawning.
    /// </summary>
    [Range(0f, 1f)] public float treeCoverage = 0.5f;

    /// <summary>
    /// SetupCommand draws escort fighters from this list by random index, so it must hold at least
    /// one entry whenever a command object gets an escort.
    /// </summary>
    [HideInInspector] public List<EnemyDescription> currentEnemies;

    /// <summary>
    /// Team given to every procedurally spawned Destroyable and escort fighter; spawns from saved
    /// SiteData use their own team field instead.
    /// </summary>
    private int enemyTeam = 2;

    private SkyRogueContinentGenerator continentGenerator;
    private SiteGenerator generator;
    /// <summary>
    /// One flag per grid cell, indexed [column, row]; set as soon as a cell is taken, including for
    /// queued spawns, so later stages in the same pass see it through generateValidSpots and
    /// isOccupied.
    /// </summary>
    private bool[,] occupied;
    /// <summary>
    /// Filled by SpawnAtGridLazy during a pass and emptied by DoLazySpawns after it has
    /// instantiated every entry.
    /// </summary>
    private List<SpawnDefinition> spawnQueue = new List<SpawnDefinition>();
    /// <summary>
    /// Set by LoadMission; when present, SetupCommand uses it to turn the command objects into the
    /// mission's target.
    /// </summary>
    private EnemyDescription commandDescription;
    /// <summary>
    /// Only Render sets this, so once a saved site has been rendered, Start won't generate a second
    /// layout on top of it.
    /// </summary>
    private bool isInitialized;
    /// <summary>
    /// Kept by Render so that SetFlag can scan the same spawn list later; SetFlag needs Render to
    /// have run first.
    /// </summary>
    private SiteData site;
    /// <summary>
    /// Flags set so far for the saved site; a HashSet so that setting a flag twice is detected by
    /// Add returning false.
    /// </summary>
    private HashSet<string> flags = new HashSet<string>();

    void Start()
    {
        if (isInitialized)
        {
            return;
        }

        Debug.Log("SiteRenderer: Beginning legacy site render");

        // Not a valid mode for site renderer!
        if (GameSettings.gameMode == GameMode.PvP_Splitscreen)
            return;

        if (missionDataFile != null)
        {
            // The whole mission JSON is read through TinyJSON and only its site is rendered here.
            MissionData data = TinyJSON.JSON.Load(missionDataFile.text).Make<MissionData>();
            Render(data.site);
            return;
        }

        // A custom mission renders the site of the mission chosen in the custom mission menu.
        if (GameSettings.gameMode == GameMode.CustomMission)
        {
            Render(GameSettings.Instance.customMission.site);
            return;
        }

        // Runs before any count or chance on this component is read below, so whatever it changes
        // here takes effect for this pass.
        DifficultySettings.Instance.ApplyDifficulty(this);

        PlayerPermanentProgress permanentProgress = GameSettings.Instance.PlayerPermanentData;
        PlayerProgress playerData = GameSettings.GetProgress(1);
        // The player's current mission shapes the command centers only outside the tutorial.
        if (playerData != null && playerData.currentMission != null && TutorialDirector.Instance == null)
        {
            if (GameSettings.Instance.ShouldLoadGeneratedMission())
            {
                LoadMission(playerData.currentMission);
            }
            else
            {
                Debug.Log("SiteRenderer: Not loading playerData.currentMission");
            }
        }
        else
        {
            Debug.LogError("SiteRenderer: Unable to load current mission because it's null!");
        }

        generator = GetComponent<SiteGenerator>();
        continentGenerator = GetComponent<SkyRogueContinentGenerator>();

        // Example: with a continent 16 cells wide, 62.5 × 16 = 1000, and the random term adds
        // between −500 and +500, so the start x lands between 500 and 1500.
        if (overrideStartPosition)
        {
            Vector3 startPos = playerStartRoot.position;
            startPos.x = 62.5f * continentGenerator.width;
            startPos.x += (Random.value - 0.5f) * (62.5f * continentGenerator.width);
            playerStartRoot.position = startPos;
        }

        // Seeding after the start position is chosen makes every later random choice in the pass
        // repeat for the same continent seed.
        Random.seed = continentGenerator.data.seed;

        List<Vector3> usedSpots = new List<Vector3>();

        // Cleared per pass so cells from an earlier layout don't block this one.
        occupied = new bool[continentGenerator.grid.GetLength(0), continentGenerator.grid.GetLength(1)];

        // Assume that if this command center prefab is a 'navy' prefab, we should spawn it on sea
        bool isSeaCommand = false;
        if (commandPrefabs.Length > 0)
        {
            isSeaCommand = commandPrefabs[0].name.Contains("navy");
        }

        List<Vector3> spots;
        List<Vector3> patrolSpots;
        List<Vector3> airbaseSpots;
        List<Vector3> airshipSpots;

        {
            SiteGenerator.SpotFitness validCommandSiteFunc =
                isSeaCommand ? (SiteGenerator.SpotFitness) isValidSeaCommandSpot : isValidCommandSpot;
            // Command objects are spawned at once rather than queued, because SetupCommand needs
            // the real instances; a queued spawn yields a null object.
            spots = generator.generateValidSpots(continentGenerator.grid, occupied, validCommandSiteFunc);
            spots.RemoveAll(s => usedSpots.Contains(s));
            // Narrows the candidates to commandCenters spots, using commandSpacing and the player
            // start position.
            spots = generator.ChooseRegularSpots(spots, commandCenters, commandSpacing, playerStartRoot.position);
            SpawnResult spawnResult = SpawnAtSpotsRandomly(spots, commandPrefabs, commandCenters);
            patrolSpots = spawnResult.spots;
            SetupCommand(spawnResult, ref usedSpots, isSeaCommand);
            SpawnSelectiveAtSpots(patrolSpots, airPatrolElevation / 2f,  airPatrolPrefabs, airPatrolPrefabs);
        }

        {
            spots = generator.generateValidSpots(continentGenerator.grid, occupied, isValidLandSpot);
            // Land sites are queued, so spawnResult.objects here holds nulls and only the chosen
            // spots are used, first to grow buildings and defenses around each site and then to
            // place air patrols over it.
            patrolSpots = SpawnAtSpotsRandomly(spots, spotPrefabs, landSites, true).spots;
            GrowSitesWithDefenses(patrolSpots, popcornLandPrefabs, isValidLandSpot);
            usedSpots.AddRange(patrolSpots);

            SpawnSelectiveAtSpots(patrolSpots, airPatrolElevation, airPatrolPrefabs, airPatrolPrefabs);
        }

        {
            // Sea sites use deep water away from coasts, and their extra buildings come from the
            // sea popcorn list.
            SpawnSites(seaPrefabs, seaSites, ref usedSpots, isDeepSeaSpot, popcornSeaPrefabs);

            int airbaseCountClamped = Mathf.Clamp(airbaseCount, 0, 10);
            airbaseSpots = generator.generateValidSpots(continentGenerator.grid, occupied, isAirbaseSpot);
            airbaseSpots.RemoveAll(s => usedSpots.Contains(s));
            airbaseSpots = generator.ChooseRegularSpots(airbaseSpots, airbaseCountClamped, airbaseSpacing,
                playerStartRoot.position);
            // Elevation 0 grounds these: an airbase goes on a land spot and a carrier on a sea
            // spot, chosen by the spot's height.
            SpawnSelectiveAtSpots(airbaseSpots, 0f, airbasePrefabs, carrierPrefabs);
            usedSpots.AddRange(airbaseSpots);
        }

        {
            // Works on a copy so the land site spots in patrolSpots stay as they were; only this
            // set of air patrols is shifted.
            List<Vector3> tempPatrolSpots = Utils.CopyList(patrolSpots);
            for (int i = 0; i < tempPatrolSpots.Count; i++)
            {
                Vector2 tpsV2 = new Vector2(tempPatrolSpots[i].x, tempPatrolSpots[i].z);
                Vector2 playerPosV2 = new Vector2(playerStartRoot.position.x, playerStartRoot.position.z);
                // Compares the spot's x and z with the start position's x and z; within 1000 the
                // patrol is moved.
                if (Vector2.Distance(tpsV2, playerPosV2) <= 1000)
                {
                    // move this patrol zone way from the player starting point to make combat a little more difficult
                    Vector2 movedPosition = tpsV2 + new Vector2(0f, 5f);
                    Debug.Log("SiteRenderer: Moving patrol zone that's too close to the player: " + tpsV2 + " --> " + movedPosition);
                    // The moved spot keeps its height in y and its row, kept on the grid, in z.
                    tempPatrolSpots[i] = new Vector3(movedPosition.x, tempPatrolSpots[i].y, Mathf.Min(movedPosition.y, occupied.GetLength(1) - 1));
                }
            }
            SpawnSelectiveAtSpots(tempPatrolSpots, airPatrolElevation, airPatrolPrefabs, airPatrolPrefabs);
        }

        {
            // Sea patrols take deep water left over by every earlier stage.
            spots = generator.generateValidSpots(continentGenerator.grid, occupied, isDeepSeaSpot);
            spots.RemoveAll(s => usedSpots.Contains(s));
            patrolSpots = SpawnAtSpotsRandomly(spots, seaPatrolPrefabs, seaPatrolCount).spots;
            usedSpots.AddRange(patrolSpots);
        }

        {
            // Airships may sit over any cell not already used, spaced with airbaseSpacing.
            spots = generator.generateValidSpots(continentGenerator.grid, occupied, isAnySpot);
            spots.RemoveAll(s => usedSpots.Contains(s));
            airshipSpots = generator.ChooseRegularSpots(spots, airShipCount, airbaseSpacing, playerStartRoot.position);
            SpawnSelectiveAtSpots(airshipSpots, airshipElevation, airShipPrefabs, airShipPrefabs);
            usedSpots.AddRange(airshipSpots);
        }

        if (bonfireChance >= Random.value)
        {
            // Bonfire cells must be land with no neighbour more than 0.1 higher than the cell
            // itself.
            List<Vector3> bonfireSpots = generator.generateValidSpots(continentGenerator.grid, occupied, IsBonfireSpot);
            bonfireSpots.RemoveAll(s => usedSpots.Contains(s));
            Debug.Log("SiteRenderer: Possible bonfire spots: " + bonfireSpots.Count);
            // This overload takes no start position, unlike the other placements.
            bonfireSpots = generator.ChooseRegularSpots(bonfireSpots, bonfireCount, airbaseSpacing);
            SpawnSelectiveAtSpots(bonfireSpots, 0f, bonfirePrefabs, new GameObject[] { });
        }

        // Trees are queued as well, so they are instantiated by the coroutine started next, along
        // with everything else queued in this pass.
        SpawnTrees();
        // The coroutine runs up to its first yield during this call and then resumes one frame at
        // a time.
        StartCoroutine(DoLazySpawns());

        Debug.Log("SiteRenderer: Legacy site render complete");
    }

    /// <summary>
    /// Places numSites sites of the given prefabs on cells that pass fitnessFunc, queuing them,
    /// and, when a popcorn list is given, grows extra buildings and defenses around each one; the
    /// chosen spots are added to usedSpots so later stages avoid them.
    /// </summary>
    void SpawnSites(GameObject[] prefabs, int numSites, ref List<Vector3> usedSpots,
        SiteGenerator.SpotFitness fitnessFunc, List<GameObject> popcornPrefabs = null)
    {
        // Unlike the inline stages in Start, candidates here are not filtered against usedSpots.
        List<Vector3> spots = generator.generateValidSpots(continentGenerator.grid, occupied, fitnessFunc);

        List<Vector3> renderedSpots = SpawnAtSpotsRandomly(spots, prefabs, numSites, true).spots;
        if (popcornPrefabs != null)
        {
            GrowSitesWithDefenses(renderedSpots, popcornPrefabs, fitnessFunc);
        }
        usedSpots.AddRange(renderedSpots);
    }

    /// <summary>
    /// Turns freshly spawned command objects into targets: each gets a CommandCenter on its
    /// Destroyable, and a mission description, when present, either sets it up as a fighter or
    /// names it.
    /// </summary>
    void SetupCommand(SpawnResult result, ref List<Vector3> usedSpots, bool isSeaCommand)
    {
        foreach (GameObject spawnedObject in result.objectsSpawned)
        {
            Destroyable destroyable = spawnedObject.GetComponentInChildren<Destroyable>();
            if (destroyable != null)
            {
                destroyable.gameObject.AddComponent<CommandCenter>();
            }

            if (commandDescription != null)
            {
                // The description's prefab decides the setup: a Fighter prefab gets fighter setup,
                // anything else only gets its short name.
                if (commandDescription.prefab.GetComponent<Fighter>() != null)
                {
                    AirbaseSpawner.SetupFighter(spawnedObject, enemyTeam, commandDescription);
                }
                else
                {
                    commandDescription.SetShortName(spawnedObject);
                }
            }
        }

        int numExistingSpawners = 0;
        for (int i = 0; i < result.objectsSpawned.Count; i++)
        {
            GameObject spawnedObject = result.objectsSpawned[i];

            // Counted for each object; an object that already carries its own AirbaseSpawner gets
            // no escort here.
            numExistingSpawners = spawnedObject.GetComponentsInChildren<AirbaseSpawner>().Length;
            bool isAir = Destroyable.IsAirTarget(spawnedObject);

            // Escorts are added only to objects that are air targets, or to any command object
            // when the command sits at sea.
            if (numExistingSpawners == 0 && (isAir || isSeaCommand))
            {
                Vector3 pos = spawnedObject.transform.position;
                Vector3 direction = spawnedObject.transform.right;

                if (isSeaCommand)
                {
                    // Sea command escorts start 500 units above the ship, other escorts 50 above.
                    pos.y += 500f;
                }
                else
                {
                    pos.y += 50f;
                }

                EnemyDescription randomEnemy = currentEnemies[Random.Range(0, currentEnemies.Count)];

                // The patrol size comes from the difficulty settings for the randomly chosen enemy
                // type.
                int maxPatrolSize = DifficultySettings.Instance.GetMaxPatrolSize(randomEnemy);
                for (int j = 0; j < maxPatrolSize; j++)
                {
                    // The step flips sign on each fighter, so positions alternate: from start P
                    // the fighters go to P+100r, P, P+100r, P, where r is the object's right
                    // vector.
                    int directionMod = j % 2 == 0 ? 1 : -1;
                    pos += 100 * direction * directionMod;

                    Fighter fighter = AirbaseSpawner.SpawnFighter(randomEnemy, pos, spawnedObject.transform.rotation,
                        enemyTeam);
                    AIFlyer flyer = fighter.GetComponentInChildren<AIFlyer>();
                    // Each fighter is told to escort the command object's transform.
                    flyer.Escort(spawnedObject.transform);
                }
            }
            else
            {
                // spawn some radar towers if this is some kind of mission enemy
                List<Vector3> chosenSpotsMissionFighterCommand = new List<Vector3>();
                SpawnDefensesAroundSpots(chosenSpotsMissionFighterCommand, defenseCount + extraObjectiveDefenses);
                usedSpots.AddRange(chosenSpotsMissionFighterCommand);
            }
        }
    }

    // Called by stratosphere to render the *next* site
    public SiteData Generate()
    {
        // Only playerStartPosition is written into the returned SiteData here; the placement
        // stages below spawn their objects straight into the scene.
        SiteData data = new SiteData();

        PlayerPermanentProgress permanentProgress = GameSettings.Instance.PlayerPermanentData;
        PlayerProgress playerData = GameSettings.GetProgress(1);
        if (playerData != null && playerData.currentMission != null)
        {
            if (GameSettings.Instance.ShouldLoadGeneratedMission())
            {
                LoadMission(playerData.currentMission);
            }
        }
        else
        {
            Debug.LogError("SiteRenderer: Unable to load current mission because it's null!");
        }
        generator = GetComponent<SiteGenerator>();
        continentGenerator = GetComponent<SkyRogueContinentGenerator>();

        Vector3 startPos = playerStartRoot.position;
        startPos.x = 62.5f * continentGenerator.width;
        // Unlike Start, the x is set to the continent centre without a random offset.
        data.playerStartPosition = SerializedData.BaseData.DumpVector3(startPos);

        Random.seed = continentGenerator.data.seed;

        List<Vector3> usedSpots = new List<Vector3>();

        occupied = new bool[continentGenerator.grid.GetLength(0), continentGenerator.grid.GetLength(1)];

        // Assume that if this command center prefab is a 'navy' prefab, we should spawn it on sea
        bool isSeaCommand = false;
        if (commandPrefabs.Length > 0)
        {
            isSeaCommand = commandPrefabs[0].name.Contains("navy");
        }

        List<Vector3> spots;
        List<Vector3> patrolSpots;
        List<Vector3> airbaseSpots;
        List<Vector3> airshipSpots;

        {
            SiteGenerator.SpotFitness validCommandSiteFunc =
                isSeaCommand ? (SiteGenerator.SpotFitness)isValidSeaCommandSpot : isValidCommandSpot;
            spots = generator.generateValidSpots(continentGenerator.grid, occupied, validCommandSiteFunc);
            spots.RemoveAll(s => usedSpots.Contains(s));
            spots = generator.ChooseRegularSpots(spots, commandCenters, commandSpacing, playerStartRoot.position);
            // Command objects are spawned immediately so SetupCommand gets real instances.
            SpawnResult spawnResult = SpawnAtSpotsRandomly(spots, commandPrefabs, commandCenters, false);
            patrolSpots = spawnResult.spots;
            SetupCommand(spawnResult, ref usedSpots, isSeaCommand);
            SpawnSelectiveAtSpots(patrolSpots, airPatrolElevation / 2f, airPatrolPrefabs, airPatrolPrefabs);
        }

        // Spawn objectives etc

        {
            spots = generator.generateValidSpots(continentGenerator.grid, occupied, isValidLandSpot);
            // Land sites here are spawned immediately and get a plain ring of defenseCount
            // defenses each, instead of the grown sites Start builds.
            patrolSpots = SpawnAtSpotsRandomly(spots, spotPrefabs, landSites, false).spots;
            SpawnDefensesAroundSpots(patrolSpots, defenseCount);
            usedSpots.AddRange(patrolSpots);

            SpawnSelectiveAtSpots(patrolSpots, airPatrolElevation, airPatrolPrefabs, airPatrolPrefabs);
        }

        // Sea sites

        {
            spots = generator.generateValidSpots(continentGenerator.grid, occupied, isDeepSeaSpot);
            spots.RemoveAll(s => usedSpots.Contains(s));
            // Sea sites take deep water not used by earlier stages and get the same ring of
            // defenses as land sites.
            patrolSpots = SpawnAtSpotsRandomly(spots, seaPrefabs, seaSites, false).spots;
            SpawnDefensesAroundSpots(patrolSpots, defenseCount);
            usedSpots.AddRange(patrolSpots);
        }

        // Airbases
        {
            int airbaseCountClamped = Mathf.Clamp(airbaseCount, 0, 10);
            airbaseSpots = generator.generateValidSpots(continentGenerator.grid, occupied, isAirbaseSpot);
            airbaseSpots.RemoveAll(s => usedSpots.Contains(s));
            airbaseSpots = generator.ChooseRegularSpots(airbaseSpots, airbaseCountClamped, airbaseSpacing,
                playerStartRoot.position);
            SpawnSelectiveAtSpots(airbaseSpots, 0f, airbasePrefabs, carrierPrefabs);
            usedSpots.AddRange(airbaseSpots);
        }

        // Patrol zones

        {
            // At this point patrolSpots holds the sea site spots, so these are the patrols that
            // get shifted.
            List<Vector3> tempPatrolSpots = Utils.CopyList(patrolSpots);
            for (int i = 0; i < tempPatrolSpots.Count; i++)
            {
                Vector2 tpsV2 = new Vector2(tempPatrolSpots[i].x, tempPatrolSpots[i].z);
                Vector2 playerPosV2 = new Vector2(playerStartRoot.position.x, playerStartRoot.position.z);
                if (Vector2.Distance(tpsV2, playerPosV2) <= 1000)
                {
                    // move this patrol zone way from the player starting point to make combat a little more difficult
                    Vector2 movedPosition = tpsV2 + new Vector2(0f, 5f);
                    Debug.Log("SiteRenderer: Moving patrol zone that's too close to the player: " + tpsV2 + " --> " + movedPosition);
                    tempPatrolSpots[i] = new Vector3(movedPosition.x, tempPatrolSpots[i].y, Mathf.Min(movedPosition.y, occupied.GetLength(1) - 1));
                }
            }
            SpawnSelectiveAtSpots(tempPatrolSpots, airPatrolElevation, airPatrolPrefabs, airPatrolPrefabs);
        }

        {
            spots = generator.generateValidSpots(continentGenerator.grid, occupied, isDeepSeaSpot);
            spots.RemoveAll(s => usedSpots.Contains(s));
            patrolSpots = SpawnAtSpotsRandomly(spots, seaPatrolPrefabs, seaPatrolCount, false).spots;
            usedSpots.AddRange(patrolSpots);
        }

        // Dynamic airships
        {
            spots = generator.generateValidSpots(continentGenerator.grid, occupied, isAnySpot);
            spots.RemoveAll(s => usedSpots.Contains(s));
            airshipSpots = generator.ChooseRegularSpots(spots, airShipCount, airbaseSpacing, playerStartRoot.position);
            SpawnSelectiveAtSpots(airshipSpots, airshipElevation, airShipPrefabs, airShipPrefabs);
            usedSpots.AddRange(airshipSpots);
        }

        // Bonfires
        if (bonfireChance >= Random.value)
        {
            // Here bonfire cells only need to be land; the height test IsBonfireSpot applies is
            // not used.
            List<Vector3> bonfireSpots = generator.generateValidSpots(continentGenerator.grid, occupied, isValidLandSpot);
            bonfireSpots.RemoveAll(s => usedSpots.Contains(s));
            bonfireSpots = generator.ChooseRegularSpots(bonfireSpots, bonfireCount, airbaseSpacing);
            SpawnSelectiveAtSpots(bonfireSpots, 0f, bonfirePrefabs, new GameObject[]{});
        }

        return data;
    }

    // Called by continent stratosphere to render a site because it has been preloaded and now is being displayed
    public void Render(SiteData data)
    {
        Debug.Log("SiteRenderer: Beginning site render");

        PlayerPermanentProgress permanentProgress = GameSettings.Instance.PlayerPermanentData;
        PlayerProgress playerData = GameSettings.GetProgress(1);

        // Fresh components and a cleared occupancy grid are taken on each render.
        generator = GetComponent<SiteGenerator>();
        continentGenerator = GetComponent<SkyRogueContinentGenerator>();
        occupied = new bool[continentGenerator.grid.GetLength(0), continentGenerator.grid.GetLength(1)];

        // The saved start position is in hex grid coordinates and is converted to world space with
        // the overworld's chunk size.
        Vector3 hexPos = SerializedData.BaseData.LoadVector3(data.playerStartPosition);
        playerStartRoot.position = Overworld.HexToWorldPosition(hexPos, overworld.chunkSize);

		// Set before any spawn, so every placement in this render scales heights by the saved
		// site's elevation.
		overworld.maxElevation = data.maxElevation;

        // Stored so SetFlag can find the spawns held back below.
        site = data;
        for (int i = 0; i < data.spawns.Count; i++)
        {
            SpawnData spawnData = data.spawns[i];
            // Spawns that wait on flags are skipped here; SetFlag spawns them once all are set.
            if (spawnData.spawnWhenFlagsSet == null || spawnData.spawnWhenFlagsSet.Length == 0)
            {
                // This spawn will always happen
                Spawn(data, spawnData);
            }
        }

        SpawnTrees();
        StartCoroutine(DoLazySpawns());

        Debug.Log("SiteRenderer: Site render complete");

		// Set only after all unconditional spawns are placed and the lazy queue is started.
		isInitialized = true;

		CalculateBaseRewards();
    }

	void CalculateBaseRewards()
	{
	}

    /// <summary>
    /// Instantiates each queued spawn, one per frame, so a large site doesn't stall a single frame.
    /// The queue must not grow while this loop runs, since changing a List during foreach throws;
    /// the stages that fill it all finish before the coroutine starts.
    /// </summary>
    IEnumerator DoLazySpawns()
    {
        foreach (SpawnDefinition def in spawnQueue)
        {
            SpawnAtGrid(def);
            yield return Utils.waitForEndOfFrame;
        }
        spawnQueue.Clear();

        CalculateBaseRewards();
    }

    /// <summary>
    /// Keeps a random treeCoverage share of the cells whose height lies from 0.1 up to 0.7 and
    /// queues a random tree prefab on each.
    /// </summary>
    void SpawnTrees()
    {
        if (treePrefabs.Length > 0 && treeCoverage > 0f)
        {
            List<Vector3> spots = generator.generateValidSpots(continentGenerator.grid, occupied, isValidTreeSpot);
            // Example: 200 valid cells at coverage 0.25 gives floor(200 × 0.75) = 150 removals,
            // leaving 50 trees.
            int numToRemove = Mathf.FloorToInt(spots.Count * (1f - treeCoverage));
            for (int i = 0; i < numToRemove; i++)
            {
                spots.RemoveAt(Random.Range(0, spots.Count));
            }
            SpawnAtSpots(spots, treePrefabs, true);
        }
    }

    /// <summary>
    /// Keeps a custom-mission flag for this site and spawns each waiting spawn whose last flag
    /// this is. A flag set again spawns nothing.
    /// </summary>
    public void SetFlag(string flag)
    {
        // Add returns false for a flag already set, which stops a repeat call from spawning
        // anything.
        if (!flags.Add(flag))
        {
            return;
        }

        foreach (SpawnData spawnData in site.spawns)
        {
            // A spawn qualifies only if it lists this flag and all its flags are now set. Example:
            // a spawn waiting on a and b is skipped by SetFlag("a") and spawned by SetFlag("b").
            if (spawnData.spawnWhenFlagsSet != null && spawnData.spawnWhenFlagsSet.Contains(flag) && spawnData.spawnWhenFlagsSet.All(flags.Contains))
            {
                Spawn(site, spawnData);
            }
        }
    }

    /// <summary>
    /// Builds one saved spawn: a mod prefab instance or a squadron spawner, then places it from the
    /// saved hex position and Euler rotation. Returns null when the enemy description can't be
    /// found, or when the squadron size is below 1, in which case nothing is placed.
    /// </summary>
    public GameObject Spawn(SiteData site, SpawnData data)
    {
        GameObject renderedSpawn = null;

        if (data.spawnType == SpawnType.ModPrefab)
        {
            // Mod prefabs live under ModPrefabs/ in the game resources, named by resourceName.
            GameObject prefab = GameResources.Load("ModPrefabs/" + data.resourceName, ".prefab") as GameObject;

            // The instance is created at a placeholder position and moved to its saved spot at the
            // end of this method.
            GameObject newSpawn = Instantiate(prefab, Vector3.one, Quaternion.identity);
            newSpawn.name = newSpawn.name.Replace("(Clone)", string.Empty);

            Destroyable destroyable = newSpawn.GetComponent<Destroyable>();
            if (destroyable == null)
                destroyable = newSpawn.GetComponentInChildren<Destroyable>();
            if (destroyable != null)
                destroyable.team = data.team;

            // A prefab without a Destroyable can't be killed, so it takes no objective or flag.
            if (data.isMissionObjective && destroyable != null)
            {
                destroyable.gameObject.AddComponent<CommandCenter>();
            }

            if (!string.IsNullOrEmpty(data.setFlagWhenDestroyed) && destroyable != null)
            {
                CustomMissionSetFlagWhenDestroyed flagSetter = destroyable.gameObject.AddComponent<CustomMissionSetFlagWhenDestroyed>();
                flagSetter.flag = data.setFlagWhenDestroyed;
            }

            renderedSpawn = newSpawn;
        }
        else if (data.spawnType == SpawnType.EnemyDescription)
        {
            // An enemy description is first looked for as an asset under Enemies/; failing that, a
            // loaded mod prefab with that name is wrapped in a copy of the base enemy description.
            EnemyDescription baseDesc = GameResources.Load("Enemies/" + data.resourceName, ".asset") as EnemyDescription;

            if (baseDesc == null)
            {
                GameObject foundPrefab = ModLoader.FindPrefab(data.resourceName);
                if (foundPrefab != null)
                {
                    baseDesc = new EnemyDescription(GameSettings.Instance.baseEnemyDescription);
                    baseDesc.prefab = foundPrefab;
                }
            }

            if (baseDesc == null || baseDesc.prefab == null)
            {
                Prompt.Print("Couldn't load enemy description '" + data.resourceName + "' in custom mission.", "ERROR");
                return null;
            }

            if (data.squadronSize >= 1)
            {
                // The squadron is an empty object with a WingmanSpawner whose description array
                // repeats the same description squadronSize times; team, objective and flag
                // settings are handed to the spawner.
                renderedSpawn = new GameObject();
                renderedSpawn.name = "SiteData_Spawner_" + data.resourceName;

                WingmanSpawner spawner = renderedSpawn.AddComponent<WingmanSpawner>();
                spawner.descriptions = new EnemyDescription[data.squadronSize];
                for (int i = 0; i < data.squadronSize; i++)
                {
                    spawner.descriptions[i] = baseDesc;
                }

                spawner.team = data.team;
                spawner.isMissionObjective = data.isMissionObjective;
                spawner.setFlagWhenDestroyed = data.setFlagWhenDestroyed;
            }
        }

        if (renderedSpawn != null)
        {
            Vector3 position = SerializedData.BaseData.LoadVector3(data.position);
            Vector3 rotation = SerializedData.BaseData.LoadVector3(data.rotation);

            // Only mod prefabs whose resource name starts with Buildings are snapped; others keep
            // their saved height.
            if (data.spawnType == SpawnType.ModPrefab && data.resourceName.StartsWith("Buildings"))
            {
                // This is a building! Snap to the ground!
                position.y = continentGenerator.grid[(int)position.x, (int)position.z] * site.maxElevation;
            }

            renderedSpawn.transform.position = Overworld.HexToWorldPosition(position, overworld.chunkSize);
            renderedSpawn.transform.rotation = Quaternion.Euler(rotation);
        }

        return renderedSpawn;
    }

    /// <summary>
    /// Rings each chosen spot with up to num defenses, taking cells of any kind; each spot gets its
    /// own copy of the defense list. With no defense prefabs it logs a warning and spawns nothing.
    /// </summary>
    void SpawnDefensesAroundSpots(List<Vector3> chosenSpots, int num)
    {
        List<Vector3> objectivesNearby = new List<Vector3>();

        if (defensePrefabs.Length < 1)
        {
            Debug.LogWarning("SiteRenderer: not spawning defenses because there are no defensePrefabs!");
            return;
        }

        foreach (Vector3 spot in chosenSpots)
        {
            List<GameObject> buildingPrefabs = new List<GameObject>(defensePrefabs);
            SurroundSpot(continentGenerator.grid, spot, buildingPrefabs, num, isAnySpot);
        }
    }

    /// <summary>
    /// Land cells get the first defense prefab and every other cell gets the sea defense, which
    /// lets one ring cross a coastline.
    /// </summary>
    GameObject ChooseDefense(Vector3 spot, float[,] grid)
    {
        int x = (int)spot.x;
        int y = (int)spot.z;

        if (isValidLandSpot(x, y, grid))
        {
            return defensePrefabs[0];
        }
        else
        {
            return seaDefensePrefab;
        }
    }

    /// <summary>
    /// Queues or instantiates a random prefab from the array on every spot and marks each cell
    /// taken; the array must not be empty.
    /// </summary>
    void SpawnAtSpots(List<Vector3> spots, GameObject[] prefabs, bool lazy = false)
    {
        foreach (Vector3 spot in spots)
        {
            GameObject prefab = prefabs[Random.Range(0, prefabs.Length)];
            if (!lazy)
                SpawnAtGrid(spot, prefab, true);
            else
                SpawnAtGridLazy(spot, prefab, true);
            occupied[(int)spot.x, (int)spot.z] = true;
        }
    }

    /// <summary>
    /// Places one random prefab per spot, using the sea array on cells below sea height and the
    /// land array elsewhere, and skips a spot whose array is empty. An elevation of 0 or less
    /// grounds the object at the cell's scaled height; a positive value is an absolute flight
    /// height.
    /// </summary>
    void SpawnSelectiveAtSpots(List<Vector3> spots, float elevation, GameObject[] landPrefabs, GameObject[] seaPrefabs)
    {
        foreach (Vector3 spot in spots)
        {
            bool force = elevation <= 0f;

            Vector3 worldPosition = Overworld.HexToWorldPosition(spot, overworld.chunkSize);

            if (force)
            {
                // In world space the spot's height is still a 0–1 fraction here, so it is scaled
                // by the overworld's maximum elevation.
                worldPosition.y *= overworld.maxElevation;
            }
            else
            {
                worldPosition.y = elevation;
            }

            GameObject[] prefabArray = landPrefabs;
            // spot.y is read as the cell's grid height; anything below 0.01 counts as sea.
            if (IsSeaElevation(spot.y))
            {
                prefabArray = seaPrefabs;
            }

            if (prefabArray.Length < 1)
            {
                continue;
            }

            GameObject prefab = prefabArray[Random.Range(0, prefabArray.Length)];

            // Anything with an Airfoil, on itself or a child, flies at airship height whatever
            // elevation was asked for.
            if (prefab.GetComponent<Airfoil>() != null || prefab.GetComponentInChildren<Airfoil>() != null)
            {
                worldPosition.y = airshipElevation;
            }

            if (force)
            {
                GameObject newSpawn = Instantiate(prefab, worldPosition, Quaternion.identity);
                newSpawn.name = newSpawn.name.Replace("(Clone)", string.Empty);
                // A grounded object is parented to the scenery root and marks its cell only when
                // it ended below 100; one raised to airship height stays unparented and leaves its
                // cell free.
                if (worldPosition.y < 100)
                {
                    newSpawn.transform.parent = sceneryRoot;
                    occupied[(int) spot.x, (int) spot.z] = true;
                }
            }
            else
            {
                GameObject newSpawn = Instantiate(prefab, worldPosition, Quaternion.identity);
                newSpawn.name = newSpawn.name.Replace("(Clone)", string.Empty);
                occupied[(int) spot.x, (int) spot.z] = true;
            }
        }
    }

    /// <summary>
    /// Picks up to numSites random spots without reuse, with a random prefab for each, and stops
    /// early with a warning when the spots run out. It removes each chosen spot from the caller's
    /// list. The result pairs each chosen spot with its instance, or with null for lazy spawns.
    /// </summary>
    SpawnResult SpawnAtSpotsRandomly(List<Vector3> spots, GameObject[] prefabs, int numSites, bool lazy = false)
    {
        List<GameObject> spawnedObjects = new List<GameObject>();
        List<Vector3> remainingSpots = new List<Vector3>();

        SpawnResult result = new SpawnResult();
        result.objectsSpawned = spawnedObjects;
        result.spots = remainingSpots;

        if (prefabs.Length == 0)
        {
            Debug.LogWarning("SiteRenderer: Tried to spawn stuff without any prefabs chosen");
            return result;
        }

        for (int i = 0; i < numSites; i++)
        {
            // The prefab is picked before the empty check so its name can go in the warning.
            GameObject prefab = prefabs[Random.Range(0, prefabs.Length)];
            if (spots.Count == 0)
            {
                Debug.LogWarning("SiteRenderer: No remaining spots when trying to spawn! " + prefab.name);
                break;
            }
            int spotIndex = Random.Range(0, spots.Count);
            Vector3 spot = spots[spotIndex];
            GameObject spawnedObject = null;
            if (!lazy)
                spawnedObject = SpawnAtGrid(spot, prefab, true);
            else
                SpawnAtGridLazy(spot, prefab, true);

            spawnedObjects.Add(spawnedObject);
            remainingSpots.Add(spot);

            spots.RemoveAt(spotIndex);
        }

        result.objectsSpawned = spawnedObjects;
        result.spots = remainingSpots;

        return result;
    }

    /// <summary>
    /// Queues a spawn for DoLazySpawns and marks its cell taken right away, so later placement in
    /// the same pass already treats the cell as full.
    /// </summary>
    SpawnDefinition SpawnAtGridLazy(Vector3 spot, GameObject prefab, bool snapToGround)
    {
        SpawnDefinition def = new SpawnDefinition();
        def.spot = spot;
        def.prefab = prefab;
        spawnQueue.Add(def);
        occupied[(int) spot.x, (int) spot.z] = true;
        return def;
    }

    /// <summary>
    /// Instantiates at once: converts the grid spot to world space, scales height by the maximum
    /// elevation, lifts flyers and squadron spawners to airship height, parents the object to the
    /// scenery root, turns it by a random hex step and gives any Destroyable to the enemy team.
    /// </summary>
    GameObject SpawnAtGrid(Vector3 spot, GameObject prefab, bool snapToGround)
    {
        Vector3 worldPosition = Overworld.HexToWorldPosition(spot, overworld.chunkSize);
        worldPosition.y *= overworld.maxElevation;

        if (prefab.GetComponent<Airfoil>() != null || prefab.GetComponentInChildren<Airfoil>() != null ||
            prefab.GetComponent<WingmanSpawner>() != null)
        {
            worldPosition.y = airshipElevation;
        }

        GameObject newSpawn = Instantiate(prefab, worldPosition, Quaternion.identity);
        newSpawn.name = newSpawn.name.Replace("(Clone)", string.Empty);
        newSpawn.transform.parent = sceneryRoot;
        // Random.Range with int bounds excludes the upper bound, so this picks 0 to 4 steps of 60
        // degrees.
        HexRotation(newSpawn.transform, Random.Range(0, 5));

        Destroyable destroyable = newSpawn.GetComponent<Destroyable>();
        if (destroyable == null)
            destroyable = newSpawn.GetComponentInChildren<Destroyable>();
        if (destroyable != null)
            destroyable.SetTeam(enemyTeam);

        occupied[(int) spot.x, (int) spot.z] = true;

        return newSpawn;
    }

    /// <summary>
    /// Same placement as the spot-based SpawnAtGrid, but for a queued definition and using its
    /// stored hex rotation in place of a random one.
    /// </summary>
    GameObject SpawnAtGrid(SpawnDefinition spawn)
    {
        GameObject prefab = spawn.prefab;
        Vector3 spot = spawn.spot;
        Vector3 worldPosition = Overworld.HexToWorldPosition(spot, overworld.chunkSize);
        worldPosition.y *= overworld.maxElevation;

        if (prefab.GetComponent<Airfoil>() != null || prefab.GetComponentInChildren<Airfoil>() != null ||
            prefab.GetComponent<WingmanSpawner>() != null)
        {
            worldPosition.y = airshipElevation;
        }

        GameObject newSpawn = Instantiate(prefab, worldPosition, Quaternion.identity);
        newSpawn.name = newSpawn.name.Replace("(Clone)", string.Empty);
        newSpawn.transform.parent = sceneryRoot;
        HexRotation(newSpawn.transform, spawn.hexRotation);

        Destroyable destroyable = newSpawn.GetComponent<Destroyable>();
        if (destroyable == null)
            destroyable = newSpawn.GetComponentInChildren<Destroyable>();
        if (destroyable != null)
            destroyable.SetTeam(enemyTeam);

        occupied[(int) spot.x, (int) spot.z] = true;

        return newSpawn;
    }

    /// <summary>
    /// Turns each site spot into a small cluster: adds a random number of extra buildings around
    /// it, then spreads defenseCount defenses around the site and its extras together.
    /// </summary>
    void GrowSitesWithDefenses(List<Vector3> gridSpots, List<GameObject> buildingPrefabs,
        SiteGenerator.SpotFitness fitness)
    {
        for (int i = 0; i < gridSpots.Count; i++)
        {
            Vector3 spot = gridSpots[i];

            // Int Random.Range excludes the upper bound, and 1 is taken off for the site itself.
            // Example: min 2, max 5 gives 2 to 4, so 1 to 3 extras; min 1, max 1 gives 1, so none.
            int minNumForTarget = Random.Range(minSiteSize, maxSiteSize) - 1;

            List<Vector3> chosenSpots = new List<Vector3>();
            chosenSpots.Add(spot);

            if (buildingPrefabs.Count > 0 && minNumForTarget > 0)
            {
                SpawnResult sr = SurroundSpot(continentGenerator.grid, spot, buildingPrefabs, minNumForTarget, fitness);
                chosenSpots.AddRange(sr.spots);
            }

            List<GameObject> defensePrefabsCopy = new List<GameObject>(defensePrefabs);
            // The defense list is copied, so SurroundSpot gets its own list for each site.
            SurroundSite(continentGenerator.grid, chosenSpots, defensePrefabsCopy, defenseCount, fitness);
        }
    }

    /// <summary>
    /// Shares a budget of numSecondaries spawns across the given spots in order: each spot's ring
    /// uses up what it placed, and the walk stops once the budget reaches zero. A budget left over
    /// at the end is only logged.
    /// </summary>
    void SurroundSite(float[,] grid, List<Vector3> gridSpots, List<GameObject> prefabs, int numSecondaries,
        SiteGenerator.SpotFitness fitness)
    {
        if (numSecondaries <= 0)
        {
            return;
        }

        int checkSecondaries = numSecondaries;

        for (int i = 0; i < gridSpots.Count; i++)
        {
            Vector3 spot = gridSpots[i];
            SpawnResult surroundSpotResult = SurroundSpot(grid, spot, prefabs, checkSecondaries, fitness);
            checkSecondaries -= surroundSpotResult.objectsSpawned.Count;
            if (checkSecondaries < 0)
            {
                Debug.LogWarning("SiteRenderer: Spawned too many defenses when surrounding a site!");
            }

            if (checkSecondaries <= 0)
            {
                return;
            }
        }

        if (checkSecondaries > 0)
        {
            Debug.LogWarning("SiteRenderer: Couldn't spawn all requested defenses around a site, remaining: " +
                             checkSecondaries);
        }
    }

    /// <summary>
    /// Rings one cell with up to numSecondaries prefabs on its neighbours, starting from a random
    /// neighbour and going round in order. Nothing is placed unless the centre itself passes the
    /// fitness test. All placements are queued, so the result's object list holds nulls beside the
    /// chosen spots.
    /// </summary>
    SpawnResult SurroundSpot(float[,] grid, Vector3 gridSpot, List<GameObject> prefabs, int numSecondaries,
        SiteGenerator.SpotFitness fitness)
    {
        int x = (int) gridSpot.x;
        int y = (int) gridSpot.z;

        SpawnResult result = new SpawnResult();

        if (prefabs == null || prefabs.Count == 0)
        {
            return result;
        }

        if (fitness(x, y, grid))
        {
            // The request is capped at five, one below the six neighbours.
            if (numSecondaries >= offsets.Length)
            {
                // Force numSecondaries to be lower than offsets.Length
                numSecondaries = offsets.Length - 1;
            }

            int offset = Random.Range(0, offsets.Length);
            for (int i = 0; i < numSecondaries; i++)
            {
                int oX = x + (int) offsets[offset].x;
                int oY = y + (int) offsets[offset].y;

                Vector3 newSpot;

                try
                {
                    // A neighbour off the grid makes this index throw, and the catch moves on to
                    // the next iteration.
                    newSpot = new Vector3(oX, grid[oX, oY], oY);
                }
                catch
                {
                    continue;
                }

                // A rejected neighbour also lowers numSecondaries, the loop's own bound, so fewer
                // neighbours are tried. Example: with 3 requested and every neighbour rejected,
                // the loop stops after two tries.
                if (fitness(Mathf.RoundToInt(newSpot.x), Mathf.RoundToInt(newSpot.z), grid) && !isOccupied(newSpot))
                {
                    int index = Random.Range(0, prefabs.Count);
                    GameObject buildingPrefab = prefabs[index];
                    // The list counts as defenses when its first entry is the first defense
                    // prefab, so defensePrefabs must not be empty here; defenses then go through
                    // ChooseDefense to pick land or sea.
                    if (prefabs[0] == defensePrefabs[0])
                    {
                        // This is a defense, so call this method to allow diverging land/sea defenses
                        buildingPrefab = ChooseDefense(newSpot, grid);
                    }

                    GameObject newSpawn = null;
                    SpawnAtGridLazy(newSpot, buildingPrefab, true);
                    result.objectsSpawned.Add(newSpawn);
                    result.spots.Add(newSpot);
                }
                else
                {
                    numSecondaries--;
                }

                offset += 1;

                // Loop offset around
                if (offset >= offsets.Length)
                {
                    offset = 0;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Reads the occupancy flag of the spot's column (x) and row (z).
    /// </summary>
    bool isOccupied(Vector3 spot)
    {
        return occupied[(int) spot.x, (int) spot.z];
    }

    /// <summary>
    /// Heights are 0–1 fractions; anything below 0.01 is treated as sea.
    /// </summary>
    static bool IsSeaElevation(float h)
    {
        return h < 0.01f;
    }

    /// <summary>
    /// Accepts every cell, for placements that shouldn't be limited by terrain.
    /// </summary>
    public static bool isAnySpot(int x, int y, float[,] grid)
    {
        return true;
    }

    /// <summary>
    /// Keeps airbases off the first tenth of the rows: with 100 rows, only rows above 10 qualify.
    /// </summary>
    bool isAirbaseSpot(int x, int y, float[,] grid)
    {
        return y > grid.GetLength(1) * 0.1f;
    }

    /// <summary>
    /// Land means on the grid with a height from 0.1 up to, but not including, 0.9.
    /// </summary>
    public static bool isValidLandSpot(int x, int y, float[,] grid)
    {
        if (!IsOnGrid(x, y, grid))
        {
            return false;
        }
        float h = grid[x, y];
        return h >= 0.1f && h < 0.9f;
    }

    /// <summary>
    /// Trees take a lower band of land, heights from 0.1 up to 0.7.
    /// </summary>
    public static bool isValidTreeSpot(int x, int y, float[,] grid)
    {
        if (!IsOnGrid(x, y, grid))
        {
            return false;
        }
        float h = grid[x, y];
        return h >= 0.1f && h < 0.7f;
    }

    /// <summary>
    /// Command centers need a land cell at row 10 or beyond.
    /// </summary>
    public static bool isValidCommandSpot(int x, int y, float[,] grid)
    {
        float h = grid[x, y];

        return isValidLandSpot(x, y, grid) &&
               !(y < 10);
    }

    /// <summary>
    /// A sea command needs deep water at row 10 or beyond.
    /// </summary>
    public static bool isValidSeaCommandSpot(int x, int y, float[,] grid)
    {
        float h = grid[x, y];

        return isDeepSeaSpot(x, y, grid) &&
               !(y < 10);
    }

    /// <summary>
    /// Cells off the grid count as sea here, so open water is assumed beyond the edges.
    /// </summary>
    public static bool isValidSeaSpot(int x, int y, float[,] grid)
    {
        if (!IsOnGrid(x, y, grid))
        {
            return true;
        }

        float h = grid[x, y];

        return h < 0.01f;
    }

    /// <summary>
    /// Deep sea is a sea cell with no land neighbour; cells off the grid also count as deep sea.
    /// </summary>
    public static bool isDeepSeaSpot(int x, int y, float[,] grid)
    {
        if (!IsOnGrid(x, y, grid))
        {
            return true;
        }

        float h = grid[x, y];
        return IsSeaElevation(h) && !isCoastSpot(x, y, grid);
    }

    public static bool isPlayerStartSpot(int x, int y, float[,] grid)
    {
        return y <= 0;
    }

    /// <summary>
    /// A sea cell is coast when any neighbour on the grid is above sea height; neighbours off the
    /// grid throw on indexing and are skipped.
    /// </summary>
    public static bool isCoastSpot(int x, int y, float[,] grid)
    {
        if (!IsSeaElevation(grid[x, y]))
        {
            return false;
        }

        foreach (Vector2 spot in GetHexSpots(x, y))
        {
            float h = 0f;

            try
            {
                h = grid[(int)spot.x, (int)spot.y];
            }
            catch
            {
                continue;
            }

            if (!IsSeaElevation(h))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A bonfire cell is land with no neighbour more than 0.1 above it. Example: at height 0.3, a
    /// neighbour at 0.45 fails since 0.4 &lt; 0.45, while one at 0.38 passes.
    /// </summary>
    public static bool IsBonfireSpot(int x, int y, float[,] grid)
    {
        if (!isValidLandSpot(x, y, grid))
        {
            return false;
        }

        float selfH = grid[x, y];
        float minLight = 0.1f;

        foreach (Vector2 spot in GetHexSpots(x, y)) 
        {
            float h = 0f;
            try
            {
                h = grid[(int)spot.x, (int)spot.y];
            }
            catch
            {
                continue;
            }

            if (selfH + minLight < h)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Both lower bounds are strict, so column 0 and row 0 count as off the grid.
    /// </summary>
    public static bool IsOnGrid(int x, int y, float[,] grid)
    {
        return x > 0 &&
               y > 0 &&
               x < grid.GetLength(0) &&
               y < grid.GetLength(1);
    }

    /// <summary>
    /// Returns the six neighbours of a cell without checking bounds; callers index the grid in try
    /// blocks or with their own checks.
    /// </summary>
    public static Vector2[] GetHexSpots(int x, int y)
    {
        Vector2[] result = new Vector2[6];
        for (int i = 0; i < 6; i++)
        {
            result[i] = new Vector2(x, y) + hexOffsets[i];
        }
        return result;
    }

    /// <summary>
    /// One step is 360 / 6 = 60 degrees about the up axis.
    /// </summary>
    void HexRotation(Transform t, int numRotations)
    {
        t.Rotate(Vector3.up, (360 / 6) * numRotations);
    }

	/// <summary>
	/// A null mission leaves the inspector's command setup untouched. Otherwise the mission's
	/// target description becomes the single command prefab and its target count becomes the number
	/// of command centers, which also sets isSeaCommand through that prefab's name.
	/// </summary>
	public void LoadMission(MissionDescription mission) {
		if (mission == null) {
			return;
		}

		commandDescription = mission.GetTargetDescription();
		commandPrefabs = new GameObject[] { commandDescription.prefab };
		commandCenters = mission.targetCount;
	}
}
