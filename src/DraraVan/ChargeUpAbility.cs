/*
 * Shows a shrinking scope icon while the ability button is held, and fires the weapon each time a
 * full FireRate interval passes. After every shot the charge starts again. OnButtonDown starts
 * charging and highlights this button, and OnUpdate drives the icon size and the shot. OnButtonUp,
 * OnDestroy and Reset hide the icon and release all buttons. Init must run before any of these,
 * because it finds the icon under the tagged main UI.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DraraVan
{
    [Serializable]
    public class ChargeUpAbility : WeaponSpecialAbility
    {
        private Image sniperAimIcon;
        private GameObject sniperAimIconGameObject;
        private RectTransform sniperAimIconRectTransform;

        private bool isCharging;
        private float chargeStartTime;

        protected override void Init()
        {
            var mainUITransform = GameObject.FindWithTag("Main UI").transform;
            sniperAimIcon = mainUITransform.Find("Canvas/Aim Icon/Sniper Scope").GetComponent<Image>();
            sniperAimIconGameObject = sniperAimIcon.gameObject;
            sniperAimIconRectTransform = sniperAimIconGameObject.GetComponent<RectTransform>();
        }

        public override void OnUpdate()
        {
            if (!isCharging)
            {
                return;
            }

            // percentage is 0 at button down and 1 after one FireRate. With FireRate 2 and 1
            // second elapsed it is 0.5, giving a size of Lerp(80, 30, 0.5) = 55; because
            // Mathf.Lerp clamps, the size stays at 30 once the charge passes 1.
            float percentage = (Time.time - chargeStartTime) / weapon.FireRate;

            float targetSize = Mathf.Lerp(80f, 30f, percentage);
            sniperAimIconRectTransform.sizeDelta = new Vector2(targetSize, targetSize);

            if (percentage > 1f)
            {
                sniperAimIcon.color = Color.red;

                // With no ammo left the charge ends as if the button were released, which hides
                // the icon and releases the other buttons.
                if (weapon.CurrentAmmo > 0)
                {
                    weapon.StartShoot();

                    // Restarting the timer means the next shot needs another full FireRate
                    // interval of holding.
                    chargeStartTime = Time.time;
                    sniperAimIcon.color = Color.green;
                }
                else
                {
                    OnButtonUp();
                }
            }
        }

        public override void OnButtonDown()
        {
            isCharging = true;

            chargeStartTime = Time.time;
            sniperAimIconGameObject.SetActive(true);
            sniperAimIcon.color = Color.green;

            WeaponTypeGenerator.Instance.SetButtonHighlight(buttonIndex);
        }

        public override void OnButtonUp()
        {
            isCharging = false;

            Reset();
        }

        public override void OnDestroy()
        {
            Reset();
        }

        public override void Reset()
        {
            isCharging = false;

            sniperAimIconGameObject.SetActive(false);

            WeaponTypeGenerator.Instance.ResetAllButtons();
        }
    }
}
