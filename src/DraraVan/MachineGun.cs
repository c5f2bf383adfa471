/*
 * Fires each bullet from one of six points on a 0.7-radius ring around the muzzle, cycling through
 * the points shot by shot. Each pooled bullet is set up with the weapon's speed, lifetime, effects
 * and owner.
 */
using DarkTonic.MasterAudio;
using PathologicalGames;
using UnityEngine;

namespace DraraVan
{
    public class MachineGun : AutomaticFirearm
    {
        private Vector3[] firePositions = new Vector3[6];
        private float circleRadius = 0.7f;

        private int positionIndex;

        protected override void Start()
        {
            base.Start();

            GenerateCirclePositions();
        }

        /// <summary>
        /// Spaces the points evenly in the muzzle's local XY plane, starting at the top: point 0 is
        /// (0, 0.7, 0) and point 1, at 60 degrees, is about (0.61, 0.35, 0).
        /// </summary>
        private void GenerateCirclePositions()
        {
            int listLength = firePositions.Length;

            for (int i = 0; i < listLength; i++)
            {
                float angle = i * 1.0f / listLength * Mathf.PI * 2.0f;
                float posForX = Mathf.Sin(angle) * circleRadius;
                float posForY = Mathf.Cos(angle) * circleRadius;
                firePositions[i] = new Vector3(posForX, posForY, 0.0f);
            }
        }

        public override void Fire(float deltaTime)
        {
            // Wraps the index so shots repeat the ring in order: 0 through 5, then 0 again.
            if (positionIndex >= firePositions.Length)
            {
                positionIndex = 0;
            }

            // TransformVector applies the muzzle's rotation and scale to the local ring offset, so
            // the ring turns with the muzzle.
            Vector3 bulletStartPosition = muzzle.position + muzzle.TransformVector(firePositions[positionIndex]);
            // The start point pushed one frame of bullet travel ahead.
            Vector3 bulletSpawnPosition = bulletStartPosition + muzzle.forward * deltaTime * attachment.Spec.BulletSpeed;
            Quaternion bulletRotation = Quaternion.Euler(Random.onUnitSphere * attachment.Spec.Dispersion) * muzzle.rotation;

            PoolManager.Pools["FX"].Spawn(MuzzleFX, bulletStartPosition, bulletRotation, muzzleHelper.MuzzleFollower);
            Transform projectObj = PoolManager.Pools["FX"].Spawn(BulletProjectile, bulletSpawnPosition, bulletRotation, null);
            MasterAudio.PlaySound3DAtVector3AndForget(Name, muzzle.position);

            var bullet = projectObj.GetComponent<BulletProjectile>();
            bullet.Velocity = attachment.Spec.BulletSpeed;
            bullet.LifeTime = bulletLifeTime;
            bullet.Weapon = this;
            bullet.ImpactFX = ImpactFX;
            bullet.ImpactWhiffFX = ImpactWhiffFX;
            bullet.DelayBulletDespawnTime = DelayBulletDespawnTime;
            bullet.Owner = Owner.gameObject;

            positionIndex++;
        }
    }
}
