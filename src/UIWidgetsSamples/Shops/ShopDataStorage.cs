namespace UIWidgetsSamples.Shops
{
    using UnityEngine;

    /// <summary>
    /// Items changed callback.
    /// </summary>
    public delegate void OnItemsChange();

    /// <summary>
    /// Money changed callback.
    /// </summary>
    public delegate void OnMoneyChange();
}
