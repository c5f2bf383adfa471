using UnityEngine;

public static partial class HangarScene
{
    /// <summary>The hangar room: the parts layout with the bottom bar, the inventory and the detail panels, each a panel.</summary>
    static void BuildHangarRoom(Transform canvas)
    {
        var hangar = SceneKit.Make<HangarScreen>("HangarScreen", canvas, UIController.HangarScreenTag.ScreenTag);
        hangar.PartsLayoutManager = Panels.Panel<PartsLayoutManager>(hangar.transform, "PartsLayout");
        hangar.BottomBarController = SceneKit.Make<BottomBarController>("BottomBar", hangar.PartsLayoutManager.transform);
        hangar.InventoryManager = Panels.Panel<InventoryManager>(hangar.transform, "Inventory");
        hangar.ItemDetailPanel = Panels.Panel<ItemDetailPanel>(hangar.transform, "ItemDetail");
        SceneKit.Set(hangar.ItemDetailPanel, "upgradeView", Panels.Panel<UpgradePartsView>(hangar.transform, "UpgradeParts"));
        SceneKit.Set(hangar.ItemDetailPanel, "sellView", Panels.Panel<SellPartsView>(hangar.transform, "SellParts"));
        hangar.MaterialDetailPanel = Panels.Panel<MaterialDetailPanel>(hangar.transform, "MaterialDetail");
        hangar.VehicleDetailPanel = Panels.Panel<VehicleDetailPanel>(hangar.transform, "VehicleDetail");
        hangar.UpgradeVehicleView = Panels.Panel<UpgradeVehicleView>(hangar.transform, "UpgradeVehicle");
    }
}
