/*
 * Fires a spread of pellets from a grid of points around the muzzle. Fire plays the flash and
 * sound once, then a coroutine spawns BulletsPerShoot pellets, one per frame. Each pellet gets its
 * own random spread, the weapon's stats and a layer mask built in Start.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using PathologicalGames;
using UnityEngine;

namespace DraraVan
{
    public class Shotgun : AutomaticFirearm
    {
        [SerializeField]
        private int row = 3;

        [SerializeField]
        private int column = 3;

        [SerializeField]
        private float muzzleGap = 0.7f;

        private int[] matrix = new int[2];

        private int layerMask;

        protected override void Start()
        {
            base.Start();

            // Pellets are given a mask of only these five named layers.
            layerMask = 1 << LayerMask.NameToLayer("Enemy")
                | 1 << LayerMask.NameToLayer("Default")
                | 1 << LayerMask.NameToLayer("Environment")
                | 1 << LayerMask.NameToLayer("Ground")
                | 1 << LayerMask.NameToLayer("Shield");
        }

        public override void Fire(float deltaTime)
        {
            PoolManager.Pools["FX"].Spawn(MuzzleFX, muzzle.position, muzzle.rotation, muzzleHelper.MuzzleFollower);
            MasterAudio.PlaySound3DAtVector3AndForget(Name, muzzle.position);

            StartCoroutine(GeneratorBullet(deltaTime));
        }

        private IEnumerator GeneratorBullet(float deltaTime)
        {
            // Shifts the grid up and right by one gap, so the default 3 by 3 grid spans -gap to
            // +gap around the muzzle centre instead of extending from one corner.
            var gridOriginOffset = new Vector3(muzzleGap, muzzleGap, 0.0f);

            for (int i = 0; i < attachment.Spec.BulletsPerShoot; i++)
            {
                Vector3 muzzleMovement = new Vector3(matrix[0] * -muzzleGap, matrix[1] * -muzzleGap, 0.0f);
                Vector3 bulletSpawnPosition = muzzle.position + transform.TransformVector(gridOriginOffset + muzzleMovement) + muzzle.forward * deltaTime * attachment.Spec.BulletSpeed;

                Quaternion bulletRotation = Quaternion.Euler(Random.onUnitSphere * attachment.Spec.Dispersion) * muzzle.rotation;

                Transform projectObj = PoolManager.Pools["FX"].Spawn(BulletProjectile, bulletSpawnPosition, bulletRotation, null);

                var bullet = projectObj.GetComponent<BulletProjectile>();

                bullet.ImpactFX = ImpactFX;
                bullet.ImpactWhiffFX = ImpactWhiffFX;
                bullet.Owner = Owner.gameObject;
                bullet.Velocity = attachment.Spec.BulletSpeed;
                bullet.LifeTime = bulletLifeTime;
                bullet.Weapon = this;
                bullet.layerMask = layerMask;

                // The grid position carries over between shots, so a shot with fewer pellets than
                // grid points starts where the last one stopped.
                matrix[0]++;
                if (matrix[0] >= row)
                {
                    matrix[0] = 0;
                    matrix[1]++;
                }

                if (matrix[1] >= column)
                {
                    matrix[1] = 0;
                }

                // One pellet per frame; later pellets use the muzzle's position in their own frame
                // but the deltaTime from the Fire call.
                yield return null;
            }
        }
    }
}
