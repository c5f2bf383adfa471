/*
 * Screen-space health bar for another mech: SetTeamIdentification tints it by team, and
 * OnDisplayed restores full alpha and can start an automatic fade. The fade lowers the alpha of
 * every listed image and text over a set duration after a delay. When it finishes, it clears the
 * inherited IsUpdatePosition flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace DraraVan
{
	public class EnemyHitpointBar : ConvertToScreenUI
	{
	    [SerializeField] private AnimatedEnergyBar energyBar;
		[SerializeField] private Image teamIdentificationImage;
		[SerializeField] private Color enemyColor = Color.white;
		[SerializeField] private Color allyColor = Color.white;
		[SerializeField] private Image[] fadeOutImages;
		[SerializeField] private Text[] fadeOutTexts;
		public float FadeOutDuration;
		public float FadeOutDelay;
		public bool AutoFadeOut = true;
		public Text EnemyNameUI;
		public Text DamageText;
		public GameObject StaminaGO;
		
		private Color temporaryColor;
		private Coroutine fadeOutCoroutine;

		/// <summary>
		/// Team color goes both to the identification image and to the energy bar fill.
		/// </summary>
		public void SetTeamIdentification(bool isAlly)
		{
			if (isAlly)
			{
				this.teamIdentificationImage.color = this.allyColor;
				this.energyBar.SetBarColor(this.allyColor);
			}
			else
			{
				this.teamIdentificationImage.color = this.enemyColor;
				this.energyBar.SetBarColor(this.enemyColor);
			}
		}

		protected override void OnDisplayed()
		{
			for (int i = 0; i < this.fadeOutImages.Length; i++)
			{
				this.temporaryColor = this.fadeOutImages[i].color;
				// The image named "Reduce Amount" is reset to half alpha; every other image is
				// reset to fully opaque.
				this.temporaryColor.a = this.fadeOutImages[i].gameObject.name == "Reduce Amount" ? 0.5f : 1f;
				this.fadeOutImages[i].color = this.temporaryColor;
			}
			for (int i = 0; i < this.fadeOutTexts.Length; i++)
			{
				this.temporaryColor = this.fadeOutTexts[i].color;
				this.temporaryColor.a = 1f;
				this.fadeOutTexts[i].color = this.temporaryColor;
			}
			// StartCoroutine needs the object to be active in the hierarchy, so the fade is
			// started only then; any fade already running is stopped first.
			if (this.AutoFadeOut && this.gameObject.activeSelf)
			{
				if (this.fadeOutCoroutine != null)
				{
					this.StopCoroutine(this.fadeOutCoroutine);
				}
	            if (this.gameObject.activeInHierarchy)
	            {
	                this.fadeOutCoroutine = this.StartCoroutine(this.StartFadeOut(this.FadeOutDuration, this.FadeOutDelay));
	            }
			}
		}

		public void FadeOut(float duration, float delay)
		{
			this.StartCoroutine(this.StartFadeOut(duration, delay));
		}

		private IEnumerator StartFadeOut(float duration, float delay)
		{
			yield return new WaitForSeconds(delay);
			float t = 0;
			float startTime = Time.time;
			while (t < 1)
			{
				// t goes from 0 to 1 over the duration; for example, 0.5 s into a 2 s fade gives t
				// = 0.25 and an alpha cap of 0.75.
				t = (Time.time - startTime) / duration;
				for (int i = 0; i < this.fadeOutImages.Length; i++)
				{
					this.temporaryColor = this.fadeOutImages[i].color;
					float maxAlpha = Mathf.Lerp(1f, 0f, t);
					// The fade only lowers alpha, so the half-alpha "Reduce Amount" image stays at
					// 0.5 until the cap drops below it.
					if (maxAlpha < this.temporaryColor.a)
					{
						this.temporaryColor.a = maxAlpha;
					}
					this.fadeOutImages[i].color = this.temporaryColor;
				}
				for (int i = 0; i < this.fadeOutTexts.Length; i++)
				{
					this.temporaryColor = this.fadeOutTexts[i].color;
					float maxAlpha = Mathf.Lerp(1f, 0f, t);
					if (maxAlpha < this.temporaryColor.a)
					{
						this.temporaryColor.a = maxAlpha;
					}
					this.fadeOutTexts[i].color = this.temporaryColor;
				}
				yield return null;
			}
			// Runs only after t reaches 1, when every element is fully transparent.
			this.IsUpdatePosition = false;
		}
	}
}
