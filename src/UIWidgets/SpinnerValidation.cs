namespace UIWidgets
{
    /// <summary>
    /// Spinner validation types.
    /// </summary>
    public enum SpinnerValidation
    {
        /// <summary>
        /// OnKeyDown only digits can be entered.
        /// </summary>
        OnKeyDown = 0,

        /// <summary>
        /// OnEndInput max value and min value validation is done.
        /// </summary>
        OnEndInput = 1,
    }
}
