/*
 * Tints an attachment's hit-point HUD renderers by the fraction of health left, and removes them
 * when the attachment is gone.
 */
using UnityEngine;

namespace DraraVan
{
    public class AttachmentHitpointHUD : MonoBehaviour
    {
        /// <summary>
        /// 高生命透明綠色、中生命透明黃色、低生命透明紅色。
        /// </summary>
        private struct HUDColor
        {
            public static readonly Color LowHP = new Color(1f, 0f, 0f, 0.75f);
            public static readonly Color MediumHP = new Color(1f, 1f, 0f, 0.75f);
            public static readonly Color HighHP = new Color(0f, 1f, 0f, 0.75f);
        }

        [SerializeField]
        private Renderer[] HUD;

        /// <summary>
        /// percentage is a 0 to 1 fraction. Above 0.67 is green, above 0.33 yellow, above 0 red,
        /// and 0 or less hides each renderer; 0.5, for example, gives yellow.
        /// </summary>
        public void SetHUDColor(float percentage)
        {
            for (int i = 0; i < HUD.Length; i++)
            {
                if (percentage > 0.67f)
                {
                    // Renderer.material gives each renderer its own material instance, so tinting
                    // one HUD does not change others that share the material.
                    HUD[i].material.color = HUDColor.HighHP;
                }
                else if (percentage > 0.33f && percentage <= 0.67f)
                {
                    HUD[i].material.color = HUDColor.MediumHP;
                }
                else if (percentage > 0f)
                {
                    HUD[i].material.color = HUDColor.LowHP;
                }
                else if (HUD[i].enabled)
                {
                    HUD[i].enabled = false;
                }
            }
        }

        public void RemoveHUD()
        {
            for (int i = 0; i < HUD.Length; i++)
            {
                // Deactivating first hides the HUD at once, since Destroy takes effect only at the
                // end of the frame.
                HUD[i].gameObject.SetActive(false);
                Destroy(HUD[i].gameObject);
            }
        }
    }
}
