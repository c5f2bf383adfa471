namespace UIWidgetsSamples
{
    using UIWidgets;

    /// <summary>
    /// TreeView sample item interface.
    /// </summary>
    public interface ITreeViewSampleItem : IObservable
    {
        /// <summary>
        /// Display the specified component.
        /// </summary>
        /// <param name="component">Component.</param>
        void Display(TreeViewSampleComponent component);
    }
}
