using DarkTonic.MasterAudio;
using PathologicalGames;
using UnityEngine;

namespace DraraVan
{
    /// <summary>
    /// Carrier missile from the FX pool. It climbs at LaunchAngle above the muzzle line, splits
    /// into SubMissileCount sub-missiles that fan out and home on the target, and each of them
    /// explodes on the first thing it meets. The sub-missile prefab is only the look (model and
    /// trail); this carrier moves every sub-missile itself.
    /// </summary>
    public class JerichoMissile : MonoBehaviour, IManagedUpdate
    {
        /// <summary>
        /// Filled by the launcher for every shot. A class, so the launcher's local reference writes
        /// straight into this missile's settings.
        /// </summary>
        public class SettingPack
        {
            public float Velocity;
            /// <summary>
            /// Counted from the split, so each sub-missile can still cover the weapon's range.
            /// </summary>
            public float LifeTime;
            public IWeaponReaction Weapon;
            /// <summary>
            /// The impact effect's prefab name in the FX pool.
            /// </summary>
            public string ImpactFX;
            public Transform Target;
            public GameObject Owner;
            public string ExplosionSFX;
            public float DelayBulletDespawnTime;
        }

        private enum Phase
        {
            Idle,
            Climbing,
            Homing,
            Fading,
        }

        public SettingPack Settings = new SettingPack();

        public int SubMissileCount { get; private set; }

        public float LaunchAngle
        {
            get { return launchAngle; }
        }

        /// <summary>
        /// Degrees above the muzzle line; the launcher turns its muzzle flash by the same angle.
        /// </summary>
        [SerializeField]
        private float launchAngle = 45f;

        [SerializeField]
        private Transform subMissileProjectile;

        /// <summary>
        /// Sub-missiles per shot, picked in Initialize; the launcher splits a shot's damage evenly
        /// among them.
        /// </summary>
        [SerializeField]
        private MinMaxInt subMissileCountRange = new MinMaxInt(4, 4);

        /// <summary>
        /// How many shots' sub-missiles the FX pool is prepared for at once.
        /// </summary>
        [SerializeField]
        private int simultaneousShots = 3;

        /// <summary>
        /// Seconds of climbing before the split.
        /// </summary>
        [SerializeField]
        private float splitTime = 0.8f;

        /// <summary>
        /// Degrees the sub-missiles fan out from the carrier's heading at the split.
        /// </summary>
        [SerializeField]
        private float spreadAngle = 30f;

        /// <summary>
        /// Degrees per second a sub-missile can turn toward the target.
        /// </summary>
        [SerializeField]
        private float subMissileTurnSpeed = 120f;

        [SerializeField]
        private LayerMask layerMask;

        /// <summary>
        /// The carrier's model, hidden at the split.
        /// </summary>
        [SerializeField]
        private GameObject body;

        private Transform mTransform;
        private Transform ownerTransform;
        private MechInfo targetInfo;
        private int groundLayer;
        private int environmentLayer;

        private Phase phase;
        private float timer;
        private bool isScheduled;
        private Vector3 lastAimPoint;

        private Vector3[] subPositions = new Vector3[0];
        private Quaternion[] subRotations = new Quaternion[0];
        private Transform[] subTransforms = new Transform[0];
        private bool[] subAlive = new bool[0];
        private int subAliveCount;

        public int UpdateEntityID
        {
            get { return GetInstanceID(); }
        }

        private void Awake()
        {
            mTransform = transform;
            groundLayer = LayerMask.NameToLayer("Ground");
            environmentLayer = LayerMask.NameToLayer("Environment");
        }

        /// <summary>
        /// Called on the prefab while the battle preloads, so the sub-missiles are pooled beside the
        /// carrier; a prefab already pooled is left as it is.
        /// </summary>
        public void AddSubMissileProjectile()
        {
            if (subMissileProjectile == null)
            {
                return;
            }

            SpawnPool pool = PoolManager.Pools["FX"];
            if (pool.prefabPools.ContainsKey(subMissileProjectile.name))
            {
                return;
            }

            PrefabPool subMissilePool = new PrefabPool(subMissileProjectile);
            subMissilePool.preloadAmount = Mathf.Max(1, subMissileCountRange.Max) * Mathf.Max(1, simultaneousShots);
            pool.CreatePrefabPool(subMissilePool);
        }

