namespace Mech.Data
{
    /// <summary>
    /// Weapon categories, with None as the default value 0.
    /// </summary>
    public enum MechWeaponType
    {
        None,
        Rifle,
        MachineGun,
        Rocket,
        FragLauncher,
        Sniper,
        Shotgun,
        Artillery,
    }
}
