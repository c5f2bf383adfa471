#pragma warning disable 0649

using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;

namespace DraraVan
{
    public class BattleNotificationControl : MonoBehaviour
    {
        public static BattleNotificationControl Instance;

        public enum NotifyType
        {
            EnemyDestroyed, KillAssist,
            ZoneACaptured, ZoneBCaptured, ZoneCCaptured, ZoneDCaptured, ZoneECaptured
        }

        [SerializeField]
        private Animator notificationAnimator;
        [SerializeField]
        private Text notificationText;
        [SerializeField]
        private float displayDuration = 3f;

        private readonly Queue<NotifyType> notificationQueue = new Queue<NotifyType>();

        readonly string popupState = "NotificationPopup";
        readonly string fadeoutState = "NotificationFadeout";
        readonly Dictionary<NotifyType, string> notificationContent = new Dictionary<NotifyType, string>()
        {
            { NotifyType.EnemyDestroyed, "Enemy Destroyed"},
            { NotifyType.KillAssist, "Kill Assist"},
            { NotifyType.ZoneACaptured, "Zone A Captured"},
            { NotifyType.ZoneBCaptured, "Zone B Captured"},
            { NotifyType.ZoneCCaptured, "Zone C Captured"},
            { NotifyType.ZoneDCaptured, "Zone D Captured"},
            { NotifyType.ZoneECaptured, "Zone E Captured"}
        };

        private Coroutine fadeOutCoroutine;
        private WaitForSeconds waitForSeconds;
        /// <summary>
        /// This timer counts even while the queue is empty, so after a quiet spell a new
        /// notification shows on the next frame rather than waiting.
        /// </summary>
        private float timePassThrough;
        private float queueCheckDuration;

        private void Awake()
        {
            Instance = this;
            // The wait object is built once here, so changing displayDuration after Awake does not
            // change the fade delay.
            waitForSeconds = new WaitForSeconds(displayDuration);
            // The extra 0.5 seconds leaves room for the fade-out to play before the next popup.
            // For example, with 3 s on screen the queue is checked every 3.5 s.
            queueCheckDuration = displayDuration + 0.5f;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        void Update()
        {
            if (notificationQueue.Count > 0 && timePassThrough >= queueCheckDuration)
            {
                timePassThrough = 0;
                DisplayNotification(notificationQueue.Dequeue());
            }

            timePassThrough += Time.deltaTime;
        }

        public void AddNotification(NotifyType type)
        {
            notificationQueue.Enqueue(type);
        }

        private void DisplayNotification(NotifyType type)
        {
            // A fade still pending from an earlier popup is stopped, so it cannot fade out the new
            // text early.
            if (fadeOutCoroutine != null)
            {
                StopCoroutine(fadeOutCoroutine);
            }

            notificationText.text = notificationContent[type];
            notificationAnimator.Play(popupState);

            fadeOutCoroutine = StartCoroutine(DelayFadeout());
        }

        private IEnumerator DelayFadeout()
        {
            yield return waitForSeconds;

            notificationAnimator.Play(fadeoutState);
        }
    }
}
