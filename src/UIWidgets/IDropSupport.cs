namespace UIWidgets
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    /// <summary>
    /// Drop support.
    /// Component which implements IDropSupport interface can be targets for ListViewIcons/ListViewCustom drag events.
    /// </summary>
    /// <typeparam name="T">Data type.</typeparam>
    public interface IDropSupport<T>
    {
        /// <summary>
        /// Determines whether this instance can receive drop data of type T.
        /// </summary>
        /// <returns><c>true</c> if this instance can receive drop data of type T; otherwise, <c>false</c>.</returns>
        /// <param name="data">Data.</param>
        /// <param name="eventData">Event data.</param>
        bool CanReceiveDrop(T data, PointerEventData eventData);

        /// <summary>
        /// Drop the specified data and eventData.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <param name="eventData">Event data.</param>
        void Drop(T data, PointerEventData eventData);

        /// <summary>
        /// Drops the canceled.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <param name="eventData">Event data.</param>
        void DropCanceled(T data, PointerEventData eventData);
    }
}
