namespace UIWidgets
{
    /// <summary>
    /// Autocomplete input.
    /// </summary>
    public enum AutocompleteInput
    {
        /// <summary>
        /// Use the current word as filter text.
        /// </summary>
        Word = 0,

        /// <summary>
        /// Use the whole input as filter text.
        /// </summary>
        AllInput = 1,
    }

    /// <summary>
    /// Autocomplete result.
    /// </summary>
    public enum AutocompleteResult
    {
        /// <summary>
        /// Append the selected value.
        /// </summary>
        Append = 0,

        /// <summary>
        /// Replace with the selected value.
        /// </summary>
        Replace = 1,
    }
}
