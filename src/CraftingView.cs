using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mech.Data;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Craft screen. At start it builds one list entry per recipe in GameMain.CraftRequirements and
/// reports the craft data ready to UIController, which hides the splash once everything is ready.
/// Opening shows the weapon list; the filter buttons switch between weapons, armor and mods.
/// </summary>
public class CraftingView : ScreenBase
{
    /// <summary>
    /// Weapon lists WeaponAttachment parts, Mod lists AttachmentEnhancer parts and Armor lists
    /// every other part.
    /// </summary>
    public enum FilterType
    {
        Weapon,
        Armor,
        Mod
    }

    [SerializeField]
    private CraftItemList craftItemList;

    private Dictionary<FilterType, CraftItemData[]> craftItemDatas = new Dictionary<FilterType, CraftItemData[]>();

    private string strCraftSelect = "CraftSelect";
    private string strCraftFilter = "CraftFilter";

    /// <summary>
    /// Runs as a coroutine that waits for GameMain's data, then builds the lists once.
    /// </summary>
    private IEnumerator Start()
    {
        WaitForEndOfFrame wait = new WaitForEndOfFrame();

        while (!GameMain.Instance.IsDataReady)
        {
            yield return wait;
        }

        SetupCraftItemDatas();
        UIController.Instance.CraftReady();
    }

    public override void Open(params object[] objs)
    {
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(craftItemList.gameObject.name, uGUIPanelManager.PanelState.Show);
        // Every visit starts on the stats view of the first weapon.
        craftItemList.InitDetailState();
        FilterAttachmentType(FilterType.Weapon);
        UIController.Instance.CallTutorialTrigger(false);
    }

    /// <summary>
    /// Leaves the stats view on, which hides the preview object, and removes the previewed part.
    /// </summary>
    public override void Close()
    {
        craftItemList.InitDetailState();
        craftItemList.ClearDetailModel();
        uGUIPanelManager.uGUIManager.instance.SetPanelStateInst(craftItemList.gameObject.name, uGUIPanelManager.PanelState.Hide);
    }

    /// <summary>
    /// Fills the list with the parts of one type and selects the first. Armor and mods are grouped
    /// by their first enhancement under a header each; weapons have no headers. A type with no
    /// recipe leaves the list empty.
    /// </summary>
    public void FilterAttachmentType(FilterType type)
    {
        craftItemList.UpdateFilterBtnState(type);

        CraftItemData[] datas;
        if (!craftItemDatas.TryGetValue(type, out datas) || datas.Length == 0)
        {
            datas = null;
        }

        craftItemList.SetupList(datas, type != FilterType.Weapon);
    }

    /// <summary>
    /// Handles "CraftSelect:&lt;part id&gt;", the entry of that part in the list as it is now, and
    /// "CraftFilter:Weapon" or "CraftFilter:Armor", the filter buttons. Anything else logs a
    /// warning and returns null.
    /// </summary>
    public override Button HelpTutorialSearch(string keyword)
    {
        string[] values = keyword.Split(':');
        if (values.Length == 2)
        {
            if (values[0] == strCraftSelect)
            {
                int id;
                if (int.TryParse(values[1], out id))
                {
                    return craftItemList.GetWeaponItem(id);
                }
            }
            else if (values[0] == strCraftFilter)
            {
                if (values[1] == FilterType.Weapon.ToString())
                {
                    return craftItemList.GetFilterWeaponBtn();
                }
                if (values[1] == FilterType.Armor.ToString())
                {
                    return craftItemList.GetFilterArmorBtn();
                }
            }
        }

        Debug.LogWarning("Invalid Keyword: " + keyword);
        return null;
    }

    protected override void ScreenBackProcess()
    {
        UIController.Instance.TopBarController.ClickBackButton();
    }

    /// <summary>
    /// Each list keeps the recipe order. Armor and mods are grouped by their first enhancement, so
    /// CraftItemList puts each header above its whole group; parts without an enhancement go last.
    /// The grouping is stable, so each group keeps the recipe order.
    /// </summary>
    private void SetupCraftItemDatas()
    {
        var weapons = new List<CraftItemData>();
        var armors = new List<CraftItemData>();
        var mods = new List<CraftItemData>();

        CraftRequirement[] requirements = GameMain.Instance.CraftRequirements;
        int count = requirements == null ? 0 : requirements.Length;
        for (int i = 0; i < count; i++)
        {
            if (requirements[i] == null)
            {
                continue;
            }

            var attachment = new Util.EquippableAttachmentDataAssetCreateRequest(requirements[i].ID, false).CreatedAsset;
            var data = new CraftItemData(attachment, requirements[i]);

            if (attachment is WeaponAttachment)
            {
                weapons.Add(data);
            }
            else if (attachment is AttachmentEnhancer)
            {
                mods.Add(data);
            }
            else
            {
                armors.Add(data);
            }
        }

        craftItemDatas[FilterType.Weapon] = weapons.ToArray();
        craftItemDatas[FilterType.Armor] = armors.OrderBy(x => GetEnhanceOrder(x.EquippableAttachment)).ToArray();
        craftItemDatas[FilterType.Mod] = mods.OrderBy(x => GetEnhanceOrder(x.EquippableAttachment)).ToArray();
    }

    /// <summary>
    /// The first enhancement's type, which CraftItemList uses for the header; int.MaxValue when
    /// there is none.
    /// </summary>
    private int GetEnhanceOrder(EquippableAttachment attachment)
    {
        EnhanceAttribute[] enhancements = null;
        if (attachment is AttachmentEnhancer)
        {
            AttachmentEnhanceProperty property = ((AttachmentEnhancer)attachment).AttachmentEnhancement;
            enhancements = property == null ? null : property.Enhancements;
        }
        else if (attachment.VehicleEnhancement != null)
        {
            enhancements = attachment.VehicleEnhancement.Enhancements;
        }

        if (enhancements == null || enhancements.Length == 0)
        {
            return int.MaxValue;
        }
        return (int)enhancements[0].Enhance;
    }
}
