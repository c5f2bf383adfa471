/*
 * Shows the end-of-battle results. Init sorts the rewards into metal, token, XP and rank point
 * totals plus a list of item rewards, logs analytics, saves token data, and shows the panel. A
 * chain of callbacks then plays the animations in order: the experience bar (twice on a level-up),
 * metal, tokens, rank points, then the reward items one every 0.1 seconds, and finally the close
 * button after one second. Close checks for a level-up or league-up, plays the token animation,
 * and hides the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameAnalyticsSDK;

public class CombatResultModal : ModalBackEvent
{
    [SerializeField] private GameObject rewardPrefab = default;
    [SerializeField] private Transform root = default;
    [SerializeField] private GameObject victoryTitle = default;
    [SerializeField] private GameObject defeatTitle = default;
    [SerializeField] private Text levelText = default;
    [SerializeField] private Text additionExpText = default;

    [SerializeField] private RealNumberTextAnimation metalText = default;
    [SerializeField] private RealNumberTextAnimation tokensText = default;
    [SerializeField] private RealNumberTextAnimation rankPointText = default;
    [SerializeField] private ProgressBarAnimation expProgressAnim = default;
    [SerializeField] private Button closeBtn = default;

    private WaitForSeconds itemWaitForSeconds = new WaitForSeconds(0.1f);
    private GameObject rewardObj;
    private CombatResult result;
    private List<RewardData> itemList = new List<RewardData>();
    private string additionFormat = "+ {0}";
    /// <summary>
    /// Set when the experience bar must first fill the old level and then play a second time on the
    /// new level.
    /// </summary>
    private bool isLevelUpAnim;
    private int maxExp;
    private int targetExp;
    private int receiveMetal;
    private int receiveTokens;
    private int receiveRP;

    private void Start()
    {
        this.closeBtn.onClick.AddListener(this.Close);
    }

    public void Init(RewardData[] rewards, CombatResult result, TokenInfo tokenInfo)
    {
        // Clear runs first so that totals and items from a previous result do not carry over.
        Clear();
        this.result = result;

        for (int i = 0; i < rewards.Length; i++)
        {
            if (rewards[i].Id == (int)IxsaNia.CurrencyType.Metal)
            {
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Metal", rewards[i].Amount, "Reward", "CombatResult");
                this.receiveMetal = rewards[i].Amount;
            }
            else if (rewards[i].Id == (int)IxsaNia.CurrencyType.Token)
            {
                GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Token", rewards[i].Amount, "Reward", "CombatResult");
                this.receiveTokens = rewards[i].Amount;
                // Stored so that Close knows whether to play the received-token animation.
                GameMain.Instance.LastReceivedToken = this.receiveTokens;
            }
            else if (rewards[i].Id == (int)IxsaNia.CurrencyType.XP)
            {
                // This only sets the bar's starting point. The animation itself starts later in
                // PlayResultAnim.
                PlayerExpInfo(rewards[i].Amount, result);
            }
            else if (rewards[i].Id == (int)IxsaNia.CurrencyType.RankPoints)
            {
                this.receiveRP = rewards[i].Amount;
            }
            else
            {
                if(rewards[i].Id > 40000)
                {
                    GameAnalytics.NewResourceEvent(GAResourceFlowType.Source, "Material", rewards[i].Amount, "Reward", "CombatResult");
                }
                itemList.Add(rewards[i]);
            }
        }

        //when battle end save pilot token to local data
        GameMain.Instance.Player.SavePlayerToken(tokenInfo.CurrentTokens);
        AddTokensCounter.Instance.SetCounter(tokenInfo.RemainTime);
        UIController.Instance.LobbyManager.RemainTokenReward.SetRemainToken(tokenInfo.RemainTokens);

        victoryTitle.SetActive(result.IsVictory);
        defeatTitle.SetActive(!result.IsVictory);
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(this.gameObject.name, uGUIPanelManager.PanelState.Show);
        if (gameObject.activeInHierarchy == false)
        {
            gameObject.SetActive(true);
        }
        // Starts the animation chain. Each later step is started by the completion callback of the
        // one before it.
        StartCoroutine(PlayResultAnim());
    }

    public override void BackEvent()
    {
        this.closeBtn.onClick.Invoke();
    }

    private IEnumerator PlayResultAnim()
    {
        yield return new WaitForSeconds(0.3f);
        this.expProgressAnim.SetNewProgressValue(targetExp, maxExp, false, ExpAnimCallBack);
    }

    /// <summary>
    /// Without a level-up, the bar starts at the current exp minus the reward. For example,
    /// ExpCurrent 80, reward 30 and ExpNext 100 run from 50 to 80 out of 100. With a level-up, it
    /// runs from the old exp to the old level's full ExpNext.
    /// </summary>
    private void PlayerExpInfo(int receiveExp, CombatResult result)
    {
        var originalLv = 0;
        var originalExp = 0;
        maxExp = 0;
        if (result.IsLevelUp)
        {
            originalLv = result.OldLevelState.Oldlevel;
            originalExp = result.OldLevelState.OldExpCurrent;
            maxExp = result.OldLevelState.OldExpNext;
            targetExp = maxExp;
        }
        else
        {
            originalLv = result.PlayerInfo.Level;
            originalExp = result.PlayerInfo.ExpCurrent - receiveExp;
            maxExp = result.PlayerInfo.ExpNext;
            targetExp = result.PlayerInfo.ExpCurrent;
        }

        isLevelUpAnim = result.IsLevelUp;
        this.levelText.text = originalLv.ToString();
        this.additionExpText.text = string.Format(additionFormat, receiveExp.ToString());
        this.expProgressAnim.InitProgressValue(originalExp, maxExp, false);
    }

    private void ExpAnimCallBack()
    {
        // The first callback after a level-up shows the new level, resets the bar to 0, and
        // animates it to the new current exp with this same callback. The flag is cleared first,
        // so the second pass moves on to metal.
        if (isLevelUpAnim)
        {
            isLevelUpAnim = false;
            levelText.text = result.PlayerInfo.Level.ToString();
            expProgressAnim.InitProgressValue(0, result.PlayerInfo.ExpNext, false);
            expProgressAnim.SetNewProgressValue(result.PlayerInfo.ExpCurrent, result.PlayerInfo.ExpNext, false, ExpAnimCallBack);
            return;
        }

        metalText.SetNewValue(receiveMetal, MetalAnimCallBack);
    }

    private void MetalAnimCallBack()
    {
        this.tokensText.SetNewValue(receiveTokens, TokensAnimCallBack);
    }

    private void TokensAnimCallBack()
    {
        // Negative rank points do not use the "+ {0}" format.
        if (receiveRP < 0)
        {
            rankPointText.Format = string.Empty;
        }
        else
        {
            rankPointText.Format = additionFormat;
        }
        this.rankPointText.SetNewValue(receiveRP, RpAnimCallBack);
    }

    private void RpAnimCallBack()
    {
        StartCoroutine(CreateRewardItem());
    }

    private IEnumerator CreateRewardItem()
    {
        for (int i = 0; i < itemList.Count; i++)
        {
            // Each item is parented under root and scales in from zero over 0.2 seconds, with 0.1
            // seconds between items.
            this.rewardObj = Instantiate(rewardPrefab, this.root);
            this.rewardObj.transform.localScale = Vector3.one;

            TweenScale tweenScale = rewardObj.AddComponent<TweenScale>();
            tweenScale.from = Vector3.zero;
            tweenScale.to = Vector3.one;
            tweenScale.duration = 0.2f;

            this.rewardObj.GetComponent<RewardItem>()
                .Init(itemList[i].Id, itemList[i].Amount, 1f);
            yield return this.itemWaitForSeconds;
        }
        StartCoroutine(DisplayReturnBtn());
    }

    private IEnumerator DisplayReturnBtn()
    {
        yield return new WaitForSeconds(1);
        this.closeBtn.gameObject.SetActive(true);
    }

    private void Clear()
    {
        this.victoryTitle.SetActive(false);
        this.defeatTitle.SetActive(false);
        this.metalText.InitNumber(0);
        this.tokensText.InitNumber(0);
        this.rankPointText.InitNumber(0);
        this.levelText.text = string.Empty;
        this.additionExpText.text = string.Empty;
        // maxExp is reset to the bar's maximum of 100, so a result with no XP reward animates to 0
        // out of 100.
        this.expProgressAnim.GetProgressBar().Value = 0;
        this.expProgressAnim.GetProgressBar().Max = 100;
        this.expProgressAnim.GetProgressBar().TextType = UIWidgets.ProgressbarTextTypes.Range;
        this.itemList.Clear();
        this.receiveMetal = 0;
        this.receiveTokens = 0;
        this.receiveRP = 0;
        this.isLevelUpAnim = false;
        this.targetExp = 0;
        this.maxExp = this.expProgressAnim.GetProgressBar().Max;
        // Destroy is deferred until the end of the frame, so childCount stays stable while the
        // loop removes the previous reward items.
        for (var i = 0; i < this.root.childCount; i++)
        {
            Destroy(this.root.GetChild(i).gameObject);
        }
    }

    private void Close()
    {
        // League-up is only checked when no level-up is pending.
        var isLevelUp = GameMain.Instance.Player.CheckLevelUp();
        if (!isLevelUp)
        {
            GameMain.Instance.Player.CheckLeagueUp();
        }
        if(GameMain.Instance.LastReceivedToken > 0)
        {
            UIController.Instance.LobbyManager.LobbyTokenAnimControl.ShowReceivedTokenAnim();
        }
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(this.gameObject.name, uGUIPanelManager.PanelState.Hide);
    }
}
