namespace UIWidgetsSamples.Shops
{
    /// <summary>
    /// Order line.
    /// </summary>
    public interface IOrderLine
    {
        /// <summary>
        /// Gets or sets the item.
        /// </summary>
        /// <value>The item.</value>
        Item Item { get; set; }

        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        /// <value>The count.</value>
        int Count { get; set; }
    }
}
