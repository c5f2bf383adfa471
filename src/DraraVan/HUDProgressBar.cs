/*
 * Fills a UI image to the given fraction, where 0 is empty and 1 is full.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DraraVan
{
    public class HUDProgressBar : MonoBehaviour
    {
        [SerializeField]
        private Image progressImage;

        public void SetProgress(float percentage)
        {
            progressImage.fillAmount = percentage;
        }
    }
}
