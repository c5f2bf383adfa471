using UnityEngine;

namespace DraraVan
{
    /// <summary>
    /// Control styles for vehicles: Robot (the value 0) or Car.
    /// </summary>
    public enum VehicleControlStyle
    {
        Robot,
        Car
    }
}
