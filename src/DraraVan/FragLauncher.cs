/*
 * Lobs gravity-affected grenades at the point under the camera's crosshair. Fire spawns the muzzle
 * effect and a pooled GravityBulletProjectile and works out the target direction and distance. It
 * then launches the grenade at the elevation the projectile-range formula gives for that distance.
 */
using DarkTonic.MasterAudio;
using Mech.Data;
using PathologicalGames;
using UnityEngine;

namespace DraraVan
{
    public class FragLauncher : AutomaticFirearm
    {
        private int detectLayer;

        private float gravity;

        protected override void Awake()
        {
            base.Awake();

            // Besides the base obstruction layers, the aim raycast also hits Default and AntiStuck
            // colliders.
            this.detectLayer = 1 << LayerMask.NameToLayer("Environment") | 1 << LayerMask.NameToLayer("Ground") | 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("AntiStuck");

            this.gravity = Physics.gravity.y;
        }

        public override void Fire(float deltaTime)
        {
            Vector3 startPosition = this.muzzle.position;
            var muzzleRotation = this.muzzle.rotation;
            // Later shots in a burst start further along the muzzle's forward axis, by their time
            // offset times the bullet speed.
            Vector3 tempMuzzlePosition = startPosition + this.muzzle.forward * deltaTime * attachment.Spec.BulletSpeed;

            MasterAudio.PlaySound3DAtVector3AndForget(this.Name, startPosition);
            PoolManager.Pools["FX"].Spawn(this.MuzzleFX, startPosition, muzzleRotation, this.muzzleHelper.MuzzleFollower);

            GravityBulletProjectile grenade = PoolManager.Pools["FX"].Spawn(this.BulletProjectile, tempMuzzlePosition, muzzleRotation).GetComponent<GravityBulletProjectile>();
            grenade.Weapon = this;
            grenade.ImpactPrefab = this.ImpactFX.name;
            grenade.ExplosionSFX = this.explosionSFXName;
            grenade.Owner = this.Owner.gameObject;

            var cameraPosition = this.gunControl.Aim.CameraStartPositionForRaycast;
            var cameraDirection = this.gunControl.Aim.CameraForward;
            // The fallback aim point lies at full range along the camera forward, taken relative
            // to the muzzle.
            Vector3 targetPos = cameraPosition + this.gunControl.Aim.CameraForward * attachment.Spec.Range - startPosition;
            float range = attachment.Spec.Range;
            RaycastHit raycastHit;
            if (Physics.Raycast(cameraPosition, cameraDirection, out raycastHit, attachment.Spec.Range, this.detectLayer))
            {
                targetPos = raycastHit.point - startPosition;
                range = targetPos.magnitude; 
            }
            else if(this.aimControl.Target != null && this.aimControl.TargetDistance < attachment.Spec.Range)
            {
                // With nothing under the crosshair, a locked target inside range sets only the
                // distance, and the direction stays along the camera forward.
                range = this.aimControl.TargetDistance;
            }

            float angle = GetShootAngle(range, attachment.Spec.BulletSpeed, grenade.GravityScaler * this.gravity);
            grenade.Shoot(Quaternion.AngleAxis(angle, this.muzzle.right) * targetPos.normalized * attachment.Spec.BulletSpeed);
        }

        private float GetShootAngle(float distance, float v, float g)
        {
            // From range d = v² sin 2θ / g. With the usual downward gravity, g is negative, so the
            // angle is negative and, applied about the right axis, pitches the shot up. For
            // example, v 50, d 100 and g -9.81 give ½·asin(-0.392) ≈ -11.6 degrees.
            float angle = 0.5f * Mathf.Asin((g * distance) / (v * v)) * Mathf.Rad2Deg;
            // A distance beyond the grenade's reach makes the asin argument exceed 1, and the shot
            // then goes straight at the aim point.
            if (float.IsNaN(angle))
            {
                angle = 0f;
            }
            return angle;
        }
    }
}
