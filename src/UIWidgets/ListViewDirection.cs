namespace UIWidgets
{
    /// <summary>
    /// List view direction.
    /// </summary>
    public enum ListViewDirection
    {
        /// <summary>
        /// Horizontal.
        /// </summary>
        Horizontal = 0,

        /// <summary>
        /// Vertical.
        /// </summary>
        Vertical = 1,
    }
}
