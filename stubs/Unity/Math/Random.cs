// Stand-in for Unity: UnityEngine.Random, one shared xorshift128 generator. InitState makes the
// sequence repeatable; without it the generator starts from a seed taken from the clock, as Unity's
// does. The numbers are not Unity's own sequence, only the same ranges and distributions.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;
        static readonly object gate = new object();

        static Random()
        {
            InitState(Environment.TickCount);
        }

        public static void InitState(int seed)
        {
            lock (gate)
            {
                s0 = (uint)seed;
                s1 = s0 * 1812433253u + 1u;
                s2 = s1 * 1812433253u + 1u;
                s3 = s2 * 1812433253u + 1u;
            }
        }

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        /// <summary>A float in [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        /// <summary>An int in [minInclusive, maxExclusive); min when the two are equal, and in
        /// (maxExclusive, minInclusive] when min is the larger.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                return (int)(minInclusive + (long)(Next() % (uint)((long)maxExclusive - minInclusive)));
            }
            if (minInclusive > maxExclusive)
            {
                return (int)(minInclusive - (long)(Next() % (uint)((long)minInclusive - maxExclusive)));
            }
            return minInclusive;
        }

        /// <summary>A point on the sphere of radius 1, uniformly spread.</summary>
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float angle = Range(0f, 2f * MathF.PI);
                float r = MathF.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * MathF.Cos(angle), r * MathF.Sin(angle), z);
            }
        }

        /// <summary>A point inside the ball of radius 1, uniformly spread.</summary>
        public static Vector3 insideUnitSphere => onUnitSphere * MathF.Cbrt(value);

        static uint Next()
        {
            lock (gate)
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1;
                s1 = s2;
                s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }
    }
}
