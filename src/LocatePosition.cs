/// <summary>
/// Holds one preview position as three public float coordinates.
/// </summary>
public struct LocatePosition
{
    public float X;
    public float Y;
    public float Z;
    public LocatePosition(float x, float y, float z)
    {
        X = x;
        Y = y;
        Z = z;
    }
}
