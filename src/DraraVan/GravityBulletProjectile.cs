/*
 * Gravity-driven pooled projectile that bounces a few times and then explodes through its weapon.
 * OnEnable resets its state each time the pool spawns it. Shoot gives the launch impulse, and
 * FixedUpdate adds scaled gravity until the projectile hits or has bounced four times.
 * OnCollisionEnter arms it and records a direct hit, and Update then reports that hit or splash
 * damage before spawning the impact effect and despawning the projectile.
 */
using Unity.Collections;
using UnityEngine;

namespace DraraVan
{
    [RequireComponent(typeof(Rigidbody))]
    public class GravityBulletProjectile : MonoBehaviour
    {
        public string ImpactPrefab;
        public GameObject Owner;
        public IWeaponReaction Weapon;
        public float CameraShakeDuration = 0.08f;
        public float CameraShakeAmount = 0.1f;
        public string ExplosionSFX;
        public float ExplosionDelayTime = 2f;

        private float timer;
        private Rigidbody thisRigidbody;
        private Transform thisTransform;
        private bool isHit;
        private CaltavioCameraShake cameraShake;
        private bool isReadyToExplosion;
        public float GravityScaler = 1f;
        private float runtimeGravityScaler;
        private int touchCount;
        private Vector3 hitPosition;
        private GameObject hitTarget;
        public Vector3 CollisionVectorDampper = new Vector3(0.3f, -0.5f, 0.3f);

        [SerializeField]
        private TrailRenderer trail;

        private NativeArray<RaycastHit> results;
        private NativeArray<RaycastCommand> commands;

        void Awake()
        {
            thisTransform = GetComponent<Transform>();
            thisRigidbody = GetComponent<Rigidbody>();
        }

        /// <summary>
        /// Pooled instances are reused, so timers, flags, the trail, velocity and gravity scaling
        /// are cleared here. Without this, state from the previous shot would carry over.
        /// </summary>
        private void OnEnable()
        {
            timer = 0;
            exceptionTimer = 0;
            isHit = false;
            isReadyToExplosion = false;
            if (trail != null)
            {
                trail.Clear();
            }

            runtimeGravityScaler = GravityScaler;

            thisRigidbody.velocity = Vector3.zero;

            if (cameraShake == null)
            {
                cameraShake = Camera.main.transform.GetComponent<CaltavioCameraShake>();
            }

            touchCount = 0;
        }

        void Update()
        {
            // After 10 seconds alive, the projectile applies splash damage and explodes whatever
            // its state.
            if (exceptionTimer >= 10)
            {
                Weapon.ApplySplashDamage(thisTransform.position);
                SpawnExplodeFX();
                return;
            }

            if (isReadyToExplosion)
            {
                // A recorded Default-layer hit is reported to the weapon directly. Any other armed
                // projectile explodes in place once ExplosionDelayTime has passed since its first
                // contact.
                if (isHit)
                {
                    Weapon.OnHitTarget(hitPosition, hitTarget);
                    SpawnExplodeFX();
                }
                else if (timer >= ExplosionDelayTime)
                {
                    Weapon.ApplySplashDamage(thisTransform.position);
                    SpawnExplodeFX();
                }
            }
            var deltaTime = Time.deltaTime;
            timer += deltaTime;
            exceptionTimer += deltaTime;
            hitTimer += deltaTime;
        }

        private void FixedUpdate()
        {
            if (!isHit && touchCount < 4)
            {
                thisRigidbody.AddForce(Physics.gravity * runtimeGravityScaler, ForceMode.Acceleration);
            }
        }

        public void Shoot(Vector3 forward)
        {
            thisRigidbody.AddForce(forward, ForceMode.Impulse);
        }

        private float exceptionTimer;
        float hitTimer;

        void OnCollisionEnter(Collision collision)
        {
            if (isHit)
                return;
            if (collision.gameObject != Owner && !collision.gameObject.CompareTag("Bullet"))
            {
                // Contacts within 0.3 s of the last counted bounce are not counted. Each counted
                // bounce halves gravity and scales the velocity; for example, (10, -8, 10) becomes
                // (3, 4, 3), which flips the fall into a smaller upward bounce.
                if (hitTimer > 0.3f)
                {
                    touchCount += 1;
                    runtimeGravityScaler *= 0.5f;
                    thisRigidbody.velocity = Vector3.Scale(thisRigidbody.velocity, CollisionVectorDampper);
                    hitTimer = 0f;
                }

                // Only the first contact starts the explosion delay.
                if (!isReadyToExplosion)
                {
                    isReadyToExplosion = true;
                    timer = 0f;
                }
                // Only objects on the Default layer count as a direct hit, and the first contact
                // point is kept for the report.
                if (collision.gameObject.layer == LayerMask.NameToLayer("Default"))
                {
                    hitTarget = collision.collider.gameObject;
                    hitPosition = collision.contacts[0].point;
                    isHit = true;

                }
            }
        }

        /// <summary>
        /// ImpactPrefab is spawned by name from the FX pool at the projectile's position, and the
        /// projectile then returns itself to that pool.
        /// </summary>
        private void SpawnExplodeFX()
        {
            PathologicalGames.PoolManager.Pools["FX"].Spawn(ImpactPrefab, thisTransform.localPosition, Quaternion.identity);
            PathologicalGames.PoolManager.Pools["FX"].Despawn(thisTransform);
        }
    }
}
