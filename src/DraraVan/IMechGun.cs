/*
 * Describes a mech weapon. Setup binds it to its owner transform, attachment data, gun control,
 * equip side and weapon index. The state properties expose auto-fire, range, whether a target is
 * in range, ammo and the current WeaponState. Fire has an overload that takes an explicit weapon
 * rotation.
 */
using UnityEngine;

namespace DraraVan
{
    public interface IMechGun
    {
        bool IsAutoFire { get; set; }
        float Range { get; set; }
        bool IsInFireRange { get; set; }
        int CurrentAmmo { get; set; }
        WeaponState GunState { get; set; }

        void Setup(
            Transform attachmentOwner,
            Mech.Data.WeaponAttachment weaponAttachment,
            ExobotGunControl gunControl,
            Mech.Data.EquipSide side,
            int weaponIndex);

        void Fire(float deltaTime);
        void Fire(float deltaTime, Quaternion weaponRotation);
        bool StartShoot();
        void StopShoot();
    }
}
