namespace UIWidgets
{
    /// <summary>
    /// Splitter type.
    /// </summary>
    public enum SplitterType
    {
        /// <summary>
        /// Horizontal.
        /// </summary>
        Horizontal,

        /// <summary>
        /// Vertical.
        /// </summary>
        Vertical,
    }
}
