/*
 * Base for mech guns: it holds designer-set effects and audio, wires a gun to its owning mech and
 * resolves hits. Setup must run before firing, since it finds the owner's network view, damage
 * handler, aim and skill controls, fills the magazine and sizes the splash hit buffer. OnHitTarget
 * and ApplySplashDamage turn a hit into per-bullet damage, applying it to enemies (or to anyone
 * with friendly fire) and to everything in the splash radius. Targetable and Status lookups are
 * cached per GameObject. TriggerReload and the Reload coroutine empty, wait for and refill the
 * magazine, moving GunState through Reloading back to Idle.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;
using UnityEngine;
using PathologicalGames;
using Mech.Data;
using DarkTonic.MasterAudio;

namespace DraraVan
{
    public abstract class Firearm : MonoBehaviour, IWeaponReaction, IMechGun
    {
        public string Name;
        public Transform MuzzleFX;
        public Transform BulletProjectile;
        public Transform ImpactFX;
        public Transform ImpactWhiffFX;
        public AudioClip FireSFX;
        public AudioClip HitSFX;
        public AudioClip ExplosionSFX;

        public float CameraShakeDuration;
        public float CameraShakeMagnitude;

        public int CurrentAmmo { set; get; }
        public WeaponState GunState { set; get; }
        public bool IsAutoFire { set; get; }
        public bool IsInFireRange { set; get; }
        public float Range { set; get; }
        public float FireRate { private set; get; }
        
        [HideInInspector]
        public WeaponStatusHandler HUDStatusHandler;

        public Transform Owner;

        public GunSpec DesignSpec;

        public float DelayBulletDespawnTime;

        [SerializeField]
        protected bool IsIgnoreObstructions;

        [SerializeField]
        protected Transform muzzle;
        protected Muzzle muzzleHelper;

        /// <summary>
        /// Multiplies every damage calculation, so a subclass can lower it to split a shot's
        /// damage.
        /// </summary>
        protected float weaponDamageModifier = 1f;

        protected WeaponAttachment attachment;

        protected int gunIndex;
        protected EquipSide equippedSide;

        protected Targetable targetable;
        protected PhotonView photonView;
        protected CombatDamageHandler damageHandler;
        protected ExobotGunControl gunControl;
        protected ExobotAimControl aimControl;
        protected ExobotSkillControl skillControl;

        /// <summary>
        /// When true, hits damage the shooter's own team as well.
        /// </summary>
        protected bool isFriendlyFire;
        /// <summary>
        /// Seconds a bullet needs to cover the full range, set in Setup.
        /// </summary>
        protected float bulletLifeTime;

        protected Transform mTransform;

        protected MechInfo mechInfo;

        protected int obstructionLayerMask;
        protected string explosionSFXName;

        protected PhotonRPCAdapter RPCAdapter;
        protected SpaceEntityStatus ownerStatus;

        /// <summary>
        /// Keyed by the hit collider's GameObject. Null results are cached too, so objects without
        /// the component are not searched again.
        /// </summary>
        private Dictionary<GameObject, Targetable> targetTargetableCache = new Dictionary<GameObject, Targetable>();
        private Dictionary<GameObject, Status> targetStatusCache = new Dictionary<GameObject, Status>();
        private readonly StringBuilder stringBuilder = new StringBuilder();

        /// <summary>
        /// Used as a set holding each target damaged in the current splash, so a target with
        /// several colliders is hit only once.
        /// </summary>
        private Dictionary<Targetable, int> splashHitTargets = new Dictionary<Targetable, int>();

        private string hitSFXName;

        private int attachmentLayer;

        /// <summary>
        /// A fixed-size buffer sized in Setup; the sphere cast does not report hits beyond its
        /// length.
        /// </summary>
        private RaycastHit[] splashRaycastHits;

        public abstract void Fire(float deltaTime);
        public abstract void Fire(float deltaTime, Quaternion weaponRotation);
        public abstract bool StartShoot();
        public abstract void StopShoot();

        protected virtual void Awake()
        {
            this.mTransform = this.transform;
            // Walls and ground block the line of fire in IsTargetInRange, while splash looks only
            // for colliders on the Default layer.
            this.obstructionLayerMask = 1 << LayerMask.NameToLayer("Environment") | 1 << LayerMask.NameToLayer("Ground");
            this.attachmentLayer = 1 << LayerMask.NameToLayer("Default");
        }
        
        public void OnHitTarget(Vector3 hitPos, GameObject target)
        {
            stringBuilder.Length = 0;

            if (!this.targetTargetableCache.ContainsKey(target))
            {
                this.targetTargetableCache.Add(target, target.GetComponentInParent<Targetable>());
            }

            if (!this.targetStatusCache.ContainsKey(target))
            {
                this.targetStatusCache.Add(target, target.GetComponentInParent<Status>());
            }
            
            // Per-bullet damage. For example, a final damage of 120 over 4 bullets per shot, with
            // a vehicle modifier of 1.5 and a weapon modifier of 1, gives 30 × 1.5 = 45. The cast
            // truncates any fraction.
            int damage = (int)((attachment.EnhancedProperty.Damage.FinalValue / attachment.Spec.BulletsPerShoot) * attachment.Vehicle.DamageModifier * this.weaponDamageModifier);

            // The hit sound plays even when no damage is dealt.
            MasterAudio.PlaySound3DAtVector3AndForget(this.hitSFXName, hitPos);

            if (this.targetTargetableCache[target] != null)
            {
                // Damage needs a different team or friendly fire, and nothing is applied when the
                // hit object has no Targetable.
                if (this.targetable.Team != this.targetTargetableCache[target].Team || this.isFriendlyFire)
                {
                    if (this.damageHandler != null)
                    {
                        this.damageHandler.ApplyDamage
                        (
                            hitPos,
                            target,
                            damage,
                            this.targetStatusCache[target].Index
                        );
                    }
                }
            }

            // Example: 45 damage with a ratio of 0.5 splashes floor(22.5) = 22. The struck target
            // is not excluded, so it takes both if one of its Default-layer colliders lies in the
            // sphere.
            if (this.DesignSpec.SplashDamageRatio > 0)
            {
                SplashDamage(Mathf.FloorToInt(damage * this.DesignSpec.SplashDamageRatio), hitPos);
            }
        }

        /// <summary>
        /// Applies only the splash, with the same per-bullet damage as a direct hit, for impacts
        /// that strike no target.
        /// </summary>
        public void ApplySplashDamage(Vector3 hitPos)
        {
            int damage = (int)((attachment.EnhancedProperty.Damage.FinalValue / attachment.Spec.BulletsPerShoot) * attachment.Vehicle.DamageModifier * this.weaponDamageModifier);
            if (this.DesignSpec.SplashDamageRatio > 0)
            {
                SplashDamage(Mathf.FloorToInt(damage * this.DesignSpec.SplashDamageRatio), hitPos);
            }
        }

        private void SplashDamage(int damage, Vector3 hitPos)
        {
            // A 0.1-unit cast upward from hitPos acts as an overlap test of radius
            // SplashDamageRange.
            int collidersCount = Physics.SphereCastNonAlloc(hitPos, this.DesignSpec.SplashDamageRange, Vector3.up, this.splashRaycastHits, 0.1f, this.attachmentLayer);
            this.splashHitTargets.Clear();

            for (int i = 0; i < collidersCount; ++i)
            {
                GameObject other = this.splashRaycastHits[i].collider.gameObject;

                if (!this.targetTargetableCache.ContainsKey(other))
                {
                    this.targetTargetableCache.Add(other, other.GetComponentInParent<Targetable>());
                }
                
                if (!this.targetStatusCache.ContainsKey(other))
                {
                    this.targetStatusCache.Add(other, other.GetComponentInParent<Status>());
                }
                 
                // Targets already hit in this splash are skipped, so damage lands once per
                // Targetable.
                if (this.targetTargetableCache[other] != null && !this.splashHitTargets.ContainsKey(this.targetTargetableCache[other]))
                {
                    if (this.targetable.Team != this.targetTargetableCache[other].Team || this.isFriendlyFire)
                    {
                        if (this.damageHandler != null)
                        {
                            this.damageHandler.ApplyDamage
                            (
                                hitPos,
                                other,
                                damage,
                                this.targetStatusCache[other].Index
                            );
                        }

                        this.splashHitTargets.Add(this.targetTargetableCache[other], 1);
                    }
                }
            }
        }

        public void Setup(Transform attachmentOwner, WeaponAttachment weaponAttachment, ExobotGunControl gunCtrl, EquipSide side, int weaponIndex)
        {
            // An Owner assigned in the Inspector is kept.
            if (this.Owner == null)
            {
                this.Owner = attachmentOwner;
            }
            this.photonView = this.Owner.GetComponent<PhotonView>();
            this.RPCAdapter = this.Owner.GetComponent<PhotonRPCAdapter>();
            this.damageHandler = this.Owner.GetComponent<CombatDamageHandler>();
            this.targetable = this.Owner.GetComponent<Targetable>();
            // The aim and skill controls are found at fixed child paths under the owner, so those
            // children must exist.
            this.aimControl = this.Owner.Find("Mech Control/Aim").GetComponent<ExobotAimControl>();
            this.skillControl = this.Owner.Find("Mech Control/Skill").GetComponent<ExobotSkillControl>();
            this.ownerStatus = this.Owner.GetComponent<SpaceEntityStatus>();
            this.equippedSide = side;
            this.gunIndex = weaponIndex;
            this.gunControl = gunCtrl;

            this.attachment = weaponAttachment;

            SetupMuzzle(this.Owner);
            // Example: a range of 300 at a bullet speed of 150 gives a 2-second lifetime.
            this.bulletLifeTime = this.attachment.Spec.Range / this.attachment.Spec.BulletSpeed;
            
            this.CurrentAmmo = (int)attachment.EnhancedProperty.MaxAmmo.FinalValue;

            if (this.HUDStatusHandler != null)
            {
                // In the HUD's fraction, 1 is a full magazine.
                this.HUDStatusHandler.UpdateAmmo(1f);
            }

            this.mechInfo = this.Owner.GetComponent<MechInfo>();
            this.IsAutoFire = attachment.Spec.IsAutoFire;
            // Sound names follow the gun Name. OnHitTarget plays the hit sound, and subclasses
            // hand the explosion name to their projectiles.
            this.hitSFXName = this.Name + "_Hit";
            this.explosionSFXName = this.Name + "_Explosion";

            this.Range = this.attachment.Spec.Range;
            this.FireRate = this.attachment.Spec.FireRate;

            this.splashRaycastHits = new RaycastHit[this.DesignSpec.SplashDamageMaxHitCount];
        }

        private void SetupMuzzle(Transform parent)
        {
            this.muzzleHelper = this.muzzle.GetComponent<Muzzle>();
            this.muzzleHelper.Setup(parent);
        }

        public Transform GetMuzzleTransform()
        {
            return this.muzzle;
        }

        public MechInfo GetMechInfo()
        {
            return this.mechInfo;
        }

        /// <summary>
        /// Subclasses override this to veto firing, and StartShoot treats false like an
        /// out-of-range target.
        /// </summary>
        public virtual bool IsAvailable()
        {
            return true;
        }

        public void TriggerReload()
        {
            int maxAmmo = (int)attachment.EnhancedProperty.MaxAmmo.FinalValue;

            // Does nothing while reloading, when destroyed or when the magazine is full.
            if (this.GunState == WeaponState.Reloading || this.GunState == WeaponState.Destroyed || this.CurrentAmmo == maxAmmo)
            {
                return;
            }

            // Any rounds left are discarded, so a reload always refills from empty.
            this.CurrentAmmo = 0;
            // StopShoot must run before the state becomes Reloading, because it sets Idle only
            // when the gun is not reloading.
            StopShoot();
            this.GunState = WeaponState.Reloading;
            StartCoroutine(Reload(attachment.EnhancedProperty.ReloadTime.FinalValue));
            if (this.HUDStatusHandler != null)
            {
                this.HUDStatusHandler.Reload(attachment.EnhancedProperty.ReloadTime.FinalValue, maxAmmo);
            }
        }

        protected IEnumerator Reload(float reloadTime)
        {
            yield return new WaitForSeconds(reloadTime);

            // A gun destroyed during the wait stays empty and destroyed.
            if (this.GunState == WeaponState.Destroyed)
            {
                yield break;
            }

            this.CurrentAmmo = (int)attachment.EnhancedProperty.MaxAmmo.FinalValue;
            this.GunState = WeaponState.Idle;

            if (HUDStatusHandler != null)
            {
                HUDStatusHandler.UpdateAmmo(1f);
            }
        }
    }
}
