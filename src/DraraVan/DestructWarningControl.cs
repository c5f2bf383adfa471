/*
 * Shows a short self-destruct countdown and then calls DestructAction. StartCountdown restarts the
 * countdown and sets IsProcessing; Cancel stops it and hides the UI. Init shows the control button
 * and clears IsProcessing, while a completed countdown hides both the button and the UI before
 * calling the action. Instance is set in Awake and cleared in OnDestroy.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace DraraVan
{
	public class DestructWarningControl : MonoBehaviour
	{
		[SerializeField] private GameObject controlButton;
		[SerializeField] private GameObject UIRoot;
		[SerializeField] private Text countdownText;
		[SerializeField] private AudioSource countdownSource;
	    private Coroutine counrdownCoroutine;
		public bool IsProcessing
		{
			get;
			private set;
		}

		public static DestructWarningControl Instance;
		public Action DestructAction;
		void Awake ()
		{
			DestructWarningControl.Instance = this;
		}

		void OnDestroy ()
		{
			DestructWarningControl.Instance = null;
		}

		public void Init ()
		{
			this.controlButton.SetActive (true);
			this.IsProcessing = false;
		}

		public void DisableControlButton()
		{
			this.controlButton.SetActive(false);
		}

		public void StartCountdown ()
		{
	        // Stopping any running countdown first means only one countdown is active, and a
	        // restart begins again from the top.
	        if (this.counrdownCoroutine != null)
	        {
	            this.StopCoroutine(this.counrdownCoroutine);
	        }
			this.IsProcessing = true;
	        this.counrdownCoroutine = this.StartCoroutine (this.Countdown ());
		}

		public void Cancel ()
		{
	        if (this.counrdownCoroutine != null)
	        {
	            this.StopCoroutine(this.counrdownCoroutine);
	        }
			this.IsProcessing = false;
			// Cancel leaves controlButton as it is, so the player can start again.
			this.UIRoot.SetActive (false);
		}

		private IEnumerator Countdown ()
		{
			this.UIRoot.SetActive (true);
	        // Shows 2 and then 1, each for one second with a beep. The display then changes to 0
	        // with a final beep, so the action fires about 2.2 seconds after the start.
	        for (var time = 2f; time > 0; time--)
	        {
	            this.countdownText.text = time.ToString();
				this.countdownSource.Play();
	            yield return new WaitForSeconds(1);
	        }
			this.countdownSource.Play();
			this.countdownText.text = "0";
			yield return new WaitForSeconds (0.2f);
			this.controlButton.SetActive (false);
			this.UIRoot.SetActive (false);

			// DestructAction is optional; with no handler assigned, the countdown just ends.
			if (this.DestructAction != null)
			{
				this.DestructAction ();
			}
		}
	}
}
