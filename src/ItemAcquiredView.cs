/*
 * Builds a modal that lists acquired rewards. ItemAcquiredView keeps a growing pool of AcquireItem
 * rows instantiated from a prefab and fills one row per reward. Each row picks its icon, name and
 * styling from the reward id range, and attachments also show a grid image and a rarity
 * background. Showing makes the panel visible through uGUIManager, and disabling hides every
 * pooled row. Confirm and the back event both hide the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using uGUIPanelManager;

public class AcquireItem : MonoBehaviour
{
    [SerializeField] private Image icon;
    [SerializeField] private Image gridImage;
    [SerializeField] private Image attachmentBg;
    [SerializeField] private Text nameText;
    [SerializeField] private Text amountText;

    public void Init(RewardData data)
    {
        int id = data.Id;
        bool isAttachment = false;

        // Boundaries: 999 is currency and 40001 is material, while 1000 and 40000 both fall
        // through to the attachment branch.
        if (id < 1000) // Currency
        {
            icon.sprite = UIController.Instance.GetCurrencyIcon(id);
            nameText.text = ((IxsaNia.CurrencyType)id).ToString();
        }
        else if (id > 40000) // Material
        {
            var material = new Util.ItemDataAssetCreateRequest(id, false).CreatedAsset;
            icon.sprite = UIController.Instance.GetMaterialsIcon(id.ToString());
            nameText.text = material.Name;
        }
        else // Attachment
        {
            var attachment = new Util.EquippableAttachmentDataAssetCreateRequest(id, false).CreatedAsset;

            if (attachment is Mech.Data.WeaponAttachment)
            {
                // Weapon attachments always take the first rarity colour. Others index by Level -
                // 1, so Level 1 maps to index 0 and Level must lie within the colour array.
                attachmentBg.color = IxsaNia.Constants.RarityColor.EnhancerRarityColor[0];
            }
            else
            {
                attachmentBg.color = IxsaNia.Constants.RarityColor.EnhancerRarityColor[attachment.Level - 1];
            }

            icon.sprite = UIController.Instance.GetEquipmentSprite(attachment.Model);
            gridImage.sprite = UIController.Instance.GetGridStyleSprite(attachment.GridStyle);
            nameText.text = attachment.Name;

            isAttachment = true;
        }

        // For example, Amount 5 renders as "x 5".
        amountText.text = string.Format("x {0}", data.Amount.ToString());
        // Rows are pooled, so a currency or material row must explicitly hide the grid and
        // background an earlier attachment may have turned on.
        CheckReward(isAttachment);

        gameObject.SetActive(true);
    }

    private void CheckReward(bool isAttachment)
    {
        gridImage.gameObject.SetActive(isAttachment);
        attachmentBg.gameObject.SetActive(isAttachment);
    }
}

/// <summary>
/// Only rows reached by the current call to ShowItemAcquired are reactivated by Init. Rows beyond
/// the current count stay hidden from OnDisable.
/// </summary>
public class ItemAcquiredView : ModalBackEvent
{
    [SerializeField] private GameObject itemPrefab;
    [SerializeField] private Transform root;
    [SerializeField] private Button confirmBtn;

    private List<AcquireItem> itemList = new List<AcquireItem>();
    private RectTransform scrollContent;

    private Vector2 pivotLeftCenter = new Vector2(0, 0.5f);
    private Vector2 pivotMiddleCenter = new Vector2(0.5f, 0.5f);
    private void Start()
    {
        confirmBtn.onClick.AddListener(ClickConfirm);
    }

    private void OnDisable()
    {
        for (int i = 0; i < itemList.Count; i++)
        {
            itemList[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// With null or empty data the panel is still shown, but no row is initialised.
    /// </summary>
    public void ShowItemAcquired(RewardData[] datas)
    {
        if (datas == null || datas.Length == 0)
        {
            uGUIManager.instance.SetPanelStateInst(gameObject.name, PanelState.Show, true, false, false);
            return;
        }

        if (scrollContent == null)
        {
            scrollContent = root.GetComponent<RectTransform>();
        }

        // With more than four rewards the content is pivoted at its left edge, and with four or
        // fewer it stays centred.
        scrollContent.pivot = datas.Length > 4 ? pivotLeftCenter : pivotMiddleCenter;

        for (int i = 0; i < datas.Length; i++)
        {
            // The pool only grows when a call needs more rows than exist so far. It never shrinks,
            // and extra rows are reused later.
            if (i >= itemList.Count)
            {
                GameObject go = Instantiate(itemPrefab, root);
                // The instantiated row's scale is reset to one after parenting under root.
                go.transform.localScale = Vector3.one;
                itemList.Add(go.GetComponent<AcquireItem>());
            }

            itemList[i].Init(datas[i]);
        }

        uGUIManager.instance.SetPanelStateInst(gameObject.name, PanelState.Show, true, false, false);
    }

    /// <summary>
    /// Back is routed through the button's onClick, so every listener on it runs just as for a real
    /// click.
    /// </summary>
    public override void BackEvent()
    {
        confirmBtn.onClick.Invoke();
    }

    private void ClickConfirm()
    {
        uGUIManager.instance.SetPanelStateInst(gameObject.name, PanelState.Hide, true, false, false);
    }
}
