/*
 * Plays the hangar screen the way a player would. Each test signs in, opens the hangar from the
 * lobby, taps and drags through EventSystem, and runs frames through Host. Server replies are
 * stubbed with GameSparksServer.Handle, which must be registered before the action that sends the
 * event. Assertions read scene fields by name through SceneKit. They check the player's state, the
 * requests in GameSparksServer.Sent, and that Host.Errors stayed empty. Hangar and Player are
 * fetched from the singletons on every use, so each test sees the screen and player of its own
 * sign-in.
 */
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using Mech.Data;
using uGUIPanelManager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The hangar room through the example's hangar scene: vehicle sheets, equipping parts on the
/// grid, part and material detail, weapon upgrade, vehicle upgrade, selling a part, and
/// the rules they rest on.
/// </summary>
public class HangarRoomTests
{
    static HangarScreen Hangar { get { return UIController.Instance.HangarScreen; } }

    static Player Player { get { return GameMain.Instance.Player; } }

    /// <summary>Signs in, then taps the vehicle in the lobby's battle row and its menu's Equip button.</summary>
    internal static void OpenHangar(int vehicleId = 1001)
    {
        Assert.True(Game.StartToLobby());
        // First throws if no lobby button carries the vehicle id, which stops the test before any
        // tap.
        var vehicle = UIController.Instance.LobbyManager.GetComponentsInChildren<SelectVehicleButton>().First(b => b.vehiclePartId == vehicleId);
        Click(vehicle.GetMenuButton());
        // The menu slides open for a second; taps on it are ignored until then.
        Host.RunSeconds(1.1f);
        Click(vehicle.GetEquipBtn());
        // Comparing the GameObject shows that the Equip tap really switched the current screen to
        // the hangar.
        Assert.Same(Hangar.gameObject, UIController.Instance.GetCurrentScreenObj());
    }

    /// <summary>Frames until no panel is moving (and every newly shown panel has started).</summary>
    static void Settle()
    {
        Host.RunFrame();
        // RunUntil returns false once the 600 limit runs out, so a panel that never comes to rest
        // fails the test here.
        Assert.True(Host.RunUntil(() => !uGUIManager.instance.atleastonepanelismoving, 600));
    }

    static void Click(Component target)
    {
        // Every tap is followed by Settle, so the next assertion sees the panels at rest.
        EventSystem.Click(target.gameObject);
        Settle();
    }

    static void ClickField(object owner, string buttonField)
    {
        // The button is found by its field name as a string, so the name must match the member on
        // the owner.
        Click(SceneKit.Get<Button>(owner, buttonField));
    }

    static bool Shown(string panel)
    {
        // Only the Show state counts as shown, and every other state reads as false.
        return uGUIManager.instance.FindPanelInst(panel).panelState == PanelState.Show;
    }

    /// <summary>How many cards the inventory lists.</summary>
    static int ListedCards()
    {
        // Without the includeInactive flag, Unity skips inactive objects, so hidden cards are not
        // counted.
        return Hangar.InventoryManager.GetComponentsInChildren<UnEquippedAttachment>().Length;
    }

    static string TextOf(object owner, string field)
    {
        return SceneKit.Get<Text>(owner, field).text;
    }

    static GSData Answer(string scriptDataJson)
    {
        // The JSON is parsed and wrapped as the scriptData of the reply handed back to the game.
        return GameSparksServer.ScriptData(GameSparksServer.Parse(scriptDataJson));
    }

    static List<GSData> SentEvents(string key)
    {
        // Where keeps the order of Sent, so Last() in the tests is the latest request of that key.
        return GameSparksServer.Sent.Where(r => r.GetString("eventKey") == key).ToList();
    }

    static DraggingAttachment OnLayout(int playerPartId)
    {
        // Inactive objects are searched too. Null comes back when the part is not on the layout,
        // which the tests use to assert that it left.
        return Hangar.PartsLayoutManager.EquippedParent.GetComponentsInChildren<DraggingAttachment>(true).FirstOrDefault(d => d.Part != null && d.Part.PlayerPartId == playerPartId);
    }

    /// <summary>The inventory card holding the part (hidden ones too: a card that leaves the list lets its part go).</summary>
    static UnEquippedAttachment Card(int playerPartId)
    {
        // Null comes back once the part is equipped or sold, because no card holds it then.
        return Hangar.InventoryManager.GetComponentsInChildren<UnEquippedAttachment>(true).FirstOrDefault(c => c.Part != null && c.Part.PlayerPartId == playerPartId);
    }

