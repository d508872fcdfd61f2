/*
 * Builds a continent once per component, as three float grids (height, temperature and moisture)
 * plus textures drawn from them. Init either generates new grids, loads them from three PNG files
 * under a root folder, or reads them from textures already assigned. Generation scatters sea
 * lines, turns distance to them into elevation, masks the map edges, multiplies by terrain noise,
 * then adds canyons and plateaus and flattens low ground. It then quantizes the height grid by sea
 * level and derives temperature from latitude and altitude. A terrain texture is then coloured per
 * cell from the biome the three grids give. SaveToFile writes a fresh seed record and the three
 * map textures.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkyRogueContinentGenerator : WorldGenerator
{
	#region unity values
	/// <summary>
	/// When true, Init passes this component to DifficultySettings before generating, so difficulty
	/// can change these fields first.
	/// </summary>
	public bool scaleSizeWithDifficulty = false;
	[Range(0,1)]
	public float seaLevel = 0.2f;
	[Range(0,1)]
	public float minimumPercentLand = 0.4f;
	public int numCanyons;
	public int numPlateaus;
	public int minInnerSeas = 2;
	public int maxInnerSeas = 3;
	public float seaSize = 0.1f;
	/// <summary>
	/// Number of bands ApplySeaLevel rounds land heights up to.
	/// </summary>
	public float elevationSteps = 16;
	public float plaininess;
	public float plaininessElevation;

	public ContinentData data = null;
	public Texture2D terrainTex = null;
	public Texture2D tempTex = null;
	public Texture2D moistTex = null;
	#endregion
	
	private World world;

	/// <summary>
	/// Set at the end of Init; later Init calls return at once.
	/// </summary>
	public bool isLoaded;

	// start
	void Start()
	{
		Init();
	}

	// get some gen data
	public void Init()
	{
		if (isLoaded)
		{
			return;
		}
		Debug.Log("SkyRogueContinentGenerator.Init()");
		
		if (scaleSizeWithDifficulty && DifficultySettings.Instance != null)
		{
			DifficultySettings.Instance.ApplyDifficulty(this);
		}

		System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
		sw.Start();

		// data must be assigned before generate runs, because generate seeds its noise from
		// data.seed.
		WorldGenerator.SetSeed();
		data = new ContinentData();
		data.seed = UnityEngine.Random.seed;
		
		if (generateNew)
		{
			// The integer Random.Range excludes its upper bound, so 16 to 19 edge seas are drawn.
			this.grid = generate(width, height, seaLevel, UnityEngine.Random.Range(minInnerSeas, maxInnerSeas), UnityEngine.Random.Range(16,20));
			ApplySeaLevel(ref this.grid, seaLevel, elevationSteps);
			Normalize(ref this.grid);

			// With these arguments the latitude term is 0.5 everywhere, and the altitude term
			// applies only where height is at least 1.0.
			this.temperatureGrid = generateTemperature(this.grid, width, height, 0.5f, 0.5f, 1.0f, 0.5f, 1.0f);
			this.moistureGrid = generateMoisture(width, height);
			
			Debug.Log("drawing terrain textures ...");
			this.texture = new Texture2D(width, height, TextureFormat.RGB24, false);
			texture.filterMode = FilterMode.Point;
			this.texture = WorldGenerator.DrawGridOnTexture(this.grid);
			this.tempTex = WorldGenerator.DrawGridOnTexture(this.temperatureGrid);
			this.moistTex = WorldGenerator.DrawGridOnTexture(this.moistureGrid);
			this.terrainTex = DrawTerrainOnTexture();
			
			Debug.Log("generated world " + UnityEngine.Random.seed);
		}
		else if (!string.IsNullOrEmpty(worldfile))
		{
			LoadWorld(worldfile);
		}
		else
		{
			LoadWorld(this.terrainTex, this.tempTex, this.moistTex);
		}
		
		// Debug display needs child objects named "temperature" and "moisture" with renderers;
		// transform.Find returns null otherwise and the next call throws.
		if (debug)
		{	
			this.GetComponent<Renderer>().material.mainTexture = this.texture;
			transform.Find("temperature").GetComponent<Renderer>().material.mainTexture = this.tempTex;
			transform.Find("moisture").GetComponent<Renderer>().material.mainTexture = this.moistTex;
		}
		
		sw.Stop();
		int elapsed = Mathf.FloorToInt((float)sw.Elapsed.TotalMilliseconds);
		Debug.LogFormat("SkyRogueContinentGenerator... finished {0}! (elapsed: {1}ms)", 
		                UnityEngine.Random.seed, elapsed);

		isLoaded = true;
	}

	public void LoadWorld(string root)
	{
		// File names match the ContinentData constants; root is concatenated directly, so it must
		// end with a separator.
		Texture2D heightMap = Utils.LoadTextureFromFile(root + "heightMap.png");
		Texture2D tempMap = Utils.LoadTextureFromFile(root + "tempMap.png");
		Texture2D moistMap = Utils.LoadTextureFromFile(root + "moistMap.png");
		LoadWorld(heightMap, tempMap, moistMap);
	}

	/**
	 * Given three maps that we have generated before, load them up and draw the terrain texture
	 */
	public void LoadWorld(Texture2D heightMap, Texture2D tempMap, Texture2D moistMap)
	{
		// Only the height map is checked; the grid size comes from it, and DrawTerrainOnTexture
		// indexes the other two grids by that size, so all three textures must share its
		// dimensions.
		if (heightMap == null)
		{
			Debug.LogError("ContinentGenerator: tried to load null heightmap!");
			return;
		}

		this.texture = heightMap;
		this.tempTex = tempMap;
		this.moistTex = moistMap;
		this.width = texture.width;
		this.height = texture.height;
		this.grid = ReadGridFromTexture(this.texture);
		this.temperatureGrid = ReadGridFromTexture(this.tempTex);
		this.moistureGrid = ReadGridFromTexture(this.moistTex);
		
		this.terrainTex = DrawTerrainOnTexture();
	}

	public void SaveToFile(string filename)
	{
		// The saved seed is whatever Random.seed is at save time, and data is replaced by a new
		// record.
		this.data = new ContinentData();
		this.data.seed = UnityEngine.Random.seed;
		this.data.SaveToFile(filename, null);
		this.data.SaveMapsToFile(this.texture, this.tempTex, this.moistTex);
	}
	
	/// <summary>
	/// Every biome name Overworld.GetBiome can return needs a key here; a missing key throws
	/// KeyNotFoundException in DrawTerrainOnTexture.
	/// </summary>
	public static Dictionary<string, Color> biomeColors = new Dictionary<string, Color>()
	{
		{"grass", new Color(0.1f, 0.9f, 0.1f, 1)},
		{"ocean", new Color(0.1f, 0.1f, 0.5f, 1f)},
		{"snow", new Color(0.1f, 0.1f, 0.1f, 1f)},
		{"mountain", new Color(0.5f, 0.5f, 0.5f, 1f)},
		{"taiga", new Color(0.2f, 0.8f, 0.6f, 1f)},
		{"tundra", new Color(0.1f, 0.3f, 0.1f, 1f)},
		{"shrubland", new Color(0.3f, 0.8f, 0.1f, 1f)},
		{"savannah", new Color(0.5f, 0.8f, 0.1f, 1f)},
		{"forest", new Color(0.1f, 0.8f, 0.2f, 1f)},
		{"swamp", new Color(0, 0.6f, 0, 1f)},
	};
	
	public Texture2D DrawTerrainOnTexture()
	{
		Texture2D texture = new Texture2D(this.width, this.height, TextureFormat.RGB24, false);
		texture.filterMode = FilterMode.Point;
		
		int x = 0;
		int y = 0;
		for (y = 0; y < this.grid.GetLength(1); y++)
		{
			for (x = 0; x < this.grid.GetLength(0); x++)
			{
				string biome = Overworld.GetBiome(this.grid[x,y],
				                                               this.temperatureGrid[x,y],
				                                               this.moistureGrid[x,y]);
				Color color = biomeColors[biome];
				
				texture.SetPixel(x, y, color);
			}
		}
		
		// SetPixel changes stay on the CPU copy until Apply uploads them.
		texture.Apply();
		return texture;
	}

	/// <summary>
	/// Color.grayscale weights red, green and blue, and the weights sum to 1, so a grey pixel (0.4,
	/// 0.4, 0.4) reads back as 0.4. The texture must be readable for GetPixel.
	/// </summary>
	public static float[,] ReadGridFromTexture(Texture2D tex)
	{
		float[,] output = new float[tex.width, tex.height];

		for(int y = 0; y < output.GetLength(1); y++)
		{
			for(int x = 0; x < output.GetLength(0); x++)
			{
				Color c = tex.GetPixel(x, y);
				output[x,y] = c.grayscale;
			}
		}

		return output;
	}

	/// <summary>
	/// Neighbour offsets that Erode casts to int and adds to the current cell.
	/// </summary>
	public static Vector2[] adjacents = new Vector2[]
	{
		new Vector2(0,1),
		new Vector2(1,0),
		new Vector2(0,-1),
		new Vector2(-1,-1),
		new Vector2(-1,0),
		new Vector2(-1,1)
	};

	/// <summary>
	/// Lowers the current cell by erosionPower, then recurses into its lowest in-bounds neighbour.
	/// It stops at a cell at or below seaLevel, or when erosionPower is at most 0.001. The array is
	/// changed in place and returned.
	/// </summary>
	private float[,] Erode(float[,] grid, int erodeOriginX, int erodeOriginY, float erosionPower, float seaLevel)
	{
		float elev = grid[erodeOriginX, erodeOriginY];
		if (elev > seaLevel && erosionPower > 0.001f)
		{
			grid[erodeOriginX, erodeOriginY] -= erosionPower;
			float lowest = float.PositiveInfinity;
			int lowestX = -1;
			int lowestY = -1;
			for(int i = 0; i < SkyRogueContinentGenerator.adjacents.Length; i++)
			{
				int newX = erodeOriginX + (int) SkyRogueContinentGenerator.adjacents[i].x;
				int newY = erodeOriginY + (int) SkyRogueContinentGenerator.adjacents[i].y;
				if (newX >= 0 && newX < grid.GetLength(0) && newY >= 0 && newY < grid.GetLength(1))
				{
					float newElev = grid[newX, newY];
					if (newElev < lowest)
					{
						lowest = newElev;
						lowestX = newX;
						lowestY = newY;
					}
				}
			}
			if (lowest < float.PositiveInfinity)
			{
				return Erode(grid, lowestX, lowestY, erosionPower, seaLevel);
			}
		}
		return grid;
	}

	/// <summary>
	/// Remaps land in two bands; Mathf.Lerp clamps t to [0,1]. With seaLevel 0.2,
	/// plaininessElevation 0.5 and plaininess 0.5, beachElevation is 0.2825. A cell at 0.4 becomes
	/// 0.21 + 0.29 * 0.2 = 0.268, and a cell at 0.75 becomes 0.2825 + 0.7175 * 0.5 = 0.64125. Cells
	/// at or below sea level, and cells exactly at plaininessElevation, are left unchanged.
	/// </summary>
	private void Plainify(ref float[,] grid)
	{
		if (plaininess <= 0 || plaininessElevation <= 0)
		{
			return;
		}
		
		for(int y = 0; y < grid.GetLength(1); y++)
		{
			for(int x = 0; x < grid.GetLength(0); x++)
			{
				float elevation = grid[x,y];
				// Lower end of the upper band, so heights above plaininessElevation start from
				// this value.
				float beachElevation = Mathf.Lerp(this.seaLevel+0.01f, plaininessElevation, plaininessElevation*(1-plaininess));
				if(elevation > this.seaLevel && elevation < plaininessElevation)
				{
					elevation = Mathf.Lerp(this.seaLevel+0.01f, plaininessElevation, elevation*(1-plaininess));
					grid[x,y] = elevation;
				}
				// planes elevation above plaininessElevation
				else if (elevation > plaininessElevation)
				{
					elevation = Mathf.Lerp(beachElevation, 1, (elevation - plaininessElevation)/(1-plaininessElevation));
					grid[x,y] = elevation;
				}
				
			}
		}
	}
	
	private float[,] generate(int sizex, int sizey, float seaLevel, int innerSeas, int outerSeas)
	{

		/* SEA LINES GENERATION */
		float[,] grid = new float[sizex, sizey];

		float noiseScale = 10;
		int smallInnerSeas = innerSeas;
		int largeInnerSeas = outerSeas;
		int[] lineSegments = {5, 10};
		// Line segment lengths scale with width: sizex 256 and seaSize 0.1 give segments from 12.8
		// to 25.6 cells.
		float[] lengths = {sizex*this.seaSize*0.5f, sizex*this.seaSize};

		List<Vector2> lines = new List<Vector2>((largeInnerSeas)*2 + smallInnerSeas*2);
		
		// draw lines from edges
		for(int i = 0; i < largeInnerSeas; i++)
		{
			Vector2 origin;
			// large inner seas - two groups, X axis
			if(i < largeInnerSeas/2)
			{
				float ox = 0;
				if(UnityEngine.Random.value < 0.5f)
				{
					ox = sizex;
				}
				origin = new Vector2(ox, UnityEngine.Random.value * sizey);
			}
			// Y axis
			else
			{
				float oy = 0;
				if(UnityEngine.Random.value < 0.5f)
				{
					oy = sizey;
				}
				origin = new Vector2(UnityEngine.Random.value * sizex, oy);
			}
			
			Vector2[] newLine = DrawRandomLine(
				origin, 
				UnityEngine.Random.Range(lineSegments[0], lineSegments[1]),
				lengths[0], lengths[1]);
			lines.AddRange(newLine);
		}
		// random inner seas
		for(int i = 0; i < smallInnerSeas; i++)
		{
			// Interior seas start between 20% and 80% of each axis.
			Vector2 origin = 
				new Vector2(
					(UnityEngine.Random.value*0.6f + 0.2f) * sizex, 
					(UnityEngine.Random.value*0.6f + 0.2f) * sizey);
			
			Vector2[] newLine = 
				DrawRandomLine(
					origin, 
					UnityEngine.Random.Range(lineSegments[0], lineSegments[1]),
					lengths[0], lengths[1]);
			lines.AddRange(newLine);
		}
		
		// Needs a child named "lines" with a renderer.
		if (debug)
		{
			Texture2D tex = new Texture2D(this.width, this.height, TextureFormat.RGB24, false);
			tex.filterMode = FilterMode.Point;
			
			tex.SetPixels(new Color[width * height]);
			foreach(Vector2 v in lines)
			{
				tex.SetPixel((int)v.x, (int)v.y, Color.white);
			}
			
			tex.Apply();

			transform.Find("lines").GetComponent<Renderer>().material.mainTexture = tex;
		}
		/* SEA LINES GENERATION - END */
		
		/* WORLEY NOISE */
		// get the nearest cellpoint for each pixel
		int x, y;
		for(y = 0; y < sizey; y++)
		{
			for(x = 0; x < sizex; x++)
			{
				// Each cell stores its distance to the nearest line point (points only, not
				// segments), so cells far from every sea line get the largest values.
				float nearestDistance = float.PositiveInfinity;
				for(int i = 0; i < lines.Count; i++)
				{
					Vector2 cell = lines[i];
					float distance = Vector2.Distance(new Vector2(x, y), cell);
				
					if(distance < nearestDistance)
					{
						nearestDistance = distance;
					}
				}
				grid[x,y] = nearestDistance;
			}
		}
		
		Normalize(ref grid);
		/* WORLEY NOISE - END */
		
		/* CONTINENTAL MASK */
		// mask the edges of the map to the sea
		float maskDist = sizex*0.1f;
		float rMaskDist = sizex - maskDist;
		float bMaskDist = sizey*0.1f;
		float tMaskDist = sizey - bMaskDist;
		for(x = 0; x < sizex; x++)
		{
			for(y = 0; y < sizey; y++)
			{
				// left
				if(x <= maskDist)
				{
					grid[x,y] *= x/maskDist;
				}
				// right
				if(x >= rMaskDist)
				{
					grid[x,y] *= (sizex-x)/maskDist;
				}
				// bottom
				if(y <= bMaskDist)
				{
					grid[x,y] *= y/bMaskDist;
				}
				// top
				if(y >= tMaskDist)
				{
					grid[x,y] *= (sizey-y)/bMaskDist;
				}
			}
		}

		if (debug)
		{
			transform.Find("worley").GetComponent<Renderer>().material.mainTexture = 
				WorldGenerator.DrawGridOnTexture(grid);
		}
		/* CONTINENTAL MASK - END */
		
		/* TERRAIN NOISE */
		float[,] noiseGrid = MakeNoise(data.seed, sizex, sizey, noiseScale*10, 0);
		Normalize(ref noiseGrid);
		float ridgeAmount = 0.4f;
		if (ridgeAmount > 0)
		{
			float[,] noiseGridRidges = MakeRidges(data.seed, sizex, sizey, noiseScale*4, 0);
			Add(ref noiseGrid, noiseGridRidges, ridgeAmount);
			Normalize(ref noiseGrid);
			if (debug)
			{
				transform.Find("ridges").GetComponent<Renderer>().material.mainTexture =
					WorldGenerator.DrawGridOnTexture(noiseGridRidges);
			}
		}
		/* TERRAIN NOISE - END */
		
		if (debug)
		{
			transform.Find("fbm").GetComponent<Renderer>().material.mainTexture =
				WorldGenerator.DrawGridOnTexture(noiseGrid);
		}
		
		// Multiplying by the distance grid keeps cells near sea lines low whatever the noise is.
		Multiply(ref grid, noiseGrid);
		Normalize(ref grid);
		
		// ++ CANYONS ++
		
		for(int i = 0; i < this.numCanyons; i++)
		{
			// Origins are drawn from this.width and this.height, not from sizex and sizey.
			Vector2 origin = GetRandomLocationInBounds(0.25f);
			
			// One or two segments, each 5 to 20 cells long.
			Vector2[] canyons = DrawRandomLine(origin, UnityEngine.Random.Range(1, 3), 5, 20);
			
			// Draws every segment between consecutive points, including the last one.
			for(int c = 0; c < canyons.Length-1; c++)
			{
				Vector2 a = canyons[c];
				Vector2 b = canyons[c+1];
				
				float add = 0f;
				
				DrawLine(ref grid, (int)a.x, (int)a.y, (int)b.x, (int)b.y, add);
			}
		}
		
		// ++ PLATEAUS ++
		
		for(int i = 0; i < this.numPlateaus; i++)
		{
			Vector2 origin = GetRandomLocationInBounds(0.25f);
			// The plateau takes the elevation sampled at its origin; size is 2 or 3.
			float elevation = grid[(int)origin.x, (int)origin.y];
			int size = UnityEngine.Random.Range(2, 4);
			Plateau(ref grid, (int)origin.x, (int)origin.y, size, elevation);
		}
		
		Plainify(ref grid);
		
		return grid;
	}

	/// <summary>
	/// Keeps a margin on each side: width 200 with 0.25 gives x between 50 and 150.
	/// </summary>
	private Vector2 GetRandomLocationInBounds(float boundsPercent)
	{
		float boundsComplement = 1-boundsPercent;
		
		return new Vector2(
			UnityEngine.Random.Range(width*boundsPercent, width*boundsComplement), 
			UnityEngine.Random.Range(height*boundsPercent, height*boundsComplement));
	}
	
	/// <summary>
	/// Cells below seaLevel become 0; others round up to the next step and then drop by seaLevel,
	/// so land stays at or above 0. With seaLevel 0.2 and 16 steps, 0.33 becomes ceil(5.28) / 16 -
	/// 0.2 = 0.175, and 0.19 becomes 0.
	/// </summary>
	private void ApplySeaLevel(ref float[,] grid, float seaLevel, float elevations)
	{
		int x, y;
		int sizex = grid.GetLength(0);
		int sizey = grid.GetLength(1);
		for (y = 0; y < sizey; y++)
		{
			for(x = 0; x < sizex; x++)
			{
				if(grid[x,y] < seaLevel)
				{
					grid[x,y] = 0f;
				}
				else
				{
					grid[x,y] = Mathf.Ceil(grid[x,y] * elevations)/elevations;
					grid[x,y] -= seaLevel;
				}
			}
		}
	}
	
	// bottom heightmap air density south pole
	// top heightmap air density north pole
	private float[,] generateTemperature(float[,] heightMap, int sizex, int sizey,
		                                                     float southPole, 
		                                                     float northPole, 
		                                                     float highAltitude,
		                                                     float minTemp,
		                                                     float maxTemp)
	{
		float[,] temp = new float[sizex, sizey];
		float[,] tempNoise = generateFBM(sizex, sizey, 9, 16);

		// bottom
		for (int y = 0; y < sizey; y++)
		{
			// poles are for latitude
			float polarTemp = Mathf.Lerp(southPole, northPole, (float)y/(float)sizey);
			polarTemp     = Mathf.Min(polarTemp, maxTemp);

			for (int x = 0; x < sizex; x++)
			{
				// set temperature to polar temp
				temp[x,y] = polarTemp;

				// bleed off temperature at high altitudes
				if (heightMap[x,y] >= highAltitude)
				{
					// Removes only the height above highAltitude.
					temp[x,y] -= (heightMap[x,y] - highAltitude);
				}

				// noise off the temperature to make it a bit random
				float noise = tempNoise[x,y]*0.3f;

				// noise - noise / 2 is half the noise, so tempNoise 0.6 adds 0.09.
				temp[x,y] += noise - (noise/2);

				// cap temperature
				temp[x,y] = Mathf.Clamp(temp[x,y], minTemp, maxTemp);
			}
		}
		
		return temp;
	}
	
	// fbm noise 
	private float[,] generateMoisture(int sizex, int sizey)
	{
		float roughness = 12;
		float blockiness = 12;
		
		float[,] moisture = generateFBM(sizex, sizey, roughness, blockiness);
		Normalize(ref moisture);
		
		return moisture;
	}
	
	/// <summary>
	/// Returns segments + 1 points starting at origin, each a random offset of up to length from
	/// the previous point. point starts at zero, so the loop draws at least once, and it redraws
	/// until the point lies strictly inside the map.
	/// </summary>
	private Vector2[] DrawRandomLine(Vector2 origin, int segments, float lengthMin, float lengthMax)
	{
		Vector2[] positions = new Vector2[segments + 1];
		positions[0] = origin;

		for(int i = 0; i < segments; i++)
		{
			Vector2 point = Vector2.zero;
			
			while(point.x <= 0 || point.x >= this.width || point.y <= 0 || point.y >= this.height)
			{
				// figure out the length
				float length = UnityEngine.Random.Range(lengthMin, lengthMax);
				// generate a random point to get a random direction.	
				point = positions[i] + UnityEngine.Random.insideUnitCircle*length;
			}
			
			positions[i+1] = point;
		}
		
		return positions;
	}

	public delegate bool SpotFitness(float height);
	
	// return a list of valid spots
	public List<Vector3> generateValidSpots(float[,] mapGrid, SpotFitness fitness)
	{
		List<Vector3> validSpots = new List<Vector3>();

		for(int y = 0; y < this.grid.GetLength(1); y++)
		{
			for(int x = 0; x < this.grid.GetLength(0); x++)
			{
				if(fitness(this.grid[x,y]))
				{
					validSpots.Add(new Vector3(x, this.grid[x,y], y));
				}
			}
		}

		return validSpots;
	}

	/// <summary>
	/// Land is any cell at 0.01 or above; 14,000 land cells out of 40,000 gives 0.35, which is
	/// rejected when minimumPercentLand is 0.4. GameSettings.quickIslandGeneration skips this
	/// check.
	/// </summary>
	public bool GetFitness(float[,] grid)
	{
		int numLand = 0;
		float val = 0;
		foreach (float f in grid)
		{
			val = f;
			if(val >= 0.01f)
			{
				++numLand;
			}
		}
		float percentLand = (float)numLand / (float)grid.Length;
		
		if(!GameSettings.quickIslandGeneration && percentLand < this.minimumPercentLand)
		{
			Debug.LogWarning("Rejected world with too little land: " + percentLand);
			return false;
		}
		return true;
	}
}
