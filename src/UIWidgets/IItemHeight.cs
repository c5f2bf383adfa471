namespace UIWidgets
{
    using UnityEngine;

    /// <summary>
    /// Item height.
    /// </summary>
    public interface IItemHeight
    {
        /// <summary>
        /// Height of the item.
        /// </summary>
        /// <value>The height.</value>
        float Height { get; set; }
    }
}
