namespace UIWidgets
{
    /// <summary>
    /// ConnectorArrow.
    /// </summary>
    public enum ConnectorArrow
    {
        /// <summary>
        /// No arrow.
        /// </summary>
        None,
    }

    /// <summary>
    /// ConnectorType.
    /// </summary>
    public enum ConnectorType
    {
        /// <summary>
        /// Straight line.
        /// </summary>
        Straight,
    }

    /// <summary>
    /// ConnectorPosition.
    /// </summary>
    public enum ConnectorPosition
    {
        /// <summary>
        /// Left.
        /// </summary>
        Left = 1,

        /// <summary>
        /// Right.
        /// </summary>
        Right = 2,

        /// <summary>
        /// Top.
        /// </summary>
        Top = 3,

        /// <summary>
        /// Bottom.
        /// </summary>
        Bottom = 4,

        /// <summary>
        /// Center.
        /// </summary>
        Center = 5,
    }
}
