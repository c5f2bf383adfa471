/*
 * Builds the HUD's weapon buttons and tracks which button holds the special-ability highlight.
 * AddWeapon creates a button, sets up its handler and gives it the next index, so each handler's
 * index matches its place in WeaponButtonHandlers until ClearTypes resets both. Abilities call
 * SetButtonHighlight to lock every other button unavailable, and ResetAllButtons to release them.
 * CancelHighlightButton sends a cancel to whichever handler holds the highlight. Instance points
 * to the live component from Awake until it is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DraraVan
{
    public class WeaponTypeGenerator : MonoBehaviour
    {
        public static WeaponTypeGenerator Instance;

        public List<WeaponStatusHandler> WeaponButtonHandlers = new List<WeaponStatusHandler>();

        [SerializeField]
        private GameObject root;

        [SerializeField]
        private GameObject weaponButton;

        [SerializeField]
        private Sprite[] weaponIcons;

        private string iconPrefix = "Icon_";

        private int buttonIndex;

        private int currentHighlightButtonIndex = -1;

        private void Awake()
        {
            if (root == null)
            {
                root = gameObject;
            }

            Instance = this;
        }

        /// <summary>
        /// Runs as a coroutine, checking once per frame and showing the buttons only after the
        /// match has started.
        /// </summary>
        private IEnumerator Start()
        {
            while (!MatchmakingControl.Instance.IsGameStarted)
            {
                yield return null;
            }

            root.SetActive(true);
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        public void ClearTypes()
        {
            WeaponButtonHandlers.Clear();

            buttonIndex = 0;

            foreach (Transform buttonTransform in root.transform)
            {
                // Destroy waits until the end of the frame, so each button is also hidden at once.
                // The deferral also leaves the child list intact during this loop.
                buttonTransform.gameObject.SetActive(false);

                Destroy(buttonTransform.gameObject);
            }
        }

        public WeaponStatusHandler AddWeapon(string iconName, Firearm firearm, Mech.Data.WeaponAttachment weapon)
        {
            var newButton = Instantiate(weaponButton);
            newButton.transform.SetParent(root.transform);
            newButton.transform.localScale = Vector3.one;

            var handler = newButton.GetComponent<WeaponStatusHandler>();

            handler.SetWeaponIcon(GetWeaponIcon($"{iconPrefix}{iconName}"));

            handler.SetWeapon
            (
                buttonIndex,
                firearm,

                weapon.Spec.SpecialAbility,
                weapon.Spec.IsAutoFire
            );

            WeaponButtonHandlers.Add(handler);

            buttonIndex++;

            return handler;
        }

        public void SetButtonHighlight(int buttonIndex)
        {
            // The highlighted button itself is left as it is. Every other button is paused and
            // forced unavailable, so its Update does not switch it back on.
            for (int i = 0; i < WeaponButtonHandlers.Count; i++)
            {
                if (buttonIndex == i)
                {
                    currentHighlightButtonIndex = buttonIndex;
                }
                else
                {
                    // try to keep buttons unavailable state
                    WeaponButtonHandlers[i].PauseAvailableCheck(true);
                    WeaponButtonHandlers[i].SetAvailable(false);
                }
            }
        }

        public void ResetAllButtons()
        {
            // This makes every button available, even one whose weapon cannot fire; once the pause
            // lifts, that button's Update re-checks and switches it off on the next frame.
            currentHighlightButtonIndex = -1;

            for (int i = 0; i < WeaponButtonHandlers.Count; i++)
            {
                WeaponButtonHandlers[i].PauseAvailableCheck(false);
                WeaponButtonHandlers[i].SetAvailable(true);
            }
        }

        public void CancelHighlightButton()
        {
            if (currentHighlightButtonIndex < 0)
            {
                return;
            }

            WeaponButtonHandlers[currentHighlightButtonIndex].CancelHighlightState();
        }

        private Sprite GetWeaponIcon(string iconName)
        {
            for (int i = 0; i < weaponIcons.Length; i++)
            {
                // Linear search by sprite name; it returns null when nothing matches, so the
                // button shows no icon.
                if (weaponIcons[i].name == iconName)
                {
                    return weaponIcons[i];
                }
            }

            return null;
        }

    }
}
