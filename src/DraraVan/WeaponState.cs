namespace DraraVan
{
    /// <summary>
    /// Weapon lifecycle states: Idle, Firing, Reloading and Destroyed.
    /// </summary>
    public enum WeaponState
    {
        Idle,
        Firing,
        Reloading,
        Destroyed,
    }
}
