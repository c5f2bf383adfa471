/*
 * Shows paged tutorial tips and pauses the game while they are open. ShowTip picks a tip set,
 * stops time by default, shows page 0 and marks the set as watched in PlayerPrefs. NextTip and
 * PreviousTip move the page index and switch the arrow and close buttons at each end. CloseTip
 * hides the panel and sets time back to normal. In non-debug builds the component destroys itself
 * for players who have any experience, so Instance is never set for them.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using UnityEngine.UI;
using IxsaNia;

namespace DraraVan
{
    public class BattleTip : SerializedMonoBehaviour
    {
        public enum TipDefine { HowToPlay, AttachmentDestructible, BattleGoal }

        public static BattleTip Instance;
        [SerializeField]
        private GameObject tipRoot;
        [SerializeField]
        private GameObject previousTip;
        [SerializeField]
        private GameObject nextTip;
        [SerializeField]
        private GameObject closeButton;
        [SerializeField]
        private RawImage displayTargetImage;
        [SerializeField]
        private Text displayTargetText;
        /// <summary>
        /// This is a dictionary field set in the inspector, which relies on the Odin
        /// SerializedMonoBehaviour base. A TipDefine with no entry is ignored by ShowTip.
        /// </summary>
        [SerializeField]
        private Dictionary<TipDefine, GameTipPack[]> tips;

        private static Dictionary<TipDefine, string> tipPlayerPrefsKeys = new Dictionary<TipDefine, string>()
        {
            { TipDefine.HowToPlay, "HowToPlay"},
            { TipDefine.AttachmentDestructible, "AttachmentDestructible"},
            { TipDefine.BattleGoal, "BattleGoal"}
        };

        private TipDefine targetTipDefine;
        private int currentTipIndex;

        private void Awake()
        {
            // Destroy takes effect at the end of the frame. The early return keeps Instance from
            // pointing at the doomed object.
            if (!Debug.isDebugBuild && GameMain.Instance.Player.CurrentExp > 0)
            {
                Destroy(gameObject);
                Resources.UnloadUnusedAssets();

                return;
            }
            Instance = this;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        public void ShowTip(TipDefine targetTip, bool pauseGame = true)
        {
            if (!tips.ContainsKey(targetTip))
            {
                return;
            }

            tipRoot.SetActive(true);
            currentTipIndex = 0;
            targetTipDefine = targetTip;

            if (pauseGame)
            {
                // ShowTip does not restore timeScale. CloseTip always sets it to 1, even when
                // ShowTip was called with pauseGame false.
                Time.timeScale = 0;
            }

            GoTip(currentTipIndex);

            if (tips[targetTipDefine].Length > 1)
            {
                nextTip.SetActive(true);
            }

            // The close button starts visible only for a one-page set. With more pages it appears
            // once NextTip reaches the last page. The set is marked watched as soon as it is
            // shown, not when it is closed.
            closeButton.SetActive(tips[targetTipDefine].Length == 1);
            // 已經看過了
            PlayerPrefs.SetInt(tipPlayerPrefsKeys[targetTip], 1);
        }

        public void NextTip()
        {
            currentTipIndex++;
            nextTip.SetActive(true);
            int lastIndex = tips[targetTipDefine].Length - 1;

            // I think this 'if' is not necessary, but safety first.
            if (currentTipIndex >= lastIndex)
            {
                // With three pages, lastIndex is 2: the second NextTip lands on 2, hides the next
                // arrow and shows close. Any further call stays clamped at 2.
                currentTipIndex = lastIndex;
                nextTip.SetActive(false);
                closeButton.SetActive(true);
            }

            previousTip.SetActive(true);
            GoTip(currentTipIndex);
        }

        public void PreviousTip()
        {
            currentTipIndex--;
            previousTip.SetActive(true);

            // I think this 'if' is not necessary, but safety first.
            if (currentTipIndex <= 0)
            {
                // Going back to page 0 hides the previous arrow. Close stays visible once it has
                // been shown.
                currentTipIndex = 0;
                previousTip.SetActive(false);
            }

            nextTip.SetActive(true);
            GoTip(currentTipIndex);
        }

        public void CloseTip()
        {
            tipRoot.SetActive(false);
            Time.timeScale = 1;
        }

        public bool IsWatchedTip(TipDefine tipDefine)
        {
            // Only a stored value of exactly 1 counts as watched. The default of 0 covers keys
            // that were never written.
            if (PlayerPrefs.GetInt(tipPlayerPrefsKeys[tipDefine], 0) != 1)
            {
                // 從沒生過這個提示
                return false;
            }

            return true;
        }

        private void GoTip(int index)
        {
            if (tips[targetTipDefine].Length == 0)
            {
                return;
            }

            // A page without a texture leaves the previous page's image on screen.
            if (tips[targetTipDefine][index].Texture != null)
            {
                displayTargetImage.texture = tips[targetTipDefine][index].Texture;
            }

            if (displayTargetText != null)
            {
                displayTargetText.text = string.IsNullOrEmpty(tips[targetTipDefine][index].Tip) ? "" : tips[targetTipDefine][index].Tip;
            }
        }
    }
}
