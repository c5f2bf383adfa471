/*
 * Launches a missile carrying the locked target, and only when that target is at least 250 units
 * away. Fire fills the missile's settings from the gun and spreads the shot's damage over its
 * sub-missiles.
 */
using UnityEngine;
using PathologicalGames;
using DarkTonic.MasterAudio;

namespace DraraVan
{

    public class JerichoMissileLauncher : AutomaticFirearm
    {
        public override bool IsAvailable()
        {
            return this.aimControl != null && this.aimControl.Target != null && this.aimControl.TargetDistance >= 250f;
        }

        public override void Fire(float deltaTime)
        {
            // Later shots in a burst spawn further ahead, by their time offset times the bullet
            // speed.
            Vector3 beginPosition = this.muzzle.position + this.muzzle.forward * deltaTime * this.attachment.Spec.BulletSpeed;
            var missile = PoolManager.Pools["FX"].Spawn(this.BulletProjectile, beginPosition, this.muzzle.rotation);
            MasterAudio.PlaySound3DAtVector3AndForget(this.Name, this.muzzle.position);

            var jericho = missile.GetComponent<JerichoMissile>();
            JerichoMissile.SettingPack settings = jericho.Settings;
            settings.Velocity = this.attachment.Spec.BulletSpeed;
            settings.LifeTime = this.bulletLifeTime;
            settings.Weapon = this;
            settings.ImpactFX = this.ImpactFX.name;
            settings.Target = this.aimControl.Target;
            settings.Owner = this.Owner.gameObject;
            settings.ExplosionSFX = this.explosionSFXName;
            settings.DelayBulletDespawnTime = this.DelayBulletDespawnTime;
           
            jericho.Initialize();

            // OnHitTarget multiplies by this, so with 4 sub-missiles each deals a quarter of the
            // shot's damage.
            this.weaponDamageModifier = 1f / jericho.SubMissileCount;

            // The muzzle flash points along the missile's launch angle, tilted from the muzzle
            // forward about its left axis.
            PoolManager.Pools["FX"].Spawn(this.MuzzleFX, this.muzzle.position, 
                Quaternion.LookRotation(Quaternion.AngleAxis(jericho.LaunchAngle, -this.muzzle.right) * this.muzzle.forward));
        }
    }
}
