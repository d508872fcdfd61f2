/*
 * Holds the textures, tree prefabs and tree coverage for an environment. Load first looks up a
 * built-in asset by name. When none exists, it builds one from files in a mod folder: four
 * textures plus an optional JSON file whose tree prefab paths are resolved through the game's
 * resources. Palette colors are read from fixed pixels of the environment palette.
 */
using System.Collections.Generic;
using System.IO;
using System.Security;
using TinyJSON;
using UnityEngine;

public class EnvironmentSettings : ScriptableObject
{
	public string environmentName;
	public Texture2D environmentPalette;
	public Texture2D groundPalette;
	public Texture2D skyboxTexture;
	public Texture2D waterTexture;

	[Header("Tree Data")]
	public List<GameObject> treePrefabs = new List<GameObject>();
	[Range(0,1)]
	public float treeCoverage = 0.5f;

	public static EnvironmentSettings Load( string environmentName, string environmentPath )
	{
		// An empty path returns null before the built-in lookup, even when a built-in asset of
		// that name exists.
		if ( string.IsNullOrEmpty( environmentPath ) )
		{
			return null;
		}
		string resourceKey = string.Format(@"ModPrefabs/Environments/{0}", environmentName);
		Debug.Log( "--- Environment resource path: " + resourceKey );
		var asset = GameResources.Load(resourceKey) as EnvironmentSettings;

		if (asset != null)
			return asset;

		return LoadModEnvironment( environmentName, environmentPath );
	}

	private static EnvironmentSettings LoadModEnvironment( string environmentName, string environmentPath )
	{
		var settings = new EnvironmentSettings();

		try
		{
			// File names are appended directly, so environmentPath needs a trailing separator. For
			// "mods/forest/" the directory name is "mods/forest" and the name becomes "forest".
			settings.name = Path.GetFileName( Path.GetDirectoryName( environmentPath ) );

			settings.environmentPalette =
				Utils.LoadTextureFromFile( environmentPath + EnvironmentSettingsData.environmentPalette );
			settings.groundPalette =
				Utils.LoadTextureFromFile( environmentPath + EnvironmentSettingsData.groundPalette );
			settings.skyboxTexture = Utils.LoadTextureFromFile( environmentPath + EnvironmentSettingsData.skyboxTexture );
			settings.waterTexture = Utils.LoadTextureFromFile( environmentPath + EnvironmentSettingsData.waterTexture );

			string dataJson = environmentPath + EnvironmentSettingsData.dataJson;

			// Without the JSON file, treeCoverage keeps its 0.5 default and treePrefabs stays
			// empty.
			if ( File.Exists( dataJson ) )
			{
				Debug.Log( "Environment data found: " + dataJson );
				string jsonText = Utils.LoadTextFile( dataJson );
				EnvironmentData environmentData = new EnvironmentData();
				TinyJSON.JSON.MakeInto( TinyJSON.JSON.Load( jsonText ), out environmentData );

				settings.treeCoverage = environmentData.treeCoverage;

				foreach ( string treePath in environmentData.treePrefabs )
				{
					string ResourceFolder = "ModPrefabs/";
					string resourcePath = ResourceFolder + treePath;
					var asset = GameResources.Load(resourcePath) as GameObject;

					if (asset != null)
					{
						settings.treePrefabs.Add(asset);
					}
					else
					{
						// A missing tree prefab is reported and skipped, and the rest still load.
						Prompt.Print("Find tree prefab " + treePath, "Environment loading error", null);
					}
				}
			}
		}
		catch ( System.Exception )
		{
			// Any exception while loading discards the partly built settings and returns null.
			Prompt.Print( "Error loading environment " + environmentPath );
			return null;
		}
		return settings;
	}
	
	public Color GetSunlightColor()
	{
		// Palette rows 0 to 3 of column 0 hold the sunlight, ambient, fog and cloud colors, in
		// that order.
		return environmentPalette.GetPixel( 0, 0 );
	}

	public Color GetAmbientColor()
	{
		return environmentPalette.GetPixel( 0, 1 );
	}

	public Color GetFogColor()
	{
		return environmentPalette.GetPixel( 0, 2 );
	}

	public Color GetCloudColor()
	{
		return environmentPalette.GetPixel( 0, 3 );
	}
}

/// <summary>
/// File names that LoadModEnvironment appends to an environment folder path.
/// </summary>
public class EnvironmentSettingsData
{
	public const string environmentPalette = "environment.png"; // palette of environment details
	public const string groundPalette = "ground.png"; // palette of ground pixels for tiling into overworld
	public const string skyboxTexture = "skybox.png"; // single skybox texture, mapped to cylinder
	public const string waterTexture = "water.png"; // tile-map of water texture, tiled across
	public const string dataJson = "environment.json"; // Additional environment data, including prefab spawns
}
