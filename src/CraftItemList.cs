/*
 * Builds the crafting list from an array of craft data, reusing pooled row and header objects
 * between calls, and passes the chosen row to the detail panel. SetupList parks every pooled
 * object under a temporary root, then walks the data in order: weapons become plain rows, while
 * enhancers and other equipment can be preceded by a group header when sorting is on. Headers and
 * rows share one sibling counter, so their order under listRoot matches the order they were
 * placed. The filter buttons route to the crafting view and steer the BuyWeapon tutorial prompt,
 * and a craft success in the detail panel refreshes the owned amount of the selected row.
 */
using Mech.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CraftItemList : MonoBehaviour
{
    /// <summary>
    /// Header titles. SetupEnhancer and SetupEquipment cast an EnhanceType to this enum by numeric
    /// value, so value 1 shows as Reactor, and a value with no member here prints as its number.
    /// </summary>
    private enum EnhanceTitle
    {
        None = 0,
        Reactor = 1,
        Plating = 2,
        Ammo = 3,
        QuickDraw = 4,
        Explosion = 5,
        Thruster = 6
    }

    [SerializeField]
    private CraftItemDetail craftItemDetail;
    [SerializeField]
    private GameObject typePrefab;
    [SerializeField]
    private GameObject itemPrefab;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private RectTransform listRoot;
    [SerializeField]
    private Button weaponFilter;
    [SerializeField]
    private Button armorFilter;
    [SerializeField]
    private Button modFilter;
    [SerializeField]
    private SwitchColor weaponBtnColor;
    [SerializeField]
    private SwitchColor armorBtnColor;
    [SerializeField]
    private SwitchColor modBtnColor;
    [SerializeField]
    private CraftFilterTypeButton[] filterBtns;
    private List<MechWeaponType> weaponTypeList;
    /// <summary>
    /// Enhancement types that already have a header in the current list. Enhancer and equipment
    /// data share it, so each type gets at most one header per SetupList call.
    /// </summary>
    private List<EnhanceType> enhanceTypeList;
    /// <summary>
    /// Row whose selected frame is lit and whose data the detail panel shows.
    /// </summary>
    private CraftItem currentItem;
    /// <summary>
    /// Holding parent for pooled objects that are not in the current list; it is created on the
    /// first SetupList.
    /// </summary>
    private Transform temporaryRoot;
    /// <summary>
    /// Number of pooled headers used by the current list; entries from this index onward stay
    /// parked.
    /// </summary>
    private int itemTypeNum;
    /// <summary>
    /// Number of pooled rows used by the current list; SetupList selects row 0 only when this is
    /// positive.
    /// </summary>
    private int itemNum;
    /// <summary>
    /// Next sibling position under listRoot. Both headers and rows advance it, so they interleave
    /// in the order they were placed.
    /// </summary>
    private int siblingIndex;
    private List<CraftItem> itemList = new List<CraftItem>();
    private List<CraftItemType> itemTypeList = new List<CraftItemType>();
    private void Start()
    {
        // OnDestroy removes this handler. Removing it with a new delegate works because delegates
        // compare by target and method.
        this.craftItemDetail.OnCraftSuccess += new System.Action(this.UpdateCraftItemOwn);
        this.weaponFilter.onClick.AddListener(new UnityEngine.Events.UnityAction(this.FilterWeapon));
        this.armorFilter.onClick.AddListener(new UnityEngine.Events.UnityAction(this.FilterArmor));
        this.modFilter.onClick.AddListener(new UnityEngine.Events.UnityAction(this.FilterMod));
    }
    private void OnDestroy()
    {
        this.craftItemDetail.OnCraftSuccess -= new System.Action(this.UpdateCraftItemOwn);
    }
    public void SetupList(CraftItemData[] datas, bool sort)
    {
        if (this.temporaryRoot == null)
        {
            this.temporaryRoot = new GameObject("CraftListTemporary").transform;
        }
        // Parks all pooled objects. They are only re-parented, not destroyed or deactivated, and
        // SetupItem and SetupItemType pull them back in index order.
        this.ClearList();
        // Scrolls to the top; 1 is the top end of a vertical ScrollRect.
        this.scrollRect.verticalNormalizedPosition = 1f;
        this.weaponTypeList = null;
        this.enhanceTypeList = null;
        this.siblingIndex = 0;
        this.itemTypeNum = 0;
        this.itemNum = 0;
        // Null data leaves an empty list and does not change the previous selection.
        if (datas == null)
        {
            return;
        }
        // For a weapon, two Reactor enhancers and one Plating equipment with sort on, the siblings
        // become row 0, Reactor header 1, rows 2 and 3, Plating header 4 and row 5, ending with
        // itemNum 4 and itemTypeNum 2.
        for (int i = 0; i < datas.Length; i++)
        {
            if (datas[i].EquippableAttachment is WeaponAttachment)
            {
                this.SetupItem(datas[i]);
            }
            else
            {
                if (datas[i].EquippableAttachment is AttachmentEnhancer)
                {
                    this.SetupEnhancer(datas[i], sort);
                }
                else
                {
                    this.SetupEquipment(datas[i], sort);
                }
            }
        }
        // Selects the first placed row, which is itemList[0] because placement fills the pool from
        // index 0.
        if (this.itemNum > 0)
        {
            this.SelectItem(this.itemList[0]);
        }
    }
    public void InitDetailState()
    {
        this.craftItemDetail.DisplayStatsOrModel(true);
    }
    public void ClearDetailModel()
    {
        this.craftItemDetail.ClearModel();
    }
    /// <summary>
    /// Moves the highlight from the previous row to this one and reloads the detail panel with the
    /// row's attachment and requirement; a null row is ignored.
    /// </summary>
    public void SelectItem(CraftItem item)
    {
        if (item == null)
        {
            return;
        }
        if (this.currentItem != null)
        {
            this.currentItem.EnableSelectedFrame(false);
        }
        this.currentItem = item;
        this.currentItem.EnableSelectedFrame(true);
        this.craftItemDetail.InitDetail(item.GetEquippableAttachment(), item.GetRequirement());
    }
    /// <summary>
    /// Lights the button that matches the filter and dims the other two; a type that matches none
    /// dims all three.
    /// </summary>
    public void UpdateFilterBtnState(CraftingView.FilterType type)
    {
        this.weaponBtnColor.Switch(type == CraftingView.FilterType.Weapon);
        this.armorBtnColor.Switch(type == CraftingView.FilterType.Armor);
        this.modBtnColor.Switch(type == CraftingView.FilterType.Mod);
    }
    /// <summary>
    /// Runs on craft success so the selected row re-reads its owned count; nothing happens when no
    /// row is selected.
    /// </summary>
    public void UpdateCraftItemOwn()
    {
        if (this.currentItem == null)
        {
            return;
        }
        this.currentItem.UpdateAmount();
    }
    /// <summary>
    /// Returns the button of the first filter entry that reports Armor. A null array returns null
    /// with no message, and no match logs a warning.
    /// </summary>
    public Button GetFilterArmorBtn()
    {
        if (this.filterBtns == null)
        {
            return null;
        }
        for (int i = 0; i < this.filterBtns.Length; i++)
        {
            if (this.filterBtns[i].GetFilterType() == CraftingView.FilterType.Armor)
            {
                return this.filterBtns[i].GetButton();
            }
        }
        Debug.LogWarning("Not Found Armor Button");
        return null;
    }
    /// <summary>
    /// Same search as GetFilterArmorBtn, for the Weapon filter.
    /// </summary>
    public Button GetFilterWeaponBtn()
    {
        if (this.filterBtns == null)
        {
            return null;
        }
        for (int i = 0; i < this.filterBtns.Length; i++)
        {
            if (this.filterBtns[i].GetFilterType() == CraftingView.FilterType.Weapon)
            {
                return this.filterBtns[i].GetButton();
            }
        }
        Debug.LogWarning("Not Found Weapon Button");
        return null;
    }
    /// <summary>
    /// Searches the whole pool, including rows parked from earlier lists, and returns the first row
    /// with this id, or null with a warning.
    /// </summary>
    public Button GetWeaponItem(int id)
    {
        for (int i = 0; i < this.itemList.Count; i++)
        {
            if (this.itemList[i].GetCraftItemId() == id)
            {
                return this.itemList[i].GetCraftItemButton();
            }
        }
        Debug.LogWarning("Invalid Id: " + id);
        return null;
    }
    /// <summary>
    /// Applies the weapon filter. Then, while the BuyWeapon chapter is current and still pending,
    /// it points the tutorial prompt at the button found by the key that SetupItem gives to
    /// TutorialSendEvent.
    /// </summary>
    private void FilterWeapon()
    {
        UIController.Instance.CraftView.FilterAttachmentType(CraftingView.FilterType.Weapon);
        if (GameMain.Instance.Player.Tutorial.GetCurrentChapter() == TutorialChapter.BuyWeapon.ToString() && GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.BuyWeapon))
        {
            Button button = UIController.Instance.CraftView.HelpTutorialSearch("CraftSelect:10202");
            TutorialController.Instance.SetPromptPos(button.transform);
        }
    }

    /// <summary>
    /// While the BuyWeapon chapter is active, sends the prompt back to the weapon filter button
    /// before applying the armor filter; FilterMod does the same for mods.
    /// </summary>
    private void FilterArmor()
    {
        if (GameMain.Instance.Player.Tutorial.GetCurrentChapter() == TutorialChapter.BuyWeapon.ToString() && GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.BuyWeapon))
        {
            TutorialController.Instance.SetPromptPos(weaponFilter.transform);
        }
        UIController.Instance.CraftView.FilterAttachmentType(CraftingView.FilterType.Armor);
    }
    private void FilterMod()
    {
        if (GameMain.Instance.Player.Tutorial.GetCurrentChapter() == TutorialChapter.BuyWeapon.ToString() && GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.BuyWeapon))
        {
            TutorialController.Instance.SetPromptPos(weaponFilter.transform);
        }
        UIController.Instance.CraftView.FilterAttachmentType(CraftingView.FilterType.Mod);
    }
    private void SetupEnhancer(CraftItemData data, bool sort)
    {
        if (this.enhanceTypeList == null)
        {
            this.enhanceTypeList = new List<EnhanceType>();
        }
        AttachmentEnhancer attachmentEnhancer = (AttachmentEnhancer)data.EquippableAttachment;
        // With sort on, the enhancer's first enhancement decides its group. A header, using the
        // model's sketch sprite, is added only the first time that type is seen.
        if (sort && !this.enhanceTypeList.Contains(attachmentEnhancer.AttachmentEnhancement.Enhancements[0].Enhance))
        {
            CraftItemList.EnhanceTitle enhanceTitle = (CraftItemList.EnhanceTitle)attachmentEnhancer.AttachmentEnhancement.Enhancements[0].Enhance;
            this.SetupItemType(UIController.Instance.GetSketchSprite(attachmentEnhancer.Model), enhanceTitle.ToString());
            this.enhanceTypeList.Add(attachmentEnhancer.AttachmentEnhancement.Enhancements[0].Enhance);
        }
        this.SetupItem(data);
    }
    private void SetupEquipment(CraftItemData data, bool sort)
    {
        if (this.enhanceTypeList == null)
        {
            this.enhanceTypeList = new List<EnhanceType>();
        }
        EquippableAttachment equippableAttachment = data.EquippableAttachment;
        // Same grouping as SetupEnhancer, keyed on the vehicle enhancement list. Equipment whose
        // list is null gets no header and is added as a plain row.
        if (sort && equippableAttachment.VehicleEnhancement.Enhancements != null && !this.enhanceTypeList.Contains(equippableAttachment.VehicleEnhancement.Enhancements[0].Enhance))
        {
            CraftItemList.EnhanceTitle enhanceTitle = (CraftItemList.EnhanceTitle)equippableAttachment.VehicleEnhancement.Enhancements[0].Enhance;
            this.SetupItemType(UIController.Instance.GetSketchSprite(equippableAttachment.Model), enhanceTitle.ToString());
            this.enhanceTypeList.Add(equippableAttachment.VehicleEnhancement.Enhancements[0].Enhance);
        }
        this.SetupItem(data);
    }
    /// <summary>
    /// Takes the next pooled header, or creates one under listRoot, fills it and places it at the
    /// shared sibling index.
    /// </summary>
    private void SetupItemType(Sprite sprite, string name)
    {
        if (this.itemTypeNum >= this.itemTypeList.Count)
        {
            CraftItemType component = UnityEngine.Object.Instantiate<GameObject>(this.typePrefab, this.listRoot).GetComponent<CraftItemType>();
            this.itemTypeList.Add(component);
        }
        else
        {
            this.itemTypeList[this.itemTypeNum].transform.SetParent(this.listRoot);
        }
        this.itemTypeList[this.itemTypeNum].Init(sprite, name);
        this.itemTypeList[this.itemTypeNum].transform.SetSiblingIndex(this.siblingIndex);
        this.itemTypeNum++;
        this.siblingIndex++;
    }

    private void SetupItem(CraftItemData data)
    {
        // The pool grows only when every existing row is in use; otherwise the row at itemNum is
        // pulled back from the temporary root.
        if (this.itemNum >= this.itemList.Count)
        {
            var obj = Instantiate(this.itemPrefab, this.listRoot);
            // Only rows created while the BuyWeapon tutorial is pending get a TutorialSendEvent,
            // and a reused row keeps whatever it was created with.
            if(GameMain.Instance.Player.Tutorial.HaveTutorial(TutorialChapter.BuyWeapon))
            {
                var tutorialEvent = obj.AddComponent<TutorialSendEvent>();
                tutorialEvent.Init(TutorialChapter.BuyWeapon, "CraftSelect:10202");
            }
            
            CraftItem component = obj.GetComponent<CraftItem>();
            this.itemList.Add(component);
        }
        else
        {
            this.itemList[this.itemNum].transform.SetParent(this.listRoot);
        }
        // Init runs on every reuse so a recycled row fully takes on the new data.
        this.itemList[this.itemNum].Init(data);
        this.itemList[this.itemNum].transform.SetSiblingIndex(this.siblingIndex);
        this.itemNum++;
        this.siblingIndex++;
    }
    private void ClearList()
    {
        int count = this.itemList.Count;
        for (int i = 0; i < count; i++)
        {
            this.itemList[i].transform.SetParent(this.temporaryRoot);
        }
        count = this.itemTypeList.Count;
        for (int i = 0; i < count; i++)
        {
            this.itemTypeList[i].transform.SetParent(this.temporaryRoot);
        }
    }
}
