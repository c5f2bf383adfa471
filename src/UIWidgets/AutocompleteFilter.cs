namespace UIWidgets
{
    /// <summary>
    /// Autocomplete filter.
    /// </summary>
    public enum AutocompleteFilter
    {
        /// <summary>
        /// Items which Startswith filter text will be suggested.
        /// </summary>
        Startswith = 0,

        /// <summary>
        /// Items which Contains filter text will be suggested.
        /// </summary>
        Contains = 1,
    }
}
