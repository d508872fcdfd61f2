// Stand-in for the FastNoiseLite library (not available here): own noise code, only what the game calls.
using System;

public class FastNoiseLite
{
    public enum NoiseType
    {
        OpenSimplex2,
        Cellular
    }

    public enum FractalType
    {
        FBm,
        DomainWarpProgressive
    }

    public enum CellularDistanceFunction
    {
        Euclidean
    }

    public enum CellularReturnType
    {
        Distance
    }

    // Skew and unskew factors of the 2D simplex grid.
    private const float F2 = 0.36602540f;
    private const float G2 = 0.21132487f;
    // Brings the simplex sum to about -1..1 (measured peak of the unscaled sum is about 0.0101).
    private const float SimplexScale = 98f;
    // Cellular points lie within the middle JitterSpan of their unit cell, so a 5x5 search is exact.
    private const float JitterSpan = 0.9f;
    // Largest possible nearest-point distance with that jitter, used to map the distance to -1..1.
    private const float MaxCellDistance = 1.35f;
    private const int WarpSeedOffset = 7919;

    private static readonly float[] GradX = new float[16];
    private static readonly float[] GradY = new float[16];

    private readonly int seed;
    private NoiseType noiseType = NoiseType.OpenSimplex2;
    private FractalType? fractalType;
    private float frequency = 0.01f;
    private float gain = 0.5f;
    private float lacunarity = 2f;
    private int octaves = 3;
    private CellularDistanceFunction distanceFunction = CellularDistanceFunction.Euclidean;
    private CellularReturnType returnType = CellularReturnType.Distance;
    private float warpAmp = 1f;
    private float warpFrequency = 0.005f;

    static FastNoiseLite()
    {
        for (int i = 0; i < 16; i++)
        {
            double angle = (i + 0.25) * Math.PI / 8.0;
            GradX[i] = (float)Math.Cos(angle);
            GradY[i] = (float)Math.Sin(angle);
        }
    }

    public FastNoiseLite(int seed)
    {
        this.seed = seed;
    }

    public void SetNoiseType(NoiseType type)
    {
        noiseType = type;
    }

    public void SetFractalType(FractalType type)
    {
        fractalType = type;
    }

    public void SetFrequency(float value)
    {
        frequency = value;
    }

    public void SetFractalGain(float value)
    {
        gain = value;
    }

    public void SetFractalLacunarity(float value)
    {
        lacunarity = value;
    }

    public void SetFractalOctaves(int value)
    {
        octaves = Math.Max(1, value);
    }

    public void SetCellularDistanceFunction(CellularDistanceFunction function)
    {
        distanceFunction = function;
    }

    public void SetCellularReturnType(CellularReturnType type)
    {
        returnType = type;
    }

    public void SetDomainWarpAmp(float value)
    {
        warpAmp = value;
    }

    // The warp has its own frequency, independent of SetFrequency. The default 0.005 keeps a warp
    // amplitude of tens of units bending features rather than folding them into speckle.
    public void SetDomainWarpFrequency(float value)
    {
        warpFrequency = value;
    }

    // FBm sums octaves (frequency times lacunarity, amplitude times gain, seed + octave) and
    // divides by the total amplitude; other fractal types read one octave here.
    public float GetNoise(float x, float y)
    {
        if (fractalType != FractalType.FBm)
        {
            return Single(seed, x * frequency, y * frequency);
        }
        float sum = 0f;
        float amp = 1f;
        float total = 0f;
        float f = frequency;
        for (int i = 0; i < octaves; i++)
        {
            sum += Single(seed + i, x * f, y * f) * amp;
            total += amp;
            amp *= gain;
            f *= lacunarity;
        }
        return sum / total;
    }

    // Moves the point by two simplex fields (one per axis, about -1..1) at the warp frequency.
    // With DomainWarpProgressive each octave reads the point already moved by the previous ones,
    // at frequency times lacunarity and amplitude times gain, the amplitudes summing to the warp
    // amplitude; otherwise one octave of the full amplitude is applied.
    public void DomainWarp(ref float x, ref float y)
    {
        int count = fractalType == FractalType.DomainWarpProgressive ? octaves : 1;
        float total = 0f;
        for (int i = 0; i < count; i++)
        {
            total += (float)Math.Pow(gain, i);
        }
        float f = warpFrequency;
        float amp = warpAmp / total;
        for (int i = 0; i < count; i++)
        {
            int s = seed + WarpSeedOffset + 2 * i;
            float dx = Simplex(s, x * f, y * f);
            float dy = Simplex(s + 1, x * f, y * f);
            x += dx * amp;
            y += dy * amp;
            amp *= gain;
            f *= lacunarity;
        }
    }

    private float Single(int s, float x, float y)
    {
        return noiseType == NoiseType.Cellular ? Cellular(s, x, y) : Simplex(s, x, y);
    }

    private static int Hash(int s, int x, int y)
    {
        unchecked
        {
            uint h = (uint)s * 0x9E3779B1u;
            h ^= (uint)x * 0x85EBCA77u;
            h = (h << 13) | (h >> 19);
            h ^= (uint)y * 0xC2B2AE3Du;
            h ^= h >> 15;
            h *= 0x2C1B3C6Du;
            h ^= h >> 12;
            h *= 0x297A2D39u;
            h ^= h >> 15;
            return (int)h;
        }
    }

    private static int FastFloor(float v)
    {
        int i = (int)v;
        return v < i ? i - 1 : i;
    }

    private static float Corner(int s, int i, int j, float x, float y)
    {
        float a = 0.5f - x * x - y * y;
        if (a <= 0f)
        {
            return 0f;
        }
        int g = Hash(s, i, j) & 15;
        a *= a;
        return a * a * (GradX[g] * x + GradY[g] * y);
    }

    private static float Simplex(int s, float x, float y)
    {
        float skew = (x + y) * F2;
        int i = FastFloor(x + skew);
        int j = FastFloor(y + skew);
        float unskew = (i + j) * G2;
        float x0 = x - (i - unskew);
        float y0 = y - (j - unskew);
        int i1 = x0 > y0 ? 1 : 0;
        int j1 = 1 - i1;
        float x1 = x0 - i1 + G2;
        float y1 = y0 - j1 + G2;
        float x2 = x0 - 1f + 2f * G2;
        float y2 = y0 - 1f + 2f * G2;
        float n = Corner(s, i, j, x0, y0) + Corner(s, i + i1, j + j1, x1, y1) + Corner(s, i + 1, j + 1, x2, y2);
        return n * SimplexScale;
    }

    // Euclidean distance to the nearest jittered feature point (one per unit cell), mapped from
    // 0..MaxCellDistance to -1..1.
    private float Cellular(int s, float x, float y)
    {
        int xi = FastFloor(x);
        int yi = FastFloor(y);
        float best = float.MaxValue;
        for (int cx = xi - 2; cx <= xi + 2; cx++)
        {
            for (int cy = yi - 2; cy <= yi + 2; cy++)
            {
                int h = Hash(s, cx, cy);
                float px = cx + 0.5f + ((h & 0xFFFF) / 65535f - 0.5f) * JitterSpan;
                float py = cy + 0.5f + (((h >> 16) & 0xFFFF) / 65535f - 0.5f) * JitterSpan;
                float dx = px - x;
                float dy = py - y;
                float d = dx * dx + dy * dy;
                if (d < best)
                {
                    best = d;
                }
            }
        }
        return (float)Math.Sqrt(best) * (2f / MaxCellDistance) - 1f;
    }
}
