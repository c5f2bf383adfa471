namespace UIWidgetsSamples
{
    using UIWidgets;

    /// <summary>
    /// Chat line type.
    /// </summary>
    public enum ChatLineType
    {
        /// <summary>
        /// System message.
        /// </summary>
        System,

        /// <summary>
        /// Users message.
        /// </summary>
        User,
    }
}
