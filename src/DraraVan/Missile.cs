using DarkTonic.MasterAudio;
using PathologicalGames;
using UnityEngine;

namespace DraraVan
{
    /// <summary>
    /// Homing missile from the FX pool. It leaves the launcher kicked off its line by the recoil
    /// angles and faster than cruise speed, then turns toward its target at a limited rate while it
    /// slows to cruise speed. It explodes on the first thing it meets, or in the air when its
    /// lifetime runs out.
    /// </summary>
    public class Missile : MonoBehaviour, IManagedUpdate
    {
        /// <summary>
        /// Filled by the launcher for every shot. A class, so the launcher's local reference writes
        /// straight into this missile's settings.
        /// </summary>
        public class SettingPack
        {
            public float Velocity;
            public float LifeTime;
            public IWeaponReaction Weapon;
            public Transform ImpactFX;
            public Transform WhiffFX;
            public GameObject Owner;
            public string ExplosionSFX;
            public float DelayBulletDespawnTime;
            /// <summary>
            /// Launch speed as a multiple of Velocity; 1.5 leaves at one and a half times cruise
            /// speed.
            /// </summary>
            public float InitialVelocityFactor = 1f;
            public Transform Target;
        }

        public SettingPack Settings = new SettingPack();

        [SerializeField]
        private LayerMask layerMask;

        /// <summary>
        /// Degrees per second the missile can turn toward its target.
        /// </summary>
        [SerializeField]
        private float turnSpeed = 180f;

        /// <summary>
        /// Seconds of straight flight before homing starts, so the recoil kick stays visible.
        /// </summary>
        [SerializeField]
        private float homingDelay = 0.15f;

        /// <summary>
        /// Seconds over which the launch speed eases down to Velocity.
        /// </summary>
        [SerializeField]
        private float slowDownTime = 0.5f;

        /// <summary>
        /// The visible missile, hidden after the explosion while the trail fades.
        /// </summary>
        [SerializeField]
        private GameObject body;

        private Transform mTransform;
        private Transform ownerTransform;
        private MechInfo targetInfo;
        private int groundLayer;
        private int environmentLayer;

        private float timer;
        private float launchSpeed;
        private bool isFlying;
        private bool isExploded;
        private bool isScheduled;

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
        /// Called after Settings are filled. recoilX tilts the nose (negative values lift it) and
        /// recoilY turns it sideways, in degrees picked from each range.
        /// </summary>
        public void Initialize(MinMaxInt recoilX, MinMaxInt recoilY)
        {
            ownerTransform = Settings.Owner != null ? Settings.Owner.transform : null;
            targetInfo = Settings.Target != null ? Settings.Target.GetComponent<MechInfo>() : null;
            mTransform.rotation = mTransform.rotation * Quaternion.Euler(recoilX.GetRandomValue(), recoilY.GetRandomValue(), 0f);

            launchSpeed = Settings.Velocity * Settings.InitialVelocityFactor;
            timer = 0f;
            isExploded = false;
            isFlying = true;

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
            isFlying = false;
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
            if (!isFlying)
            {
                return;
            }

            timer += deltaTime;

            // After the explosion only the trail's fade time is left.
            if (isExploded)
            {
                if (timer >= Settings.DelayBulletDespawnTime)
                {
                    Despawn();
                }
                return;
            }

            if (timer >= Settings.LifeTime)
            {
                Explode(mTransform.position, Quaternion.identity, Settings.WhiffFX, null, false);
                return;
            }

            Steer(deltaTime);

            float speed = Settings.Velocity;
            if (slowDownTime > 0f && timer < slowDownTime)
            {
                speed = Mathf.Lerp(launchSpeed, Settings.Velocity, timer / slowDownTime);
            }

            Vector3 step = mTransform.forward * speed * deltaTime;
            RaycastHit hit;
            if (FindHit(mTransform.position, step, layerMask.value, ownerTransform, out hit))
            {
                mTransform.position = hit.point;
                bool isTarget = hit.collider.gameObject.layer != groundLayer && hit.collider.gameObject.layer != environmentLayer;
                Explode(hit.point, Quaternion.FromToRotation(Vector3.forward, hit.normal), Settings.ImpactFX, hit.collider.gameObject, isTarget);
                return;
            }

            mTransform.position += step;
        }

        private void Steer(float deltaTime)
        {
            if (timer < homingDelay || Settings.Target == null || !Settings.Target.gameObject.activeInHierarchy)
            {
                return;
            }

            // A whole mech is aimed at half its height, as the aim control does; a part is aimed
            // at its own position.
            Vector3 aimPoint = Settings.Target.position;
            if (targetInfo != null && targetInfo.Definition != null)
            {
                aimPoint.y += targetInfo.Definition.Size.y * 0.5f;
            }

            Vector3 toTarget = aimPoint - mTransform.position;
            if (toTarget.sqrMagnitude < 0.0001f)
            {
                return;
            }

            mTransform.rotation = Quaternion.RotateTowards(mTransform.rotation, Quaternion.LookRotation(toTarget), turnSpeed * deltaTime);
        }

        /// <summary>
        /// The nearest collider along a step, skipping the firing mech's own colliders (the Jericho
        /// missile's too).
        /// </summary>
        internal static bool FindHit(Vector3 origin, Vector3 step, int layerMask, Transform ownerTransform, out RaycastHit nearest)
        {
            nearest = new RaycastHit();
            float distance = step.magnitude;
            if (distance <= 0f)
            {
                return false;
            }

            RaycastHit[] hits = Physics.RaycastAll(origin, step, distance, layerMask);
            bool found = false;
            for (int i = 0; i < hits.Length; i++)
            {
                if (ownerTransform != null && hits[i].collider.transform.IsChildOf(ownerTransform))
                {
                    continue;
                }

                if (!found || hits[i].distance < nearest.distance)
                {
                    nearest = hits[i];
                    found = true;
                }
            }
            return found;
        }

        /// <summary>
        /// A target hit goes to the weapon as a direct hit; ground, walls and running out of time
        /// deal splash damage only.
        /// </summary>
        private void Explode(Vector3 position, Quaternion rotation, Transform fx, GameObject target, bool isTarget)
        {
            if (fx != null)
            {
                PoolManager.Pools["FX"].Spawn(fx, position, rotation);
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

            if (Settings.DelayBulletDespawnTime <= 0f)
            {
                Despawn();
                return;
            }

            isExploded = true;
            timer = 0f;
            if (body != null)
            {
                body.SetActive(false);
            }
        }

        private void Despawn()
        {
            isFlying = false;
            PoolManager.Pools["FX"].Despawn(mTransform);
        }
    }
}
