/*
 * Holds a continent's seed and the three fixed file names for its height, temperature and moisture
 * maps, and writes those three textures under them.
 */
using UnityEngine;

public class ContinentData : SerializedData.BaseData
{
	public int seed;

	public const string heightMapFile = "heightMap.png";
	public const string temperatureMapFile = "tempMap.png";
	public const string moistureMapFile = "moistMap.png";
	
	public ContinentData()
	{
		return;
	}
	
	public string GetRoot()
	{
		return string.Empty;
	}

	/// <summary>
	/// The constant names are used with no directory prefix.
	/// </summary>
	public void SaveMapsToFile(Texture2D height, Texture2D temperature, Texture2D moisture)
	{
		SerializedData.BaseData.SaveTextureToFile(height, heightMapFile);
		SerializedData.BaseData.SaveTextureToFile(temperature, temperatureMapFile);
		SerializedData.BaseData.SaveTextureToFile(moisture, moistureMapFile);
	}
}
