/*
 * Moves a pooled bullet each frame by raycasting over the distance it would travel, then either
 * stepping forward or stopping at what the ray struck. On impact it spawns ImpactFX and reports
 * targets not on the Ground or Environment layer to Weapon. If it times out without hitting
 * anything it spawns a whiff FX instead. Either way it can linger while its trail fades, then
 * returns itself to the "FX" pool.
 */
using PathologicalGames;
using UnityEngine;

public class BulletProjectile : MonoBehaviour
{
    public Transform ImpactFX;
    public Transform ImpactWhiffFX;
    public LayerMask layerMask;
    public IWeaponReaction Weapon;
    public GameObject Owner;
    public TrailRenderer Trail;
	public float DelayBulletDespawnTime;

    [SerializeField]
    private GameObject bullet;

    private Transform mTransform;
    private RaycastHit hit;
    private bool isHit;
    private bool isFXSpawned;
    private float timer = 0.0f;
    public float LifeTime = 5;
    public float Velocity = 300;
    private bool isFirstFrame;
    private int groundLayer;
    private int environmentLayer;
    /// <summary>
    /// Awake copies the Inspector mask here, and OnSpawned restores layerMask from it, so a mask
    /// changed during one flight does not carry into the next.
    /// </summary>
    private LayerMask originLayerMask;
    private TrailRenderer trail;
    private fadeAlpha trailFadeout;

    // async raycast
    private Unity.Collections.NativeArray<RaycastHit> results;

    private Unity.Collections.NativeArray<RaycastCommand> commands;

    private void Awake()
    {
        // The layer indices are cached once; a hit on either layer still plays ImpactFX but is not
        // reported to Weapon.
        groundLayer = LayerMask.NameToLayer("Ground");
        environmentLayer = LayerMask.NameToLayer("Environment");

        mTransform = GetComponent<Transform>();
        originLayerMask = layerMask;

        trail = GetComponentInChildren<TrailRenderer>();
        if (trail != null)
        {
            trailFadeout = trail.GetComponent<fadeAlpha>();
        }
    }

    private void OnEnable()
    {
        OnSpawned();
    }

    /// <summary>
    /// Clears every per-flight flag, the stored hit and the timer so that a reused pooled instance
    /// starts fresh; LifeTime is not touched here.
    /// </summary>
    public void OnSpawned()
    {
        isHit = false;
        isFXSpawned = false;
        timer = 0.0f;
        hit = new RaycastHit();
        isFirstFrame = true;
        layerMask = originLayerMask;

        if (trail != null)
        {
            trail.Clear();
        }

        if (bullet != null)
        {
            bullet.SetActive(true);
        }
    }

    void Update()
    {
        float deltaTime = Time.deltaTime;
        // The first Update after spawning uses zero elapsed time, so the bullet neither advances
        // nor ages on that frame.
        if (isFirstFrame)
        {
            isFirstFrame = false;
            deltaTime = 0.0f;
        }

        // If FX has already spawned, reaching LifeTime ends the bullet. Otherwise an unhit bullet
        // first plays the whiff FX, and with no linger delay it despawns on the next frame because
        // isFXSpawned is now set.
        if (timer >= LifeTime)
        {
            if (isFXSpawned)
            {
                PoolManager.Pools["FX"].Despawn(mTransform);
            }

            if (!isHit && !isFXSpawned)
            {
                if (ImpactWhiffFX != null)
                {
                    PoolManager.Pools["FX"].Spawn(ImpactWhiffFX, mTransform.localPosition, Quaternion.identity);
                }
                isFXSpawned = true;

                // Restarting the timer with LifeTime set to DelayBulletDespawnTime keeps the
                // object alive that many more seconds while the trail fades.
                if (DelayBulletDespawnTime > 0)
                {
                    timer = 0;
                    LifeTime = DelayBulletDespawnTime;
                    if (trailFadeout != null)
                    {
                        trailFadeout.AlphaFade();
                    }
                }
            }
        }

        // Skipped if the struck collider no longer exists (the step below looks again).
        if (isHit && hit.transform != null)
        {
            if (!isFXSpawned)
            {
                if(DelayBulletDespawnTime > 0)
                {
                    timer = 0;
                    LifeTime = DelayBulletDespawnTime;
                    if (trailFadeout != null)
                    {
                        trailFadeout.AlphaFade();
                    }
                }

                mTransform.localPosition = hit.point;
                isFXSpawned = true;
                var rot = Quaternion.FromToRotation(Vector3.forward, hit.normal);
                var pos = hit.point;
                PoolManager.Pools["FX"].Spawn(ImpactFX, pos, rot);
                if (hit.transform.gameObject.layer != environmentLayer && hit.transform.gameObject.layer != groundLayer)
                {
                    Weapon.OnHitTarget(pos, hit.collider.transform.gameObject);
                }

                // With Trail assigned, only the bullet mesh is hidden, and the object stays alive
                // until the timer reaches LifeTime; without Trail it despawns at once.
                if (Trail != null)
                {
                    if(bullet != null)
                    {
                        bullet.SetActive(false);
                    }
                }
                else
                {
                    PoolManager.Pools["FX"].Despawn(mTransform);
                }
            }

            timer += deltaTime;
        }
        else
        {
            timer += deltaTime;

            if (isFXSpawned)
                return;

            // The step is Velocity times the elapsed time, for example 300 × 0.02 s = 6 units, and
            // the ray covers exactly that step.
            Vector3 dir = mTransform.forward * deltaTime * Velocity;
            // Set again each step, so a hit whose collider is gone by the next frame is dropped
            // and the bullet flies on.
            isHit = Physics.Raycast(mTransform.position, dir,
                                out hit, dir.magnitude, layerMask.value);
            if (isHit)
            {
                // Restarts the timer so that the lifetime check counts from the moment of impact.
                timer = 0.0f;
            }

            if (!isHit)
            {
                // This actually moves the bullet!
                mTransform.localPosition += dir;
            }
        }
    }
}