        /// <summary>
        /// Called after Settings are filled: turns the carrier up to its launch angle and picks the
        /// sub-missile count.
        /// </summary>
        public void Initialize()
        {
            ReleaseSubMissiles();

            ownerTransform = Settings.Owner != null ? Settings.Owner.transform : null;
            targetInfo = Settings.Target != null ? Settings.Target.GetComponent<MechInfo>() : null;
            lastAimPoint = GetAimPoint();

            mTransform.rotation = Quaternion.LookRotation(Quaternion.AngleAxis(launchAngle, -mTransform.right) * mTransform.forward);

            SubMissileCount = Mathf.Max(1, subMissileCountRange.GetRandomValue());
            timer = 0f;
            phase = Phase.Climbing;

            if (body != null)
            {
                body.SetActive(true);
            }

            // Ticked by the battle scene's manager.
            if (!isScheduled)
            {
                ProjectileUpdateManager.Instance.Schedule(this);
                isScheduled = true;
            }
        }

        private void OnDisable()
        {
            phase = Phase.Idle;
            ReleaseSubMissiles();
            if (isScheduled)
            {
                isScheduled = false;
                if (ProjectileUpdateManager.Instance != null)
                {
                    ProjectileUpdateManager.Instance.DeSchedule(this);
                }
            }
        }

        public void ManagedUpdate(float deltaTime)
        {
            timer += deltaTime;

            switch (phase)
            {
                case Phase.Climbing:
                    Climb(deltaTime);
                    break;
                case Phase.Homing:
                    UpdateSubMissiles(deltaTime);
                    break;
                case Phase.Fading:
                    if (timer >= Settings.DelayBulletDespawnTime)
                    {
                        phase = Phase.Idle;
                        PoolManager.Pools["FX"].Despawn(mTransform);
                    }
                    break;
            }
        }

        /// <summary>
        /// A carrier that strikes something before the split takes all its sub-missiles with it:
        /// one blast per sub-missile, so the whole shot's damage is dealt.
        /// </summary>
        private void Climb(float deltaTime)
        {
            Vector3 step = mTransform.forward * Settings.Velocity * deltaTime;
            RaycastHit hit;
            if (Missile.FindHit(mTransform.position, step, layerMask.value, ownerTransform, out hit))
            {
                mTransform.position = hit.point;
                Quaternion impactRotation = Quaternion.FromToRotation(Vector3.forward, hit.normal);
                for (int i = 0; i < SubMissileCount; i++)
                {
                    Explode(hit.point, impactRotation, hit.collider.gameObject, IsTarget(hit));
                }
                StartFading();
                return;
            }

            mTransform.position += step;

            if (timer >= splitTime)
            {
                Split();
            }
        }

        /// <summary>
        /// The sub-missiles leave evenly around the carrier's heading, each tilted out by
        /// spreadAngle, so they fan out before turning back onto the target.
        /// </summary>
        private void Split()
        {
            int count = SubMissileCount;
            subPositions = new Vector3[count];
            subRotations = new Quaternion[count];
            subTransforms = new Transform[count];
            subAlive = new bool[count];
            subAliveCount = count;

            Vector3 position = mTransform.position;
            Vector3 forward = mTransform.forward;
            Vector3 right = mTransform.right;

            for (int i = 0; i < count; i++)
            {
                Vector3 tilted = Quaternion.AngleAxis(spreadAngle, right) * forward;
                Vector3 direction = Quaternion.AngleAxis(360f * i / count, forward) * tilted;

                subPositions[i] = position;
                subRotations[i] = Quaternion.LookRotation(direction);
                subAlive[i] = true;

                if (subMissileProjectile != null)
                {
                    subTransforms[i] = PoolManager.Pools["FX"].Spawn(subMissileProjectile, position, subRotations[i]);
                }
            }

            if (body != null)
            {
                body.SetActive(false);
            }

            timer = 0f;
            phase = Phase.Homing;
        }

