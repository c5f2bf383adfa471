/*
 * Fires single bullets from the muzzle with a random spread. Each pooled bullet gets the weapon's
 * speed, lifetime and effects, plus its owner when one is set. Subclasses change the spread by
 * overriding GetDispersion.
 */
using DarkTonic.MasterAudio;
using PathologicalGames;
using UnityEngine;

namespace DraraVan
{
    public class Rifle : AutomaticFirearm
    {
        public LineRenderer Laser;

        protected virtual Quaternion GetDispersion()
        {
            // Random.onUnitSphere has components between -1 and 1, so each Euler axis turns by at
            // most Dispersion degrees.
            return Quaternion.Euler(Random.onUnitSphere * attachment.Spec.Dispersion) * muzzle.rotation;
        }

        public override void Fire(float deltaTime)
        {
            // The bullet starts one frame of travel ahead of the muzzle, while the flash stays at
            // the muzzle.
            Vector3 bulletStartPosition = muzzle.position + muzzle.forward * deltaTime * attachment.Spec.BulletSpeed;
            Quaternion bulletRotation = GetDispersion();

            PoolManager.Pools["FX"].Spawn(MuzzleFX, muzzle.position, bulletRotation, muzzleHelper.MuzzleFollower);
            Transform projectObj = PoolManager.Pools["FX"].Spawn(BulletProjectile, bulletStartPosition, bulletRotation, null);
            MasterAudio.PlaySound3DAtVector3AndForget(Name, bulletStartPosition);
            
            var bullet = projectObj.GetComponent<BulletProjectile>();

            bullet.Velocity = attachment.Spec.BulletSpeed;
            bullet.LifeTime = bulletLifeTime;
            bullet.Weapon = this;
            bullet.ImpactFX = ImpactFX;
            bullet.ImpactWhiffFX = ImpactWhiffFX;
            bullet.DelayBulletDespawnTime = DelayBulletDespawnTime;

            if(Owner != null)
            {
                bullet.Owner = Owner.gameObject;
            }
        }
    }
}
