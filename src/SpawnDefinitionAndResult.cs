/*
 * Holders for spawning: one object with its spot, rotation and team, and the objects and spots
 * that resulted.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnDefinition
{
	public GameObject prefab;
	public Vector3 spot;
	public int hexRotation = -1;
	public int team = 2;
}

public class SpawnResult
{
	public List<GameObject> objectsSpawned = new List<GameObject>();
	public List<Vector3> spots = new List<Vector3>();
}
