/// <summary>
/// The tutorial chapters in the order the player goes through them: open a hangar slot, buy a
/// vehicle for it, craft a weapon, upgrade the vehicle, then upgrade a weapon. The server names a
/// chapter by this enum's name (TutorialData.TutorialChapter), which TutorialTrigger parses back.
/// </summary>
public enum TutorialChapter
{
    UnlockHangar,
    BuyVehicle,
    BuyWeapon,
    UpgradeVehicle,
    UpgradeWeapon,
}
