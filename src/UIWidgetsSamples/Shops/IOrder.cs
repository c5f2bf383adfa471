namespace UIWidgetsSamples.Shops
{
    using System.Collections.Generic;

    /// <summary>
    /// Order.
    /// </summary>
    public interface IOrder
    {
        /// <summary>
        /// Gets the order lines.
        /// </summary>
        /// <returns>Order lines.</returns>
        List<IOrderLine> GetOrderLines();

        /// <summary>
        /// Count of the order lines.
        /// </summary>
        /// <returns>Order lines count.</returns>
        int OrderLinesCount();

        /// <summary>
        /// Count the total.
        /// </summary>
        /// <returns>Total.</returns>
        int Total();
    }
}
