using System.Collections.Generic;
using uGUIPanelManager;
using UnityEngine;
using UnityEngine.UI;

public static partial class HangarScene
{
    /// <summary>
    /// The vehicle storage (its list and detail panels, the sell confirmation) and the crafting
    /// screen (its list panel with the detail), with the prefabs their code instantiates, and the
    /// two scene singletons only they use: the storage backdrops and the craft preview offsets.
    /// </summary>
    static void BuildStorageAndCraft(Transform canvas)
    {
        var storage = SceneKit.Make<VehicleStorage>("VehicleStorage", canvas, UIController.VehicleStorageScreen.ScreenTag);
        TutorialButtons(storage, "BuySelect:10");
        var list = Panels.Panel<VehicleStorageList>(storage.transform, "StorageList");
        var detail = Panels.Panel<VehicleStorageDetail>(storage.transform, "StorageDetail");
        storage.StorageList = list;
        SceneKit.Set(storage, "storageDetail", detail);
        SceneKit.Set(list, "vehicleDetail", detail);
        SceneKit.Set(list, "vehicleItemPrefab", SceneKit.Prefab<VehicleItemCard>("VehicleItemCard", card => card.gameObject.AddComponent<Button>()));
        // The requirement strip is the parent the detail hides in storage mode.
        SceneKit.Set(detail, "requireItemRoot", SceneKit.Obj("Items", SceneKit.Obj("RequirementStrip", detail.transform).transform).transform);
        SceneKit.Set(detail, "requireItemPrefab", SceneKit.Prefab<MaterialItem>("MaterialItem"));
        SceneKit.Set(detail, "orthoPrefab", SceneKit.Prefab<OrthoAttachment>("OrthoAttachment"));
        SceneKit.Set(detail, "equippableGird", StorageGrids(detail.transform));
        var sellModal = Panels.Panel<ResourceModalView>(storage.transform, "ResourceModal");
        SceneKit.Set(detail, "resourceModalView", sellModal);
        SceneKit.Set(sellModal, "itemPrefab", SceneKit.Prefab<SellItem>("SellItem"));

        var backdrops = SceneKit.Make<UICameraBgController>("UICameraBg");
        SceneKit.Set(backdrops, "backgroundDict", new Dictionary<UICameraBgType, GameObject>
        {
            { UICameraBgType.VehicleStorage, Backdrop("StorageBg", backdrops.transform) },
            { UICameraBgType.VehicleShop, Backdrop("ShopBg", backdrops.transform) }
        });

        var craft = SceneKit.Make<CraftingView>("CraftScreen", canvas, UIController.CraftScreen.ScreenTag);
        TutorialButtons(craft, "CraftSelect:10202", "CraftFilter:Weapon", "CraftFilter:Armor");
        var craftList = Panels.Panel<CraftItemList>(craft.transform, "CraftList");
        SceneKit.Set(craft, "craftItemList", craftList);
        SceneKit.Set(craftList, "typePrefab", SceneKit.Prefab<CraftItemType>("CraftItemType"));
        SceneKit.Set(craftList, "itemPrefab", SceneKit.Prefab<CraftItem>("CraftItem", item => item.gameObject.AddComponent<Button>()));
        var craftDetail = SceneKit.Make<CraftItemDetail>("CraftItemDetail", craftList.transform);
        SceneKit.Set(craftList, "craftItemDetail", craftDetail);
        SceneKit.Set(craftDetail, "descStatPrefab", SceneKit.Prefab<ItemDetailDesc>("DescStat"));
        SceneKit.Set(craftDetail, "basicStatPrefab", SceneKit.Prefab<ItemDetailStat>("BasicStat"));
        SceneKit.Set(craftDetail, "basicDoubleStatPrefab", SceneKit.Prefab<ItemDetailDoubleStat>("BasicDoubleStat"));
        SceneKit.Set(craftDetail, "enhanceStatPrefab", SceneKit.Prefab<ItemDetailEnhanceStat>("EnhanceStat"));
        SceneKit.Set(craftDetail, "requirePrefab", SceneKit.Prefab<MaterialItem>("MaterialItem"));
        SceneKit.Make<CraftPreviewLocateData>("CraftPreviewLocateData");

        SceneKit.Fill(storage.gameObject);
        SceneKit.Fill(craft.gameObject);
        // What the inspector wires on the buttons besides the code's own listeners: the sell
        // confirmation closes on either answer; each craft filter button carries its type.
        foreach (var field in new[] { "confirmBtn", "cancelBtn" })
        {
            SceneKit.Get<Button>(sellModal, field).onClick.AddListener(() => uGUIManager.instance.SetPanelStateInst(sellModal.name, PanelState.Hide));
        }
        var filters = new List<CraftFilterTypeButton>();
        foreach (var type in new[] { CraftingView.FilterType.Weapon, CraftingView.FilterType.Armor, CraftingView.FilterType.Mod })
        {
            var filter = SceneKit.Get<Button>(craftList, type.ToString().ToLower() + "Filter").gameObject.AddComponent<CraftFilterTypeButton>();
            SceneKit.Set(filter, "filterType", type);
            filters.Add(filter);
        }
        SceneKit.Set(craftList, "filterBtns", filters.ToArray());
    }

    /// <summary>The detail's grid tab: one grid view per side, each laying out its cells from the cell prefab.</summary>
    static EquippableGridControl StorageGrids(Transform parent)
    {
        var control = SceneKit.Make<EquippableGridControl>("EquippableGrids", parent);
        var cell = SceneKit.Prefab<Image>("Grid");
        var grids = new Dictionary<Mech.Data.EquipSide, EquippableGrids>(ExobotComparers.EquipSide);
        foreach (var side in new[] { Mech.Data.EquipSide.Front, Mech.Data.EquipSide.Back, Mech.Data.EquipSide.Left, Mech.Data.EquipSide.Right })
        {
            var grid = SceneKit.Obj(side + "Grid", control.transform, null, typeof(RectTransform), typeof(EquippableGrids)).GetComponent<EquippableGrids>();
            SceneKit.Set(grid, "side", side);
            SceneKit.Set(grid, "gridPrefab", cell);
            grids.Add(side, grid);
        }
        SceneKit.Set(control, "gridsDict", grids);
        return control;
    }

    /// <summary>A backdrop of the storage preview, off until the storage shows it.</summary>
    static GameObject Backdrop(string name, Transform parent)
    {
        var bg = SceneKit.Obj(name, parent);
        bg.SetActive(false);
        return bg;
    }
}
