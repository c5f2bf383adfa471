/*
 * Runs the match search screen: SearchMatch sends the request, refreshes the battle button,
 * restarts a seconds counter and shows a random estimate. The counter stops on cancel, on
 * disabling the cancel button, or when the app is paused, which cancels the search; after 300
 * seconds it fires the cancel button's click handlers as a timeout.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DraraVan;

namespace IxsaNia
{
	public class MatchmakingUIControl : MonoBehaviour
	{
		public static MatchmakingUIControl Instance;

		[SerializeField]
		Button cancelSearchMatchButton;
		[SerializeField]
		Text searchMatchSecNumber;
		[SerializeField]
		Text searchMatchEST;

		Coroutine searchCountCoroutine;
		/// <summary>
		/// Precomputed "1s" to "300s" labels, so the counter formats no string each second; the
		/// array length is also the timeout in seconds.
		/// </summary>
		readonly string[] secondsText = new string[300];
		string ESTTextFormat = "[EST. {0}s]";

		void Awake()
		{
			Instance = this;
			for (int i = 0; i < secondsText.Length; i++)
			{
				secondsText[i] = string.Format("{0}s", i + 1);
			}
		}

		void OnDestroy()
		{
			Instance = null;
		}

		void OnApplicationPause(bool pause)
		{
			if (pause)
			{
				CancelSearchMatch();
			}
		}

		public void SearchMatch()
		{
			cancelSearchMatchButton.interactable = true;
			MatchmakingControl.Instance.RequestMatch();
			UIController.Instance.LobbyManager.CheckBattleBtn();

			if (searchCountCoroutine != null)
			{
				StopCoroutine(searchCountCoroutine);
			}
			searchCountCoroutine = StartCoroutine(StartMatchSearchCount());

			// Int Range excludes 11, so the estimate is 5 to 10.
			UpdateESTNumber(UnityEngine.Random.Range(5, 11).ToString());
		}

		public void CancelSearchMatch()
		{
			MatchmakingControl.Instance.CancelMatchRequest();
			UIController.Instance.LobbyManager.CheckBattleBtn();
			StopSearchTimeoutJob();
		}

		public void DisableCancelSearchMatchButton()
		{
			cancelSearchMatchButton.interactable = false;
			StopSearchTimeoutJob();
		}

		public void SearchMatchTimeout()
		{
			// The timeout goes through whatever listeners the cancel button has.
			cancelSearchMatchButton.onClick.Invoke();
			StopSearchTimeoutJob();
		}

		void StopSearchTimeoutJob()
		{
			if (searchCountCoroutine != null)
			{
				StopCoroutine(searchCountCoroutine);
			}
		}

		IEnumerator StartMatchSearchCount()
		{
			int sec = 0;
			WaitForSeconds waitFor1Sec = new WaitForSeconds(1f);
			do
			{
				searchMatchSecNumber.text = secondsText[sec];
				yield return waitFor1Sec;
				sec++;
			} while (sec < secondsText.Length);

			SearchMatchTimeout();
		}

		public void UpdateESTNumber(string number)
		{
			searchMatchEST.text = string.Format(ESTTextFormat, number);
		}
	}
}
