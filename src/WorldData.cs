/*
 * Holds only the fixed filenames of the height, temperature and moisture map images.
 */
using System;
using UnityEngine;
using SerializedData;
using TinyJSON;

[Serializable]
public class WorldData {
  public const string heightMapFilename = "heightMap.png";
  public const string temperatureMapFilename = "tempMap.png";
  public const string moistureMapFilename = "moistMap.png";
}
