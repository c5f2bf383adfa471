/*
 * Steers the local player's aim and weapons each frame and keeps the aim reticle, reload indicator
 * and range helper in step. With no locked target, the aim point comes from a raycast along the
 * camera's forward axis. With a target, it casts from the mech toward the target. When that ray
 * reaches a mech and a part is found, it aims at the part and auto-fires; otherwise it falls back
 * to the camera ray and ceases fire. Guns are registered per side through SetSideGuns, after which
 * SortGuns must run to build the auto-fire and manual lists that AutoFire and
 * RandomlyFireNonAutoWeapon read. Start is a coroutine that waits for the arms root, main UI and
 * camera, and Update does nothing until it has finished.
 */
using System.Collections;
using System.Collections.Generic;
using Mech.Data;
using UnityEngine;
using UnityEngine.UI;

namespace DraraVan
{
    /// <summary>
    /// 移動機器人武器控制系統。
    /// 本地使用者＠本體 > 機器人武器系統：負責更新固定有標的則顯示瞄準點，無標的則顯示中央點。
    /// </summary>
    public class ExobotGunControl : MonoBehaviour
    {
        /// <summary>
        /// Aim state published each frame. Position is the world point aimed at, and on the camera
        /// fallback paths Vector runs from the camera to it.
        /// </summary>
        public struct AimInfo
        {
            public Vector3 Position;
            public Vector3 Vector;
            public bool IsOnTarget;
            public bool IsOnAttachment;
            public Vector3 CameraForward;
            public Vector3 CameraPosition;
            public Vector3 CameraStartPositionForRaycast;
        }

        [HideInInspector]
        public AimInfo Aim;

        [HideInInspector]
        public Transform ArmsRoot;

        /// <summary>
        /// Guns per equip side. Each SetSideGuns call replaces the whole array for its side, and
        /// the index of a gun within that array is what RemoteFire addresses.
        /// </summary>
        private readonly Dictionary<EquipSide, IMechGun[]> guns = new Dictionary<EquipSide, IMechGun[]>(ExobotComparers.EquipSide);

        [SerializeField]
        private Transform mechRoot;
        private ExobotAimControl aimControl;
        private Transform cameraTransform;
        private Vector3 targetSize;
        private AimIconControl aimIcon;
        private Transform previousTarget;
        private RectTransform aimIconRectTransform;
        private Quaternion initArmsRotation;
        private Vector3 initArmsEulerAngles;
        private RaycastHit[] onTargetHit;
        private int commonDetectLayer;
        private int environmentLayer;
        private int playerLayer;
        private CameraController cameraControl;
        /// <summary>
        /// Half the target's height, added to its pivot to aim at its vertical middle.
        /// </summary>
        private float middleOfTarget;
        private float lastVerticalAimOffset;
        private MechSearchTarget searchTargetControl;
        /// <summary>
        /// Scratch array filled by SetupGuns and then stored by SetSideGuns, so the two must run in
        /// that order.
        /// </summary>
        private IMechGun[] sideGuns;
        private MechInfo targetMechInfo;
        private bool isForceRotatedCamera;
        private Status targetStatus;
        private Vector3 selfSize;
        private float selfMiddleOfHeight;
        private AntiTargetedSkill antiTargetedSkill;
        private MechInfo mechInfo;
        private IMechGun[] nonAutoFireGuns;
        private IMechGun[] autoFireGuns;
        private FireRangeAssistant fireRangeAssistant;
        private bool isInitialized;

