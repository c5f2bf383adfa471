/// <summary>
/// Something ticked by ProjectileUpdateManager instead of its own Update.
/// </summary>
public interface IManagedUpdate
{
    /// <summary>
    /// The key of this entity's slot in the manager; it must be unique among scheduled entities.
    /// </summary>
    int UpdateEntityID { get; }

    void ManagedUpdate(float deltaTime);
}
