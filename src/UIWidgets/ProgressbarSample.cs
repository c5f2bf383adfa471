namespace UIWidgets
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Progressbar types.
    /// </summary>
    public enum ProgressbarTypes
    {
        /// <summary>
        /// Determinate progressbar.
        /// </summary>
        Determinate,

        /// <summary>
        /// Indeterminate progressbar.
        /// </summary>
        Indeterminate,
    }

    /// <summary>
    /// Progressbar types.
    /// </summary>
    public enum ProgressbarTextTypes
    {
        /// <summary>
        /// None.
        /// </summary>
        None,

        /// <summary>
        /// Percent.
        /// </summary>
        Percent,

        /// <summary>
        /// Range.
        /// </summary>
        Range,
    }

    /// <summary>
    /// Progressbar direction.
    /// </summary>
    public enum ProgressbarDirection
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