        private IEnumerator Start()
        {
            // The aim control supplies the locked target and its distance; this class only reads
            // them.
            aimControl = mechRoot.Find("Mech Control/Aim").GetComponent<ExobotAimControl>();

            // Wait until ArmsRoot is assigned.
            while (ArmsRoot == null)
            {
                yield return null;
            }
            // The arms' rest rotation is kept both as the pose to ease back to when there is no
            // target and as the base that aiming pitch is added to.
            initArmsRotation = ArmsRoot.localRotation;
            initArmsEulerAngles = ArmsRoot.localEulerAngles;

            // Wait until the main UI and the main camera exist.
            GameObject uiRoot;
            // The assignment inside the condition keeps the found UI root for use after the loop.
            while ((uiRoot = GameObject.FindWithTag("Main UI")) == null || Camera.main == null)
            {
                yield return null;
            }

            cameraTransform = Camera.main.transform;
            aimIcon = uiRoot.transform.Find("Canvas/Aim Icon").GetComponent<AimIconControl>();
            // The icon's screen position is then set here, through SetUIPosition or by resetting
            // it to the center.
            aimIcon.IsUpdateManually = true;
            aimIconRectTransform = aimIcon.GetComponent<RectTransform>();

            cameraControl = cameraTransform.GetComponent<CameraController>();
            searchTargetControl = mechRoot.Find("Mech Control/Search Target").GetComponent<MechSearchTarget>();

            // Center reticle
            fireRangeAssistant = uiRoot.transform.Find("Canvas/Screen Center/Fire Range Assistant").GetComponent<FireRangeAssistant>();

            // Layer bit masks for raycasts: Environment and Ground first, then those plus Default
            // and AntiStuck.
            environmentLayer = (1 << LayerMask.NameToLayer("Environment")) | (1 << LayerMask.NameToLayer("Ground"));
            commonDetectLayer = environmentLayer | (1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("AntiStuck"));
            // A layer index, not a mask, because it is compared with a hit object's layer field.
            playerLayer = LayerMask.NameToLayer("Default");

            mechInfo = mechRoot.GetComponent<MechInfo>();
            selfSize = mechInfo.Definition.Size;
            // Half the mech's own height, used to raise the target ray from its pivot to its
            // middle.
            selfMiddleOfHeight = selfSize.y * 0.5f;

            if (mechInfo.IsMainPlayer)
            {
                aimIcon.UIComponent.gameObject.SetActive(true);
            }
            // Set last so that Update never runs on references still being looked up.
            isInitialized = true;
        }

        private void OnDestroy()
        {
            // The reloading indicator lives on the shared UI, so it is hidden when this mech goes
            // away.
            if (aimIcon != null && aimIcon.Reloading != null && aimIcon.Reloading.activeSelf)
            {
                aimIcon.Reloading.SetActive(false);
            }
        }

