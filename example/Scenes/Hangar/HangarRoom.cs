using System.Collections.Generic;
using Mech.Data;
using uGUIPanelManager;
using UnityEngine;
using UnityEngine.UI;

public static partial class HangarScene
{
    /// <summary>Where each side's equip grid sits on the canvas (world units are screen pixels).</summary>
    static readonly Dictionary<EquipSide, Vector3> roomGridPositions = new Dictionary<EquipSide, Vector3>
    {
        { EquipSide.Front, new Vector3(500, 900, 0) },
        { EquipSide.Back, new Vector3(1100, 900, 0) },
        { EquipSide.Left, new Vector3(500, 400, 0) },
        { EquipSide.Right, new Vector3(1100, 400, 0) }
    };

    /// <summary>
    /// The hangar room: the parts layout (the four equip grids, the equipped parts) with the bottom
    /// bar, the inventory and the detail panels, each a panel, with the prefabs their code
    /// instantiates.
    /// </summary>
    static void BuildHangarRoom(Transform canvas)
    {
        var hangar = SceneKit.Make<HangarScreen>("HangarScreen", canvas, UIController.HangarScreenTag.ScreenTag);
        TutorialButtons(hangar, "InventoryItem");
        hangar.PartsLayoutManager = Panels.Panel<PartsLayoutManager>(hangar.transform, "PartsLayout");
        // The inventory stays on while hidden: turned off, it clears its cards, and only the
        // hangar's opening lists them again. The bottom bar is part of it, off until it first shows.
        hangar.InventoryManager = Panels.Panel<InventoryManager>(hangar.transform, "Inventory", offWhenHidden: false);
        hangar.BottomBarController = SceneKit.Make<BottomBarController>("BottomBar", hangar.InventoryManager.transform);
        hangar.ItemDetailPanel = Panels.Panel<ItemDetailPanel>(hangar.transform, "ItemDetail");
        var upgradeView = Panels.Panel<UpgradePartsView>(hangar.transform, "UpgradeParts");
        var sellView = Panels.Panel<SellPartsView>(hangar.transform, "SellParts");
        SceneKit.Set(hangar.ItemDetailPanel, "upgradeView", upgradeView);
        SceneKit.Set(hangar.ItemDetailPanel, "sellView", sellView);
        hangar.MaterialDetailPanel = Panels.Panel<MaterialDetailPanel>(hangar.transform, "MaterialDetail");
        hangar.VehicleDetailPanel = Panels.Panel<VehicleDetailPanel>(hangar.transform, "VehicleDetail");
        hangar.UpgradeVehicleView = Panels.Panel<UpgradeVehicleView>(hangar.transform, "UpgradeVehicle");

        var dragging = RoomDraggingAttachmentPrefab();
        BuildRoomPartsLayout(hangar.PartsLayoutManager, dragging);
        BuildRoomInventory(hangar.InventoryManager, dragging);

        var detail = hangar.ItemDetailPanel;
        // The level and the fire type each sit in a row that the panel hides for a part with none.
        SocialChild<Text>(SceneKit.Obj("Level", detail.transform), detail, "lvText");
        var levelPr = SocialChild<ItemDetailLevelPR>(detail, "levelPr");
        SocialChild<Text>(SceneKit.Obj("FireType", levelPr.transform), levelPr, "fireTypeText");
        SceneKit.Set(detail, "basicStatPrefab", SceneKit.Prefab<ItemDetailStat>("BasicStat"));
        SceneKit.Set(detail, "basicDoubleStatPrefab", SceneKit.Prefab<ItemDetailDoubleStat>("BasicDoubleStat"));
        SceneKit.Set(detail, "descStatPrefab", SceneKit.Prefab<ItemDetailDesc>("DescStat"));
        SceneKit.Set(detail, "enhanceStatPrefab", SceneKit.Prefab<ItemDetailEnhanceStat>("EnhanceStat"));
        SceneKit.Set(upgradeView, "requirementPrefab", SceneKit.Prefab<UpgradeRequirement>("Requirement"));
        SceneKit.Set(upgradeView, "requirementRoot", SceneKit.Obj("Requirements", upgradeView.transform, null, typeof(RectTransform)).transform);
        SceneKit.Set(sellView, "materialPrefab", SceneKit.Prefab<RewardItem>("RewardItem"));
        var vehicleUpgrade = hangar.UpgradeVehicleView;
        SceneKit.Set(vehicleUpgrade, "upgradePrefab", SceneKit.Prefab<UpgradePropertyInfo>("UpgradeProperty"));
        SceneKit.Set(vehicleUpgrade, "resourcePrefab", SceneKit.Prefab<UpgradeRequirement>("Requirement"));
        SceneKit.Set(vehicleUpgrade, "requirementRoot", SceneKit.Obj("Requirements", vehicleUpgrade.transform, null, typeof(RectTransform)).transform);
        var statPage = SceneKit.Make<VehicleDetailStatPage>("StatPage", hangar.VehicleDetailPanel.transform);
        SceneKit.Set(statPage, "boostPrefab", SceneKit.Prefab<BoostStat>("Boost"));
        SceneKit.Set(hangar.VehicleDetailPanel, "statPage", statPage);
        var skillPage = SceneKit.Make<VehicleDetailSkillPage>("SkillPage", hangar.VehicleDetailPanel.transform);
        SceneKit.Set(skillPage, "skillPrefab", SceneKit.Prefab<SkillInfo>("SkillInfo"));
        // The skill's stat rows go in above its description.
        var skillRoot = SceneKit.Obj("skillRoot", skillPage.transform, null, typeof(RectTransform)).transform;
        SceneKit.Set(skillPage, "skillRoot", skillRoot);
        SceneKit.Set(skillPage, "descTransform", SceneKit.Obj("descTransform", skillRoot, null, typeof(RectTransform)).transform);
        SceneKit.Set(hangar.VehicleDetailPanel, "skillPage", skillPage);

        SceneKit.Fill(hangar.gameObject);
        SceneKit.AddTo<SwitchColor>(detail, "openUpgradeButton");
        SceneKit.AddTo<SwitchColor>(hangar.BottomBarController, "upgradeVehicleBtn");

        // What the inspector wires on the buttons besides the code's own listeners: the panels
        // they show and hide.
        RoomOnClick(SceneKit.Get<Button>(detail, "closeButton"), RoomHide("ItemDetail"), RoomShow("PartsLayout"));
        RoomOnClick(SceneKit.Get<Button>(hangar.MaterialDetailPanel, "closeBtn"), RoomHide("MaterialDetail"), RoomShow("PartsLayout"));
        RoomOnClick(SceneKit.Get<Button>(hangar.BottomBarController, "upgradeVehicleBtn"), RoomShow("UpgradeVehicle"));
        RoomOnClick(SceneKit.Get<Button>(vehicleUpgrade, "closeBtn"), RoomHide("UpgradeVehicle"));
    }

