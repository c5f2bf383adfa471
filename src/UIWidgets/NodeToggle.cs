namespace UIWidgets
{
    /// <summary>
    /// Node toggle types.
    /// </summary>
    public enum NodeToggle
    {
        /// <summary>
        /// Rotate.
        /// </summary>
        Rotate = 0,

        /// <summary>
        /// Change sprite.
        /// </summary>
        ChangeSprite = 1
    }
}
