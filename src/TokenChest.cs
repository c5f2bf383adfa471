/*
 * Shows token progress toward the next box and how many boxes can be opened, where every
 * chestPrice tokens (10 unless SetChestPrice changes it) make one box. InitTokenProgress sets this
 * state without animation. UpdateTokenProgress animates the bar toward a new total, and
 * ProgressAnimCB repeats, filling and restarting the bar once for each whole box gained, with a
 * scale pulse each time. The open button requests a box purchase when the player has enough
 * tokens, and the reply rebuilds the display from the new token total.
 */
using UnityEngine;
using UnityEngine.UI;

public class TokenChest : MonoBehaviour
{
    [SerializeField]
    private UnityEngine.UI.TweenPos tweenPos;

    [SerializeField]
    private UnityEngine.UI.TweenScale tweenScale;
    [SerializeField]
    private Vector3 scaleSize;

    [SerializeField]
    private SwitchColor switchColor;
    [SerializeField]
    private Button openBtn;

    [SerializeField]
    private ProgressBarAnimation tokenProgressAnim;

    [SerializeField]
    private Text boxNum;
    [SerializeField]
    private Outline outLine;
    [SerializeField]
    private Color outlineOnColor = Color.white;
    [SerializeField]
    private Color outlineOffColor = Color.black;

    /// <summary>
    /// Divides the token amount in InitTokenProgress, so it has to stay non-zero.
    /// </summary>
    private int chestPrice = 10;
    private int chestCount;

    /// <summary>
    /// Tokens beyond the boxes already counted that the bar still has to show; this can exceed
    /// chestPrice while several fills are queued.
    /// </summary>
    private int updateAmount;
    private bool playAgain;

    private bool chestAnimEnd;

    void Start()
    {
        openBtn.onClick.AddListener(OpenChest);
        tweenScale.OnFinished.AddListener(TweenScaleCB);
    }

    private void OnDisable()
    {
        tweenPos.enabled = false;
        tweenPos.transform.localPosition = tweenPos.from;
        tweenScale.enabled = false;
        tweenScale.transform.localScale = Vector3.one;
    }
    
    public void SetChestPrice(int price)
    {
        chestPrice = price;
    }

    public void InitTokenProgress(int amount)
    {
        if (amount < 0)
        {
            amount = 0;
        }

        // At 25 tokens and price 10 this gives two boxes, CheckProgress sees the full 25, and the
        // bar starts at the remaining 5 of 10.
        chestCount = amount / chestPrice;
        CheckProgress(amount);
        int newAmount = chestCount * chestPrice;
        amount -= newAmount;
        tokenProgressAnim.InitProgressValue(amount, chestPrice, false);
    }

    public void UpdateTokenProgress(int amount)
    {
        if (amount < 0)
        {
            amount = 0;
        }

        // Tokens already counted as boxes are taken off, and the bar animates at most to one full
        // box while the rest waits in updateAmount: with 2 boxes, price 10 and a new total of 34,
        // updateAmount is 14 and the bar goes to 10.
        int newAmount = chestCount * chestPrice;
        amount -= newAmount;
        updateAmount = amount;

        if (amount > chestPrice)
        {
            amount = chestPrice;
        }
        tweenPos.enabled = true;
        tokenProgressAnim.SetNewProgressValue(amount, chestPrice, false, ProgressAnimCB);
    }

    /// <summary>
    /// Runs when a bar animation ends. Continuing the 14 example, the bar resets to 0, updateAmount
    /// becomes 4, chestCount becomes 3, and the bar animates to 4; the next call finds 4 below 10
    /// and stops the position tween.
    /// </summary>
    void ProgressAnimCB()
    {
        playAgain = (updateAmount >= chestPrice);
        if (playAgain)  
        {
            tokenProgressAnim.InitProgressValue(0, chestPrice, false);
            updateAmount = updateAmount - chestPrice;
            chestCount++;

            boxNum.text = chestCount.ToString();

            chestAnimEnd = false;
            // tween scale
            ChestAnim(true);

            if (!boxNum.transform.parent.gameObject.activeInHierarchy)
            {
                boxNum.transform.parent.gameObject.SetActive(true);
            }

            switchColor.Switch(true);
            outLine.effectColor = outlineOnColor;

            tokenProgressAnim.SetNewProgressValue(updateAmount, chestPrice, false, ProgressAnimCB);
        }
        else
        {
            tweenPos.enabled = false;
            tweenPos.transform.localPosition = tweenPos.from;
        }
    }

    void CheckProgress(int amount)
    {
        bool isOver = (amount >= chestPrice);
        switchColor.Switch(isOver);
        boxNum.transform.parent.gameObject.SetActive(isOver);
        if (isOver)
        {
            boxNum.text = chestCount.ToString();
            outLine.effectColor = outlineOnColor;
        }
        else
        {
            outLine.effectColor = outlineOffColor;
        }
    }

    void OpenChest()
    {
        if (GameMain.Instance.Player.Token < chestPrice)
        {
            UIController.Instance.FadeOutModal.ShowMsg("Collect " + chestPrice.ToString() +" Tokens to get a Box!");
        }
        else
        {
            GameSparksManager.Instance.PurchaseTokenBox(PurchaseTokenBoxCB);
        }
    }
    
    #region Animation
    /// <summary>
    /// The first finish after ChestAnim(true) plays the shrink back, and the flag keeps the
    /// shrink's own finish from starting it again.
    /// </summary>
    public void TweenScaleCB()
    {
        if (chestAnimEnd) return;

        chestAnimEnd = true;

        ChestAnim(false);
    }

    void ChestAnim(bool start)
    {
        tweenScale.from = (start) ? Vector3.one : scaleSize;
        tweenScale.to = (start) ? scaleSize : Vector3.one;
        tweenScale.ResetToBeginning();
        tweenScale.enabled = true;
    }
    #endregion Animation

    /// <summary>
    /// A null reply does nothing; otherwise the display is rebuilt from the player's token count
    /// and the rewards are shown.
    /// </summary>
    void PurchaseTokenBoxCB(RewardData[] datas)
    {
        if(datas == null)   return;

        InitTokenProgress(GameMain.Instance.Player.Token);
        UIController.Instance.ItemAcquiredView.ShowItemAcquired(datas);
    }
}
