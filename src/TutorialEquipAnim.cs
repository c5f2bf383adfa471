/*
 * One-time equip-drag animation panel whose close button appears only after the animation's length
 * has passed. Closing records the flag that TutorialTrigger reads to skip the panel later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;

public class TutorialEquipAnim : MonoBehaviour
{
    [SerializeField]
    private Button closeBtn;

    private WaitForSeconds waitForSeconds;

    private void Start()
    {
        closeBtn.onClick.AddListener(Close);
    }

    public void Show()
    {
        closeBtn.gameObject.SetActive(false);

        gameObject.SetActive(true);

        StartCoroutine(DelayShowCloseBtn());
    }

    private IEnumerator DelayShowCloseBtn()
    {
        if (waitForSeconds == null)
        {
            // The length of the animator's current layer-0 state is read on the first Show and
            // cached for later shows.
            float animLen = GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).length;
            waitForSeconds = new WaitForSeconds(animLen);
        }

        yield return waitForSeconds;

        closeBtn.gameObject.SetActive(true);
    }

    private void Close()
    {
        PlayerPrefs.SetInt("EquipAnim", 1);
        gameObject.SetActive(false);

        GameAnalytics.NewDesignEvent("Tutorial:ShowEquipDrag", 1f);

    }
}
