namespace UIWidgets
{
    /// <summary>
    /// Accordion direction.
    /// </summary>
    public enum AccordionDirection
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
