/// <summary>
/// The backgrounds UICameraBgController can show.
/// </summary>
public enum UICameraBgType
{
    VehicleStorage,
    VehicleShop,
}
