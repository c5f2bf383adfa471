namespace UIWidgets
{
    using UnityEngine;

    /// <summary>
    /// ListView item height.
    /// </summary>
    public interface IListViewItemHeight
    {
        /// <summary>
        /// Height of the item.
        /// </summary>
        /// <value>The height.</value>
        float Height { get; }
    }
}
