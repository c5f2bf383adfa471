/*
 * Drives one weapon button in the HUD. It shows ammo, reload progress, fire cooldown, availability
 * and range, and turns button input into shots or special-ability calls. Each frame, Update polls
 * the weapon and switches availability, unless a highlight has paused the check or a reload is
 * running. It also animates the reload fill and keeps calling StartShoot while the trigger is
 * held. SetWeapon must run before the first Update, which uses the weapon. Reload and SetDestroyed
 * also reset or end the special ability, so scope or charge state does not outlive the button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DraraVan
{
    public class WeaponStatusHandler : MonoBehaviour
    {
        [SerializeField]
        private Image ammo;
        [SerializeField]
        private Image weaponImage;
        [SerializeField]
        private Image frame;

        [SerializeField]
        private GameObject reloadText;

        [SerializeField]
        private GameObject brokenEntity;

        [SerializeField]
        private Image integratableBackground;

        [SerializeField]
        private GameObject autoType;
        [SerializeField]
        private GameObject manualType;

        [SerializeField]
        private Image FiredDurationBG;

        private readonly Color backgroundIdleColor = new Color(1f, 1f, 1f, 0.25f);
        private readonly Color specialAbilityBackgroundIdleColor = new Color(1f, 1f, 1f, 0.25f);
        private readonly Color workingColor = new Color(1f, 0.8f, 0f, 0.7f);
        private readonly Color frameIdleColor = new Color(1f, 1f, 1f, 0.38f);
        private readonly Color reloadColor = new Color(0.99f, 0.13f, 0.13f, 0.7f);
        private readonly Color weaponReloadColor = new Color(1f, 1f, 1f, 0.2f);
        private readonly Color backgroundReloadColor = new Color(0f, 0f, 0f, 0.5f);

        private Color originalAmmoColor;

        private bool isDestroyed;

        private Firearm weapon;
        private WeaponSpecialAbility specialAbility;

        public bool IsAvailable { get; private set; }

        private bool isOnReloading;

        private bool isAutoFire;

        private Coroutine reloadJob;

        /// <summary>
        /// Counts seconds into the current reload; Reload sets it to 0 before Update reads it.
        /// </summary>
        private float timePassthrough;
        private float currentReloadTime;

        private bool isStartShoot;

        private bool isPauseAvailableCheck;

        private bool isIntegratable;
        private bool isOnFiring;
        private float fireDuration;
        private bool currentTargetInRange;

        private void Awake()
        {
            timePassthrough = Time.time;
            originalAmmoColor = ammo.color;

            // Records whether the optional background exists; SetAvailable checks this before
            // recolouring it.
            isIntegratable = integratableBackground != null;
        }

        private void Update()
        {
            if (specialAbility != null)
            {
                specialAbility.OnUpdate();
            }

            // A highlight pause keeps buttons forced unavailable, and a running reload owns the
            // visuals, so polling is skipped in both cases.
            if (!isPauseAvailableCheck && !isOnReloading)
            {
                if (weapon.IsAvailable())
                {
                    if (!IsAvailable)
                    {
                        SetAvailable(true);
                    }
                }
                else
                {
                    if (IsAvailable)
                    {
                        SetAvailable(false);
                    }

                    // Losing availability drops a held trigger, so the player must press again.
                    if (isStartShoot)
                    {
                        isStartShoot = false;
                    }
                }
            }

            if (isOnFiring)
            {
                // The fill runs from 1 to 0 over one FireRate. With FireRate 0.5, the fill is 0.5
                // at 0.25 seconds; it is computed before fireDuration advances.
                FiredDurationBG.fillAmount = (weapon.FireRate - fireDuration) / weapon.FireRate;

                fireDuration += Time.deltaTime;
                if (FiredDurationBG.fillAmount <= 0f)
                {
                    isOnFiring = false;
                }
            }

            if (isOnReloading)
            {
                timePassthrough += Time.deltaTime;

                if (timePassthrough <= currentReloadTime)
                {
                    // For a 2 second reload, 0.5 seconds in gives a fill of 0.25.
                    ammo.fillAmount = Mathf.Lerp(0f, 1f, timePassthrough / currentReloadTime);
                }
                else
                {
                    if (isOnReloading)
                    {
                        // At the end of a reload the ammo colour is restored. The weapon image and
                        // background go back to their idle look only if the button is available.
                        isOnReloading = false;

                        reloadText.SetActive(false);
                        ammo.color = originalAmmoColor;

                        if (IsAvailable && weapon.IsAvailable())
                        {
                            weaponImage.color = Color.white;
                        }

                        if (IsAvailable && integratableBackground.gameObject.activeSelf)
                        {
                            integratableBackground.color = specialAbilityBackgroundIdleColor;
                        }
                    }
                }
            }
            else
            {
                // While not reloading, a held trigger calls StartShoot on every frame.
                if (isStartShoot)
                {
                    weapon.StartShoot();
                }
            }
        }

        public void SetWeapon(int index, Firearm firearm, WeaponSpecialAbility ability, bool autoFire)
        {
            weapon = firearm;

            if (ability != null)
            {
                specialAbility = ability;
                specialAbility.Setup(this, firearm, index);
            }

            isAutoFire = autoFire;

            // Manual-fire buttons show the background, frame and manual marker; auto-fire buttons
            // show only the auto marker.
            if (!isAutoFire)
            {
                integratableBackground.gameObject.SetActive(true);
                frame.gameObject.SetActive(true);

                manualType.SetActive(true);
            }
            else
            {
                autoType.SetActive(true);
            }

            IsAvailable = true;
        }

        public void UpdateAmmo(float percentage)
        {
            if (!Mathf.Approximately(percentage, 1f))
            {
                frame.color = workingColor;
            }

            ammo.fillAmount = percentage;

            if (!isDestroyed)
            {
                ResetStatus();
            }
        }

        private void ResetStatus()
        {
            frame.color = frameIdleColor;
        }

        public void SetDestroyed()
        {
            // Setting the destroyed flag blocks further input and visual updates. Ending the
            // reload stops Update from animating the fill over the broken state.
            isDestroyed = true;
            weaponImage.color = Color.red;

            brokenEntity.SetActive(true);

            ammo.color = backgroundIdleColor;

            if (specialAbility != null)
            {
                specialAbility.OnDestroy();
            }

            isOnReloading = false;
        }

        public void OnFired()
        {
            // The cooldown fill is shown only for weapons with FireRate of at least 0.3 that still
            // have ammo.
            if (weapon.FireRate < 0.3f || weapon.CurrentAmmo <= 0)
            {
                return;
            }

            isOnFiring = true;
            fireDuration = 0f;
        }

        public void Reload(float reloadTime, int maxAmmo)
        {
            ammo.color = reloadColor;

            if (reloadText != null) reloadText.SetActive(true);

            if (integratableBackground.gameObject.activeSelf)
            {
                integratableBackground.color = backgroundReloadColor;
            }

            frame.color = frameIdleColor;
            weaponImage.color = weaponReloadColor;

            currentReloadTime = reloadTime;
            timePassthrough = 0f;
            isOnReloading = true;

            // Clearing the held trigger means firing must be pressed again after the reload. The
            // ability is reset so a scope or charge ends when reloading starts.
            isStartShoot = false;

            if (specialAbility != null)
            {
                specialAbility.Reset();
            }
        }

        public void PauseAvailableCheck(bool isPause)
        {
            isPauseAvailableCheck = isPause;
        }

        public void SetAvailable(bool available)
        {
            // IsAvailable always updates, but during a reload or after destruction the visuals are
            // left alone; the end of a reload repaints them.
            IsAvailable = available;

            if (isOnReloading || isDestroyed)
            {
                return;
            }

            weaponImage.color = IsAvailable ? Color.white : weaponReloadColor;

            if (isIntegratable)
            {
                integratableBackground.color = IsAvailable ? specialAbilityBackgroundIdleColor : backgroundReloadColor;
            }
        }

        public void SetWeaponIcon(Sprite icon)
        {
            weaponImage.sprite = icon;
        }

        public void WeaponFire(bool isFire)
        {
            // Auto-fire weapons ignore the button; input is also blocked before the match starts
            // and while a destruct warning is running. A release reaches the weapon even when the
            // button is unavailable, so a held trigger or charge always ends.
            if (isOnReloading || (isFire && !IsAvailable) || isDestroyed || isAutoFire || !MatchmakingControl.Instance.IsGameStarted || DestructWarningControl.Instance.IsProcessing)
            {
                return;
            }

            // Without an ability, a press sets a flag that Update turns into StartShoot each
            // frame, and a release stops the weapon at once.
            if (specialAbility == null)
            {
                isStartShoot = isFire;

                if (!isFire)
                {
                    weapon.StopShoot();
                }
            }
            else
            {
                if (isFire)
                {
                    specialAbility.OnButtonDown();
                }
                else
                {
                    specialAbility.OnButtonUp();
                }
            }
        }

        public void SetInFireRange()
        {
            if (!integratableBackground.gameObject.activeSelf)
            {
                return;
            }

            // The background is recoloured only when the in-range state changes.
            if (currentTargetInRange == weapon.IsInFireRange)
            {
                return;
            }

            currentTargetInRange = weapon.IsInFireRange;

            integratableBackground.color = weapon.IsInFireRange ? Color.green : specialAbilityBackgroundIdleColor;
        }

        public void CancelHighlightState()
        {
            // Needs a special ability; only abilities set the highlight that leads here.
            specialAbility.Reset();
        }

        public void TriggerReload()
        {
            weapon.TriggerReload();
        }
    }
}
