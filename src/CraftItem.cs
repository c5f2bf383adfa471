using System.Linq;
using Mech.Data;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One entry of the craft list. Entries are pooled by CraftItemList and re-initialised, so Init
/// resets everything it shows. A click selects the entry in the list that holds it.
/// </summary>
public class CraftItem : MonoBehaviour
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Image gridImage;
    [SerializeField]
    private Text nameText;
    [SerializeField]
    private Text amountText;
    [SerializeField]
    private GameObject selectedFrame;
    [SerializeField]
    private GameObject lockObject;
    [SerializeField]
    private Text unlockText;

    private CraftItemData data;
    private CraftItemList craftItemList;
    private Button button;

    private string unlockFormat = "UNLOCK AT LEVEL {0}";
    private string amountFormat = "x {0}";

    private void Start()
    {
        GetCraftItemButton().onClick.AddListener(ClickItem);
    }

    /// <summary>
    /// Must be called while the entry sits under the list, which it looks up as its parent the
    /// first time.
    /// </summary>
    public void Init(CraftItemData data)
    {
        this.data = data;
        if (craftItemList == null)
        {
            craftItemList = GetComponentInParent<CraftItemList>();
        }

        EquippableAttachment attachment = data.EquippableAttachment;
        icon.sprite = UIController.Instance.GetEquipmentSprite(attachment.Model);
        gridImage.sprite = UIController.Instance.GetGridStyleSprite(attachment.GridStyle);
        nameText.text = attachment.Name;

        // Locked while the player's level is below the recipe's; the entry can still be selected
        // to see the part.
        bool isLock = data.Requirement.LevelRequirement > GameMain.Instance.Player.Level;
        lockObject.SetActive(isLock);
        if (isLock)
        {
            unlockText.text = string.Format(unlockFormat, data.Requirement.LevelRequirement);
        }

        UpdateAmount();
        EnableSelectedFrame(false);
        gameObject.SetActive(true);
    }

    public void EnableSelectedFrame(bool enable)
    {
        selectedFrame.SetActive(enable);
    }

    public EquippableAttachment GetEquippableAttachment()
    {
        return data == null ? null : data.EquippableAttachment;
    }

    public CraftRequirement GetRequirement()
    {
        return data == null ? null : data.Requirement;
    }

    /// <summary>
    /// Shows how many of this part the player owns, equipped or not.
    /// </summary>
    public void UpdateAmount()
    {
        if (data == null)
        {
            return;
        }

        int id = data.EquippableAttachment.Id;
        EquippableAttachment[] parts = GameMain.Instance.Player.InventoryParts;
        int amount = parts == null ? 0 : parts.Count(x => x.Id == id);
        amountText.text = string.Format(amountFormat, amount.ToString());
    }

    /// <summary>
    /// The id of the part this entry shows, or -1 before Init.
    /// </summary>
    public int GetCraftItemId()
    {
        return data == null ? -1 : data.EquippableAttachment.Id;
    }

    public Button GetCraftItemButton()
    {
        if (button == null)
        {
            button = GetComponent<Button>();
        }
        return button;
    }

    private void ClickItem()
    {
        if (craftItemList != null)
        {
            craftItemList.SelectItem(this);
        }

        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.CallNextByExtraCondition(gameObject, new SelectCraftExtraProcess());
        }
    }
}
