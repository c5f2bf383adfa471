/*
 * Tints the aim reticle images. Start records each image's inspector colour. SetFiringColor paints
 * every image in firingColor, keeping that image's own recorded alpha scaled by 1.5. ResetColor
 * restores the recorded colours and the scale factor. Both public calls read the array filled in
 * Start, so Start must run before either of them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace DraraVan
{
    public class AimIconControl : ConvertToScreenUI
    {
        public GameObject Reloading;

        [SerializeField]
        private Image[] aimIconImages;
        [SerializeField]
        private Color firingColor = Color.red;

        private Color[] defaultImageColors;

        // fire 時稍微放大以提示使用者
        private float alphaScaler = 1;

        void Start()
        {
            defaultImageColors = new Color[aimIconImages.Length];

            for (int i = 0; i < aimIconImages.Length; i++)
            {
                defaultImageColors[i] = aimIconImages[i].color;
            }
        }

        public void ResetColor()
        {
            alphaScaler = 1;

            for (int i = 0; i < aimIconImages.Length; i++)
            {
                aimIconImages[i].color = defaultImageColors[i];
            }
        }

        public void SetFiringColor()
        {
            alphaScaler = 1.5f;
            SetColor(firingColor);
        }

        private void SetColor(Color color)
        {
            for (int i = 0; i < aimIconImages.Length; i++)
            {
                // Color is a struct passed by value, so only this local copy changes and
                // firingColor keeps its own alpha. For example, an image whose default alpha is
                // 0.4 is drawn at 0.6 while firing.
                color.a = defaultImageColors[i].a * alphaScaler;
                aimIconImages[i].color = color;
            }
        }
    }
}
