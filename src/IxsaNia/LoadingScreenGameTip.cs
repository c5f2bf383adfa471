/*
 * Shows one tip, an optional image and text, on the loading screen, starting from a random entry
 * and, when carousel mode is on, moving to the next every tipStayTime seconds with wraparound.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace IxsaNia
{
	public class LoadingScreenGameTip : MonoBehaviour
	{
		[SerializeField]
		float tipStayTime = 5f;
		[SerializeField]
		bool isCarousel = true;
		[SerializeField]
		GameTipPack[] tips;
		[SerializeField]
		RawImage displayTexture;
		[SerializeField]
		Text displayTip;

		float carouselTimer = 0f;
		int currentTipIndex = 0;

		void Start()
		{
			// With an empty list Range(0, 0) returns 0 and GoTip returns before indexing.
			this.currentTipIndex = UnityEngine.Random.Range(0, tips.Length);
			GoTip(this.currentTipIndex);
		}

		void Update()
		{
			if(!isCarousel)
			{
				return;
			}
			this.carouselTimer += Time.deltaTime;
			if (this.carouselTimer < tipStayTime)
			{
				return;
			}
			this.carouselTimer = 0f;
			NextTip();
		}

		public void NextTip()
		{
			this.currentTipIndex++;
			if (currentTipIndex >= tips.Length)
			{
				currentTipIndex = 0;
			}
			GoTip(this.currentTipIndex);
		}

		public void PreviousTip()
		{
			this.currentTipIndex--;
			if (currentTipIndex < 0)
			{
				currentTipIndex = tips.Length - 1;
			}
			GoTip(currentTipIndex);
		}

		void GoTip(int index)
		{
			if (this.tips.Length == 0)
			{
				return;
			}

			// Resetting here gives a manually chosen tip its full stay time.
			this.carouselTimer = 0f;

			if (tips[index].Texture != null)
			{
				this.displayTexture.texture = tips[index].Texture;
				if (!displayTexture.enabled)
				{
					displayTexture.enabled = true;
				}
			}
			else
			{
				if (displayTexture.enabled)
				{
					displayTexture.enabled = false;
				}
			}

			// An empty tip string leaves the previous text showing, while a missing texture hides
			// the image.
			if (displayTip != null && !string.IsNullOrEmpty(tips[index].Tip))
			{
				displayTip.text = tips[index].Tip;
			}
		}
	}

	[Serializable]
	public class GameTipPack
	{
		public Texture Texture;
		public string Tip;
	}
}
