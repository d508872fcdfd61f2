// Stand-in for the Perlin / FractalNoise plugin scripts (not available here): own gradient noise and hybrid multifractal, only what the game calls.
using System;

public class Perlin
{
    // The gradients and permutation are drawn from the engine's shared random generator, so a
    // Perlin made after the game seeds it follows that seed.
    private const int Size = 256;

    private readonly int[] perm = new int[Size * 2];
    private readonly float[] gradX = new float[Size];
    private readonly float[] gradY = new float[Size];

    public Perlin()
    {
        int[] p = new int[Size];
        for (int i = 0; i < Size; i++)
        {
            p[i] = i;
            double angle = UnityEngine.Random.value * Math.PI * 2.0;
            gradX[i] = (float)Math.Cos(angle);
            gradY[i] = (float)Math.Sin(angle);
        }
        for (int i = Size - 1; i > 0; i--)
        {
            int k = UnityEngine.Random.Range(0, i + 1);
            int t = p[i];
            p[i] = p[k];
            p[k] = t;
        }
        for (int i = 0; i < Size * 2; i++)
        {
            perm[i] = p[i & (Size - 1)];
        }
    }

    // Classic 2D gradient noise: unit gradients at lattice points blended with the quintic fade;
    // zero at lattice points, about -0.7..0.7.
    internal float Noise(float x, float y)
    {
        int xf = (int)Math.Floor(x);
        int yf = (int)Math.Floor(y);
        float fx = x - xf;
        float fy = y - yf;
        int xi = xf & (Size - 1);
        int yi = yf & (Size - 1);
        float n00 = Dot(perm[perm[xi] + yi], fx, fy);
        float n10 = Dot(perm[perm[xi + 1] + yi], fx - 1f, fy);
        float n01 = Dot(perm[perm[xi] + yi + 1], fx, fy - 1f);
        float n11 = Dot(perm[perm[xi + 1] + yi + 1], fx - 1f, fy - 1f);
        float u = Fade(fx);
        float v = Fade(fy);
        float a = n00 + (n10 - n00) * u;
        float b = n01 + (n11 - n01) * u;
        return a + (b - a) * v;
    }

    private float Dot(int g, float x, float y)
    {
        return gradX[g] * x + gradY[g] * y;
    }

    private static float Fade(float t)
    {
        return t * t * t * (t * (t * 6f - 15f) + 10f);
    }
}

public class FractalNoise
{
    private readonly Perlin noise;
    private readonly float lacunarity;
    private readonly float octaves;
    private readonly float[] exponents;

    // Octave i is scaled by lacunarity^(-i * H); a fractional part of octaves adds a partial octave.
    public FractalNoise(float H, float lacunarity, float octaves, Perlin noise)
    {
        this.noise = noise;
        this.lacunarity = lacunarity;
        this.octaves = octaves;
        exponents = new float[(int)octaves + 2];
        for (int i = 0; i < exponents.Length; i++)
        {
            exponents[i] = (float)Math.Pow(lacunarity, -i * H);
        }
    }

    // Each octave's signal (noise + offset) * exponent is added weighted by the running product
    // of the previous signals (capped at 1), so detail grows where the surface is already high.
    public float HybridMultifractal(float x, float y, float offset)
    {
        float result = (noise.Noise(x, y) + offset) * exponents[0];
        float weight = result;
        x *= lacunarity;
        y *= lacunarity;
        int i = 1;
        for (; i < (int)octaves; i++)
        {
            if (weight > 1f)
            {
                weight = 1f;
            }
            float signal = (noise.Noise(x, y) + offset) * exponents[i];
            result += weight * signal;
            weight *= signal;
            x *= lacunarity;
            y *= lacunarity;
        }
        float remainder = octaves - (int)octaves;
        if (remainder > 0f)
        {
            result += remainder * noise.Noise(x, y) * exponents[i];
        }
        return result;
    }
}