    static EquippableAttachment PlayerPart(int playerPartId)
    {
        // Null comes back after a sale, once the player no longer owns the part.
        return Player.InventoryParts.FirstOrDefault(p => p.PlayerPartId == playerPartId);
    }

    static Vector3 CellAt(EquipSide side, int x, int y)
    {
        // The grid control is a private field of the layout manager, reached by name.
        var grids = SceneKit.Get<EquippableGridControl>(Hangar.PartsLayoutManager, "equippableGridControl").GetEquippableGrid(side);
        var cell = grids.GetEquippedPositionByGridAxis(new GridAxis(x, y));
        // A zero position fails here, so a test never drops a part on the origin by mistake.
        Assert.NotEqual(Vector3.zero, cell);
        return cell;
    }

    /// <summary>Where the finger goes to drop a part on a cell: the drag holds the part 150 (at 1080 high) above the finger.</summary>
    static Vector2 DropOn(EquipSide side, int x, int y)
    {
        // The offset scales with screen height. At 720 high it is 150 * 720 / 1080 = 100, so the
        // finger lands 100 pixels below the cell.
        return (Vector2)CellAt(side, x, y) - new Vector2(0, 150f * Screen.height / 1080f);
    }

    /// <summary>Off every grid.</summary>
    static readonly Vector2 OffTheGrid = new Vector2(1800, 100);

    /// <summary>Drags an inventory card sideways out of the list (a mostly upward drag scrolls it) to the drop point.</summary>
    static void DragCard(int playerPartId, Vector2 drop)
    {
        // The drag starts 1000 to the left at the same height. A drop at (1500, 400) starts at
        // (500, 400), a purely sideways move.
        EventSystem.Drag(Card(playerPartId).gameObject, drop - new Vector2(1000, 0), drop);
        Settle();
    }

    static void DragEquipped(int playerPartId, Vector2 drop)
    {
        var part = OnLayout(playerPartId);
        // The drag starts at the part's own position, so it picks up the part where it sits.
        EventSystem.Drag(part.gameObject, part.transform.position, drop);
        Settle();
    }

    // ---- Vehicle sheets ----

    [Fact]
    public void DetailButtonShowsTheVehicleStatsThenItsSkill()
    {
        OpenHangar();
        // The bottom bar's detail button replaces the inventory with the vehicle sheet.
        ClickField(Hangar.BottomBarController, "detailBtn");

        Assert.True(Shown("VehicleDetail"));
        Assert.False(Shown("Inventory"));
        var stats = SceneKit.Get<VehicleDetailStatPage>(Hangar.VehicleDetailPanel, "statPage");
        Assert.Equal("2/5", TextOf(stats, "levelText"));
        // Rhino level 2: speed 21 with the Thruster's +10 % walk speed, capped by max speed 31.
        Assert.Equal("23", TextOf(stats, "speedText"));
        Assert.Equal("31", TextOf(stats, "maxSpeedText"));
        // Armor 2500 + parts 300 + 250 + 200 + 200 + 200 + 300.
        Assert.Equal("3950", TextOf(stats, "durablityText"));
        // Damage: Longshot 416 with the Reactor's +15 % ATK turned into damage (62.4 / (5/14 * 0.5 + 0.5) = 91),
        // Vulcan 18, Auto Rifle 40, Hellfire 400.
        Assert.Equal("965", TextOf(stats, "totalDamageText"));
        // Boosts: speed 21 * 0.1 = 2; the Longshot's attack 282 becomes 345 with the Reactor.
        Assert.Equal(new[] { "VEHICLE SPEED +2", "ATTACK +63" }, stats.GetComponentsInChildren<BoostStat>().Select(b => TextOf(b, "valueText")));

        // Pressing statBtn swaps the stat page for the skill page.
        ClickField(Hangar.VehicleDetailPanel, "statBtn");
        var skill = SceneKit.Get<VehicleDetailSkillPage>(Hangar.VehicleDetailPanel, "skillPage");
        Assert.False(stats.gameObject.activeSelf);
        Assert.Equal("SHIELD", TextOf(skill, "skillName"));
        // Each skill row is compared as its type text and value text joined by a space.
        var rows = skill.GetComponentsInChildren<SkillInfo>().Select(r => TextOf(r, "typeText") + " " + TextOf(r, "valueText")).ToArray();
        Assert.Equal(3, rows.Length);
        Assert.Equal("SHIELD ARMOR 800", rows[0]);
        // Only the prefix of the speed row is checked, leaving its number free.
        Assert.StartsWith("SPEED MULTIPLY -", rows[1]);
        Assert.Equal("COOL DOWN TIME 15s", rows[2]);

        ClickField(Hangar.VehicleDetailPanel, "closeBtn");
        Assert.True(Shown("Inventory"));
        // Closing brings back the inventory with the same four cards it opened with.
        Assert.Equal(4, ListedCards());
        Assert.False(Shown("VehicleDetail"));
        Assert.Empty(Host.Errors);
    }

