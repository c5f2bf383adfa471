namespace UIWidgets
{
    /// <summary>
    /// PageSize types.
    /// </summary>
    public enum PageSizeType
    {
        /// <summary>
        /// Auto size.
        /// </summary>
        Auto = 0,

        /// <summary>
        /// Fixed size.
        /// </summary>
        Fixed = 1
    }
}
