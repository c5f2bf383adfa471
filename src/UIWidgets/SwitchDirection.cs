namespace UIWidgets
{
    /// <summary>
    /// Switch elements direction.
    /// </summary>
    public enum SwitchDirection
    {
        /// <summary>
        /// Elements list by Left to Right.
        /// </summary>
        LeftToRight = 0,

        /// <summary>
        /// Elements list by Right to Left.
        /// </summary>
        RightToLeft = 1,

        /// <summary>
        /// Elements list by Bottom to Top.
        /// </summary>
        BottomToTop = 2,

        /// <summary>
        /// Elements list by Top to Bottom.
        /// </summary>
        TopToBottom = 3,
    }
}
