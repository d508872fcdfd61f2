/*
 * Raises an enemy threat score as players score kills and, each time the score crosses a threat
 * level, sends an enemy patrol toward the players, then keeps sending them at a rate that rises
 * with the level. Kill events from the Director reach AddThreat, which clamps the score and
 * derives the level from it. On a level rise it plays the alert banner and spawns a patrol at
 * once. Update then spawns another patrol whenever the level-dependent interval has passed since
 * lastSpawnTime. In custom missions the component is disabled and threat never rises.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class ReinforcementSpawner: MonoBehaviour {

	/// <summary>
	/// Upper bound for threatLevel; both AddThreat and Update clamp the level to 0..maxThreatLevel.
	/// </summary>
	public int maxThreatLevel = 5;
	public int threatLevel = 0;
	/// <summary>
	/// Accumulated threat; the level is floor(threatScore / scorePerThreatLevel), so with 500 per
	/// level a score of 1250 gives level 2.
	/// </summary>
	public int threatScore = 0;
	public int maxSimultaneousPatrols = 2;
	public int team = 2;
	public float spawnRange = 1400f;
	public float altitude = 1300f;
	public float maxSpawnInterval = 120f;
	/// <summary>
	/// Sampled at the current threat level to scale maxSpawnInterval: a curve value of 0.5 at level
	/// 3 with the default 120 s gives a patrol every 60 s.
	/// </summary>
	public AnimationCurve intervalMultiplierPerThreatLevel;
	public float timePerThreatLevel = 120f;
	public float scorePerThreatLevel = 500f;
	public int missionTargetThreat = 100;
	public float threatOnLanding = 500f;

	/// <summary>
	/// SpawnPatrol reads patrolCount and currentEnemy right after passing this component to
	/// DifficultySettings.ApplyDifficulty.
	/// </summary>
	public int patrolCount = 1;
	public EnemyDescription currentEnemy;

	public AudioClip levelGainSound;

	public Transform levelGainText;

	/// <summary>
	/// Reset by both the level-gain spawn and the timed spawn, so the interval always counts from
	/// the latest patrol.
	/// </summary>
	private float lastSpawnTime;
	private float lastThreatIncrease;
	private float spawnInterval;
	/// <summary>
	/// Set while the banner coroutine runs so a second level gain cannot start an overlapping
	/// banner.
	/// </summary>
	private bool levelGainEffectActive;

	// Use this for initialization
	void Start () {
		Director.Instance.OnPlayerKillEvent += OnPlayerKill;
		threatLevel = 0;
		threatScore = 0;
		// The kill subscription stays, but Update stops and AddThreat returns early, so no patrols
		// appear in custom missions.
		if (GameSettings.gameMode == GameMode.CustomMission) {
			enabled = false;
		}

		// Editor-only log listing, for each threat level from 1 to maxThreatLevel, the enemy types
		// and patrol sizes DifficultySettings offers.
		if (Application.isEditor) {
			string debugText = "ReinforcementSpawner: Possible reinforcements:";
			for (int i = 1; i <= maxThreatLevel; i++) {
				debugText += "\n" + "Threat Level " + i;
				List<EnemyDescription> Enemies = DifficultySettings.Instance.GetReinforcementEnemies(i);
				if (Enemies != null) {
					foreach (EnemyDescription enemy in Enemies) {
						int size = DifficultySettings.Instance.GetReinforcementPatrolSize(i, enemy);
						debugText += string.Format(" {0}x {1} ", size, enemy.GetShortName());
					}
				}
			}
			Debug.Log(debugText);
		}
	}

	public void AddThreat(int score) {
		if (GameSettings.gameMode == GameMode.CustomMission) {
			return;
		}
		int oldLevel = threatLevel;
		threatScore += score;
		// The cap is (maxThreatLevel + 1) * scorePerThreatLevel, 3000 with the defaults; a score
		// of 3000 yields level 6, which the clamp below reduces to 5. The floor of 0 stops
		// negative scores going below zero.
		threatScore = Mathf.Clamp(threatScore, 0, (maxThreatLevel + 1) * (int)scorePerThreatLevel);
		threatLevel = Mathf.FloorToInt(threatScore / scorePerThreatLevel);
		threatLevel = Mathf.Clamp(threatLevel, 0, maxThreatLevel);

		// Only a rise in level triggers a patrol; a fall lowers the level silently.
		if (threatLevel > oldLevel) {
			OnThreatLevelGained(oldLevel);
		}
	}

	public void DoReinforcementsEffect() {
		if (levelGainEffectActive) {
			return;
		}
		if (levelGainSound != null) {
			Director.Instance.GetComponent<AudioSource>().PlayOneShot(levelGainSound);
		}
		StartCoroutine(doLevelGainEffect());
	}

	private void OnThreatLevelGained(int oldLevel) {
		// Without an active player the new level is kept, but no banner or patrol appears and
		// lastSpawnTime is left unchanged.
		Fighter player = Director.Instance.ActivePlayer;
		if (player == null) {
			return;
		}

		DoReinforcementsEffect();


		Debug.Log("Threat level: " + threatLevel);
		SpawnPatrol();
		// Resetting the timer here keeps Update from spawning a second patrol in the same frame.
		lastSpawnTime = Time.time;
	}

	/// <summary>
	/// Shows levelGainText flickering for 3 seconds, then hides it and clears the flag so later
	/// level gains can show it again.
	/// </summary>
	IEnumerator doLevelGainEffect() {
		levelGainEffectActive = true;
		levelGainText.gameObject.SetActive(true);
		Flicker.DoEffect(levelGainText.gameObject, 0.5f, 3f);
		yield return new WaitForSeconds(3f);
		levelGainText.gameObject.SetActive(false);
		levelGainEffectActive = false;
	}

	private void OnPlayerLanded(Transform spawnPoint) {
		AddThreat((int)(threatOnLanding * 1f));
	}

	/// <summary>
	/// Only victims that carry a KillReward add threat, by that reward's threat value.
	/// </summary>
	private void OnPlayerKill(Fighter playerKiller, DamageEvent deathEvent) {
		KillReward reward = deathEvent.victim.GetComponent<KillReward>();
		if (GameSettings.gameMode != GameMode.CustomMission) {
			if (reward != null) {
				AddThreat(reward.threat);
			}
		}
	}

	// Update is called once per frame
	void Update () {
		// Clamped again each frame because threatLevel is public and can be changed from outside
		// AddThreat.
		threatLevel = Mathf.Clamp(threatLevel, 0, maxThreatLevel);
		if (threatLevel > 0 && Director.Instance.ActivePlayer != null) {
			// Recomputed every frame, so a level change alters the interval for the patrol already
			// being waited on.
			spawnInterval = maxSpawnInterval * intervalMultiplierPerThreatLevel.Evaluate(threatLevel);
			if (Time.time - lastSpawnTime >= spawnInterval) {
				SpawnPatrol();
				lastSpawnTime = Time.time;
			}

		}
	}

	private void SpawnPatrol() {
		DifficultySettings.Instance.ApplyDifficulty(this);

		if (currentEnemy == null) {
			Debug.LogError("Couldn't spawn reinforcements because there are no enemies to choose from!");
			return;
		}

		GameObject patrolObj = new GameObject();
		// The patrol sits at the spawner's altitude, spawnRange away horizontally in a random
		// direction; a direction of (0.6, 0.8) with range 1400 offsets x by 840 and z by 1120.
		Vector3 playerPosition = Director.Instance.ActivePlayer.transform.position;
		playerPosition.y = altitude;
		Vector3 spawnPos = playerPosition;
		Vector2 circlePos = Random.insideUnitCircle.normalized * spawnRange;
		spawnPos.x += circlePos.x;
		spawnPos.z += circlePos.y;
		patrolObj.transform.position += spawnPos;
		// Faces the patrol toward the player's position raised to spawn altitude.
		patrolObj.transform.LookAt(playerPosition);
		WingmanSpawner patrol = patrolObj.AddComponent<WingmanSpawner>();
		patrol.team = team;
		// All patrolCount slots get the same enemy description.
		patrol.descriptions = new EnemyDescription[patrolCount];
		for (int i = 0; i < patrolCount; i++) {
			patrol.descriptions[i] = currentEnemy;
		}
		patrol.startingTarget = PickPlayer();
		Debug.Log("Reinforcements spawned! " + patrolCount + "x " + currentEnemy.name);
	}

	private bool IsDefender(Destroyable d) {
		return (d.team == team && d.GetComponentInChildren<Weapon>() != null);
	}

	private Fighter PickPlayer() {
		// The int overload of Random.Range excludes the maximum, so the index runs from 0 to
		// Length - 1; any listed player can be the starting target.
		int i = Random.Range(0, Director.Instance.players.Length);
		return Director.Instance.players[i];
	}

}
