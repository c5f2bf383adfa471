// Stand-in for Unity: Mathf, computed for real (float math as Unity defines it).
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;

        /// <summary>
        /// Sin, Cos, Asin, Atan and Pow compute in float through MathF, unlike Unity, whose Mathf
        /// casts the double result of System.Math to float, so the last bits of a result can differ
        /// between the two.
        /// </summary>
        public static float Sin(float f)
        {
            return MathF.Sin(f);
        }

        public static float Cos(float f)
        {
            return MathF.Cos(f);
        }

        public static float Asin(float f)
        {
            return MathF.Asin(f);
        }

        public static float Atan(float f)
        {
            return MathF.Atan(f);
        }

        public static float Pow(float f, float p)
        {
            return MathF.Pow(f, p);
        }

        public static float Abs(float f)
        {
            return Math.Abs(f);
        }

        public static int Abs(int value)
        {
            return Math.Abs(value);
        }

        public static float Min(float a, float b)
        {
            return a < b ? a : b;
        }

        public static int Min(int a, int b)
        {
            return a < b ? a : b;
        }

        public static float Max(float a, float b)
        {
            return a > b ? a : b;
        }

        public static int Max(int a, int b)
        {
            return a > b ? a : b;
        }

        // Round, as in Unity, rounds halves to the even number (System.Math.Round).

        public static int RoundToInt(float f)
        {
            return (int)Math.Round(f);
        }

        public static float Ceil(float f)
        {
            return MathF.Ceiling(f);
        }

        public static int CeilToInt(float f)
        {
            return (int)Math.Ceiling(f);
        }

        public static float Floor(float f)
        {
            return MathF.Floor(f);
        }

        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }

        public static int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }
            return value > max ? max : value;
        }

        public static float Clamp01(float value)
        {
            return Clamp(value, 0f, 1f);
        }

        /// <summary>Interpolates from a to b with t clamped to [0, 1].</summary>
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Clamp01(t);
        }

        /// <summary>True when the two differ by less than a millionth of the larger (or by a few float epsilons near zero).</summary>
        public static bool Approximately(float a, float b)
        {
            return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
        }
    }
}
