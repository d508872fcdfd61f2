// Stand-in for UnityEngine's Random (Unity is not available here): only what the game calls.
using System;

namespace UnityEngine
{
    // One shared xorshift128 generator. Setting seed restarts it, so the same seed gives the same
    // sequence of draws; reading seed gives the last seed set.
    public static class Random
    {
        static int s_seed;
        static uint s0, s1, s2, s3;

        static Random()
        {
            Reseed(Environment.TickCount);
        }

        [Obsolete("Deprecated. Use InitState() function or Random.state property instead.")]
        public static int seed
        {
            get { return s_seed; }
            set { Reseed(value); }
        }

        static void Reseed(int value)
        {
            s_seed = value;
            // Spread the seed over the four state words; they must not all be zero.
            uint h = (uint)value;
            s0 = Mix(ref h);
            s1 = Mix(ref h);
            s2 = Mix(ref h);
            s3 = Mix(ref h);
            if ((s0 | s1 | s2 | s3) == 0)
            {
                s0 = 1;
            }
        }

        static uint Mix(ref uint h)
        {
            h += 0x9E3779B9u;
            uint z = h;
            z = (z ^ (z >> 16)) * 0x85EBCA6Bu;
            z = (z ^ (z >> 13)) * 0xC2B2AE35u;
            return z ^ (z >> 16);
        }

        static uint NextUInt()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1;
            s1 = s2;
            s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        // Uniform in [0, 1], both ends included.
        public static float value
        {
            get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
        }

        // Both ends included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // min included, max excluded; min when they are equal. With min > max the result lies in (max, min].
        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            if (min < max)
            {
                return (int)(min + (long)(NextUInt() % (ulong)((long)max - min)));
            }
            return (int)(min - (long)(NextUInt() % (ulong)((long)min - max)));
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(value * 2f - 1f, value * 2f - 1f, value * 2f - 1f);
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 p = new Vector2(value * 2f - 1f, value * 2f - 1f);
                    if (p.sqrMagnitude <= 1f)
                    {
                        return p;
                    }
                }
            }
        }
    }
}