    /// <summary>The four equip grids, each on its trigger (a box the dragged part is cast against, named as the drag code asks).</summary>
    static void BuildRoomPartsLayout(PartsLayoutManager layout, GameObject dragging)
    {
        var control = SceneKit.Make<EquippableGridControl>("EquippableGridControl", layout.transform);
        var cell = SceneKit.Prefab<Image>("Grid");
        var grids = new Dictionary<EquipSide, EquippableGrids>(ExobotComparers.EquipSide);
        foreach (var side in roomGridPositions)
        {
            var trigger = SceneKit.Obj(side.Key + "EquippableTrigger", control.transform, null, typeof(RectTransform), typeof(BoxCollider2D), typeof(EquippableGrids));
            trigger.transform.position = side.Value;
            // Cells run from the trigger up to four cells right (left for the left side) and down.
            var box = trigger.GetComponent<BoxCollider2D>();
            box.size = new Vector2(4 * 65, 4 * 65);
            box.offset = new Vector2(side.Key == EquipSide.Left ? -97.5f : 97.5f, -97.5f);
            var equippable = trigger.GetComponent<EquippableGrids>();
            SceneKit.Set(equippable, "side", side.Key);
            SceneKit.Set(equippable, "gridPrefab", cell);
            grids.Add(side.Key, equippable);
        }
        SceneKit.Set(control, "gridsDict", grids);
        SceneKit.Set(layout, "equippableGridControl", control);
        SceneKit.Set(layout, "draggingAttachmentPrefab", dragging);
    }

    /// <summary>The inventory: its cards and material rows in a scroll view's content, as the cards look their scroll view up.</summary>
    static void BuildRoomInventory(InventoryManager inventory, GameObject dragging)
    {
        var scroll = SceneKit.Obj("ScrollView", inventory.transform, null, typeof(RectTransform), typeof(ScrollRect));
        var viewport = SceneKit.Obj("Viewport", scroll.transform, null, typeof(RectTransform));
        SceneKit.Set(inventory, "partItemRoot", SceneKit.Obj("Content", viewport.transform, null, typeof(RectTransform)).transform);
        SceneKit.Set(inventory, "unequippedPrefab", SceneKit.Prefab<UnEquippedAttachment>("UnEquippedAttachment",
            card =>
            {
                // The button the tutorial points at (InventoryManager.GetWeaponAttachment).
                card.gameObject.AddComponent<Button>();
                SceneKit.Set(card, "draggingAttachmentPrefab", dragging);
            }));
        SceneKit.Set(inventory, "itemPrefab", SceneKit.Prefab<InventoryItem>("InventoryItem"));
    }

    /// <summary>An equipped part on the layout: its cells, its booster area, its bonus pop-ups and its icon.</summary>
    static GameObject RoomDraggingAttachmentPrefab()
    {
        var cell = SceneKit.Prefab<Image>("Grid");
        var enhancedInfo = SceneKit.Prefab<EnhancedAnim>("EnhancedInfo", anim => SceneKit.Set(anim, "infoPrefab", SceneKit.Prefab<EnhancedInfo>("Info")));
        return SceneKit.Prefab<DraggingAttachment>("DraggingAttachment", part =>
        {
            // Its canvas group lets drops through while it is dragged; its button is what the
            // tutorial points at (PartsLayoutManager.GetWeaponAttachment).
            part.gameObject.AddComponent<CanvasGroup>();
            part.gameObject.AddComponent<Button>();
            SceneKit.Set(part, "gridPrefab", cell);
            SceneKit.Set(part, "areaBuffPrefab", cell);
            SceneKit.Set(part, "enhancedInfoPrefab", enhancedInfo);
            SceneKit.Set(part, "upgradeIconPrefab", SceneKit.Prefab<Image>("UpgradeIcon"));
            SceneKit.AddTo<UIFXColorRGBControl>(part, "orthoIcon");
            SceneKit.Fill(part.gameObject);
        });
    }

    static void RoomOnClick(Button button, params UnityEngine.Events.UnityAction[] actions)
    {
        foreach (var action in actions) button.onClick.AddListener(action);
    }

    static UnityEngine.Events.UnityAction RoomShow(string panel)
    {
        return () => uGUIManager.instance.SetPanelStateInst(panel, PanelState.Show);
    }

    static UnityEngine.Events.UnityAction RoomHide(string panel)
    {
        return () => uGUIManager.instance.SetPanelStateInst(panel, PanelState.Hide);
    }
}
