/*
 * Runs one mission scene from launch to level exit as a singleton MonoBehaviour. Awake stores the
 * instance, collects spawn points tagged "Respawn" and registers Destroyables that were queued
 * before it existed. Start fades in and launches each configured player, and OnBeginGame then
 * enables the per-frame logic. Update and FixedUpdate poll menu input after game over, drive co-op
 * respawns by payment, kills or countdown, switch danger music and add up in-game time. A player's
 * death arrives through the fighter's Destroyable damage event and leads to a scoreboard and, once
 * no fighter is left, the game-over tech point tally; finishing an island goes through
 * OnEndIsland, the debriefing and doLoadLevel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using DG.Tweening;
using Rewired;
using UnityEngine.Events;

/// <summary>
/// Each Awake overwrites the static singleton, so Instance always returns the most recently
/// awakened Director.
/// </summary>
public class Director : MonoBehaviour {
	/// <summary>
	/// Only a value above zero is used: Awake writes it into player 1's progress island number in
	/// place of the saved one.
	/// </summary>
	public int islandNumOverride = 0;
	/// <summary>
	/// Indexed by player number minus one. Awake replaces it with a two-slot array, and a null slot
	/// means that player has no live fighter right now.
	/// </summary>
	public Fighter[] players;
	public Transform playerSpawnPoint;
	public List<PlayerSpawnPoint> playerSpawnPoints = new List<PlayerSpawnPoint>();
	/// <summary>
	/// Indexed by player number minus one; LaunchPlayer hands each player's controller to the
	/// fighter it spawns.
	/// </summary>
	public FlightController[] playerControls;

	public bool freeFlight = false;
	public bool tutorial = false;
	public TextMesh scoreDisplay;
	public Transform[] scoreDisplays;
	public TweenText[] tweenTexts;
	public Transform[] techLevelDisplays;
	public FullScreenTransition whiteIn;
	public bool gameOver = false;
	public bool win = false;
	public bool debriefingOver = false;
	public bool endOnMissionComplete = false;
	public bool endGame = false;
	/// <summary>
	/// Seconds that danger music keeps playing after player 1's sensors stop reporting enemies.
	/// </summary>
	float dangerEndDelay = 5.0f;

	public ChooserList[] menuChoosers;
	public TechChooser techChooser;

	public Transform debriefing;
	
	/// <summary>
	/// Counts landings since OnBeginGame reset it; OnPlayerLanded increments it.
	/// </summary>
	public int landingCount = 0;
	/// <summary>
	/// Shared by all players. Each respawn raises it, which raises the next Pay cost and the next
	/// Countdown duration.
	/// </summary>
	public int respawnCount = 0;
	/// <summary>
	/// Shared between players. OnPlayerDeath sets it, AddKill counts it down per enemy kill, and
	/// the Kills rule respawns at zero.
	/// </summary>
	public int killsUntilRespawn = 0;

    public RespawnRules respawnRules = RespawnRules.Disabled;
    [HideInInspector]
	public List<PatrolZone> patrolZones = new List<PatrolZone>();
	/// <summary>
	/// Levels earned in the game-over tally; OnTechChosen spends one per tech picked.
	/// </summary>
	int levelsGained = 0;
	/// <summary>
	/// Set when the game-over tally gains a level. While it is set, Update skips the plain
	/// debriefing branch, so submit opens the tech menu instead of leaving the level.
	/// </summary>
	bool chooseTechsNow = false;

    /// <summary>
    /// Registry of live Destroyables. Register adds to it and the Destroyable's killed event
    /// removes from it.
    /// </summary>
    public List<Destroyable> targets { get; private set; }
	/// <summary>
	/// Static so Destroyables that call RegisterAtStart before any Director exists are kept;
	/// AwakeContinued drains and clears it.
	/// </summary>
	static List<Destroyable> toBeRegistered = new List<Destroyable>();

    /// <summary>
    /// Root transform of the first spawn point's hierarchy. It is null when the list is empty or
    /// its first entry is null.
    /// </summary>
    public Transform Carrier
    {
        get
        {

            if (playerSpawnPoints != null && playerSpawnPoints.Count > 0)
            {
                var spawn = playerSpawnPoints[0];
                if (spawn != null)
                {
                    return spawn.transform.root;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Returns the first living fighter: player 1 while alive, otherwise player 2.
    /// </summary>
    public Fighter ActivePlayer
    {
        get
        {
            foreach (var player in this.players)
            {
                if (player != null)
                {
                    return player;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Counts living fighters, not configured players; GameSettings.playerCount holds the
    /// configured count.
    /// </summary>
    public int PlayerCount
    {
        get
        {
            int count = 0;
            for (int i = 0; i < players.Length; i++)
            {
                if(players[i] != null)
                {
                    count++;
                }
            }
            return count;
        }
    }

    public bool isDanger { get; private set; }
    public bool isInGame { get; private set; }

    /// <summary>
    /// True once every command center is gone or the mission director reports the mission complete;
    /// landing then ends the island.
    /// </summary>
    public bool EndIslandOnLanding
    {
        get
        {
            return commandCenterDestroyed || (MissionDirector.Instance != null && MissionDirector.Instance.missionComplete);
        }
    }

    static Director singleton;

    bool isBossLevel;

    public bool isQuitting { get; private set; }

    [HideInInspector]
    public bool commandCenterDestroyed;

    /// <summary>
    /// Index of the last player to die, set by DoYouDied. DoGameOver uses it to pick which tech
    /// level display to show.
    /// </summary>
    int lastPlayerDead;
    float lastDangerUpdate = 0;

    /// <summary>
    /// Seconds left before each player respawns. A positive value counts down in FixedUpdate, and
    /// zero means no countdown is running.
    /// </summary>
    float[] respawnTimers;

    /// <summary>
    /// Respawning exists only with more than one configured player, a rule other than Disabled, and
    /// before game over.
    /// </summary>
    public bool RespawnEnabled
    {
        get
        {
            return GameSettings.playerCount > 1 &&
                respawnRules != RespawnRules.Disabled &&
                !gameOver;
        }
    }

    void Awake()
    {
        singleton = this;
        // Setup runs in Awake so that Instance and the target registry exist before other objects'
        // Start methods call RegisterAtStart or Register.
        AwakeContinued();
    }

    public static Director Instance
    {
        get
        {
            return singleton;
        }
    }

    private void AwakeContinued()
    {
        Debug.Log("Director.AwakeContinued()");

        InputHelper.UpdateRewiredSettings();

        targets = new List<Destroyable>();
        // Always two slots, whatever the configured player count. LaunchPlayers fills only slots 1
        // to GameSettings.playerCount, and respawnTimers matches this size.
        this.players = new Fighter[2];
        respawnTimers = new float[2];

        // Split screen is only switched on, never off, and only when the component exists on this
        // GameObject.
        if (GameSettings.playerCount > 1)
        {
            var splitScreen = this.GetComponent<Splitscreen>();
            if(splitScreen != null)
            {
                splitScreen.enabled = true;
            }
        }

        var player = GameSettings.Instance.PlayerPermanentData;
        var progress = GameSettings.GetProgress(1);
        // The override applies only if player 1 has progress, and it changes that progress object
        // directly.
        if(progress != null && islandNumOverride > 0)
        {
            Debug.Log("Overriding island number: " + islandNumOverride);
            progress.islandNum = islandNumOverride;
        }

        // find player spawn point
        GameObject[] spawns = GameObject.FindGameObjectsWithTag("Respawn");
        foreach (GameObject spawnObj in spawns)
        {
            // Player N uses entry N-1, in the order FindGameObjectsWithTag returns them. A tagged
            // object without a PlayerSpawnPoint adds a null entry, which GetSpawnPoint later
            // replaces.
            playerSpawnPoints.Add(spawnObj.GetComponent<PlayerSpawnPoint>());
        }

        isBossLevel = FindObjectOfType<EndBossGameRules>() != null;

        foreach(var d in toBeRegistered)
        {
            // Queued Destroyables that were destroyed before this Awake are skipped.
            if(d != null)
            {
                this.Register(d);
            }
        }

        toBeRegistered.Clear();

        // Overwrites any value set in the inspector with the game's feature setting.
        respawnRules = GameSettings.Instance.features.coopRespawnRules;
    }

    void Start()
	{
        Debug.Log("Director.Start()");

        // start the fade to white, unpause
        this.whiteIn.OnTransitionIn();
        // Disabling the component stops Update and FixedUpdate until OnBeginGame turns it back on,
        // so respawn, danger and timing logic cannot run early.
        this.enabled = false;
        this.debriefingOver = false;
        
		GameSettings.Instance.hackCanPause = true;
        
        // Tutorial mode is detected by the tutorial director being present, and it always forces
        // island 0 for player 1.
        tutorial = TutorialDirector.Instance != null;
		if(tutorial)
		{
            var progress = GameSettings.GetProgress(1);
            progress.islandNum = 0;
		}
		// A scene with freeFlight already set in the inspector returns here, before patrol zones
		// are gathered or players launched.
		if(freeFlight)
		{
			return;
		}
		// Selecting free flight through the game mode only sets the flag; players are still
		// launched below.
		if(GameSettings.gameMode == GameMode.Freeflight)
		{
			freeFlight = true;
		}
        
		// Find all patrol zones
		patrolZones = Utils.CopyList(FindObjectsOfType<PatrolZone>());
		
		// In the tutorial no player is launched and OnBeginGame is not called here, so the
		// component stays disabled until something calls OnBeginGame or OnLaunchPlayer.
		if(!tutorial)
		{

			// place player onto spawn point and set controls
			LaunchPlayers();
            // OnLaunchPlayer already calls OnBeginGame, and the enabled guard turns this second
            // call into a no-op; it still starts the game when no player was launched.
            OnBeginGame();
		}
	}
	

	void LaunchPlayers()
	{
		// Player numbers are 1-based, running from 1 up to the configured count.
		for (int i = 1; i <= GameSettings.playerCount; i++)
		{
            LaunchPlayer(i);
        }
	}

	/// <summary>
	/// Does nothing when GameSettings has no options for player p. Otherwise it spawns the player's
	/// current loadout at the default spawn point.
	/// </summary>
	void LaunchPlayer(int p)
	{
		PlayerOptions playerOptions = GameSettings.GetSettings(p);
		
		if(playerOptions == null)
		{
			return;
		}
		
		Loadout loadout = playerOptions.GetCurrentLoadout();
		OnLaunchPlayer(playerControls[p - 1], loadout);
	}
	
	/// <summary>
	/// Only sets the timer. FixedUpdate counts it down and calls RespawnPlayer when it reaches
	/// zero.
	/// </summary>
	void BeginRespawnCountdown(int playerNumber, float time)
	{
		respawnTimers[playerNumber - 1] = time;
	}

	/// <summary>
	/// The cost grows linearly with respawns so far: with a respawnCost of 100 and two earlier
	/// respawns, the next costs 100 * 3 = 300.
	/// </summary>
	public int GetRespawnCost(int respawnCount)
	{
		return GameSettings.respawnCost * (respawnCount + 1);
	}

	/// <summary>
	/// Interpolates between the min and max kill counts by player 1's campaign progress, which Lerp
	/// clamps to 0..1, and floors the result: min 2, max 10 and progress 0.5 give 6.
	/// </summary>
	public int GetRespawnKillsRequired(int respawnCount)
	{
		var campaignProgress = GameSettings.GetProgress(1).GetCampaignProgress();
		return Mathf.FloorToInt(Mathf.Lerp(GameSettings.killsForRespawnMin, GameSettings.killsForRespawnMax, campaignProgress));
	}

	void RespawnPlayer(int p)
	{
		// Logs and returns without relaunching if the rules were turned off or the game ended
		// while the countdown ran.
		if(!RespawnEnabled)
		{
			Debug.LogErrorFormat("Tried to respawn player {0} but either respawn is disabled or the game is over", p);
			return;
		}
		
		int playerIndex = p - 1;
		Debug.Log("Respawning player " + p);
		// The death scoreboard and "you died" text shown by DoYouDied are hidden before the
		// fighter is relaunched.
		scoreDisplays[playerIndex].parent.gameObject.SetActive(false);
		tweenTexts[playerIndex].Hide();
		LaunchPlayer(p);
		// Incremented after launching, so the next death pays more or waits longer.
		respawnCount++;
	}

    void Update()
    {
        // After game-over debriefing with no techs to choose, submit leaves the level and quit
        // loads level 3.
        if (debriefingOver && gameOver && !chooseTechsNow)
        {
            if (InputHelper.GetButtonDownAnyPlayer("UISubmit"))
            {
                OnDebriefingEnd();
            }
            else if (InputHelper.GetButtonDownAnyPlayer("UIQuit"))
            {
                OnQuitGame();
            }
        }
        else if (gameOver && levelsGained > 0 && !techChooser.gameObject.activeSelf
            && InputHelper.GetButtonDownAnyPlayer("UISubmit")
            )
        {
            OnChooseTechBegin();
        }


        if(RespawnEnabled)
        {
            for (int p = 0; p < players.Length; p++)
            {
                // Only dead players with no countdown running are handled. Once a countdown
                // starts, its positive timer keeps the player from paying or triggering again.
                if (this.players[p] == null && respawnTimers[p] <= 0f)
                {
                    var playerNumber = p + 1;
                    // Countdown has no case here because OnPlayerDeath starts its timer directly.
                    switch (respawnRules)
                    {
                        case RespawnRules.Pay:

                            var cost = GetRespawnCost(respawnCount);
                            // The purchase is attempted only on the frame that player presses
                            // submit; on every other frame the scoreboard shows the current price.
                            if (InputHelper.GetMenuAction(playerNumber) == MenuAction.Submit)
                            {
                                var progress = GameSettings.GetProgress(1);
                                // The cost is taken from player 1's progress whichever player is
                                // respawning. A failed purchase only plays an error sound.
                                var success = progress.Buy(cost);
                                if (success)
                                {
                                    BeginRespawnCountdown(playerNumber, 3);
                                }
                                else
                                {
                                    GUIAudio.Play(GUIAudioKey.Error);
                                }
                            }
                            else
                            {
                                var scoreboard = scoreDisplays[p].GetComponent<GUITemplate>();
                                scoreboard.OnUpdateGUI("RespawnMessage", Localization.Get("cost"));
                                scoreboard.OnUpdateGUI("RespawnTime", cost.ToString());
                            }

                            break;

                        case RespawnRules.Kills:

                            // The counter is shared, so kills by the surviving player bring the
                            // dead player back.
                            if (killsUntilRespawn <= 0)
                            {
                                BeginRespawnCountdown(playerNumber, 3);
                            }
                            else
                            {
                                var scoreboard = scoreDisplays[p].GetComponent<GUITemplate>();
                                scoreboard.OnUpdateGUI("RespawnMessage", Localization.Get("kills_until_respawn"));
                                scoreboard.OnUpdateGUI("RespawnTime", killsUntilRespawn.ToString());
                            }

                            break;
                    }
                }
            }
        }


        if (!gameOver)
        {
            UpdateDanger();
        }

        // inGameTime grows only between the end of the island intro and game over or island end,
        // because isInGame marks that span.
        if(!gameOver && isInGame)
        {
            var progress = GameSettings.GetProgress(1);
            progress.inGameTime += Time.deltaTime;
        }
    }

    /// <summary>
    /// Countdowns run on fixed time. Each tick also writes the rounded-up remaining seconds to that
    /// player's scoreboard.
    /// </summary>
    void FixedUpdate()
    {
        if(RespawnEnabled)
        {
            for (int i = 0; i < respawnTimers.Length; i++)
            {
                if (respawnTimers[i] > 0)
                {
                    respawnTimers[i] -= Time.fixedDeltaTime;

                    var scoreboard = scoreDisplays[i].GetComponent<GUITemplate>();
                    scoreboard.OnUpdateGUI("RespawnMessage", string.Empty);
                    // Rounding up means 2.3 seconds left shows as 3, and the display reads 0 only
                    // when the timer has run out.
                    scoreboard.OnUpdateGUI("RespawnTime", Mathf.CeilToInt(respawnTimers[i]).ToString());

                    if (respawnTimers[i] <= 0f)
                    {
                        // Clamped to zero so the next Update sees an idle timer once the respawn
                        // has filled the slot.
                        respawnTimers[i] = 0f;
                        this.RespawnPlayer(i + 1);
                    }
                }
            }            
        }
    }

    /// <summary>
    /// Starts danger music when either side of an engagement is a player's fighter. Ending it is
    /// left to the cooldown in UpdateDanger.
    /// </summary>
    public void OnDanger(Transform attacker, Transform defender)
	{
		if(IsPlayer(attacker.gameObject) || IsPlayer(defender.gameObject))
		{
			if(!isDanger)
			{
				isDanger = true;
				Jukebox.Instance.OnDangerBegin();
			}
		}
	}
	
	/// <summary>
	/// Zero means no end of danger is pending; a positive value is the seconds left before the
	/// music returns to normal.
	/// </summary>
	float dangerEndCooldown = 0f;
	
	/// <summary>
	/// Counts down any pending end of danger every frame, then, at most every half second, scans
	/// player 1's fighter for detected enemies.
	/// </summary>
	void UpdateDanger()
	{
		if(dangerEndCooldown > 0)
		{
			dangerEndCooldown -= Time.deltaTime;
			if(dangerEndCooldown <= 0)
			{
				dangerEndCooldown = 0f;
				isDanger = false;
				Jukebox.Instance.OnDangerEnd();
			}
		}
		
		// danger detection every .5 seconds
		if((Time.time - lastDangerUpdate > .5) && !gameOver)
		{
			lastDangerUpdate = Time.time;
			// Only player 1's sensors are checked; while player 1 is dead the scan is skipped and
			// danger neither starts nor schedules an end.
			Fighter player = players[0];
			
			if(player != null)
			{
				List<Destroyable> detectedEnemies = player.GetDetected(GuidanceAspect.Both, 500);
				
				if(detectedEnemies.Count > 0)
				{
					if(!isDanger)
					{
						isDanger = true;
						Jukebox.Instance.OnDangerBegin();
						dangerEndCooldown = 0f;
					}
				}
				else
				{
					// The cooldown is started only once. If enemies disappear at t=10 with the
					// default delay of 5, the music ends at about t=15.
					if(isDanger && dangerEndCooldown <= 0)
					{
						dangerEndCooldown = dangerEndDelay;
					}
				}
			}
		}
	}


	/// <summary>
	/// Quitting is accepted only while paused (timeScale 0) and when no quit is already under way.
	/// </summary>
	public void TryQuit()
	{
		if(Time.timeScale == 0 && !isQuitting)
		{
			StartCoroutine(doQuit());
		}
		else
		{
			Debug.LogError("TryQuit: game must be paused and not already in the process of quitting");
		}
	}

	IEnumerator doQuit()
	{
		if(isQuitting)
		{
			yield break;
		}

		// wait for any other UI to be destroyed;
		yield return Utils.waitForEndOfFrame;

		isQuitting = true;
		
		// Restoring timeScale is needed because doLoadLevel waits with WaitForSeconds, which uses
		// scaled time and would never finish while paused.
		Time.timeScale = 1f;
		GameTime.isPaused = false;
        OnQuitGame();
    }

    /// <summary>
    /// Saves, then reloads the current scene by its index after the fade out.
    /// </summary>
    public void TryRestart()
    {
        GameSettings.Instance.SaveGame();
        StartCoroutine(doLoadLevel(Application.loadedLevel));
    }

    void OnQuitGame()
    {
        // Quitting the tutorial still counts it as completed before saving.
        if (tutorial)
            GameSettings.Instance.PlayerPermanentData.SetTutorialComplete();

        GameSettings.Instance.SaveGame();

        StartCoroutine(doLoadLevel(3));
    }

    /// <summary>
    /// A levelId of zero or more loads that scene index. -1 chooses the next scene by mode: title
    /// for custom missions, the first island after the tutorial, otherwise the campaign scene.
    /// </summary>
    IEnumerator doLoadLevel(int levelId)
    {
        whiteIn.OnTransitionOut();

        // The one-second wait lets the fade to white play before the scene changes.
        yield return new WaitForSeconds(1);

        var playerData = GameSettings.GetProgress(1);
        if(levelId > -1)
        {
            GameLevel.LoadLevel(levelId);
        }
        else if(GameSettings.gameMode == GameMode.CustomMission)
        {
            GameLevel.LoadLevel("title");
        }
        else if (tutorial)
        {
            if (playerData.currentMission == null)
            {
                // A player who leaves the tutorial with no mission yet gets one generated, and the
                // result is saved before the island level loads.
                playerData.currentMission = MissionDescription.Generate(3, false, false);
            }
            playerData.Save();
            GameLevel.LoadLevel(GameSettings.GetLevelForIslandNum(playerData.GetIslandNum()));
        }
        else
        {
            GameLevel.LoadLevel("campaign");
        }
    }

    /// <summary>
    /// Runs at most once per scene, because the component's enabled flag doubles as the "already
    /// begun" marker.
    /// </summary>
    public void OnBeginGame()
    {
        if (this.enabled == false)
        {
            this.enabled = true;
            win = false;
            landingCount = 0;
            respawnCount = 0;
            StartCoroutine(OnBeginIsland());
            // SendMessage also reaches this method on this component, but enabled is already true,
            // so that call returns at once.
            SendMessage("OnBeginGame");

            if(GameSettings.options.mods)
            {
                ModLoader.ExecuteMethodOnLoadedScripts("OnBeginGame");
            }
        }
    }


	// Places a spawned fighter on its spawn point and hands it to the player's controls
	public void SetupPlayerFighter(Transform spawnPoint, FlightController controls, Fighter fighter)
	{
		// Fills the player's slot, so PlayerCount and GetPlayerNumber see the new fighter at once.
		players[controls.playerNumber - 1] = fighter;
		fighter.gameObject.name = "Player";
		fighter.gameObject.tag = "Player";
		// The fighter starts in launch state with zero throttle and moves with the spawn point,
		// which it is parented to.
		fighter.launching = true;
		fighter.GetComponent<Airfoil>().throttle = 0f;
		fighter.transform.SetParent(spawnPoint);
		fighter.GetComponent<Rigidbody>().interpolation = RigidbodyInterpolation.Interpolate;
		
		// On an airbase, the fighter is lifted by its collider height along its own up axis, and
		// the airbase is then told to start the launch.
		var airbase = spawnPoint.root.GetComponentInChildren<AirbaseLanding>();
		if(airbase != null)
		{
			fighter.transform.parent = spawnPoint;
			float height = fighter.GetComponent<Collider>().bounds.size.y;
			fighter.transform.Translate(0f, height, 0f, Space.Self);
			airbase.SendMessage("OnBeginLaunch");
		}	
		
		foreach(var upgrader in fighter.GetComponentsInChildren<WeaponUpgrader>())
		{
			upgrader.Start();
		}
		
		if(controls != null)
		{
			controls.enabled = true;
			// The controller rig is attached at the fighter's origin with no rotation, and both
			// controls and camera get the fighter as the transform they drive.
			controls.transform.parent = fighter.transform;
			controls.transform.localPosition = Vector3.zero;
			controls.transform.localRotation = Quaternion.identity;
            controls.SendMessage("SetPuppet", fighter.transform);
            controls.flightCamera.SendMessage("SetPuppet", fighter.transform);
            controls.GetComponent<PlayerControls>().UpdateMissionTargets();
        }

        var targetable = fighter.GetComponent<Destroyable>();
        // This handler is how the Director learns of the player's death; OnPlayerDamaged passes on
        // only killing blows.
        targetable.OnDamagedEvent += OnPlayerDamaged;

        var defense = fighter.GetComponentInChildren<AIAttackerLimit>();
        if (defense != null)
        {
            // The difficulty setting is applied to the fighter's attacker limit only when the
            // fighter has one.
            DifficultySettings.Instance.ApplyDifficulty(defense);
        }
    }

    private void OnPlayerDamaged(DamageEvent damage)
    {
        if(damage.isKill)
        {
            OnPlayerDeath(damage);
        }
    }

    /// <summary>
    /// playerNumber - 1 must be within the spawn point list. A null entry is replaced by the first
    /// PlayerSpawnPoint in the scene, and that choice is stored for later calls.
    /// </summary>
    PlayerSpawnPoint GetSpawnPoint(int playerNumber)
    {
        var i = playerNumber - 1;
        var spawnPoint = playerSpawnPoints[i];
        if (spawnPoint == null)
        {
            Debug.LogError("Player " + playerNumber + " spawnpoint is null! Using the first valid spawnpoint in the scene.");
            var spawns = GameObject.FindObjectsOfType<PlayerSpawnPoint>();
            spawnPoint = spawns[0];
            playerSpawnPoints[i] = spawns[0];
        }

        return spawnPoint;
    }

	public Fighter OnLaunchPlayer(FlightController controls, Loadout loadoutChoices, Transform spawnPoint = null)
	{
		Fighter fighterInstance = null;

        // Without an explicit spawn point, the player's entry from playerSpawnPoints is used;
        // OnPlayerLanded may have moved it to the last landing spot.
        if (spawnPoint == null)
        {
            spawnPoint = GetSpawnPoint(controls.playerNumber).transform;
        }
        
		if(loadoutChoices == null)
		{
			Debug.LogError("Loadout choices null :(");
		}
        
        // Every player is on team 1 except in PvP split screen, where each player number is its
        // own team.
        int team = 1;
        if(GameSettings.gameMode == GameMode.PvP_Splitscreen)
        {
            team = controls.playerNumber;
        }

        fighterInstance = AirbaseSpawner.SpawnFighter(loadoutChoices.aeroPrefab, spawnPoint.position, spawnPoint.rotation, team, loadoutChoices, null);

        this.SetupPlayerFighter(spawnPoint, controls, fighterInstance);

        var spawner = fighterInstance.GetComponent<WeaponSpawner>();
		
        // With one player the skin recolors the whole team. With more players the fighter is kept
        // off team materials so each player's skin stays distinct.
        if(spawner.skin != null)
        {
            if(GameSettings.playerCount < 2)
            {
                TeamSettings.Instance.UpdateTeamMaterials(team, spawner.skin, spawner.decal);
            }
            else
            {
                var targetable = fighterInstance.GetComponent<Destroyable>();
                targetable.dontUseTeamMaterial = true;
            }
        }
		
		var tracker = GetComponent<AchievementTracker>();
		tracker.AddPlayer(fighterInstance.gameObject);

        // Safe to call on every launch, because OnBeginGame runs its body only the first time.
        OnBeginGame();
		return fighterInstance;
	}

	void OnPlayerDeath(DamageEvent deathEvent)
	{
		// Deaths after game over are ignored. In the tutorial and free flight a death sets game
		// over and restarts the level.
		if(gameOver)
			return;

        if(tutorial || GameSettings.gameMode == GameMode.Freeflight)
        {
            gameOver = true;
            TryRestart();
            return;
        }
		
		GameObject playerObject = deathEvent.victim;
		Debug.Log("Player Died :(");
		Fighter player = playerObject.GetComponent<Fighter>();
		FlightController controller = player.GetComponentInChildren<FlightController>();
		int playerNumber = controller.playerNumber;
		PlayerPermanentProgress playerData = GameSettings.Instance.PlayerPermanentData;
        PlayerProgress playerSessionData = GameSettings.GetProgress(playerNumber);
		Loadout loadoutUsed = playerObject.GetComponent<WeaponSpawner>().GetCurrentLoadout();
		
		// Detaching the controller keeps it from moving with the dead fighter, and disabling it
		// stops its input.
		controller.transform.SetParent(null);
		controller.enabled = false;
		
		// In PvP the slot is not cleared and there is no game over: the player is relaunched after
		// a delay.
		if(GameSettings.gameMode == GameMode.PvP_Splitscreen)
		{
			StartCoroutine(DoPvPDied(player, controller, loadoutUsed));
			return;
		}

		// DoYouDied runs up to its first yield right here, so its checks still count the dead
		// player. With one survivor left, PlayerCount is 2 and the dead player is not marked last
		// to die.
		StartCoroutine(DoYouDied(player, controller, loadoutUsed, deathEvent, playerSessionData));

		// The slot is cleared only after DoYouDied has read PlayerCount, and before the game-over
		// check below.
		players[playerNumber - 1] = null;
		
		playerData.aeropedia.OnPlayerDeath(deathEvent);
       
		playerData.Save();

		if (OnPlayerDeathEvent != null)
		{
			OnPlayerDeathEvent(deathEvent);
		}

		bool isGameOver = false;
		
	    // Game over comes when no fighter remains and the island was not already won. Progress in
	    // the current mode is reset and the tech tally starts.
	    if(PlayerCount <= 0 && !win)
		{
			isGameOver = true;
            GameSettings.ResetAllPlayerProgressInCurrentGameMode();
            bool levelGained = playerData.ShouldLevelUp();
			StartCoroutine(DoGameOver());

            // track data for balancing purposes
			Stats.Event( "game_test", "islandNum_" + GameSettings.GetProgress(1).GetIslandNum(), "died");
		}
		
		if(!isGameOver && RespawnEnabled)
		{
            if(respawnRules == RespawnRules.Countdown)
            {
                // The countdown grows with respawns so far: with a default of 10 seconds and one
                // earlier respawn, the player waits 20 seconds.
                float respawnTime = (respawnCount + 1) * GameSettings.defaultRespawnTime;
                BeginRespawnCountdown(playerNumber, respawnTime);
            }

            // The kill requirement is reset on every death under any respawn rule, but only the
            // Kills rule reads it.
            killsUntilRespawn = GetRespawnKillsRequired(respawnCount);
        }
		
		// swap audio
		if(!isGameOver && playerNumber == 1 && PlayerCount == 1 && GameSettings.playerCount == 2)
		{
			foreach(var listener in FindObjectsOfType<AudioListener>())
			{
				listener.enabled = false;
			}
			var p2AudioListener = players[1].GetComponentInChildren<FlightController>().flightCamera.GetComponentInChildren<AudioListener>();
			p2AudioListener.enabled = true;
		}
	}

	IEnumerator DoTutorialRespawn()
	{
		yield return new WaitForSeconds(1);
		gameOver = false;
	}

	/// <summary>
	/// Shows the mission banner to each living player, waits five seconds, then starts timing the
	/// island and begins the mission.
	/// </summary>
	IEnumerator OnBeginIsland()
	{
        PlayerProgress playerData = GameSettings.GetProgress(1);

        // show mission text centered
        {
            string displayText = string.Empty;
            if (GameSettings.gameMode == GameMode.Freeflight)
            {
                displayText = string.Format("~ {0} ~", Localization.Get("free_flight"));
            }
            else if (GameSettings.gameMode == GameMode.CustomMission)
            {
                var data = GameSettings.Instance.customMission;
                displayText = string.Format("< {0} >", data.name);
            }
            else if (playerData.GetIslandNum() > 0)
            {
                displayText = string.Format("-= {0} =-\nMission {1}", playerData.islandName, playerData.GetIslandNum());
            }
            else
            // user hasn't started a game yet
            {
                displayText = "-= mission 0 =-";
            }

            // Indexes players by tweenTexts' index, so there must not be more tweenTexts than
            // player slots.
            for (int i = 0; i < tweenTexts.Length; i++)
            {
                if (players[i] != null)
                {
                    tweenTexts[i].Print(displayText, 3);
                }
            }

            yield return new WaitForSeconds(5f);
        }

        isInGame = true;

        if(!tutorial && MissionDirector.Instance != null)
        {
            MissionDirector.Instance.OnBeginMission();
        }
	}

	void OnCommandCenterDeath()
	{
        // delay a frame so the command center control knows it has been destroyed
        this.Invoke("CheckMissionComplete", 0.1f);
	}

	private void CheckMissionComplete()
	{
		int ccCount = 0;
		var commandCenters = FindObjectsOfType<CommandCenter>();
		for (int i = 0; i < commandCenters.Length; i++)
		{
			if (!commandCenters[i].isDestroyed)
			{
				ccCount++;
			}
		}

		// Also true when the scene has no command centers at all, since the count starts at zero.
		if(ccCount <= 0)
		{
			commandCenterDestroyed = true;

			if (endOnMissionComplete)
				OnEndIsland();
			else
			{
				foreach(var tween in tweenTexts)
				{
					tween.Print(Localization.Get("mission_complete"), 3f);
				}

				// Docking becomes free once every command center is down, so players can land and
				// end the island.
				var docks = FindObjectsOfType<DockingArea>();
				foreach(var dock in docks)
				{
					dock.cost = 0;
				}
			}
		}
	}
	
	IEnumerator OnPlayerIsLanding()
    {
        // Music fades on landing in single player, or whenever this landing will end the island.
        if (GameSettings.playerCount < 2 || EndIslandOnLanding)
        {
            Jukebox.Instance.FadeOutMusic(3f);
        }

        if (EndIslandOnLanding)
		{
			yield return new WaitForSeconds(3f);
			OnEndIsland();
		}
	}

    public void OnPlayerLanded(Fighter player, Transform spawnPoint, bool disableLoadout = false)
    {
        Debug.Log("Player successfully landed");

        // -1 when the fighter is not in a player slot; the new spawn point is then appended, not
        // stored for a player.
        var playerNumber = GetPlayerNumber(player.gameObject);
        landingCount++;

        if (spawnPoint != null)
        {
            Debug.Log("Assigning new spawnpoint to player: " + spawnPoint.name);
            this.playerSpawnPoint = spawnPoint;

            PlayerSpawnPoint newSpawnPoint = spawnPoint.GetComponent<PlayerSpawnPoint>();
            
            Debug.Log("Finding index...");
            var i = playerNumber - 1;
            if (i >= 0)
            {
                Debug.Log("found");
                playerSpawnPoints[i] = newSpawnPoint;
            }
            else
            {
                Debug.Log("not found, adding spawnpoint to the end of the list");
                playerSpawnPoints.Add(newSpawnPoint);
            }
        }

        // The island continues while command centers remain and the mission is not complete: a
        // single player goes back through the loadout menu, and co-op players are relaunched at
        // once.
        if (!this.commandCenterDestroyed)
        {
            if (MissionDirector.Instance == null || !MissionDirector.Instance.missionComplete)
            {


                if (!disableLoadout && GameSettings.playerCount < 2)
                {
                    StartCoroutine(DoLoadoutMenu(playerNumber));

                }
                else
                {
                    whiteIn.OnTransitionIn();
                    LaunchPlayer(playerNumber);

                }

                // Difficulty is applied again to every docking area after each landing.
                var docks = FindObjectsOfType<DockingArea>();
                for (int i = 0; i < docks.Length; i++)
                {
                    DifficultySettings.Instance.ApplyDifficulty(docks[i]);
                }
            }
        }
    }

    /// <summary>
    /// Fades out and back in, then opens that player's loadout chooser, looking from the carrier's
    /// camera point when a carrier exists.
    /// </summary>
    IEnumerator DoLoadoutMenu(int playerNumber)
    {
        whiteIn.OnTransitionOut();
        yield return new WaitForSeconds(1);
        whiteIn.OnTransitionIn();

        Debug.Log("Reactivating menu...");
        var chooser = menuChoosers[playerNumber - 1];

        // The carrier must have children named PlayerGraphicsRoot and CameraRoot. The chooser
        // previews the fighter there and the player's flight camera moves to CameraRoot.
        if(Carrier != null)
        {
            var fighterGraphics = Carrier.transform.Find("PlayerGraphicsRoot");
            chooser.GetComponentInChildren<GUISlotAssigner>().fighterGraphics = fighterGraphics;

            var customCameraRoot = Carrier.transform.Find("CameraRoot");
            var camTransform = playerControls[playerNumber-1].flightCamera.transform;
            camTransform.position = customCameraRoot.position;
            camTransform.rotation = customCameraRoot.rotation;
        }

        chooser.gameObject.SetActive(true);
        chooser.gameObject.SendMessage("OnGUIFocus");

        if(GameSettings.playerCount < 2)
        Jukebox.Instance.OnMenuMusic();
    }


    public void OnPlayerDocked()
	{}

	/// <summary>
	/// Subscribers are notified from OnEndIsland, and only if the game is not over.
	/// </summary>
	public delegate void OnIslandEnded();
    public event OnIslandEnded islandEndedEvent;
    
    /// <summary>
    /// Call when the player reaches a friendly base after completing the objective.
    /// </summary>
    public void OnEndIsland()
	{
		// Setting win makes OnDestroyed stop recording kills and keeps a later player death from
		// causing game over.
		win = true;
        isInGame = false;

        // write to player data
        if (tutorial)
        {
            PlayerPermanentProgress playerData = GameSettings.Instance.PlayerPermanentData;
            playerData.SetTutorialComplete();
            // Finishing the tutorial in Tutorial mode switches both the global and player 1's mode
            // to Default.
            if(GameSettings.gameMode == GameMode.Tutorial)
            {
                GameSettings.gameMode = GameMode.Default;
                GameSettings.GetProgress(1).currentGameMode = GameMode.Default;
            }

            AchievementTracker.SetAchievement("tutorial");
		}

		// success, vitory, ya know
        if (this.gameOver == false && this.islandEndedEvent != null)
        {
            this.islandEndedEvent();
        }

        // With endGame set, no debriefing is opened, so no scene change starts from here.
        if (!this.endGame)
        {
            OnDebriefingBegin();
        }
	}
	
	void OnDebriefingBegin()
	{
        // The tutorial skips the debriefing screen and goes straight to loading the next scene.
        if(tutorial)
        {
            // drop down menu immediately
            OnDebriefingEnd();
        }
        else
        {
            debriefing.gameObject.SetActive(true);

            Jukebox.Instance.OnMenuMusic();

            var achTracker = GetComponent<AchievementTracker>();
            achTracker.OnDebriefingBegin();
        }
	}

    private void OnDebriefingEnd()
    {
        // isQuitting keeps the scene change from starting twice, for example if submit is pressed
        // again or OnTechChosen runs too.
        if (isQuitting)
            return;

        isQuitting = true;

        debriefing.gameObject.SetActive(false);

        // next mission
        if (!this.gameOver && GameSettings.gameMode != GameMode.CustomMission)
        {
            var players = GameSettings.GetAllPlayersProgress();
            foreach(var p in players)
            {
                if(p != null)
                {
                    p.OnEndIsland();
                }
            }

            var playerData = GameSettings.GetProgress(1);
            GameSettings.Instance.PlayerPermanentData.OnIslandReached(playerData.islandNum, GameSettings.gameMode);

            GameSettings.Instance.SaveGame();
        }

        // Stop music
        Jukebox.Instance.FadeOutMusic(1f);

        // Passing -1 lets doLoadLevel choose the next scene by game mode.
        StartCoroutine(doLoadLevel(-1));
    }

    /// <summary>
    /// Hides the in-game texts and scoreboards, then opens the tech chooser if levels were gained,
    /// or else restarts the level.
    /// </summary>
    void OnChooseTechBegin()
    {
        if (!debriefingOver)
            return;

        // hide kills and mission progress display
        foreach (var display in tweenTexts)
        {
            display.Hide();
        }

        // hide player death scores
        foreach (var scoreDisplay in scoreDisplays)
		{
			scoreDisplay.gameObject.SetActive(false);
		}

        if(chooseTechsNow)
        {
            OpenTechMenu();
        }
        else
        {
            TryRestart();
        }
    }

    void OpenTechMenu()
    {
        techChooser.levelsGained = levelsGained;
        this.techChooser.gameObject.SetActive(true);
        this.techChooser.OnGUIFocus();
        // From() animates the chooser's scale from (1, 0, 0) up to its current scale, so it opens
        // vertically over one second.
        this.techChooser.transform.DOScale(Vector3.right, 1).From().SetEase(Ease.OutExpo);
        GUIAudio.Play(GUIAudioKey.Open);

        Jukebox.Instance.OnMenuMusic();
    }

    /// <summary>
    /// Each choice spends one level. The chooser stays open while levels and researchable techs
    /// remain: with 2 levels, the first pick leaves 1 and refocuses, and the second closes it and
    /// ends the debriefing.
    /// </summary>
    public void OnTechChosen()
    {
        levelsGained--;
        this.techChooser.levelsGained = levelsGained;
        Debug.Log("Tech chosen, levels remain: " + levelsGained);

        AchievementTracker.OnTechChosen();

        var playerData = GameSettings.Instance.PlayerPermanentData;

        // any more techchoosing?
        var techs = Tech.GetResearchableTechs(playerData);
        bool demoTechLimitReached = false;
        bool allTechsChosen = techs.Count == 0;

        if (this.levelsGained > 0 && !allTechsChosen && !demoTechLimitReached)
        {
            this.techChooser.OnGUIFocus();
        }
        else
        {
            this.techChooser.gameObject.SetActive(false);

            OnDebriefingEnd();
        }
    }

    public void OnDestroyed(DamageEvent deathEvent)
    {
        // Kills are recorded only while a player fighter is alive and the island is neither lost
        // nor won, never in free flight, and never for subsections of a larger target.
        if (PlayerCount == 0 || gameOver || win || GameSettings.gameMode == GameMode.Freeflight
            || deathEvent.victimDestroyable.IsSubSection)
        {
            return;
        }


        Debug.Log("KILL: " + deathEvent.owner.name + " destroyed " + deathEvent.victim.name);

        var owner = deathEvent.owner;

        // if the parent was hit with a gun or something similar, assign ownership to the child
        var fighter = deathEvent.owner.GetComponent<Fighter>();
        // A fighter with a killerOverride hands the kill credit to that object.
        if (fighter != null && fighter.killerOverride != null)
        {
            owner = fighter.killerOverride;
        }

        // Null when the credited owner is not a player's fighter, for example an AI kill. The
        // error below then fires and nothing is recorded.
        Fighter playerKiller = GetPlayer(owner);

        if(playerKiller != null)
        {
            // make sure we're not killing friendlies
            var playerDestroyable = playerKiller.GetComponent<Destroyable>();
            // Only kills of another team count; friendly kills are dropped silently.
            if (deathEvent.victimDestroyable.team != playerDestroyable.team)
            {
              // log kill
              GameSettings.Instance.PlayerPermanentData.aeropedia.OnPlayerKill(playerKiller, deathEvent);
              AddKill(playerKiller, deathEvent);

              if (OnPlayerKillEvent != null)
              {
                  OnPlayerKillEvent(playerKiller, deathEvent);
              }

              // AchievementTracker
              var tracker = GetComponent<AchievementTracker>();
              tracker.OnPlayerKill(playerKiller, deathEvent);
            }


        }
        else
        {
            Debug.LogError("KILL: Couldn't find player, kill won't be recorded :(");
        }
    }

    void AddKill(Fighter playerKiller, DamageEvent deathEvent)
    {
        // Cash and war score always go to player 1's progress, which holds the shared totals,
        // while kills and casualties go to the killer's own progress. The permanent profile also
        // gains cash, casualties and tech points.
        var victimDescription = deathEvent.victim.GetComponent<Description>();
        var victimDestroyable = deathEvent.victim.GetComponent<Destroyable>();
        var victimReward = deathEvent.victim.GetComponent<KillReward>();
        var playerData = GameSettings.Instance.PlayerPermanentData;

        int playerNumber = GetPlayerNumber(playerKiller.gameObject);
        var playerLifeProgress = GameSettings.GetProgress(1);
        var playerProgress = GameSettings.GetProgress(playerNumber);

        // record kill for stats
        if (victimDescription != null)
        {
            playerProgress.AddKill(victimDestroyable, victimDescription.shortName);
        }

        // cash, war score, and tech points
        if (GameSettings.gameMode != GameMode.CustomMission && victimReward != null)
        {
            playerLifeProgress.AddCash(victimReward.cash);
            playerLifeProgress.AddWarScore(victimReward.warScore);
            playerProgress.AddCasualties(victimReward.casualties);

            playerData.AddCash(victimReward.cash);
            playerData.AddCasualties(victimReward.casualties);
            playerData.AddTechPoints(victimReward.techPoints);
        }

        // if respawning after killcount, decrement kr
        if(killsUntilRespawn > 0)
        {
            // Any enemy kill by any player counts down the shared requirement, down to zero.
            killsUntilRespawn--;
        }
    }

    /// <summary>
    /// PvP death shows only the text on that player's camera, then relaunches after three seconds;
    /// SetupPlayerFighter puts the new fighter into the same slot.
    /// </summary>
    IEnumerator DoPvPDied(Fighter player, FlightController controller, Loadout playerLoadout)
    {
        // won't show a score panel just print YOU DIED on their camera
        if (gameOver || player == null)
            yield break;

        int playerIndex = controller.playerNumber - 1;
        controller.flightCamera.SwitchCameraMode(EFlightCameraMode.FlyBy);

        tweenTexts[playerIndex].Print(GetYouDied(), 0f);

        yield return new WaitForSeconds(3);
        LaunchPlayer(controller.playerNumber);
    }

    string GetYouDied()
    {
        string message = Localization.Get("you_died");
        // With vertical split screen every space becomes a line break, so a two-word message
        // stacks on two lines.
        if(GameSettings.options.verticalSplit)
        {
            message = message.Replace(' ', '\n');
        }
        return message;
	}

	/* Show the scoreboard for the player that died
     * 
     * playerData: Progress since last respawn, used to show how many kills they've scored during this life
     * player1Data: lifetime progress, used to show lifetime kills
     */

	IEnumerator DoYouDied(Fighter player, FlightController controller, Loadout playerLoadout, DamageEvent deathEvent, PlayerProgress playerData)
    {
        // Skipped after game over, after a win, or when no fighter is alive at the moment it
        // starts.
        if (gameOver || PlayerCount <= 0 || player == null || win)
            yield break;
        
        int playerIndex = controller.playerNumber - 1;

        controller.flightCamera.SwitchCameraMode(EFlightCameraMode.FlyBy);

        bool lastToDie = false;
        // The dying player is still counted, so a count of 1 means this player was the last one
        // alive.
        if (PlayerCount <= 1)
        {
            lastToDie = true;
            this.lastPlayerDead = playerIndex;
        }
        var playerPermanentData = GameSettings.Instance.PlayerPermanentData;
        var killList = playerData.killList;

        var player1Data = GameSettings.GetProgress(1);

        int islandNum = player1Data.GetIslandNum();
        double inGameTime = player1Data.inGameTime;

        float progress = player1Data.GetCampaignProgress();

        this.tweenTexts[playerIndex].Print(GetYouDied(), 0);

        StringBuilder progressBuilder = new StringBuilder();
        StringBuilder farthestBuilder = new StringBuilder();

        int farthest = 0;
        if (GameSettings.gameMode == GameMode.Endless)
        {
            progressBuilder.AppendFormat(Localization.Get("endless_day_x"), islandNum);
            farthest = playerPermanentData.maxIslandNumReachedEndless;
        }
        else
        {
            progressBuilder.AppendFormat(Localization.Get("day_x"), islandNum);
            farthest = playerPermanentData.maxIslandNumReached;
        }

        // Outside endless mode a beaten game shows "complete" as the best result. Otherwise the
        // farthest day is shown, or an empty line if none was reached.
        if(GameSettings.gameMode != GameMode.Endless && playerPermanentData.gameBeaten)
        {
            farthestBuilder.AppendFormat(Localization.Get("best_x"), Localization.Get("complete"));
        }
        else if (farthest > 0)
        {
            farthestBuilder.AppendFormat(Localization.Get("best_x"), string.Format(Localization.Get("day_x"), farthest));
        }
        else
        {
            farthestBuilder.Append(string.Empty);
        }


        string killerName = "---";
        if (deathEvent.owner != null)
        {
            var killer = deathEvent.owner.GetComponent<Description>();
            if (killer != null)
            {
                killerName = killer.shortName;
            }
        }

        // Splits the seconds into h:mm:ss: 3725.4 seconds gives 1:02:05.
        int hours = Mathf.FloorToInt((float)inGameTime / 3600);
        int mins = Mathf.FloorToInt((float)inGameTime / 60) % 60;
        int secs = Mathf.FloorToInt((float)inGameTime % 60);
        string inGameTimeString = string.Format("{0}:{1:D2}:{2:D2}", hours, mins, secs);

        // The values above are gathered before this three-second wait, so the scoreboard shows the
        // state at the moment of death.
        yield return new WaitForSeconds(3);

        string killListString = EndgameStats.PrintKillList(killList);

        var scoreDisplayRoot = scoreDisplays[playerIndex];
        scoreDisplayRoot.parent.gameObject.SetActive(true);
        // Both halves of the scoreboard slide in from five units to the sides over one second.
        scoreDisplayRoot.Find("left").DOLocalMoveX(-5, 1).From().SetEase(Ease.OutExpo);
        scoreDisplayRoot.Find("right").DOLocalMoveX(5, 1).From().SetEase(Ease.OutExpo);
        var rightContent = scoreDisplayRoot.Find("right/content");

        var scoreboardTemplate = scoreDisplays[playerIndex].GetComponent<GUITemplate>();
        scoreboardTemplate.OnUpdateGUI("Kills", killListString);
        scoreboardTemplate.OnUpdateGUI("Progress", progressBuilder.ToString());
        scoreboardTemplate.OnUpdateGUI("Farthest", farthestBuilder.ToString());
        // Shows the stored death count plus one, which counts this death.
        scoreboardTemplate.OnUpdateGUI("Deaths", (playerPermanentData.deaths + 1).ToString());
        scoreboardTemplate.OnUpdateGUI("KilledBy", killerName);
        scoreboardTemplate.OnUpdateGUI("Time", inGameTimeString);

        var progressBar = scoreDisplayRoot.Find("right/content/bar_progress").transform;
        Telemetry.UpdateBar(progressBar, progress);

        // Only the last player to die sees the full progress content and the instructions line;
        // other players get the kill list alone.
        if (lastToDie)
        {
            scoreDisplayRoot.Find("label_instructions").DOLocalMoveY(-5, 1).From().SetEase(Ease.OutExpo).SetDelay(1.0f);
        }
        else
        {
            rightContent.gameObject.SetActive(false);
            scoreDisplayRoot.Find("label_instructions").gameObject.SetActive(false);
        }
    }

	IEnumerator DoGameOver()
	{
        if(gameOver)
        {
            yield return null;
        }

		gameOver = true;
        isInGame = false;

        var playerPermanentData = GameSettings.Instance.PlayerPermanentData;
        
        // player progress doesn't show up until after scoreboard
        yield return new WaitForSeconds(3);
		
		// The tech display belongs to the last player who died, as recorded by DoYouDied.
		Transform techLevelDisplay = this.techLevelDisplays[lastPlayerDead];
        techLevelDisplay.gameObject.SetActive(true);

        int level = playerPermanentData.GetTechLevel();
        levelsGained = 0;
        bool levelGained = playerPermanentData.ShouldLevelUp();

        Hashtable data = new Hashtable();
        data.Add("techlevel", level.ToString());
        data.Add("techpoints", playerPermanentData.lastLifeTechPoints.ToString());
        data.Add("next", string.Empty);

        var techLevelTemplate = techLevelDisplay.GetComponent<GUITemplate>();
        techLevelTemplate.OnUpdateGUI(data);

        var bar = techLevelDisplay.Find("bar_techpoints");

        // set progress bar to general location, and then count up the difference in tech points earned this game
        int levelTechPoints = playerPermanentData.lastLifeTechPoints;
        int pointsToCount = playerPermanentData.techPoints - levelTechPoints;

        var nextLevelPoints = Tech.GetTechPointsForLevel(level + 1);
        float progress = levelTechPoints/(float)nextLevelPoints;
        Telemetry.UpdateBar(bar, progress);

        yield return new WaitForSeconds(0.5f);

        var allTechs = Tech.GetAllTechs();
        var remainingTechs = Tech.GetResearchableTechs(playerPermanentData);

        // demo state = no techpoints
        bool demoTechLimitReached = false;
        bool complete = remainingTechs.Count == 0;

        if (remainingTechs.Count > 0 && !demoTechLimitReached)
        {
            // The first tick moves a fifth of a level; later ticks move an eighth of the next
            // level's cost, and never less than one point.
            int step = Mathf.Max(1, nextLevelPoints/5);

            Transform levelNumber = techLevelTemplate.GetBindingTarget("techlevel").transform;
            var levelNumberMaterial = levelNumber.GetComponent<Renderer>().material;

            // If nothing was earned but the stored points already reach the next level, one point
            // is counted so the loop still runs the level-up.
            if(pointsToCount <= 0 && levelTechPoints >= nextLevelPoints)
            {
                pointsToCount = 1;
            }

            for (int countPoints = 0; countPoints < pointsToCount; )
            {
                // Adds the smaller of the step and the points left. With 90 of 100 points and 30
                // to count, the first tick reaches 110, levels up and keeps 10, and the second
                // adds the last 10.
                int increment = Mathf.Min(step, pointsToCount - countPoints);
                levelTechPoints += increment;
                nextLevelPoints = (int)Tech.GetTechPointsForLevel(level + 1);

                step = Mathf.Max(1, nextLevelPoints / 8);

                // levelUp
                if (levelTechPoints >= nextLevelPoints)
                {
                    var levelUpTween = bar.GetComponentInChildren<MeshRenderer>().material.DOColor(Color.white, 0.5f).From();
                    levelNumber.DOComplete();
                    levelNumberMaterial.DOComplete();

                    levelNumberMaterial.DOFade(0, 0.5f).From();
                    levelNumber.DOScale(Vector3.one * 2, 0.5f).From();


                    GUIAudio.Play(GUIAudioKey.LevelUp);
                    level++;
                    levelsGained++;
                    // Points beyond the threshold carry into the next level.
                    levelTechPoints -= nextLevelPoints;

                    demoTechLimitReached = false;
                    // Stops at the level that equals the number of techs, since no further level
                    // would unlock one.
                    complete = level >= allTechs.Count;

                    if (complete || demoTechLimitReached)
                    {
                        break;
                    }
                }


                progress = levelTechPoints/(float)nextLevelPoints;
                Telemetry.UpdateBar(bar, progress);

                // update gui
                data = new Hashtable();
                data.Add("techlevel", level.ToString());
                data.Add("techpoints", levelTechPoints.ToString());
                data.Add("next", Localization.Get("next") + ": " + nextLevelPoints);
                techLevelDisplay.SendMessage("OnUpdateGUI", data);


                GUIAudio.Play(GUIAudioKey.TickUp);
                yield return new WaitForSeconds(0.05f);
                countPoints += increment;
            }

            // Stores the carried-over points toward the next level in the permanent profile.
            playerPermanentData.SetTechPoints(levelTechPoints);
            nextLevelPoints = Tech.GetTechPointsForLevel(level+1);
            int nextPoints = (int)Tech.GetTechPointsForLevel(level + 1) - playerPermanentData.techPoints;

            // for safety make sure "next" is correct

            data = new Hashtable();
            data.Add("techlevel", level.ToString());
            data.Add("techpoints", playerPermanentData.techPoints.ToString());
            data.Add("next", Localization.Get("next") + ": " + nextLevelPoints);
            techLevelDisplay.SendMessage("OnUpdateGUI", data);


            // chooseTechsNow makes the next submit in Update open the tech menu instead of leaving
            // the level.
            if (this.levelsGained > 0)
            {
                chooseTechsNow = true;
            }
        }

        // maxed out level and player can't gain any more techs
        if (complete || demoTechLimitReached)
        {
            Telemetry.UpdateBar(bar, 1);
            data = new Hashtable();
            data.Add("techlevel", level.ToString());
            data.Add("techpoints", playerPermanentData.techPoints.ToString());
            data.Add("next", Localization.Get("complete"));
            techLevelDisplay.SendMessage("OnUpdateGUI", data);
        }

        // This unlocks the submit and quit input in Update.
        debriefingOver = true;

        playerPermanentData.OnPlayerDeath();
    }

    /// <summary>
    /// Linear scan of the registry that returns a new list on every call, holding every Destroyable
    /// on the team, air and ground.
    /// </summary>
    public List<Destroyable> GetFriendlies(int team)
    {
        var output = new List<Destroyable>();

        for (int i = 0; i < targets.Count; i++)
        {
            var desto = targets[i];
            if (desto.team == team)
            {
                output.Add(desto);
            }
        }


        return output;
    }

    /// <summary>
    /// Same scan as GetFriendlies, keeping only air targets.
    /// </summary>
    public List<Destroyable> GetFriendlyAircraft(int team)
    {
        var output = new List<Destroyable>();

        for (int i = 0; i < targets.Count; i++)
        {
            var desto = targets[i];
            if (desto.team == team && desto.isAirTarget)
            {
                output.Add(desto);
            }
        }

        return output;
    }

    /// <summary>
    /// Returns the 1-based player number of a living player's fighter, or -1 for any other object,
    /// including null.
    /// </summary>
    public int GetPlayerNumber( GameObject obj )
	{
		for(int i = 0; i < players.Length; i++ )
		{
			if(players[i] != null && players[i].gameObject == obj) {
				return i + 1;
			}
		}
		
		return -1;
	}
	
	public Fighter GetPlayer(GameObject obj)
	{
		int playerNumber = GetPlayerNumber(obj);
		if(playerNumber > 0)
		{
			return players[playerNumber-1];
		}
		
		return null;
	}
	
	public bool IsPlayer(GameObject obj)
	{
		return GetPlayerNumber(obj) > 0;
	}
	
	/// <summary>
	/// Before the Director's Awake the Destroyable is queued and registered there; afterwards it
	/// goes straight into the registry.
	/// </summary>
	public static void RegisterAtStart(Destroyable d)
    {
        if (Instance != null)
        {
            Instance.Register(d);
        }
        else
        {
            toBeRegistered.Add(d);
        }
    }

    /// <summary>
    /// Subscribing to the killed event removes destroyed targets automatically. Registering the
    /// same Destroyable twice stores it twice and subscribes twice.
    /// </summary>
    public void Register(Destroyable d)
    {
        targets.Add(d);
        d.OnDestroyableKilled += this.Unregister;
    }

    public void Unregister(Destroyable d)
    {
        targets.Remove(d);
    }

    /// <summary>
    /// OnPlayerKillEvent fires from OnDestroyed for kills of another team; OnPlayerDeathEvent fires
    /// from OnPlayerDeath for deaths outside the tutorial, free flight and PvP.
    /// </summary>
    public delegate void OnPlayerKill(Fighter playerKiller, DamageEvent deathEvent);
    public event OnPlayerKill OnPlayerKillEvent;
    public event System.Action<DamageEvent> OnPlayerDeathEvent;


    enum debriefingState
    {
        YouDied, // screen is shown that says X you died. Shows kills and day.
        ChooseTech, // pressing the submit button will open the tech chooser
        Quitting, // pressing button again will fade to white and restart game
    }
}
