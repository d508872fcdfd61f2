/*
 * Serializable record of one spawn: placement, what to spawn, team, squad size and flag
 * conditions.
 */
using UnityEngine;
using System;
using SerializedData;

[Serializable]
public class SpawnData {
  public double[] position;
  public double[] rotation;
  public SpawnType spawnType;//could be URL, ResourcePath, SpawnName, or ID
  public string resourceName;
  public int team;
  public bool isMissionObjective;
  public int squadronSize;
  public string[] spawnWhenFlagsSet;
  public string setFlagWhenDestroyed;
}