    // ---- Equip, move and unequip ----

    [Fact]
    public void InventoryPartDroppedOnAFreeCellIsEquippedAndBoostsItsNeighbour()
    {
        OpenHangar();
        // The empty reply lets the equip complete without any server data.
        GameSparksServer.Handle("UpdAttachment", request => Answer("{}"));
        // Init placed the vehicle's six parts and listed the four unequipped ones, and the screen
        // heard both the layout and the inventory report ready (its tutorial check ran).
        Assert.False(SceneKit.Get<bool>(Hangar, "CheckTutorial"));
        Assert.Equal(6, Hangar.PartsLayoutManager.EquippedParent.GetComponentsInChildren<DraggingAttachment>().Length);
        Assert.Equal(4, ListedCards());
        var vulcan = PlayerPart(2003);
        // 100 is the base ammo, before any booster sits next to the Vulcan.
        Assert.Equal(100, vulcan.EnhancedProperty.MaxAmmo.FinalValue);

        // The Ammo Box (+20 % ammo around it) next to the Vulcan at front (1..2, 2).
        DragCard(2014, DropOn(EquipSide.Front, 3, 2));

        var ammoBox = PlayerPart(2014);
        Assert.Equal(EquipSide.Front, ammoBox.EquippedSide);
        Assert.Equal(new GridAxis(3, 2), ammoBox.EquippedGrid);
        Assert.Contains(ammoBox, Player.Mechs[1001].EquippedAttachments[EquipSide.Front]);
        Assert.Null(Card(2014));
        Assert.Equal(CellAt(EquipSide.Front, 3, 2), OnLayout(2014).transform.position);
        var sent = SentEvents("UpdAttachment").Single();
        // GetInt returns nullable ints, hence int?. The request names part 2014, mech 1001, side 1
        // (Front) and cell (3,2).
        Assert.Equal(new int?[] { 2014, 1001, 1, 3, 2 }, new[] { "PlayerPartId", "mechIndex", "side", "axisX", "axisY" }.Select(a => sent.GetInt(a)));
        // The Ammo Box adds 20 % to the Vulcan: 100 * 1.2 = 120.
        Assert.Equal(120, vulcan.EnhancedProperty.MaxAmmo.FinalValue);

        // Tapping the booster shows what it gives: one pop-up, over the Vulcan.
        Click(OnLayout(2014));
        // Tapping a booster on the layout shows its pop-up and does not open the item detail.
        Assert.False(Shown("ItemDetail"));
        var popUp = OnLayout(2014).GetComponentsInChildren<EnhancedAnim>().Single();
        // The pop-up sits over the boosted part, not over the booster itself.
        Assert.Equal(OnLayout(2003).transform.position, popUp.transform.position);
        Assert.Equal("+20", TextOf(popUp.GetComponentInChildren<EnhancedInfo>(), "valueText"));
        Assert.Null(Game.ModalMessage());
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void EquippedPartMovesToAnotherCellAndBackToTheInventoryWhenDroppedOffTheGrid()
    {
        OpenHangar();
        GameSparksServer.Handle("UpdAttachment", request => Answer("{}"));

        // Dragging the Vulcan from (1,2) to the free cell (1,0) on the same side.
        DragEquipped(2003, DropOn(EquipSide.Front, 1, 0));
        Assert.Equal(new GridAxis(1, 0), PlayerPart(2003).EquippedGrid);
        Assert.Equal(CellAt(EquipSide.Front, 1, 0), OnLayout(2003).transform.position);
        // The move is reported with side 1 (still Front) and the new cell.
        Assert.Equal(new int?[] { 2003, 1, 1, 0 }, new[] { "PlayerPartId", "side", "axisX", "axisY" }.Select(a => SentEvents("UpdAttachment").Last().GetInt(a)));

        DragEquipped(2003, OffTheGrid);
        Assert.Equal(EquipSide.None, PlayerPart(2003).EquippedSide);
        Assert.DoesNotContain(PlayerPart(2003), Player.Mechs[1001].EquippedAttachments[EquipSide.Front]);
        Assert.Null(OnLayout(2003));
        Assert.True(Card(2003).gameObject.activeInHierarchy);
        // Unequipping is reported as side 0 and cell (-1,-1).
        Assert.Equal(new int?[] { 2003, 0, -1, -1 }, new[] { "PlayerPartId", "side", "axisX", "axisY" }.Select(a => SentEvents("UpdAttachment").Last().GetInt(a)));
        // Two requests in all: one for the move and one for the unequip.
        Assert.Equal(2, SentEvents("UpdAttachment").Count);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ASmallMoveOnAnEquippedPartIsATapAndLeavesItEquipped()
    {
        OpenHangar();
        var vulcan = OnLayout(2003);
        // A 3-pixel move is small enough to count as a tap, so the item detail opens instead of a
        // drag.
        EventSystem.Drag(vulcan.gameObject, vulcan.transform.position, vulcan.transform.position + new Vector3(3, 3));
        Settle();

        Assert.Equal(EquipSide.Front, PlayerPart(2003).EquippedSide);
        // The Vulcan stays on the cell it started from, and no request is sent.
        Assert.Equal(new GridAxis(1, 2), PlayerPart(2003).EquippedGrid);
        Assert.Empty(SentEvents("UpdAttachment"));
        Assert.True(Shown("ItemDetail"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void PartsWithNoRoomTooMuchGunCapOrDroppedOffTheGridAreRefused()
    {
        OpenHangar();
        // The Front list is copied with ToArray before the drops, so the comparison below sees any
        // change.
        var front = Player.Mechs[1001].EquippedAttachments[EquipSide.Front].ToArray();

        // The Striker (1x2) over the Longshot: the front has no two free cells one above the other.
        DragCard(2013, DropOn(EquipSide.Front, 1, 1));
        // The Heavy Vulcan (8) would take the gun cap from 33 to 41 of 40; the left side has room.
        DragCard(2016, DropOn(EquipSide.Left, 1, 1));
        // The Shield dropped beside the grids.
        DragCard(2015, OffTheGrid);

        foreach (var id in new[] { 2013, 2016, 2015 })
        {
            Assert.Equal(EquipSide.None, PlayerPart(id).EquippedSide);
            Assert.True(Card(id).gameObject.activeInHierarchy);
        }
        // The fade-out modal carries the gun-cap refusal text.
        Assert.Equal("Not Enough Gun Cap", TextOf(UIController.Instance.FadeOutModal, "messageText"));
        Assert.Equal(front, Player.Mechs[1001].EquippedAttachments[EquipSide.Front]);
        // Refused drags leave no dragged part outside the layout's equipped parent.
        Assert.DoesNotContain(Object.FindObjectsOfType<DraggingAttachment>(), d => d.transform.parent != Hangar.PartsLayoutManager.EquippedParent);
        // A refused drop never reaches the server.
        Assert.Empty(SentEvents("UpdAttachment"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void BoostersGiveEachPartTheirBonusOnceByTypeAndTarget()
    {
        // Only the lobby is needed, because the calculator is called directly here.
        Assert.True(Game.StartToLobby());
        var vulcan = new Util.EquippableAttachmentDataAssetCreateRequest(10201, false).CreatedAsset;
        vulcan.EquippedGrid = new GridAxis(0, 0);
        var reactor = (AttachmentEnhancer)new Util.EquippableAttachmentDataAssetCreateRequest(21101, false).CreatedAsset;
        var ammoBox = (AttachmentEnhancer)new Util.EquippableAttachmentDataAssetCreateRequest(23101, false).CreatedAsset;
        var plating = (AttachmentEnhancer)new Util.EquippableAttachmentDataAssetCreateRequest(22101, false).CreatedAsset;
        // The Vulcan covers (0,0) and (1,0); the Reactor boosts both of its cells, the Ammo Box and
        // the Plating one each.
        var enhancers = new List<AttachmentEnhancer>[2, 1];
        enhancers[0, 0] = new List<AttachmentEnhancer> { reactor, ammoBox };
        enhancers[1, 0] = new List<AttachmentEnhancer> { reactor, plating };

        // Cal returns the change from the part's previous enhanced values. On the first call that
        // change is measured from the base values.
        var gain = Mech.EnhancementCalculator.Cal(vulcan, enhancers);

        // +15 % of 18 damage as ATK, turned into damage once: 2.7 / (100/14 * 0.5 + 0.5).
        Assert.Equal(2.7f / (100f / 14f * 0.5f + 0.5f), vulcan.EnhancedProperty.Damage.EnhanceValue, 3);
        Assert.Equal(120, vulcan.EnhancedProperty.MaxAmmo.FinalValue);
        // Plating's armor bonus: 240 final with a gain of 40 puts the base at 200, and 200 * 1.2 =
        // 240.
        Assert.Equal(240, vulcan.EnhancedProperty.MaxArmor.FinalValue);
        Assert.Equal(20, gain.Ammo);
        Assert.Equal(40, gain.Armor);

        // Unchanged neighbours change nothing; an ammo bonus aimed at snipers leaves the machine gun.
        Assert.Equal(0, Mech.EnhancementCalculator.Cal(vulcan, enhancers).Ammo);
        ammoBox.AttachmentEnhancement.Enhancements[0].TargetType = MechWeaponType.Sniper;
        // With the bonus now aimed at snipers, ammo falls from 120 back to 100, so the change is
        // -20.
        Assert.Equal(-20, Mech.EnhancementCalculator.Cal(vulcan, enhancers).Ammo);
        Assert.Equal(100, vulcan.EnhancedProperty.MaxAmmo.FinalValue);
    }

    // ---- Part and material detail ----

    [Fact]
    public void TappingAPartShowsItsStatsAndAMaterialItsAmount()
    {
        OpenHangar();
        // Taps the Longshot (2001) on the layout.
        Click(OnLayout(2001));

        Assert.True(Shown("ItemDetail"));
        Assert.False(Shown("PartsLayout"));
        var detail = Hangar.ItemDetailPanel;
        Assert.Equal("Longshot", TextOf(detail, "nameText"));
        Assert.Equal("2", TextOf(detail, "lvText"));
        // Only active stat rows count, keyed by their title text.
        var rows = detail.GetComponentsInChildren<ItemDetailStat>().Where(s => s.gameObject.activeSelf)
            .ToDictionary(s => TextOf(s, "titleText"), s => TextOf(s, "valueText"));
        Assert.Equal("300", rows["ARMOR"]);
        // Attack 416 * (5/14 * 0.5 + 0.5) = 282, and 345 with the Reactor's damage.
        Assert.Equal("345 [+63]", rows["ATTACK"]);
        Assert.Equal("30 rpm", rows["FIRE RATE"]);
        Assert.Equal("800", rows["RANGE"]);

        ClickField(detail, "closeButton");
        Assert.True(Shown("PartsLayout"));
        // A part that is no weapon has no level or fire type to show; its detail and PR still show.
        Click(Card(2015));
        Assert.Equal("Shield", TextOf(detail, "nameText"));
        Assert.True(SceneKit.Get<ItemDetailLevelPR>(detail, "levelPr").gameObject.activeInHierarchy);
        ClickField(detail, "closeButton");
        ClickField(Hangar.InventoryManager, "materialBtn");
        // After the materials tab is opened, the first item listed is the Steel Plate, as the name
        // check below confirms.
        var steel = Hangar.InventoryManager.GetComponentsInChildren<InventoryItem>().First();
        ClickField(steel, "button");

        Assert.True(Shown("MaterialDetail"));
        Assert.Equal("Steel Plate", TextOf(Hangar.MaterialDetailPanel, "nameText"));
        // 120 is the Steel Plate count the player starts with, the same count the refused-upgrade
        // test checks.
        Assert.Equal("120", TextOf(SceneKit.Get<ItemDetailStat>(Hangar.MaterialDetailPanel, "amount"), "valueText"));
        Assert.Empty(Host.Errors);
    }

    // ---- Weapon upgrade ----

    /// <summary>The Striker's level 2 upgrade as the server starts it: 500 metal and 5 Steel Plates taken, ready in 120 s.</summary>
    static GSData StrikerUpgradeStarted(GSData request)
    {
        // The items hold totals after the cost, not the cost itself. From 25000 metal and 120
        // plates, the upgrade takes 500 and 5.
        return Answer("{\"playerPartId\": 2013, \"DataId\": 10302, \"endTime\": 120, \"freeInstant\": false, \"items\": [{\"Id\": 1, \"Amount\": 24500}, {\"Id\": 40001, \"Amount\": 115}]}");
    }

    /// <summary>The Striker at level 2, as the server answers a finished upgrade, with the gems left after a speed-up.</summary>
    static GSData StrikerUpgraded(GSData request)
    {
        // The part is a JSON string nested inside the reply's JSON. Each \\\" in the source
        // becomes \" in the text, a quote escaped inside JsonData.
        var part = "{\\\"PlayerPartId\\\":2013,\\\"Level\\\":2,\\\"MaxArmor\\\":{\\\"Min\\\":200,\\\"Max\\\":600,\\\"Value\\\":300,\\\"MaxLevel\\\":5,\\\"FormulaId\\\":2},\\\"Spec\\\":{\\\"Damage\\\":{\\\"Min\\\":200,\\\"Max\\\":600,\\\"Value\\\":300,\\\"MaxLevel\\\":5,\\\"FormulaId\\\":1}}}";
        // currency2 is sent only when speedUp is 1, giving 348 gems.
        var gems = request.GetInt("speedUp") == 1 ? ", \"currency2\": 348" : "";
        return Answer("{\"attachment\": {\"DataId\": 10302, \"JsonData\": \"" + part + "\"}" + gems + "}");
    }

    /// <summary>Taps the Striker's card, opens its upgrade view and presses Upgrade.</summary>
    static void UpgradeStriker()
    {
        Click(Card(2013));
        ClickField(Hangar.ItemDetailPanel, "openUpgradeButton");
        Assert.True(Shown("UpgradeParts"));
        // The upgrade view sits inside the item detail panel, and its upgradeBtn sends
        // UpgradeWeapon.
        ClickField(SceneKit.Get<UpgradePartsView>(Hangar.ItemDetailPanel, "upgradeView"), "upgradeBtn");
    }

    [Fact]
    public void WeaponUpgradeTakesItsCostCountsDownAndFinishes()
    {
        OpenHangar();
        GameSparksServer.Handle("UpgradeWeapon", StrikerUpgradeStarted);
        // The WeaponWorkDone reply is used only when the counter finishes the upgrade later.
        GameSparksServer.Handle("WeaponWorkDone", StrikerUpgraded);

        UpgradeStriker();

        Assert.Equal(2013, SentEvents("UpgradeWeapon").Single().GetInt("playerPartId"));
        // The reply's totals replace the player's metal and plates.
        Assert.Equal(24500, Player.Metal);
        Assert.Equal(115, Player.GetItemAmount(40001));
        Assert.True(Player.PlayerUpgrade.CheckPartIsUpgradeState(10302, 2013));
        Assert.False(Shown("UpgradeParts"));
        Assert.Equal(4, ListedCards());
        Assert.True(SceneKit.Get<Button>(Hangar.ItemDetailPanel, "speedUpButton").gameObject.activeSelf);
        Host.RunSeconds(29.5f, 0.25f);
        // 120 - 29.5 = 90.5 s left, shown as 1M 30S.
        Assert.Equal("1M 30S UNTIL COMPLETE...", TextOf(Hangar.ItemDetailPanel, "upgradeRemainTimeText"));

        // 120.5 s have now passed, beyond the endTime of 120, so the counter sends WeaponWorkDone
        // with speedUp 0.
        Host.RunSeconds(91, 0.25f);
        Settle();

        var done = SentEvents("WeaponWorkDone").Single();
        Assert.Equal(new int?[] { 2013, 0 }, new[] { done.GetInt("PlayerPartId"), done.GetInt("speedUp") });
        Assert.Equal(2, PlayerPart(2013).Level);
        Assert.Equal("2", TextOf(Hangar.ItemDetailPanel, "lvText"));
        Assert.False(Player.PlayerUpgrade.IsUpgrading(PlayerUpgrade.UpgradeType.All));
        // The gems stay at 350, because the reply has no currency2 without a speed-up.
        Assert.Equal(350, Player.Gems);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SpeedUpFinishesTheWeaponUpgradeForGems()
    {
        OpenHangar();
        GameSparksServer.Handle("UpgradeWeapon", StrikerUpgradeStarted);
        GameSparksServer.Handle("WeaponWorkDone", StrikerUpgraded);
        UpgradeStriker();
        // 100 s left: (100/60)^0.9 rounds to 2 gems.
        Host.RunSeconds(20);
        Assert.Equal("2", TextOf(Hangar.ItemDetailPanel, "speedupCostText"));

        // The speed-up sends WeaponWorkDone at once with speedUp 1, without waiting for the timer.
        ClickField(Hangar.ItemDetailPanel, "speedUpButton");

        var done = SentEvents("WeaponWorkDone").Single();
        Assert.Equal(new int?[] { 2013, 1 }, new[] { done.GetInt("PlayerPartId"), done.GetInt("speedUp") });
        // 350 - 2 = 348, the total the stubbed reply sets.
        Assert.Equal(348, Player.Gems);
        Assert.Equal(2, PlayerPart(2013).Level);
        Assert.False(Player.PlayerUpgrade.IsUpgrading(PlayerUpgrade.UpgradeType.All));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void UpgradeCounterReadsEachPartsOwnSlotAndLeavesEmptySlotsAlone()
    {
        OpenHangar();
        var upgrade = Player.PlayerUpgrade;
        // Slot 1 the Longshot with 1 day 1 h 1 min 1 s left; slot 0 free, then the Striker's free upgrade, then free again.
        upgrade.AddUpgradeData(10302, 2013, 2, 10, false);
        // 90061 s = 86400 + 3600 + 60 + 1, that is 1 day, 1 hour, 1 minute and 1 second.
        upgrade.AddUpgradeData(10501, 2001, 3, 90061, false);
        upgrade.ResetUpgradeData(2013);

        var counter = UpgradeCounter.Instance;
        Assert.Equal(90061, counter.GetRemainTime(2001));
        // The last argument limits how many units are shown: 3 gives days, hours and minutes, 2
        // drops the minutes.
        Assert.Equal("1D 1H 1M ", counter.GetUpgradeRemainTimeString(2001, 3));
        Assert.Equal("1D 1H ", counter.GetUpgradeRemainTimeString(2001, 2));
        // (1501 minutes)^0.9
        Assert.Equal(722, counter.GetSpeedUpUpgradeCost(2001));
        upgrade.AddUpgradeData(10302, 2013, 2, 600, true);
        // A free upgrade has no speed-up cost and reads -1, while the Longshot's cost is
        // unchanged.
        Assert.Equal(-1, counter.GetSpeedUpUpgradeCost(2013));
        Assert.Equal(722, counter.GetSpeedUpUpgradeCost(2001));
        // 600 s shows as 10M when no unit limit is passed.
        Assert.Equal("10M ", counter.GetUpgradeRemainTimeString(2013));

        upgrade.ResetUpgradeData(2013);
        // One second on, neither upgrade has finished, so no work-done request is sent.
        Host.RunSeconds(1);
        Assert.Empty(SentEvents("MechWorkDone"));
        Assert.Empty(SentEvents("WeaponWorkDone"));
        // The Longshot's time falls by about a second: 90061 - 1 = 90060, within half a second
        // either way.
        Assert.InRange(counter.GetRemainTime(2001), 90059.5, 90060.5);
    }

    [Fact]
    public void UpgradeShortOfMetalOrMaterialsIsRefusedAndNotSent()
    {
        OpenHangar();
        var counter = UpgradeCounter.Instance;
        // Longshot to level 3: 1000 metal and 10 Steel Plates; to level 4 also 2 Circuit Boards (1 left here).
        Assert.True(counter.IsEnoughMaterial(10501, 3));
        // With one Circuit Board, the two that level 4 needs are not there.
        Player.UpdatePlayeItems(40002, 1);
        Assert.False(counter.IsEnoughMaterial(10501, 4));
        // 999 metal is one short of the 1000 that level 3 needs, so that check fails too.
        Player.SavePlayerMetal(999);
        Assert.False(Player.IsEnoughCurrency(IxsaNia.CurrencyType.Metal, 1000));
        Assert.False(counter.IsEnoughMaterial(10501, 3));

        Click(OnLayout(2001));
        ClickField(Hangar.ItemDetailPanel, "openUpgradeButton");
        ClickField(SceneKit.Get<UpgradePartsView>(Hangar.ItemDetailPanel, "upgradeView"), "upgradeBtn");

        // The refusal happens on the client: nothing is sent and the metal is untouched.
        Assert.Equal("Not Enough Materials", TextOf(UIController.Instance.FadeOutModal, "messageText"));
        Assert.Empty(SentEvents("UpgradeWeapon"));
        Assert.False(Player.PlayerUpgrade.IsUpgrading(PlayerUpgrade.UpgradeType.All));
        Assert.Equal(999, Player.Metal);
    }

    [Fact]
    public void RefusedWeaponUpgradeShowsTheServerErrorAndChangesNothing()
    {
        OpenHangar();
        // The stub answers with an error instead of scriptData.
        GameSparksServer.Handle("UpgradeWeapon", request => GameSparksServer.Error("error_999##not now"));

        UpgradeStriker();

        // The expected text goes through the same localization, so the test does not hard-code the
        // message.
        Assert.Equal(ServerErrorLocalization.GetLocalization("{\"error\":\"error_999##not now\"}"), Game.ModalMessage());
        // Metal, plates, upgrade state and level all keep their starting values.
        Assert.Equal(25000, Player.Metal);
        Assert.Equal(120, Player.GetItemAmount(40001));
        Assert.False(Player.PlayerUpgrade.IsUpgrading(PlayerUpgrade.UpgradeType.All));
        Assert.Equal(1, PlayerPart(2013).Level);
        Assert.Empty(Host.Errors);
    }

    // ---- Vehicle upgrade ----

    [Fact]
    public void VehicleUpgradeFromTheBottomBarCountsDownAndFinishes()
    {
        OpenHangar();
        // As with weapons, the reply's items are totals after the cost.
        GameSparksServer.Handle("UpgradeMech", request => Answer("{\"MechId\": 1, \"playerPartId\": 1001, \"endTime\": 60, \"items\": [{\"Id\": 1, \"Amount\": 22000}, {\"Id\": 40001, \"Amount\": 100}, {\"Id\": 40003, \"Amount\": 11}]}"));
        GameSparksServer.Handle("MechWorkDone", request => Answer("{\"mech\": {\"DataId\": 1, \"JsonData\": \"{\\\"PlayerPartId\\\":1001,\\\"Level\\\":3}\"}}"));

        ClickField(Hangar.BottomBarController, "upgradeVehicleBtn");
        Assert.True(Shown("UpgradeVehicle"));
        Assert.Equal("UPGRADE TO LV.3", TextOf(Hangar.UpgradeVehicleView, "titleText"));
        ClickField(Hangar.UpgradeVehicleView, "confirmBtn");

        // This request names the part as PlayerPartId, while UpgradeWeapon uses playerPartId.
        Assert.Equal(1001, SentEvents("UpgradeMech").Single().GetInt("PlayerPartId"));
        Assert.Equal(22000, Player.Metal);
        Assert.Equal(11, Player.GetItemAmount(40003));
        // The upgrade is tracked under the MechId 1 from the reply, not under the vehicle's part
        // id.
        Assert.True(Player.PlayerUpgrade.CheckPartIsUpgradeState(1, 1001));
        Assert.False(Shown("UpgradeVehicle"));
        Assert.True(SceneKit.Get<GameObject>(Hangar.BottomBarController, "upgradeSpeedup").activeSelf);

        // 61 s passes the endTime of 60, so the counter sends MechWorkDone.
        Host.RunSeconds(61, 0.25f);
        Settle();

        Assert.Equal(1001, SentEvents("MechWorkDone").Single().GetInt("PlayerPartId"));
        // Level 3 comes from the JsonData in the MechWorkDone reply.
        Assert.Equal(3, Player.Mechs[1001].Vehicle.Level);
        Assert.Equal("3", TextOf(Hangar.BottomBarController, "lvText"));
        Assert.False(SceneKit.Get<GameObject>(Hangar.BottomBarController, "upgradeSpeedup").activeSelf);
        Assert.False(Player.PlayerUpgrade.IsUpgrading(PlayerUpgrade.UpgradeType.All));
        Assert.Empty(Host.Errors);
    }

    // ---- Sell a part ----

    [Fact]
    public void SellingAPartRemovesItAndShowsTheMaterialsReceived()
    {
        OpenHangar();
        // items holds the new totals, and rewardList holds what the sale gave.
        GameSparksServer.Handle("SellAttachment", request => Answer("{\"attachmentRemove\": {\"PlayerPartId\": 2014}, \"items\": [{\"Id\": 1, \"Amount\": 25150}, {\"Id\": 40001, \"Amount\": 122}], \"rewardList\": [{\"Id\": 1, \"Amount\": 150}, {\"Id\": 40001, \"Amount\": 2}]}"));

        // The Ammo Box: a part that is no weapon.
        Click(Card(2014));
        ClickField(Hangar.ItemDetailPanel, "openSellButton");
        Assert.True(Shown("SellParts"));
        var sell = SceneKit.Get<SellPartsView>(Hangar.ItemDetailPanel, "sellView");
        Assert.Equal(3, sell.GetComponentsInChildren<RewardItem>().Length);
        ClickField(sell, "sellButton");

        var sent = SentEvents("SellAttachment").Single();
        // 23101 is the Ammo Box's data id, the same id used to create it in the booster test.
        Assert.Equal(new int?[] { 23101, 2014 }, new[] { sent.GetInt("DataId"), sent.GetInt("PlayerPartId") });
        Assert.Null(PlayerPart(2014));
        Assert.Null(Card(2014));
        // The sold card leaves the list, so four cards become three.
        Assert.Equal(3, ListedCards());
        // 25000 + 150 = 25150 metal and 120 + 2 = 122 plates, set from the reply's totals.
        Assert.Equal(25150, Player.Metal);
        Assert.Equal(122, Player.GetItemAmount(40001));
        Assert.True(Shown("ItemAcquired"));
        // The acquired rows come from rewardList, so they show the amounts received, not the
        // totals.
        Assert.Equal(new[] { "Metal x 150", "Steel Plate x 2" }, UIController.Instance.ItemAcquiredView.GetComponentsInChildren<AcquireItem>()
            .Select(r => TextOf(r, "nameText") + " " + TextOf(r, "amountText")));
        Assert.False(Shown("ItemDetail"));
        Assert.Empty(Host.Errors);
    }
}
