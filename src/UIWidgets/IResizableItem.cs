namespace UIWidgets
{
    using UnityEngine;

    /// <summary>
    /// ListView resizable item.
    /// Component which implements IResizableItem interface can be resized with ListViewIcons/ListViewCustom ResizeListController.
    /// </summary>
    public interface IResizableItem
    {
        /// <summary>
        /// Objects to resize.
        /// </summary>
        GameObject[] ObjectsToResize { get; }
    }
}
