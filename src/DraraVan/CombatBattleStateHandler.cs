/*
 * Greys out a button and its images while a polled condition holds and restores them when it
 * stops. LateUpdate calls UnavailableCheck every frame and acts only when the result differs from
 * the button's current interactable state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DraraVan
{
    public class CombatBattleStateHandler : MonoBehaviour
    {
        public delegate bool UnavailableCheckHandler();
        public Button HandledButton;
        public Image[] HandledImages;
        public UnavailableCheckHandler UnavailableCheck;
        private Color[] originalImageColor;
        /// <summary>
        /// Applied to every handled image while the button is unavailable.
        /// </summary>
        private Color unavailableColor = new Color(0.7f, 0.7f, 0.7f, 0.55f);

        /// <summary>
        /// HandledButton is replaced by the Button on this object. The image colors are captured
        /// once, in the same order as HandledImages, so that they can be restored later.
        /// </summary>
        void Start()
        {
            this.HandledButton = GetComponent<Button>();
            if (this.HandledImages != null)
            {
                this.originalImageColor = new Color[this.HandledImages.Length];
                for (int i = 0; i < this.HandledImages.Length; i++)
                {
                    this.originalImageColor[i] = this.HandledImages[i].color;
                }
            }
        }

        void LateUpdate()
        {
            if (this.UnavailableCheck != null && this.UnavailableCheck())
            {
                // Acting only on a change keeps the saved original colors from being overwritten
                // by the grey.
                if (this.HandledButton.interactable)
                {
                    this.HandledButton.interactable = false;
                    for (int i = 0; i < this.HandledImages.Length; i++)
                    {
                        this.HandledImages[i].color = this.unavailableColor;
                    }
                }
            }
            else if (!this.HandledButton.interactable)
            {
                this.HandledButton.interactable = true;
                for (int i = 0; i < this.HandledImages.Length; i++)
                {
                    this.HandledImages[i].color = this.originalImageColor[i];
                }
            }
        }
    }
}