        private void Update()
        {
            // Only the main player's mech drives the reticle and auto-fire.
            if (!isInitialized || !mechInfo.IsMainPlayer)
            {
                return;
            }

            float deltaTime = Time.deltaTime;

            Aim.CameraForward = cameraTransform.forward;
            Aim.CameraPosition = cameraTransform.position;
            // A point ahead of the camera, past its follow distance plus 11 units along the
            // forward axis.
            Aim.CameraStartPositionForRaycast = Aim.CameraPosition + Aim.CameraForward * (cameraControl.Distance + 11f);

            // Shown only while every auto-fire gun is reloading at the same time.
            if (GunReloadingCheck())
            {
                if (!aimIcon.Reloading.activeSelf)
                {
                    aimIcon.Reloading.SetActive(true);
                }
            }
            else if (aimIcon.Reloading.activeSelf)
            {
                aimIcon.Reloading.SetActive(false);
            }

            if (aimControl.Target == null)
            {
                fireRangeAssistant.Display(false);
                if (aimIcon.UIComponent.gameObject.activeSelf)
                {
                    aimIconRectTransform.anchoredPosition = Vector2.zero;
                    aimIcon.UIComponent.gameObject.SetActive(false);
                }

                // Target got destroyed
                if (targetStatus != null && targetStatus.IsDead)
                {
                    // When there is no target and the cached status reports dead, the reticle
                    // colour and the cached status are reset once.
                    aimIcon.ResetColor();
                    targetStatus = null;
                }

                // This stores null, so the next locked target, even the same one, runs the
                // target-changed setup again.
                previousTarget = aimControl.Target;
                Aim.IsOnTarget = false;

                // Arms reset rotation
                ArmsRoot.localRotation = Quaternion.Slerp(ArmsRoot.localRotation, initArmsRotation, deltaTime * 8);

                Ray ray = new Ray(cameraTransform.position, cameraTransform.forward);
                RaycastHit hit;

                // Only Environment and Ground stop this ray. With no hit, the aim point is 1000
                // units along the camera's forward axis, and IsOnTarget is true either way.
                if (Physics.Raycast(ray, out hit, 1000, environmentLayer))
                {
                    Aim.Position = hit.point;
                    Aim.IsOnTarget = true;
                    Aim.Vector = Aim.Position - cameraTransform.position;
                }
                else
                {
                    Aim.IsOnTarget = true;
                    Aim.Vector = ray.direction * 1000;
                    Aim.Position = cameraTransform.position + Aim.Vector;
                }
            }
            else
            {
                // Target changed
                if (previousTarget != aimControl.Target)
                {
                    targetMechInfo = aimControl.Target.GetComponent<MechInfo>();
                    targetStatus = aimControl.Target.GetComponent<Status>();

                    // Target definition hasn't been set
                    if (targetMechInfo.Definition == null)
                    {
                        // previousTarget is not updated here, so the lookup repeats next frame
                        // until the target's Definition is set.
                        return;
                    }
                    previousTarget = aimControl.Target;
                    targetSize = targetMechInfo.Definition.Size;
                    middleOfTarget = targetSize.y * 0.5f;
                    // The range helper is refreshed only when the target changes, using the
                    // distance at that moment.
                    fireRangeAssistant.UpdateRange(aimControl.Target, aimControl.TargetDistance);
                }

                Vector3 targetMiddlePos = aimControl.Target.position;
                targetMiddlePos.y += middleOfTarget;

                Vector3 armsEulerAngles = initArmsEulerAngles;
                Vector3 armsPosition = ArmsRoot.position;
                float distanceToCenter = (Aim.Position - armsPosition).magnitude;
                float verticalOffset = Aim.Position.y - armsPosition.y;
                // Pitch toward last frame's aim point: the asin of height difference over
                // distance, in degrees, negated and added to the rest pitch. An aim point 10 units
                // above the arms at a distance of 20 gives asin(0.5) = 30, so -30 degrees is
                // added.
                armsEulerAngles.x = (-Mathf.Asin(verticalOffset / distanceToCenter) * Mathf.Rad2Deg) + initArmsEulerAngles.x;
                // Both branches ease the arms by deltaTime * 8 of the remaining angle each frame,
                // which is about 13% per frame at 60 fps.
                ArmsRoot.localRotation = Quaternion.Slerp(ArmsRoot.localRotation, Quaternion.Euler(armsEulerAngles), deltaTime * 8);

                Vector3 selfPosition = mechRoot.position;
                selfPosition.y += selfMiddleOfHeight;
                Vector3 toTarget = targetMiddlePos - selfPosition;

                // Moves the ray origin half the mech's depth toward the target, so a depth of 4
                // moves it 2 units.
                selfPosition += toTarget.normalized * selfSize.z * 0.5f;

                // Aiming and auto-fire run only while the camera is in Normal mode.
                if (cameraControl.CameraMode == CameraMode.Normal)
                {
                    // Aim, reticle and fire state update only in Normal camera mode; in other
                    // modes they keep their last values.
                    if (isForceRotatedCamera)
                    {
                        isForceRotatedCamera = false;
                    }

                    // 讓 ray 有機會攻擊到玩家
                    bool isHitMech = false;
                    RaycastHit hit;
                    if (Physics.Raycast(selfPosition, toTarget, out hit, 1000, commonDetectLayer))
                    {
                        // The target counts as visible only if the first thing this ray meets is
                        // on the Default layer rather than on Environment, Ground or AntiStuck.
                        isHitMech = hit.transform.gameObject.layer == playerLayer;
                    }

                    // IsTargetInWeaponRange also writes each gun's IsInFireRange flag as it goes.
                    bool isInRange = IsTargetInWeaponRange(aimControl.TargetDistance);
                    fireRangeAssistant.Display(isInRange);

                    Status searchedStatus = null;
                    if (isHitMech)
                    {
                        // Searched only when the ray reached a mech; the target's parts are picked
                        // by angle with a limit of 15.
                        searchedStatus = searchTargetControl.GetNearestExoPartByAngle(targetMechInfo.MechStatus, 15f, true);
                    }

                    if (searchedStatus != null)
                    {
                        if (!Aim.IsOnAttachment)
                        {
                            Aim.IsOnAttachment = true;
                        }

                        if (searchedStatus is SpaceEntityStatus)
                        {
                            // A SpaceEntityStatus part aims at the target's vertical middle
                            // instead of at the part's pivot.
                            Aim.Position = targetMiddlePos;
                        }
                        else
                        {
                            BoxCollider targetCollider = searchedStatus.GetComponent<BoxCollider>();
                            Aim.Position = searchedStatus.transform.position;
                            // TransformDirection applies only the part's rotation to the collider
                            // center, not its scale.
                            if (targetCollider != null)
                            {
                                // Aims at the collider's center, offset from the part's pivot.
                                Aim.Position += searchedStatus.transform.TransformDirection(targetCollider.center);
                            }
                        }
                        aimIcon.SetUIPosition(Aim.Position);

                        // StartShoot is called on every auto-fire gun each frame while a part is
                        // found.
                        AutoFire();

                        // The reticle shows only when some gun's range covers the target distance.
                        if (isInRange)
                        {
                            if (!aimIcon.UIComponent.gameObject.activeSelf)
                            {
                                aimIcon.UIComponent.gameObject.SetActive(true);
                            }
                        }
                        else if (aimIcon.UIComponent.gameObject.activeSelf)
                        {
                            aimIcon.UIComponent.gameObject.SetActive(false);
                        }

                        // Firing colour is used while any gun on any side is firing.
                        if (GunFiredCheck())
                        {
                            aimIcon.SetFiringColor();
                        }
                        else
                        {
                            aimIcon.ResetColor();
                        }
                    }
                    else
                    {
                        if (aimIcon.UIComponent.gameObject.activeSelf)
                        {
                            aimIcon.UIComponent.gameObject.SetActive(false);
                        }

                        if (Aim.IsOnAttachment)
                        {
                            Aim.IsOnAttachment = false;
                        }

                        // Same camera fallback as in the no-target case; after it, auto-fire guns
                        // stop and the reticle returns to the center.
                        Ray ray = new Ray(cameraTransform.position, cameraTransform.forward);
                        RaycastHit raythit;

                        if (Physics.Raycast(ray, out raythit, 1000, environmentLayer))
                        {
                            Aim.Position = raythit.point;
                            Aim.IsOnTarget = true;
                            Aim.Vector = Aim.Position - cameraTransform.position;
                        }
                        else
                        {
                            Aim.IsOnTarget = true;
                            Aim.Vector = ray.direction * 1000;
                            Aim.Position = cameraTransform.position + Aim.Vector;
                        }

                        CeaseFire();
                        aimIcon.ResetColor();
                        aimIconRectTransform.anchoredPosition = Vector2.zero;
                    }
                }
            }
        }

