/*
 * Holds overworld settings and converts between grid and world coordinates. Awake numbers the
 * twelve biome names, and Start sizes the terrain bounds from the continent generator's grid.
 * GetBiomeAt reads elevation, temperature and moisture from that generator to classify a cell. In
 * the editor, F1 saves the generated continent to a file named from the random seed.
 */
using System.Collections.Generic;
using UnityEngine;
using TinyJSON;

public class Overworld : MonoBehaviour 
{
	public SkyRogueContinentGenerator continentGen;
	public DayNightCycle daynight;
	public HexGrid hexGrid;
	public Transform scenery;
	public bool[,] discovered;

	public GameObject chunkPrefab;
	public Material chunkMaterial;
	public Mesh slopedMesh;

	public Vector2 chunkSize = Vector2.one;
	public float maxElevation = 10;
	public float seaLevel;

	public Dictionary<string, int> blockTypeColorMap;

	private Vector3 currentPos = Vector3.zero;
	private bool heightmapLoaded = false;
	private Vector2 worldSize;
	private float focusRadiusToCameraDistanceRatio = 2f;
	public Bounds terrainBounds;

	public bool UseHexGrid
	{
		// activeSelf does not account for an inactive parent.
		get { return hexGrid != null && hexGrid.gameObject.activeSelf; }
	}

    void Awake()
    {
		string[] blockTypes = {
			"grass",
			"forest",
			"jungle",
			"desert",
			"mountain",
			"snow",
			"shrubland",
			"savannah",
			"tundra",
			"taiga",
			"swamp",
			"ocean"
		};

		blockTypeColorMap = new Dictionary<string, int>();

		int index = 0;
		// Indices follow array order: grass is 0, forest is 1, and so on up to ocean at 11.
		foreach(var b in blockTypes)
		{
			blockTypeColorMap[b] = index;
			index++;
		}
	}

    // Use this for initialization
    void Start () 
	{
		float width = continentGen.width * chunkSize.x;
		float height = (continentGen.height * chunkSize.y);
		float terrainBoundsHeight = 3000;
		// For a width of 100, the bounds are centered at 75 and are 200 wide, spanning -25 to 175.
		terrainBounds = new Bounds( new Vector3( width * 0.75f, 0, height * 0.75f ), new Vector3( width * 2, terrainBoundsHeight, height * 2 ) );
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.magenta;
		Gizmos.DrawWireCube( terrainBounds.center, terrainBounds.size );
	}
	
	void Update () 
	{
		if(Application.isEditor && Input.GetKeyDown(KeyCode.F1)) 
		{
			string mapFileName = "/world_" + Random.seed + "/world.json";
			continentGen.SaveToFile(mapFileName);
		}
	}

	public int GetBiomeColorIndex(string blockType)
	{
		// Throws KeyNotFoundException for any name outside the twelve listed in Awake.
		return blockTypeColorMap[blockType];
	}

	public string GetBiomeAt(int x, int y)
	{
		float elevation = 0;
		float temperature = 0;
		float moisture = 0;

		elevation = continentGen.grid[x, y];
		temperature = continentGen.temperatureGrid[x, y];
		moisture = continentGen.moistureGrid[x, y];

		return GetBiome(elevation, temperature, moisture);
	}

	public static string GetBiome(float elevation, float temperature, float moisture)
	{
		string blockType = "grass";

		if (elevation <= 0) 
		{
				return "ocean";
		}

		if(elevation >= 0.8f)
		{
			blockType = "mountain";
			if(temperature < 0.25f)
			{
				blockType = "snow";
			}

			return blockType;
		}

		// Later checks overwrite earlier ones. Temperature 0.6 with moisture 0.8 first becomes
		// taiga, then swamp; temperature 0.3 with moisture 0.2 ends as tundra.
		if(temperature < 0.25f)
		{
			if(moisture > 0.5f)
			{
				blockType = "taiga";
			}
			if(moisture <= 0.5f)
			{
				blockType = "tundra";
			}
		}

		if(temperature >= 0.25f)
		{
			if(moisture < 0.3f)
			{
				blockType = "tundra";
			}
			if(moisture >= 0.3f)
			{
				blockType = "shrubland";
			}
			if(moisture > 0.6f)
			{
				blockType = "taiga";
			}
		}

		if(temperature >= 0.5f)
		{
			if(moisture < 0.25f)
			{
				blockType = "savannah";
			}
			if(moisture >= 0.25f)
			{
				blockType = "grass";
			}
			if(moisture > 0.5f)
			{
				blockType = "forest";
			}
			if(moisture > 0.75f)
			{
				blockType = "swamp";
			}
		}

		return blockType;
	}

	public static readonly Vector2[] hexOffsets = new Vector2[] {
		 new Vector2(0, 1)
		,new Vector2(1, 0)
		,new Vector2(0, -1)
		,new Vector2(-1, -1)
		,new Vector2(-1, 0)
		,new Vector2(-1, 1)
	};

	public Vector3 HexToWorldPosition( Vector3 input )
	{
		return HexToWorldPosition( input, chunkSize );
	}

	public Vector2 WorldToHexPosition( Vector3 input )
	{
		return WorldToHexPosition( input, chunkSize );
	}

	public static Vector3 HexToWorldPosition( Vector3 input, Vector2 chunkSize )
	{
		// Only chunkSize.y scales the result, and it scales both x and z.
		float chunkSizeFactor = chunkSize.y * 0.6666f * 0.1f;

		int i = Mathf.RoundToInt( input.x );
		int j = Mathf.RoundToInt( input.z );

		Vector3 newPos;
		// j * 0.5f - j / 2 uses integer division, which shifts odd rows by half a cell. For i=2
		// and j=3, x = 2.5 * sqrt(3)/2 * 20 ≈ 43.3 and z = 45; with chunkSize.y at 1, both are
		// then scaled by 0.06666 to about 2.89 and 3.00.
		newPos.x = ( i + j * 0.5f - j / 2 ) * (Mathf.Sqrt(3) /2) * 20;
		newPos.y = input.y;
		newPos.z = j * (3f / 4f) * 20;

		newPos.x *= chunkSizeFactor;
		newPos.z *= chunkSizeFactor;

		return newPos;
	}

	public static Vector2 WorldToHexPosition( Vector3 input, Vector2 chunkSize )
	{
		// Divides by each chunkSize axis and rounds; the y of the result holds the z cell.
		Vector2 hexPos = new Vector2( Mathf.Round( input.x / chunkSize.x ), Mathf.Round( input.z / chunkSize.y ) );
		return hexPos;
	}
}
