/*
 * Serializable site description: world and environment names, player start, maximum elevation and
 * spawns.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TinyJSON;
using SerializedData;

[Serializable]
public class SiteData {
  /// <summary>
  /// Both paths are skipped by TinyJSON and FullSerializer, so they are empty after loading until
  /// set.
  /// </summary>
  [Skip][FullSerializer.fsIgnoreAttribute]public string fullPath;
  [Skip][FullSerializer.fsIgnoreAttribute]public string environmentFullPath;
  public string worldName;
  public string environmentName; //based on slider settings for temperature, humidity, etc
  public double[] playerStartPosition;
  public int maxElevation;
  public List<SpawnData> spawns;
  
  public EnvironmentSettings GetEnvironment(){
		return EnvironmentSettings.Load(environmentName,environmentFullPath);
  }
}
