/*
 * Drives timed, repeating fire for guns whose subclasses supply only the shot itself. StartShoot
 * gates each attempt on the owner's network view, gun state, a fire-rate interval (jittered by up
 * to 20% when auto-firing), ammo, range and IsAvailable. It then hands off to PerformFire and
 * FireBullet, which decide how many shots fit the elapsed time. Each shot is fired locally when
 * there is no Photon room, or otherwise sent to all clients as a "Fire" RPC, and AmmoConsume then
 * decrements ammo and starts a reload at zero. Fire with a rotation aims the muzzle before calling
 * the subclass's Fire(deltaTime).
 */
using System;
using DarkTonic.MasterAudio;
using Mech.Data;
using PathologicalGames;
using Unity.Collections;
using UnityEngine;

namespace DraraVan
{
    public abstract class AutomaticFirearm : Firearm
    {
        protected float timePassthrough;
        protected CaltavioCameraShake cameraShake;

        private float lastFiredTime;
        private NativeArray<RaycastHit> results;
        private NativeArray<RaycastCommand> commands;

        protected virtual void Start()
        {
            // Only FireBullet uses this, and only for the main player with a positive shake
            // duration.
            this.cameraShake = Camera.main.GetComponent<CaltavioCameraShake>();
        }

        public override bool StartShoot()
        {
            float fireRate = attachment.Spec.FireRate;
            if (IsAutoFire)
            {
                // Example: a FireRate of 0.5 gives an interval anywhere from 0.4 to 0.6 seconds,
                // so auto-fire shots are not evenly spaced.
                fireRate += UnityEngine.Random.Range(-attachment.Spec.FireRate * 0.2f, attachment.Spec.FireRate * 0.2f);
            }

            bool reloadComplete = (Time.time - this.lastFiredTime >= fireRate);

            if (!this.photonView.isMine || this.GunState == WeaponState.Destroyed || !reloadComplete)
            {
                return false;
            }

            if (((IsAutoFire || this.mechInfo.IsControlledAI) && !IsTargetInRange()) || 
                this.CurrentAmmo <= 0 || 
                this.ownerStatus.IsDead || 
                !IsAvailable())
            {
                // This parses as (not destroyed and not reloading) or dead, so a reloading or
                // destroyed gun keeps its state unless its owner has died.
                if (this.GunState != WeaponState.Destroyed && this.GunState != WeaponState.Reloading || this.ownerStatus.IsDead)
                {
                    if (this.GunState != WeaponState.Idle)
                    {
                        this.GunState = WeaponState.Idle;
                    }
                }
                return false;
            }

            this.lastFiredTime = Time.time;
            this.GunState = WeaponState.Firing;
            // Seeding with a full interval means PerformFire's check always passes, so every
            // accepted StartShoot fires at least once.
            this.timePassthrough = this.attachment.Spec.FireRate;
            PerformFire();

            return true;
        }

        public override void StopShoot()
        {
            if (this.photonView != null && 
                this.photonView.isMine && 
                this.GunState != WeaponState.Destroyed && 
                this.GunState != WeaponState.Reloading)
            {
                this.GunState = WeaponState.Idle;
            }
        }

        private bool IsTargetInRange()
        {
            if (this.aimControl.Target == null)
            {
                return false;
            }

            Vector3 shootPoint = this.muzzle.position;
            if (this.aimControl.TargetDistance > attachment.Spec.Range)
            {
                return false;
            }

            Vector3 dir = this.gunControl.Aim.Position - shootPoint;
            RaycastHit detect;

            // A missed raycast leaves detect with a null collider, which the return treats as a
            // clear line of fire.
            Physics.Raycast(shootPoint, dir, out detect, dir.magnitude, this.obstructionLayerMask);

            return IsIgnoreObstructions || detect.collider == null;
        }

        private void PerformFire()
        {
            this.timePassthrough += Time.deltaTime;

            if (this.timePassthrough >= this.attachment.Spec.FireRate)
            {
                FireBullet(this.timePassthrough);
                this.timePassthrough = 0f;
            }
        }

