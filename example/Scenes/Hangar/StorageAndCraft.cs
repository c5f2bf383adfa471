using UnityEngine;

public static partial class HangarScene
{
    /// <summary>The vehicle storage (its list and detail panels) and the crafting screen (its list panel).</summary>
    static void BuildStorageAndCraft(Transform canvas)
    {
        var storage = Panels.Tagged<VehicleStorage>(canvas, UIController.VehicleStorageScreen.ScreenTag, "VehicleStorage");
        storage.StorageList = Panels.Panel<VehicleStorageList>(storage.transform, "StorageList");
        SceneKit.Set(storage, "storageDetail", Panels.Panel<VehicleStorageDetail>(storage.transform, "StorageDetail"));
        var craft = SceneKit.Make<CraftingView>("CraftScreen", canvas, UIController.CraftScreen.ScreenTag);
        SceneKit.Set(craft, "craftItemList", Panels.Panel<CraftItemList>(craft.transform, "CraftList"));
    }
}
