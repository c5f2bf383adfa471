namespace UIWidgets
{
    using System;

    /// <summary>
    /// The notification state.
    /// </summary>
    public enum NotifySequence
    {
        /// <summary>
        /// None is 0, so an unset NotifySequence field holds None.
        /// </summary>
        None,
        First,
        Last
    }

    /// <summary>
    /// OnChange delegate.
    /// </summary>
    public delegate void OnChange();

    /// <summary>
    /// Collection changed interface.
    /// </summary>
    public interface ICollectionChanged
    {
        /// <summary>
        /// Occurs when collection change.
        /// </summary>
        event OnChange OnCollectionChange;
    }

    /// <summary>
    /// Collection item changed interface.
    /// </summary>
    public interface ICollectionItemChanged
    {
        /// <summary>
        /// Occurs when collection item change.
        /// </summary>
        event OnChange OnCollectionItemChange;
    }

    /// <summary>
    /// Observable interface.
    /// </summary>
    public interface IObservable
    {
        /// <summary>
        /// Occurs when change.
        /// </summary>
        event OnChange OnChange;
    }
}
