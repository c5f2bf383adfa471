/*
 * Reference-counted loading overlay. Each LoadingRequest adds one to a counter and each
 * LoadingCompleted removes one, and CheckLoadingCount re-evaluates the display after every change.
 * While the count is above zero the backdrop is shown, and the icon appears only after a delay run
 * by a coroutine. When the count reaches zero, both are hidden and any pending icon coroutine is
 * stopped. Awake publishes the component through the static Instance so other scripts can call it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ConnectLoadingScreen : MonoBehaviour {

	public static ConnectLoadingScreen Instance;

	[SerializeField]
	private GameObject alphaBg, loadingIcon;

    [SerializeField]
    private float delayShowIconTime = 0.2f;

	private Coroutine showIconCoroutine;
	private WaitForSeconds waitForSeconds;

	private int loadingCount = 0;

    void Awake() {
		Instance = this;
    }

    public void LoadingRequest() {
		loadingCount++;
		CheckLoadingCount();
    }

    public void LoadingCompleted() {
		loadingCount--;
		CheckLoadingCount();
    }

    public void ForceCloseLoadingScreen() {
        loadingCount = 0;
        CheckLoadingCount();
    }

    private void CheckLoadingCount() {
		// Extra LoadingCompleted calls would push the counter below zero, so it is clamped back to
		// zero.
		if (loadingCount < 0) {
			loadingCount = 0;
		}

		if (loadingCount > 0) {
			// Only the first request, while the backdrop is still hidden, starts the icon delay;
			// nested requests just raise the count.
			if (alphaBg.activeInHierarchy == false) {
				alphaBg.SetActive(true);

				if (showIconCoroutine == null) {
					if (loadingIcon.activeInHierarchy == false) {
						showIconCoroutine = StartCoroutine(ShowLoadingIcon());
					}
				}
			}
		} else {
			if (showIconCoroutine != null) {
				StopCoroutine(showIconCoroutine);
			}
			showIconCoroutine = null;
			CloseLoadingScreen();
		}
    }

	private IEnumerator ShowLoadingIcon() {
		// The wait object is created on first use and reused afterwards, so changing
		// delayShowIconTime later has no effect.
		if (waitForSeconds == null) {
			waitForSeconds = new WaitForSeconds(delayShowIconTime);
		}

		yield return waitForSeconds;

		loadingIcon.SetActive(true);
		showIconCoroutine = null;
	}

	private void CloseLoadingScreen() {
        alphaBg.SetActive(false);
        loadingIcon.SetActive(false);
	}
}
