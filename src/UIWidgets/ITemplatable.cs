namespace UIWidgets
{
    using UnityEngine;

    /// <summary>
    /// Item with template feature.
    /// </summary>
    public interface ITemplatable
    {
        /// <summary>
        /// Determines whether this instance is template.
        /// </summary>
        /// <value><c>true</c> if this instance is template; otherwise, <c>false</c>.</value>
        bool IsTemplate { get; set; }

        /// <summary>
        /// Template name.
        /// </summary>
        /// <value>The name of the template.</value>
        string TemplateName { get; set; }
    }
}
