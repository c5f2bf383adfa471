/*
 * A single reusable message dialog. Each ShowModal call shows the "Modal" panel, puts the default
 * title and button text back, and replaces the stored callbacks, so only the latest call's
 * callbacks can run. The buttons invoke whatever is stored, and the Android back key reaches the
 * close button through BackEvent. The NoTranslucent variants show the modal, then hide the
 * translucent image, and may tint alphaBG.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ModalView : ModalBackEvent
{
    [SerializeField]
    private string defaultTitle = "MESSAGE";
    [SerializeField]
    private string defaultConfirm = "CONFIRM";

    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text messageText;
    [SerializeField]
    private Text buttonText;
    [SerializeField]
    private Button confirmBtn;
    [SerializeField]
    private Button closeBtn;
    [SerializeField]
    private GameObject translucentImage;
    [SerializeField]
    private Image alphaBG;

    private Action onCloseCB;
    private Action onConfirmCB;

    /// <summary>
    /// Taken from alphaBG in Start, and used to undo a tint set by ShowModalNoTranslucent.
    /// </summary>
    private Color defaultAlphaBGColor;

    void Start ()
    {
        confirmBtn.onClick.AddListener(ClickConfirmBtn);
        closeBtn.onClick.AddListener(ClickCloseBtn);
        if (alphaBG != null)
        {
            defaultAlphaBGColor = alphaBG.color;
        }
    }

    #region 開啟新訊息視窗

    /// <summary>
    /// 顯示訊息(因Login場景沒有諧波支援，暫設計兩個都顯示)
    /// </summary>
    /// <param name="message"></param>
    /// <param name="confirmCB"></param>
    public void ShowModal(string message, Action confirmCB = null)
    {
        translucentImage.SetActive(true);
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst("Modal", uGUIPanelManager.PanelState.Show, true, true, false);
        onCloseCB = null;
        onConfirmCB = null;


        titleText.text = defaultTitle;
        messageText.text = message;
        buttonText.text = defaultConfirm;
        onCloseCB = confirmCB;
        onConfirmCB = confirmCB;
    }

    /// <summary>
    /// 顯示訊息(因Login場景沒有諧波支援，暫設計兩個都顯示)
    /// </summary>
    /// <param name="message"></param>
    /// <param name="confirmCB"></param>
    /// <param name="closeCB"></param>
    public void ShowModal(string message, Action confirmCB, Action closeCB = null)
    {
        alphaBG.color = defaultAlphaBGColor;

        translucentImage.SetActive(true);
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst("Modal", uGUIPanelManager.PanelState.Show, true, true, false);
        onCloseCB = null;
        onConfirmCB = null;


        titleText.text = defaultTitle;
        messageText.text = message;
        buttonText.text = defaultConfirm;
        onCloseCB = closeCB;
        onConfirmCB = confirmCB;
    }

    public void ShowModalNoTranslucent(string message, Action confirmCB)
    {
        if (alphaBG != null)
        {
            alphaBG.color = defaultAlphaBGColor;
        }
        // Two arguments select the single-callback overload, because C# prefers a candidate that
        // needs no omitted optional parameter.
        ShowModal(message, confirmCB);
        // Has to come after ShowModal, because ShowModal turns the overlay back on.
        translucentImage.SetActive(false);
    }

    public void ShowModalNoTranslucent(string message, Action confirmCB, Color alphaColor)
    {
        alphaBG.color = alphaColor;
        // The tint set just above survives, because this overload does not reset alphaBG.
        ShowModal(message, confirmCB);
        translucentImage.SetActive(false);
    }

    public void ShowModalNoTranslucent(string message, Action confirmCB, Action closeCB)
    {
        alphaBG.color = defaultAlphaBGColor;
        ShowModal(message, confirmCB, closeCB);
        translucentImage.SetActive(false);
    }

    /// <summary>
    /// 按下右上角的叉叉
    /// </summary>
    private void ClickCloseBtn()
    {
        if (onCloseCB != null)
        {
            onCloseCB();
        }
    }

    /// <summary>
    /// 按下OK按鈕
    /// </summary>
    private void ClickConfirmBtn()
    {
        if (onConfirmCB != null)
        {
            onConfirmCB();
        }
    }
    #endregion

    //The function for push android 實體鈕.
    public override void BackEvent()
    {
        // Invoking the close button's onClick runs onCloseCB exactly as a tap would.
        closeBtn.onClick.Invoke();
    }
}
