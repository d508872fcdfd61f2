/*
 * Holds the continent as a 2D array of sectors, each with its own size and grids, plus the world
 * seed.
 */
using UnityEngine;
using Calnolor.Data;

public class SectorData
{
	public string worldfile = string.Empty;
	public int    id        = -1;
	public int x, y;
	public int width  = 64;
	public int height = 64;
	public float[,] grid;
	public float[,] temperatureGrid;
	public float[,] moistureGrid;
}

public class World
{
	public SectorData[,] sectors;

	public int seed;

	/// <summary>
	/// Coordinates are floored, so (2.7, -0.3) gives cell (2, -1) and returns null. sectors must be
	/// assigned before this is called.
	/// </summary>
	public SectorData GetSector(Vector2 coords)
	{
		int tx = Mathf.FloorToInt(coords.x);
		int ty = Mathf.FloorToInt(coords.y);

		if (tx >= 0 && ty >= 0 && tx < sectors.GetLength(0) && ty < sectors.GetLength(1))
		{
			return sectors[tx,ty];
		}
		else
		{
			return null;
		}
	}
}
