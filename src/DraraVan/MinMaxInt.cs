using System;

namespace DraraVan
{
    /// <summary>
    /// An inclusive whole-number range; Min equal to Max gives a fixed value.
    /// </summary>
    [Serializable]
    public struct MinMaxInt
    {
        public int Min;
        public int Max;

        public MinMaxInt(int min, int max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// A random value from Min to Max, both included (Random.Range excludes its upper bound,
        /// hence the + 1).
        /// </summary>
        public int GetRandomValue()
        {
            return UnityEngine.Random.Range(Min, Max + 1);
        }
    }
}
