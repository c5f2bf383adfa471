namespace UnityEngine.UI
{
    /// <summary>
    /// Coordinate space.
    /// </summary>
    public enum CSpace
    {
        /// <summary>
        /// Anchored.
        /// </summary>
        Anchored = 0,

        /// <summary>
        /// World.
        /// </summary>
        World = 1,

        /// <summary>
        /// Local.
        /// </summary>
        Local = 2,
    }
}
