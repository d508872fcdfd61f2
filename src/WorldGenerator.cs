/*
 * Builds 2D float grids for world terrain from several noise sources and combines them with
 * in-place helpers. generateFBM, MakeNoise and MakeHybridMultifractalNoise sample noise for each
 * cell; MakeRidges also normalizes its result to 0..1. Multiply and Add merge grids element by
 * element, and DrawLine and Plateau stamp fixed elevations. Grids are indexed [x, y], with x along
 * the first dimension. Each sample coordinate is the cell index divided by the grid size, times
 * scale, so scale sets how much noise the grid spans at any resolution. DrawGridOnTexture turns a
 * grid into a grayscale texture for viewing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldGenerator : MonoBehaviour
{
    public string worldfile = string.Empty;

    public int width = 64;
    public int height = 64;

    /// <summary>
    /// Static, so one value applies to all generators; when it is positive, SetSeed makes Unity's
    /// random sequence, and with it Plateau's ragged edges, repeatable.
    /// </summary>
    public static int syncSeed = 0;

    public bool generateNew;
    public bool debug;

    public Dictionary<string, SectorData> sectors = new Dictionary<string, SectorData>();
    public Texture2D texture;

    public float[,] grid;
    public float[,] temperatureGrid;
    public float[,] moistureGrid;

    public static void SetSeed()
    {
        // Zero or a negative value means no sync seed, and Unity's current random state is left as
        // it is.
        if (syncSeed > 0)
        {
            UnityEngine.Random.seed = syncSeed;
        }
    }

    public static Texture2D DrawGridOnTexture(float[,] grid)
    {
        int width = grid.GetLength(0);
        int height = grid.GetLength(1);
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false);
        // Point filtering keeps each cell a sharp square when the small texture is scaled up.
        texture.filterMode = FilterMode.Point;
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                // Only the top is clamped, so 1.7 draws as white just like 1; alpha is set, but
                // the RGB24 format stores no alpha channel.
                float value = Mathf.Min(grid[x, y], 1);
                texture.SetPixel(x, y, new Color(value, value, value, value));
            }
        }
        // Apply uploads the SetPixel changes to the GPU; without it the texture would not show
        // them.
        texture.Apply();
        return texture;
    }

    /// <summary>
    /// Samples HybridMultifractal from a new FractalNoise over Perlin at each cell and adds 0.5;
    /// roughness, persistence and offset are fixed here, whereas MakeHybridMultifractalNoise takes
    /// them from the caller.
    /// </summary>
    public float[,] generateFBM(int sizex, int sizey, float octaves, float scale)
    {
        // Fixed parameters: the first two go to the FractalNoise constructor, and offset is passed
        // to every HybridMultifractal call.
        float persistence = 2.0f;
        float roughness = 0.8f;
        float offset = 0.0f;

        /* create a new FractalNoise object */
        FractalNoise fnoise = new FractalNoise(roughness, persistence,
                                                  octaves,
                                                  new Perlin());
        /* create a flat grid */
        float[,] fgrid = new float[sizex, sizey];

        /* iterate over the entire grid */
        for (int vy = 0; vy < sizey; ++vy)
        {
            for (int vx = 0; vx < sizex; ++vx)
            {
                /* convert from grid space to world space. This allows 
                   us to freely specify the world space coordinates to read 
                   from by changing the "scale" and "shift" variables. */
                float wx = (float)vx / sizex;
                // With vy 16 and sizey 64, wy is 0.25, so with scale 8 the noise is read at y = 2.
                float wy = (float)vy / sizey;
                /* read the perlin noise at the desired coordinae */
                fgrid[vx, vy] = fnoise.HybridMultifractal(wx * scale, wy * scale, offset) + 0.5f;
            }
        }
        /* return the flat grid to the caller */
        return fgrid;
    }

    /// <summary>
    /// Cellular distance noise with three FBm octaves, domain-warped before each sample and then
    /// normalized to 0..1; because Normalize subtracts the grid minimum, the added minimum cancels
    /// out of the result.
    /// </summary>
    public float[,] MakeRidges(int seed, int sizex, int sizey, float scale, float minimum)
    {
        FastNoiseLite noise = new FastNoiseLite(seed);
        noise.SetNoiseType(FastNoiseLite.NoiseType.Cellular);
        noise.SetFractalType(FastNoiseLite.FractalType.FBm);
        // GetNoise multiplies its inputs by the frequency, so with scale 100 the grid spans 0..5
        // in noise units.
        noise.SetFrequency(0.05f);
        noise.SetFractalGain(0.5f);
        noise.SetFractalLacunarity(2.0f);
        noise.SetFractalOctaves(3);
        noise.SetCellularDistanceFunction(FastNoiseLite.CellularDistanceFunction.Euclidean);
        noise.SetCellularReturnType(FastNoiseLite.CellularReturnType.Distance);

        noise.SetDomainWarpAmp(5);
        noise.SetDomainWarpFrequency(0.05f);
        float[,] fgrid = new float[sizex, sizey];
        for (int vy = 0; vy < sizey; ++vy)
        {
            for (int vx = 0; vx < sizex; ++vx)
            {
                float wx = (float)vx / sizex * scale;
                float wy = (float)vy / sizey * scale;
                // DomainWarp rewrites wx and wy in place, so GetNoise reads a displaced point; the
                // displacement uses amplitude 5 and warp frequency 0.05.
                noise.DomainWarp(ref wx, ref wy);
                fgrid[vx, vy] = noise.GetNoise(wx, wy) + minimum;
            }
        }
        // Rescales the whole grid to 0..1; see Normalize for what happens when every cell is
        // equal.
        Normalize(ref fgrid);
        return fgrid;
    }
    /// <summary>
    /// OpenSimplex2 noise read at domain-warped points, plus minimum; unlike MakeRidges this grid
    /// is not normalized, so its values stay centered on minimum.
    /// </summary>
    public float[,] MakeNoise(int seed, int sizex, int sizey, float scale, float minimum)
    {
        FastNoiseLite noise = new FastNoiseLite(seed);
        noise.SetNoiseType(FastNoiseLite.NoiseType.OpenSimplex2);
        // The progressive domain-warp fractal type, with three octaves, gain 0.4 and lacunarity 3,
        // shapes the warp applied in DomainWarp below.
        noise.SetFractalType(FastNoiseLite.FractalType.DomainWarpProgressive);
        noise.SetFrequency(0.05f);
        noise.SetFractalGain(0.4f);
        noise.SetFractalLacunarity(3.0f);
        noise.SetFractalOctaves(3);
        // Warp amplitude 50 is ten times that of MakeRidges, which gives much stronger swirling
        // distortion.
        noise.SetDomainWarpAmp(50);
        float[,] fgrid = new float[sizex, sizey];
        for (int vy = 0; vy < sizey; ++vy)
        {
            for (int vx = 0; vx < sizex; ++vx)
            {
                float wx = (float)vx / sizex * scale;
                float wy = (float)vy / sizey * scale;
                noise.DomainWarp(ref wx, ref wy);
                fgrid[vx, vy] = noise.GetNoise(wx, wy) + minimum;
            }
        }
        return fgrid;
    }

    /// <summary>
    /// Same sampling as generateFBM, but static and driven by the caller's FractalNoise, offset and
    /// minimum, so several grids can share one configured fractal.
    /// </summary>
    public static float[,] MakeHybridMultifractalNoise(FractalNoise fractal, int sizex, int sizey, float scale, float offset, float minimum)
    {
        float[,] fgrid = new float[sizex, sizey];
        /* iterate over the entire grid */
        for (int vy = 0; vy < sizey; ++vy)
        {
            for (int vx = 0; vx < sizex; ++vx)
            {
                /* convert from grid space to world space. This allows 
                   us to freely specify the world space coordinates to read 
                   from by changing the "scale" and "shift" variables. */
                float wx = (float)vx / sizex;
                float wy = (float)vy / sizey;
                /* read the perlin noise at the desired coordinae */
                fgrid[vx, vy] = fractal.HybridMultifractal(wx * scale, wy * scale, offset) + minimum;
            }
        }
        /* return the flat grid to the caller */
        return fgrid;
    }
    /// <summary>
    /// In-place element-wise product over a's dimensions; b must be at least as large as a on both
    /// axes, or indexing throws IndexOutOfRangeException.
    /// </summary>
    public void Multiply(ref float[,] a, float[,] b)
    {
        int width = a.GetLength(0);
        int height = a.GetLength(1);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                a[x, y] *= b[x, y];
            }
        }
    }
    /// <summary>
    /// Adds b, scaled by factor, into a; for example, a 0.4, b 0.5 and factor 0.2 give 0.5. The
    /// same size rule as Multiply applies.
    /// </summary>
    public void Add(ref float[,] a, float[,] b, float factor)
    {
        int width = a.GetLength(0);
        int height = a.GetLength(1);
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                a[x, y] += b[x, y] * factor;
            }
        }
    }
    /// <summary>
    /// Two passes: the first finds the minimum and maximum, the second maps each cell to (v - min)
    /// / (max - min); for example, min 2, max 6 and v 5 give 0.75. An empty grid is left unchanged.
    /// </summary>
    public void Normalize(ref float[,] grid)
    {
        int sizex = grid.GetLength(0);
        int sizey = grid.GetLength(1);
        float minHeight = float.PositiveInfinity;
        float maxHeight = float.NegativeInfinity;

        for (int y = 0; y < sizey; y++)
        {
            for (int x = 0; x < sizex; x++)
            {
                float v = grid[x, y];
                if (v > maxHeight)
                {
                    maxHeight = v;
                }
                if (v < minHeight)
                {
                    minHeight = v;
                }
            }
        }

        for (int y = 0; y < sizey; y++)
        {
            for (int x = 0; x < sizex; x++)
            {
                // If every cell is equal, max - min is 0 and each cell becomes NaN; NaN fails both
                // comparisons below, so nothing is logged.
                grid[x, y] = (grid[x, y] - minHeight) / (maxHeight - minHeight);
                if (grid[x, y] > 1 || grid[x, y] < 0)
                {
                    Debug.Log("ERROR: normalized to " + grid[x, y]);
                }
            }
        }
    }
    /// <summary>
    /// Bresenham line from (x0, y0) to (x1, y1) that includes both ends and sets each cell to
    /// elevation; off-grid cells are skipped, but the walk continues, so a line may cross the grid
    /// edge.
    /// </summary>
    public void DrawLine(ref float[,] grid, int x0, int y0, int x1, int y1, float elevation)
    {
        int dx = Mathf.Abs(x1 - x0);
        int sx = x0 < x1 ? 1 : -1;
        int dy = Mathf.Abs(y1 - y0);
        int sy = y0 < y1 ? 1 : -1;
        // err starts at half the span of the major axis: positive when x dominates and negative
        // when y does. From (0,0) to (4,2): dx 4, dy 2, err 2, and the line paints (0,0), (1,0),
        // (2,1), (3,1), (4,2).
        int err = (dx > dy ? dx : -dy) / 2;
        int e2;

        while (true)
        {
            if (IsOnGrid(ref grid, x0, y0))
            {
                grid[x0, y0] = elevation;
            }
            // Tested after painting, so the end cell is drawn, and a zero-length line paints
            // exactly one cell.
            if (x0 == x1 && y0 == y1) break;
            // e2 keeps err from before either step, so both axis tests see the same value and a
            // diagonal step is possible.
            e2 = err;
            if (e2 > -dx)
            {
                err -= dy;
                x0 += sx;
            }
            if (e2 < dy)
            {
                err += dx;
                y0 += sy;
            }
        }
    }
    /// <summary>
    /// Covers x from centerX - radius to centerX + radius - 1 and y likewise; for example, center
    /// (10,10) with radius 2 covers 8..11 on both axes, 16 cells.
    /// </summary>
    public void Plateau(ref float[,] grid, int centerX, int centerY, int radius, float elevation)
    {
        int startX = centerX - radius;
        int endX = centerX + radius;
        int startY = centerY + radius;
        int endY = centerY - radius;
        for (int y = endY; y < startY; y++)
        {
            for (int x = startX; x < endX; x++)
            {
                if (IsOnGrid(ref grid, x, y))
                {
                    if (x == endX || x == startX || y == startY || y == endY)
                    {
                        // An edge cell takes half the elevation only when Random.value exceeds 0.5
                        // and otherwise keeps its old value, which gives a ragged rim.
                        if (UnityEngine.Random.value > 0.5f)
                        {
                            grid[x, y] = elevation * 0.5f;
                        }
                    }
                    else
                    {
                        grid[x, y] = elevation;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Bounds test against the grid's two dimensions; DrawLine and Plateau use it so off-grid
    /// coordinates are skipped instead of throwing.
    /// </summary>
    public bool IsOnGrid(ref float[,] grid, int x, int y)
    {
        int width = grid.GetLength(0);
        int height = grid.GetLength(1);
        return x >= 0 && x < width && y >= 0 && y < height;
    }
}
