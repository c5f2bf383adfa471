/*
 * Fires missiles from a row-by-column grid of launch points at the muzzle and gives each one a
 * homing target. It can fire only while the aim control has a target within Range. Each shot
 * configures the pooled missile's settings, raycasts toward the aim point to refine the target,
 * sets a random recoil pair and advances the grid position.
 */
using DarkTonic.MasterAudio;
using PathologicalGames;
using UnityEngine;

namespace DraraVan
{
    public class MissileLauncher : AutomaticFirearm
    {
        [SerializeField]
        private int row = 1;

        [SerializeField]
        private int column = 1;

        [SerializeField]
        private float muzzleGap = 0.7f;

        /// <summary>
        /// Grid cursor: entry 0 counts along the row and entry 1 along the column; it persists
        /// between shots.
        /// </summary>
        private int[] matrix = new int[2];

        private Vector3 muzzleMovement;

        [SerializeField]
        private LayerMask targetDetectingLayer;

        public override bool IsAvailable()
        {
            return aimControl != null && aimControl.Target != null && aimControl.TargetDistance <= Range;
        }

        public override void Fire(float deltaTime)
        {
            // Offsets grow leftward and downward from the muzzle: with muzzleGap 0.7 and a 2 by 2
            // grid, shots cycle through x,y = (0,0), (-0.7,0), (0,-0.7), (-0.7,-0.7).
            muzzleMovement.Set(matrix[0] * -muzzleGap, matrix[1] * -muzzleGap, muzzle.localPosition.z);
            Vector3 bulletStartPosition = muzzle.position + transform.TransformVector(muzzleMovement);

            // The spawn point nudged one frame of travel forward.
            Vector3 bulletSpawnPosition = bulletStartPosition + muzzle.forward * deltaTime * attachment.Spec.BulletSpeed;

            Quaternion bulletRotation = Quaternion.Euler(Random.onUnitSphere * attachment.Spec.Dispersion) * muzzle.rotation;

            PoolManager.Pools["FX"].Spawn(MuzzleFX, muzzle.position, bulletRotation, muzzleHelper.MuzzleFollower);
            Transform projectObj = PoolManager.Pools["FX"].Spawn(BulletProjectile, bulletSpawnPosition, bulletRotation, null);
            MasterAudio.PlaySound3DAtVector3AndForget(Name, bulletSpawnPosition);

            var missile = projectObj.GetComponent<Missile>();
            var setting = missile.Settings;

            setting.Velocity = attachment.Spec.BulletSpeed;
            setting.LifeTime = bulletLifeTime;
            setting.Weapon = this;
            setting.ImpactFX = ImpactFX;
            setting.Owner = Owner.gameObject;
            setting.WhiffFX = ImpactWhiffFX;
            setting.ExplosionSFX = explosionSFXName;
            setting.DelayBulletDespawnTime = DelayBulletDespawnTime;
            setting.InitialVelocityFactor = 1.5f;

            // The aim control's target is the default; a raycast hit below can replace it.
            Transform aimedTarget = aimControl.Target;

            Vector3 targetingPos = gunControl.Aim.Position;
            Vector3 direction = targetingPos - bulletSpawnPosition;

            RaycastHit hit;
            
            if (Physics.Raycast(bulletSpawnPosition, direction, out hit, attachment.Spec.Range, targetDetectingLayer))
            {
                var tar = hit.transform.GetComponent<Targetable>();
                
                if(hit.transform != Owner && tar != null && tar.IsActive)
                {
                    // When the struck collider carries a Status, that collider's transform becomes
                    // the target, so the missile homes on that part rather than on the whole
                    // object.
                    if(hit.collider.GetComponent<Status>() == null)
                    {
                        aimedTarget = hit.transform;
                    }
                    else
                    {
                        aimedTarget = hit.collider.transform;
                    }
                }
            }

            setting.Target = aimedTarget;

            // Random.Range with ints excludes the top, so x is a single value from -1 to -5 and
            // the y range is ±1 or ±2.
            int x = Random.Range(1, 6) * -1;
            var recoilX = new MinMaxInt(x, x);
            int y = Random.Range(1, 3);
            var recoilY = new MinMaxInt(-y, y);
            missile.Initialize(recoilX, recoilY);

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
        }
    }
}
