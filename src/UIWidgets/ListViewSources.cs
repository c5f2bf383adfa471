namespace UIWidgets
{
    using UnityEngine;

    /// <summary>
    /// List view sources.
    /// </summary>
    public enum ListViewSources
    {
        /// <summary>
        /// ObservableList.
        /// </summary>
        List = 0,

        /// <summary>
        /// File system.
        /// </summary>
        File = 1,
    }
}
