/*
 * Wave-based survival spawner. It stays disabled until OnBeginGame. Each frame it checks whether
 * every enemy in the current wave is destroyed. When they are, it shows the next wave number for 5
 * seconds and then spawns that many enemies around the player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GauntletSpawner : MonoBehaviour {
	public Fighter player;
	public int wave;
	public int currentDifficulty;
	public TextMesh waveDisplay;
	public GameObject[] enemyPrefabs;
	public float spawnRadius = 500f;
	public float spawnAltitude = 1000f;

	public bool gameOver;

	List<Fighter> liveEnemies;
	bool waveComplete;
	void Start () {
		liveEnemies = new List<Fighter>();
		enabled = false;
	}
	
	void Update () {
		OnCheckProgress();
	}

	void OnBeginGame()
	{
		enabled = true;
		OnNextWave();
	}	

	void OnCheckProgress() {
		// waveComplete stays true during the 5-second countdown, so the empty list does not start
		// more waves.
		if (waveComplete)
			return;
		
		int numEnemiesAlive = 0;
		foreach(var enemy in liveEnemies) {
			// Destroyed fighters compare equal to null through Unity's overloaded check, so they
			// stop being counted.
			if (enemy != null)
				numEnemiesAlive++;
		}

		if (numEnemiesAlive <= 0) {
			liveEnemies.Clear();
			OnNextWave();
		}
	}
		
	void OnNextWave() { 
		waveComplete = true;
		StartCoroutine(DoNextWave());
	}
	
	IEnumerator DoNextWave() { 
		wave++;
		waveDisplay.text = "wave " + wave;
		yield return new WaitForSeconds(5f);
		waveDisplay.text = string.Empty;
		OnSpawnWave();
		waveComplete = false;
	}
	
	void OnSpawnWave() {
		GameObject spawnPrefab = enemyPrefabs[currentDifficulty];
	
		for (int i = 0; i < wave; i++) {
			// Wave n spawns n enemies, and indices 3, 6 and so on use the next prefab up. Wave 7
			// gives five normal and two harder enemies. From wave 4 on, enemyPrefabs needs an
			// entry at currentDifficulty + 1.
			if (i > 0 && i % 3 == 0) {
				spawnPrefab = enemyPrefabs[currentDifficulty+1];
			} else {
				spawnPrefab = enemyPrefabs[currentDifficulty];
			}
	
			Vector3 point = Random.insideUnitSphere.normalized * spawnRadius;
			point += player.transform.position;
			// The height is forced to spawnAltitude, so the horizontal distance from the player is
			// at most spawnRadius.
			point.y = spawnAltitude;
			// Spawned enemies face away from the player.
			Quaternion rot = Quaternion.LookRotation(point - player.transform.position);
			
			GameObject enemy = Instantiate(spawnPrefab, point, rot);
			liveEnemies.Add(enemy.GetComponent<Fighter>());
		}
	}
}
