/*
 * Runs a short feed of broadcast messages inside a scroll view. AddMessage creates the prefab for
 * the message type under messageRoot and passes it the text and the ally flag. It then scrolls to
 * the bottom one frame later and restarts a single clear timer. Because that timer restarts with
 * every message, the whole feed is wiped 4 seconds after the latest message, not line by line.
 * Instance is set in Awake and cleared in OnDestroy, so it is null once this object is gone.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace DraraVan
{
    public class BroadcastMessageControl : MonoBehaviour
    {
        public enum MessageType
        {
            Common,
            Kill,
            Emotion,
        }

        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private GameObject commonMessagePrefab;
        [SerializeField] private GameObject killMessagePrefab;
        [SerializeField] private GameObject emotionMessagePrefab;
        [SerializeField] private Transform messageRoot;
        private Coroutine messageClearCoroutine;
        /// <summary>
        /// One wait object, created once and reused by every ClearMessages run; it sets the
        /// 4-second idle time before the feed is cleared.
        /// </summary>
        private WaitForSeconds waitForSeconds = new WaitForSeconds(4);

        public static BroadcastMessageControl Instance;
        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        public void AddMessage(string message, bool isAlly, MessageType messageType)
        {
            GameObject messageObj = this.GetMessagePrefab(messageType);
            // SetParent keeps the world transform by default, which can leave a scaled local size
            // under a canvas, so the scale is reset to one next.
            messageObj.transform.SetParent(this.messageRoot);
            messageObj.transform.localScale = Vector3.one;
            // Moving the new line to the last sibling places it at the bottom of the list, which
            // is where ScrollToBottom moves the view.
            messageObj.transform.SetAsLastSibling();
            messageObj.GetComponent<BroadcastMessageBase>().Say(message, isAlly);

            this.StartCoroutine(ScrollToBottom());

            // Only one clear timer exists at a time: the pending one is stopped before a new one
            // starts, so each message postpones the wipe by a full 4 seconds.
            if (this.messageClearCoroutine != null)
                this.StopCoroutine(this.messageClearCoroutine);
            this.messageClearCoroutine = this.StartCoroutine(this.ClearMessages());
        }

        private GameObject GetMessagePrefab(MessageType type)
        {
            switch (type)
            {
                case MessageType.Common:
                    return Instantiate(this.commonMessagePrefab);
                case MessageType.Kill:
                    return Instantiate(this.killMessagePrefab);
                case MessageType.Emotion:
                    return Instantiate(this.emotionMessagePrefab);
                default:
                    return null;
            }
        }

        private IEnumerator ScrollToTop()
        {
            yield return null;
            this.scrollRect.normalizedPosition = new Vector2(0, 1);
        }

        private IEnumerator ScrollToBottom()
        {
            // Waiting one frame lets the layout take in the new child before the position is set;
            // a normalized position of (0, 0) is the bottom.
            yield return null;
            this.scrollRect.normalizedPosition = new Vector2(0, 0);
        }

        private IEnumerator ClearMessages()
        {
            yield return this.waitForSeconds;
            foreach (Transform child in this.messageRoot)
            {
                var obj = child.gameObject;
                // Deactivating first hides the line at once, because Destroy only takes effect at
                // the end of the frame; that delay is also why destroying children during this
                // enumeration works.
                obj.SetActive(false);
                Destroy(obj);
            }
        }
    }
}