        private void FireBullet(float deltaTime)
        {
            // timePassthrough is at least one FireRate here, so the count is never below one. For
            // example, a FireRate of 0.01 with a 0.016 frame gives 0.026 / 0.01 = 2.6, which
            // rounds to 3 shots spaced about 0.0087 apart.
            int fireCount = Mathf.RoundToInt(deltaTime / attachment.Spec.FireRate);
            float gapBetweenFire = deltaTime / fireCount;

            if (mechInfo.IsMainPlayer && this.CameraShakeDuration > 0f)
            {
                this.cameraShake.Shake(this.CameraShakeDuration, CameraShakeMagnitude);
            }

            for (int i = 0; i < fireCount; ++i)
            {
                // Each shot gets its own time offset, and the subclass Fire uses it to push later
                // shots further along their path.
                var time = gapBetweenFire * i;
                if (PhotonNetwork.room == null)
                {
                    Fire(time, this.mTransform.rotation);
                }
                else
                {
                    // Zero is sent when there is no locked target.
                    int aimTargetNetworkID = 0;
                    if (this.aimControl.Target != null)
                    {
                        aimTargetNetworkID = this.aimControl.Target.GetComponent<PhotonView>().viewID;
                    }
                    // PhotonTargets.All includes the sender, so this client also receives the shot
                    // through the RPC.
                    photonView.RPC("Fire", PhotonTargets.All, 
                        time, 
                        this.equippedSide, 
                        this.gunIndex, 
                        this.mTransform.rotation, 
                        this.gunControl.Aim.Position, 
                        this.gunControl.Aim.Vector, 
                        this.gunControl.Aim.CameraForward,
                        this.gunControl.Aim.CameraPosition,
                        this.gunControl.Aim.CameraStartPositionForRaycast,
                        this.gunControl.Aim.IsOnTarget, 
                        aimTargetNetworkID, 
                        PhotonNetwork.time, 
                        DateTime.Now.Millisecond);
                }

                AmmoConsume(); // consumes ammo
                if (this.HUDStatusHandler != null)
                {
                    this.HUDStatusHandler.OnFired();
                }

                // Stops the burst once the magazine is empty, since AmmoConsume has already
                // started the reload.
                if (this.CurrentAmmo <= 0)
                {
                    break;
                }
            }
        }

        public override void Fire(float deltaTime, Quaternion weaponRotation)
        {
            this.mTransform.rotation = weaponRotation;
            this.skillControl.TryStopRunningSkill();
            // The aim point relative to the muzzle, used both for the look rotation and for the
            // blend weight below.
            Vector3 missileVector = this.gunControl.Aim.Position - this.muzzle.position;
            Quaternion muzzleRotation = Quaternion.LookRotation(missileVector);

            if (this.gunControl.Aim.IsOnTarget)
            {
                this.muzzle.rotation = muzzleRotation;
            }
            else
            {
                if (this.gunControl.Aim.Vector.sqrMagnitude > 0)
                {
                    Quaternion aimRotation = Quaternion.LookRotation(this.gunControl.Aim.Vector);
                    // Slerp clamps its weight to 0..1, so at 100 units or more the muzzle points
                    // straight at the aim point. At 50 units it sits halfway between the aim
                    // vector and that direction.
                    this.muzzle.rotation = Quaternion.Slerp(aimRotation, muzzleRotation, missileVector.magnitude / 100);
                }
            }

            // Hands over to the subclass, which spawns the projectile from the muzzle pose set
            // above.
            Fire(deltaTime);
        }

        protected void AmmoConsume()
        {
            // In the Debug game state ammo is never spent, and online only the owning client
            // decrements it.
            if (BattleMain.Instance.CurrentGameState != GameState.Debug)
            {
                if (PhotonNetwork.room == null || this.photonView.isMine)
                {
                    this.CurrentAmmo--;
                }
            }

            // ammo ui
            if (HUDStatusHandler != null)
            {
                // Sends the fraction of the magazine that is left, from 0 to 1.
                this.HUDStatusHandler.UpdateAmmo(this.CurrentAmmo / attachment.EnhancedProperty.MaxAmmo.FinalValue);
            }

            // Each shot that empties the magazine starts the reload here, and TriggerReload
            // ignores repeat calls while already reloading.
            if (this.CurrentAmmo <= 0)
            {
                TriggerReload();
            }
        }
    }
}