        private void UpdateSubMissiles(float deltaTime)
        {
            // A target that is gone leaves the sub-missiles flying at its last seen position.
            if (Settings.Target != null && Settings.Target.gameObject.activeInHierarchy)
            {
                lastAimPoint = GetAimPoint();
            }

            bool isTimeUp = timer >= Settings.LifeTime;

            for (int i = 0; i < subAlive.Length; i++)
            {
                if (!subAlive[i])
                {
                    continue;
                }

                if (isTimeUp)
                {
                    DestroySubMissile(i, subPositions[i], Quaternion.identity, null, false);
                    continue;
                }

                Vector3 toTarget = lastAimPoint - subPositions[i];
                if (toTarget.sqrMagnitude > 0.0001f)
                {
                    subRotations[i] = Quaternion.RotateTowards(subRotations[i], Quaternion.LookRotation(toTarget), subMissileTurnSpeed * deltaTime);
                }

                Vector3 step = subRotations[i] * Vector3.forward * Settings.Velocity * deltaTime;
                RaycastHit hit;
                if (Missile.FindHit(subPositions[i], step, layerMask.value, ownerTransform, out hit))
                {
                    DestroySubMissile(i, hit.point, Quaternion.FromToRotation(Vector3.forward, hit.normal), hit.collider.gameObject, IsTarget(hit));
                    continue;
                }

                subPositions[i] += step;
                if (subTransforms[i] != null)
                {
                    subTransforms[i].SetPositionAndRotation(subPositions[i], subRotations[i]);
                }
            }

            if (subAliveCount <= 0)
            {
                StartFading();
            }
        }

        private void DestroySubMissile(int index, Vector3 position, Quaternion rotation, GameObject target, bool isTarget)
        {
            subAlive[index] = false;
            subAliveCount--;

            if (subTransforms[index] != null)
            {
                subTransforms[index].position = position;
                PoolManager.Pools["FX"].Despawn(subTransforms[index]);
                subTransforms[index] = null;
            }

            Explode(position, rotation, target, isTarget);
        }

        /// <summary>
        /// A target hit goes to the weapon as a direct hit; ground, walls and running out of time
        /// deal splash damage only.
        /// </summary>
        private void Explode(Vector3 position, Quaternion rotation, GameObject target, bool isTarget)
        {
            if (!string.IsNullOrEmpty(Settings.ImpactFX))
            {
                PoolManager.Pools["FX"].Spawn(Settings.ImpactFX, position, rotation);
            }

            if (!string.IsNullOrEmpty(Settings.ExplosionSFX))
            {
                MasterAudio.PlaySound3DAtVector3AndForget(Settings.ExplosionSFX, position);
            }

            if (Settings.Weapon != null)
            {
                if (isTarget)
                {
                    Settings.Weapon.OnHitTarget(position, target);
                }
                else
                {
                    Settings.Weapon.ApplySplashDamage(position);
                }
            }
        }

        private void StartFading()
        {
            if (body != null)
            {
                body.SetActive(false);
            }

            timer = 0f;
            phase = Phase.Fading;
        }

        private bool IsTarget(RaycastHit hit)
        {
            int layer = hit.collider.gameObject.layer;
            return layer != groundLayer && layer != environmentLayer;
        }

        /// <summary>
        /// A whole mech is aimed at half its height, as the aim control does; a part is aimed at its
        /// own position.
        /// </summary>
        private Vector3 GetAimPoint()
        {
            if (Settings.Target == null)
            {
                return mTransform.position + mTransform.forward * Settings.Velocity * Settings.LifeTime;
            }

            Vector3 aimPoint = Settings.Target.position;
            if (targetInfo != null && targetInfo.Definition != null)
            {
                aimPoint.y += targetInfo.Definition.Size.y * 0.5f;
            }
            return aimPoint;
        }

        /// <summary>
        /// Returns sub-missiles still out to the pool when the carrier is reused or put away.
        /// </summary>
        private void ReleaseSubMissiles()
        {
            // While the scene is torn down the pool may already be gone, and its objects with it.
            bool hasPool = PoolManager.Pools.ContainsKey("FX");
            for (int i = 0; i < subTransforms.Length; i++)
            {
                if (hasPool && subTransforms[i] != null && subTransforms[i].gameObject.activeSelf)
                {
                    PoolManager.Pools["FX"].Despawn(subTransforms[i]);
                }
                subTransforms[i] = null;
            }

            subAlive = new bool[0];
            subAliveCount = 0;
        }
    }
}
