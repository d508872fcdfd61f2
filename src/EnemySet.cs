/*
 * Data-only asset that groups the enemy descriptions and prefabs available for a level.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemySet : ScriptableObject {
	public List<EnemyDescription> enemyList;
	public List<EnemyDescription> defenseList;
	public List<EnemyDescription> heliList;

	public List<GameObject> seaPatrolPrefabs;
	public List<GameObject> spotPrefabs;
	public List<GameObject> seaPrefabs;
	
	//popcorns
	public List<GameObject> popcornLandPrefabs;
	public List<GameObject> popcornSeaPrefabs;
}
