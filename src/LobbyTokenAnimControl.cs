/*
 * Plays a burst of token sprites flying from an origin point to the chest, then sets the chest
 * progress to the player's full token count once the flights should be over. The show coroutine
 * waits until all three login flags are true, spawns at most 20 pooled tokens one per 0.1 s, and
 * consumes GameMain's LastReceivedToken. StopUpdateToken halts both coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class LobbyTokenAnimControl : MonoBehaviour
{
    [HideInInspector]
    public bool CheckLoginUpgrade;
    [HideInInspector]
    public bool CheckLoginLevel;
    [HideInInspector]
    public bool CheckLoginLeague;

    [SerializeField]
    private float gatherTime = 0.2f;
    [SerializeField]
    private float chestTime = 0.5f;
    private float perCreateTime = 0.1f;

    [SerializeField]
    private GameObject tokenPrefab;
    [SerializeField]
    private Transform originTransform;
    [SerializeField]
    private Transform targetTransform;
    [SerializeField]
    private RectTransform animRoot;

    private List<TokenAnimation> animList;
    private WaitForSeconds waitForSeconds;

    private Coroutine updateCoroutine;
    private Coroutine showCoroutine;

    public void ShowReceivedTokenAnim()
    {
        if (showCoroutine != null)
        {
            StopCoroutine(showCoroutine);
        }

        showCoroutine = StartCoroutine(DelayShowReceivedTokenAnim());
    }

    public void StopUpdateToken()
    {

        if (showCoroutine != null)
        {
            StopCoroutine(showCoroutine);
        }

        if (updateCoroutine != null)
        {
            StopCoroutine(updateCoroutine);
        }
    }

    private IEnumerator DelayShowReceivedTokenAnim()
    {
        while (CheckLoginUpgrade == false || CheckLoginLeague == false || CheckLoginLevel == false)
        {
            yield return null;
        }

        if (animList == null)
            animList = new List<TokenAnimation>();

        if (waitForSeconds == null)
            waitForSeconds = new WaitForSeconds(perCreateTime);

        // Each token's spawn time plus its pause is the same. With 5 tokens, they spawn at 0 to
        // 0.4 s with pauses of 0.5 down to 0.1 s, so every pause ends 0.5 s in. With the default
        // times, the progress update follows 1.2 s after the start.
        int tokenAmount = Mathf.Min(20, GameMain.Instance.LastReceivedToken);
        float pauseTime = perCreateTime * tokenAmount;
        pauseTime += 0.1f;

        // Zeroed so a later call cannot replay the same tokens.
        GameMain.Instance.LastReceivedToken = 0;

        if (updateCoroutine != null)
            StopCoroutine(updateCoroutine);
        updateCoroutine = StartCoroutine(DelayUpdateTokenProgress(chestTime + gatherTime + pauseTime - 0.1f));

        Vector3 targetLocalPos = Vector3.zero;

        for (int i = 0; i < tokenAmount; i++)
        {
            pauseTime -= perCreateTime;

            // The pool grows only when more tokens are needed than were ever created.
            if (i >= animList.Count)
            {
                GameObject go = Instantiate(tokenPrefab, animRoot);
                go.transform.position = originTransform.position;
                go.transform.localScale = Vector3.one;
                animList.Add(go.GetComponent<TokenAnimation>());
            }

            // If the object has been deactivated, the current token is hidden and spawning stops.
            if (this.gameObject.activeInHierarchy == false)
            {
                animList[i].gameObject.SetActive(false);
                break;
            }

            float x = Random.Range(this.animRoot.rect.xMin, this.animRoot.rect.xMax);
            float y = Random.Range(this.animRoot.rect.yMin, this.animRoot.rect.yMax);

            targetLocalPos = new Vector3(x, y, 0);

            // As the first sibling, the newest token draws beneath those already flying.
            animList[i].transform.SetAsFirstSibling();
            animList[i].SetTokenAnim(pauseTime, gatherTime, chestTime, originTransform.position, targetLocalPos, targetTransform.position);

            yield return waitForSeconds;
        }

        showCoroutine = null;
    }

    private IEnumerator DelayUpdateTokenProgress(float delay)
    {
        yield return new WaitForSeconds(delay);

        UIController.Instance.LobbyManager.TokenChest.UpdateTokenProgress(GameMain.Instance.Player.Token);
    }


}