        private bool GunFiredCheck()
        {
            foreach (IMechGun[] gunSet in guns.Values)
            {
                foreach (IMechGun gun in gunSet)
                {
                    if (gun.GunState == WeaponState.Firing)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Check whether all auto-fire guns are reloading.
        /// </summary>
        private bool GunReloadingCheck()
        {
            // Starts true and is ANDed per auto-fire gun. The break only leaves the current side's
            // loop, but once the value is false the result stays false. Two auto-fire guns
            // reloading gives true; one reloading and one firing gives false.
            bool isReloading = true;
            int reloadCount = 0;

            foreach (IMechGun[] gunSet in guns.Values)
            {
                for (int i = 0; i < gunSet.Length; i++)
                {
                    if (gunSet[i].IsAutoFire)
                    {
                        isReloading &= gunSet[i].GunState == WeaponState.Reloading;
                        reloadCount++;

                        if (!isReloading)
                        {
                            break;
                        }
                    }
                }
            }

            // With no auto-fire guns, reloadCount stays 0 and the result is false.
            return reloadCount > 0 && isReloading;
        }

        private bool IsTargetInWeaponRange(float checkDistance)
        {
            foreach (IMechGun[] gunSet in guns.Values)
            {
                for (int i = 0; i < gunSet.Length; i++)
                {
                    // Returns at the first gun whose range covers the distance; guns checked
                    // before it are left marked out of range.
                    gunSet[i].IsInFireRange = (checkDistance <= gunSet[i].Range) && Aim.IsOnTarget;
                    if (gunSet[i].IsInFireRange)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when every registered gun is destroyed, and also when no guns are registered at
        /// all.
        /// </summary>
        public bool IsDisarmed()
        {
            foreach (IMechGun[] gunSet in guns.Values)
            {
                foreach (IMechGun gun in gunSet)
                {
                    if (gun.GunState != WeaponState.Destroyed)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public void SetSideGuns(List<Firearm> gunsSet, List<WeaponAttachment> weaponAttachments, EquipSide side)
        {
            SetupGuns(gunsSet, weaponAttachments, side);
            guns[side] = sideGuns;
        }

        private void SetupGuns(IReadOnlyList<Firearm> gunsSet, IReadOnlyList<WeaponAttachment> weaponAttachments, EquipSide side)
        {
            // weaponAttachments is read in step with gunsSet, so it needs at least as many
            // entries. Each gun is given its side and its index.
            sideGuns = new IMechGun[gunsSet.Count];
            for (int i = 0; i < gunsSet.Count; i++)
            {
                sideGuns[i] = gunsSet[i];
                sideGuns[i].Setup(mechRoot, weaponAttachments[i], this, side, i);
            }
        }

        public void SetupAntiTargetedSkill(AntiTargetedSkill skill)
        {
            antiTargetedSkill = skill;
        }

        public void AutoFire()
        {
            // Does nothing until SortGuns has built the list, and nothing while the component is
            // disabled or the anti-targeted skill is in use.
            if (!enabled || autoFireGuns == null || (antiTargetedSkill != null && antiTargetedSkill.IsUsing))
            {
                return;
            }

            for (int i = 0; i < autoFireGuns.Length; i++)
            {
                autoFireGuns[i].StartShoot();
            }
        }

        /// <summary>
        /// Splits the guns into auto-fire and non-auto-fire lists.
        /// </summary>
        public void SortGuns()
        {
            List<IMechGun> autoFireList = new List<IMechGun>();
            List<IMechGun> nonAutoFireList = new List<IMechGun>();

            foreach (IMechGun[] gunSet in guns.Values)
            {
                for (int i = 0; i < gunSet.Length; i++)
                {
                    if (gunSet[i].IsAutoFire)
                    {
                        autoFireList.Add(gunSet[i]);
                    }
                    else
                    {
                        nonAutoFireList.Add(gunSet[i]);
                    }
                }
            }
            // Must be run again after any SetSideGuns call, or these lists keep the guns that were
            // registered before it.
            autoFireGuns = autoFireList.ToArray();
            nonAutoFireGuns = nonAutoFireList.ToArray();
        }

        /// <summary>
        /// Fires one randomly chosen non-auto-fire weapon.
        /// </summary>
        public void RandomlyFireNonAutoWeapon()
        {
            // nonAutoFireGuns must already exist, which means SortGuns has run.
            if (!enabled || (antiTargetedSkill != null && antiTargetedSkill.IsUsing) || nonAutoFireGuns.Length == 0)
            {
                return;
            }

            // Integer Random.Range excludes the maximum, so the index runs from 0 to Length - 1.
            int randomNum = Random.Range(0, nonAutoFireGuns.Length);
            nonAutoFireGuns[randomNum].StartShoot();
        }

        public void CeaseFire()
        {
            foreach (IMechGun[] gunSet in guns.Values)
            {
                for (int i = 0; i < gunSet.Length; i++)
                {
                    // Only auto-fire guns are stopped; manual guns are not told to stop.
                    if (gunSet[i].IsAutoFire)
                    {
                        gunSet[i].StopShoot();
                    }
                }
            }
        }

        public void RemoteFire(float deltaTime, EquipSide side, int gunIndex, Quaternion weaponRotation)
        {
            if (!guns.ContainsKey(side) || !enabled)
            {
                return;
            }
            // side and gunIndex address the array that SetSideGuns stored for that side, in the
            // order SetupGuns was given.
            guns[side][gunIndex].Fire(deltaTime, weaponRotation);
        }
    }
}
