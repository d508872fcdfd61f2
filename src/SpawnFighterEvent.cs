/*
 * Groups private spawn settings: point, prefab, AI prefab, team and loadout.
 */
using UnityEngine;

public class SpawnFighterEvent
{
    private Transform spawnPoint;
    private GameObject prefab;
    private GameObject aiPrefab;
    private int team;
    private Loadout loadout;
}
