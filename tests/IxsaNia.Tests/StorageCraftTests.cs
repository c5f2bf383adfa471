/*
 * Drives the hangar's vehicle storage and craft screens by clicking their buttons against a
 * scripted GameSparks server. It then checks the requests sent, the player's data and the lobby's
 * text lines. Each test starts the game to the lobby, registers server handlers for the events it
 * expects, and opens a screen through Tap and Settle. Tap runs one frame after each click and
 * Settle waits for panel movement to stop, so assertions read a state the UI has finished
 * applying. For refused actions the checks are that no request went out and that the battle row,
 * inventory and currencies keep their values.
 */
using System.Linq;
using GameSparks.Core;
using uGUIPanelManager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The vehicle storage, crafting, through the example's hangar scene.</summary>
public class StorageCraftTests
{
    /// <summary>
    /// Clicks the Button held in the owner's named field and then runs one frame, so the click's
    /// handlers have run before the caller asserts anything.
    /// </summary>
    static void Tap(Component owner, string field)
    {
        EventSystem.Click(SceneKit.Get<Button>(owner, field).gameObject);
        Host.RunFrame();
    }

    static T Field<T>(Component owner, string field)
    {
        return SceneKit.Get<T>(owner, field);
    }

    /// <summary>
    /// Waits at most 120 frames for the panel manager to report no panel moving; the result is
    /// ignored, so a panel still sliding after that only shows up as a later failed assertion.
    /// </summary>
    static void Settle()
    {
        Host.RunUntil(() => !uGUIManager.instance.atleastonepanelismoving, 120);
    }

    /// <summary>
    /// True only when the named panel instance is in the Show state.
    /// </summary>
    static bool Shown(string panel)
    {
        return uGUIManager.instance.FindPanelInst(panel).panelState == PanelState.Show;
    }

    /// <summary>
    /// Two MechShopList offers: the first unlocks at level 1 and asks 12000 of item 1 at a
    /// PromoPrice of 1, with one part at grid 0,0; the second unlocks at level 10 and asks 500 of
    /// item 2 at a PromoPrice of 0.8.
    /// </summary>
    const string Offers = "{'scriptData':{'mechList':["
        + "'{\"UnlockLv\":1,\"MechSetId\":10,\"MechId\":1,\"PromoPrice\":1,\"Requirement\":[{\"ID\":1,\"Amount\":12000}],\"Parts\":[{\"PartId\":10101,\"GridSide\":1,\"GridAxis\":{\"X\":0,\"Y\":0}}]}',"
        + "'{\"UnlockLv\":10,\"MechSetId\":11,\"MechId\":3,\"PromoPrice\":0.8,\"PromoTimeLeft\":3600,\"PromoTitle\":\"SALE\",\"Requirement\":[{\"ID\":2,\"Amount\":500}],\"Parts\":[]}']}}";

    /// <summary>The lobby, then the edit menu's Change on the vehicle in the given battle slot: the storage for that slot.</summary>
    static VehicleStorage OpenStorageFor(int battleIndex)
    {
        Assert.True(Game.StartToLobby());
        // Registered before the storage opens, so the storage's shop tab can be filled from these
        // offers.
        GameSparksServer.Handle("MechShopList", request => GameSparksServer.Parse(Offers));
        var label = UIController.Instance.LobbyManager.GetComponentsInChildren<SelectVehicleButton>()[battleIndex];
        Tap(label, "button");
        // 1.1 seconds pass after the label's tap before the edit menu's Change button is tapped.
        Host.RunSeconds(1.1f);
        Tap(Field<LobbyVehicleEditMenu>(label, "editMenu"), "changeButton");
        Settle();
        return UIController.Instance.VehicleStorage;
    }

    static string[] Cards(VehicleStorage storage)
    {
        // Card names in hierarchy order, which is the order the tests compare against.
        return storage.StorageList.GetComponentsInChildren<VehicleItemCard>().Select(c => Field<Text>(c, "vehicleNameText").text).ToArray();
    }

    static VehicleStorageDetail Detail(VehicleStorage storage)
    {
        return Field<VehicleStorageDetail>(storage, "storageDetail");
    }

    static string Toast()
    {
        // Client-side refusals, such as missing currency or materials, are read from this fade-out
        // modal's text.
        return Field<Text>(UIController.Instance.FadeOutModal, "messageText").text;
    }

    [Fact]
    public void ChoosingAStoredVehiclePutsItInTheBattleSlot()
    {
        var storage = OpenStorageFor(0);
        // The account's row starts as [1001,1002,-1,-2]; this reply puts vehicle 1003 in slot 0 in
        // place of 1001.
        GameSparksServer.Handle("SetHangarSlot", request => GameSparksServer.Parse("{'scriptData':{'battleList':[1003,1002,-1,-2]}}"));
        var detail = Detail(storage);
        Assert.Equal(new[] { "Scorpion" }, Cards(storage));
        Assert.Equal(new[] { "Scorpion", "1 /5" }, new[] { Field<Text>(detail, "vehicleName").text, Field<Text>(detail, "levelText").text });
        Assert.False(Field<Button>(detail, "purchaseBtn").gameObject.activeSelf);
        // The grid preview builds exactly one child under orthoRoot for this vehicle.
        Tap(detail, "PreviewGridBtn");
        Assert.Equal(1, Field<Transform>(detail, "orthoRoot").childCount);

        Tap(detail, "chooseBtn");
        var sent = GameSparksServer.Sent.Last(r => r.GetString("eventKey") == "SetHangarSlot");
        // The request must name vehicle 1003 and slot 0, the battle index the storage was opened
        // for.
        Assert.Equal(new[] { 1003, 0 }, new[] { (int)sent.GetInt("playerPartId"), (int)sent.GetInt("hangarSlot") });
        Assert.True(Host.RunUntil(Game.LobbyShown, 60));
        Host.RunSeconds(0.5f);
        Assert.StartsWith("Battle row: Scorpion (level 1", Game.LobbyLines()[2]);
        Assert.Contains("Mantis", Game.LobbyLines()[2]);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void BuyingAShopVehicleForAnEmptySlotAddsItToTheRow()
    {
        Assert.True(Game.StartToLobby());
        GameSparksServer.Handle("MechShopList", request => GameSparksServer.Parse(Offers));
        // The purchase reply sets the row to hold vehicle 1004 in slot 2 and metal (item 1) to
        // 13000. It also adds the mech and part 2017 with EquippedSide 1 at grid 0,0, which the
        // test later reads back as the Front side.
        GameSparksServer.Handle("PurchaseVehicle", request => GameSparksServer.Parse("{'scriptData':{'battleList':[1001,1002,1004,-2],"
            + "'items':[{'Id':1,'Amount':13000}],'mechList':{'DataId':1,'JsonData':'{\\'PlayerPartId\\':1004,\\'Level\\':1}'},"
            + "'inventory':[{'DataId':10101,'JsonData':'{\\'PlayerPartId\\':2017,\\'Level\\':1,\\'MechIndex\\':1004,\\'EquippedSide\\':1,\\'EquippedGrid\\':{\\'X\\':0,\\'Y\\':0}}'}]}}"));
        // The empty slot's setup button opens the storage for that slot, and the purchase request
        // later carries its index, 2.
        Tap(UIController.Instance.LobbyManager.GetComponentInChildren<EmptySlotButton>(), "SetupMechBtn");
        Settle();
        var storage = UIController.Instance.VehicleStorage;
        var detail = Detail(storage);

        Tap(storage.StorageList, "ShopBtn");
        Settle();
        // The shop tab lists both offers; the first card, Rhino, is selected and its purchase
        // button is enabled.
        Assert.Equal(new[] { "Rhino", "Scorpion" }, Cards(storage));
        Assert.Equal("Rhino", Field<Text>(detail, "vehicleName").text);
        Assert.True(Field<Button>(detail, "purchaseBtn").enabled);
        Tap(detail, "purchaseBtn");
        var sent = GameSparksServer.Sent.Last(r => r.GetString("eventKey") == "PurchaseVehicle");
        // MechSetId 10 is the first entry in Offers.
        Assert.Equal(new[] { 10, 2 }, new[] { (int)sent.GetInt("MechSetId"), (int)sent.GetInt("hangarSlot") });

        Assert.True(Host.RunUntil(Game.LobbyShown, 60));
        Host.RunSeconds(0.5f);
        var bought = GameMain.Instance.Player.Mechs[1004];
        Assert.Equal(2017, bought.EquippedAttachments[Mech.Data.EquipSide.Front].Single().PlayerPartId);
        Assert.Contains(GameMain.Instance.Player.InventoryParts, p => p.PlayerPartId == 2017);
        Assert.Equal("Metal: 13000, gems: 350", Game.LobbyLines()[1]);
        Assert.Contains(", Rhino (level 1", Game.LobbyLines()[2]);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SellingAStoredVehicleAsksFirstThenPaysOutAndEmptyStorageTurnsToTheShop()
    {
        var storage = OpenStorageFor(0);
        // The sale reply unequips part 2012, removes vehicle 1003, and sets metal to 26000 and
        // item 40003 to 13. Its rewardList matches the amounts the confirm modal lists before
        // anything is sent.
        GameSparksServer.Handle("SellVehicle", request => GameSparksServer.Parse("{'scriptData':{'parts_update':[2012],'vehicle_sell':1003,"
            + "'items':[{'Id':1,'Amount':26000},{'Id':40003,'Amount':13}],'rewardList':[{'Id':1,'Amount':1000},{'Id':40003,'Amount':1}]}}"));
        var detail = Detail(storage);
        var ask = Field<ResourceModalView>(detail, "resourceModalView");

        Tap(detail, "trashcanBtn");
        Settle();
        Assert.True(Shown(ask.name));
        Assert.Equal(new[] { "Metal 1000", "Power Cell 1" }, ask.GetComponentsInChildren<SellItem>().Select(r => Field<Text>(r, "titleText").text + " " + Field<Text>(r, "amountText").text));
        // Cancel closes the modal and no SellVehicle request goes out.
        Tap(ask, "cancelBtn");
        Settle();
        Assert.False(Shown(ask.name));
        Assert.DoesNotContain("SellVehicle", GameSparksServer.SentKeys());

        Tap(detail, "trashcanBtn");
        Settle();
        Tap(ask, "confirmBtn");
        Settle();
        // Only after the confirm does the request carry the sold vehicle's PlayerPartId.
        Assert.Equal(1003, (int)GameSparksServer.Sent.Last(r => r.GetString("eventKey") == "SellVehicle").GetInt("PlayerPartId"));
        var player = GameMain.Instance.Player;
        Assert.False(player.Mechs.ContainsKey(1003));
        Assert.Equal(Mech.Data.EquipSide.None, player.InventoryParts.Single(p => p.PlayerPartId == 2012).EquippedSide);
        Assert.Equal(new[] { 26000, 13 }, new[] { player.Metal, player.GetItemAmount(40003) });
        Assert.Equal("Metal: 26000, gems: 350", Game.LobbyLines()[1]);
        // With vehicle 1003 gone, the ItemAcquired panel shows, the storage falls back to the
        // shop's two offers, and the trash can is hidden.
        Assert.True(Shown("ItemAcquired"));
        Assert.Equal(new[] { "Rhino", "Scorpion" }, Cards(storage));
        Assert.False(Field<Button>(detail, "trashcanBtn").gameObject.activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void LockedOrUnaffordableOffersAndRefusedChoicesChangeNothing()
    {
        var storage = OpenStorageFor(0);
        var detail = Detail(storage);
        // A refused SetHangarSlot shows the localized server error, and the battle row and the
        // current screen stay as they were.
        GameSparksServer.Handle("SetHangarSlot", request => GameSparksServer.Error("error_501##slot locked"));
        Tap(detail, "chooseBtn");
        Settle();
        Assert.Equal(ServerErrorLocalization.GetLocalization("{\"error\":\"error_501##slot locked\"}"), Game.ModalMessage());
        Assert.Equal(new[] { 1001, 1002, -1, -2 }, GameMain.Instance.Player.BattleIds);
        Assert.Same(storage.gameObject, UIController.Instance.GetCurrentScreenObj());

        Tap(storage.StorageList, "ShopBtn");
        Settle();
        var offers = storage.StorageList.GetComponentsInChildren<VehicleItemCard>();
        // The second offer needs level 10, so purchase is disabled; its 500 is shown as x 400 (500
        // × 0.8 PromoPrice).
        EventSystem.Click(offers[1].gameObject);
        Host.RunFrame();
        Assert.False(Field<Button>(detail, "purchaseBtn").enabled);
        Assert.Equal("10", Field<Text>(detail, "requireLvText").text);
        Assert.Equal("x 400", Field<Text>(detail.GetComponentInChildren<MaterialItem>(), "amountText").text);

        EventSystem.Click(offers[0].gameObject);
        Host.RunFrame();
        // With 5000 metal against the first offer's 12000, the client refuses on its own and sends
        // no PurchaseVehicle request.
        GameMain.Instance.Player.SavePlayerMetal(5000);
        Tap(detail, "purchaseBtn");
        Assert.Equal("Not Enough Currency", Toast());
        Assert.DoesNotContain("PurchaseVehicle", GameSparksServer.SentKeys());
    }

    /// <summary>The lobby, then its craft button: the craft list on the weapons.</summary>
    static CraftItemList OpenCraft()
    {
        Assert.True(Game.StartToLobby());
        Tap(UIController.Instance.LobbyManager, "craftButton");
        Settle();
        return UIController.Instance.CraftView.GetComponentInChildren<CraftItemList>();
    }

    static CraftItem Entry(CraftItemList list, int id)
    {
        // Single throws if the id is listed twice or not at all, so a missing entry fails the test
        // here.
        return list.GetComponentsInChildren<CraftItem>().Single(e => e.GetCraftItemId() == id);
    }

    static string[] Entries(CraftItemList list)
    {
        return list.GetComponentsInChildren<CraftItem>().Select(e => e.GetCraftItemId().ToString()).ToArray();
    }

    static bool LoadingShown()
    {
        return Field<GameObject>(ConnectLoadingScreen.Instance, "alphaBg").activeSelf;
    }

    /// <summary>
    /// The craft reply adds part 10101 as PlayerPartId 2017 and gives new totals of 24200 metal and
    /// 110 of item 40001, which the client takes as given.
    /// </summary>
    const string Crafted = "{'scriptData':{'add-attachment':{'DataId':10101,'JsonData':'{\\'PlayerPartId\\':2017,\\'Level\\':1}'},"
        + "'items':[{'Id':1,'Amount':24200},{'Id':40001,'Amount':110}]}}";

    [Fact]
    public void CraftingAPartSpendsItsRecipeAndAddsItToTheInventory()
    {
        var list = OpenCraft();
        var detail = Field<CraftItemDetail>(list, "craftItemDetail");
        GameSparksServer.Handle("CraftAttachment", request => GameSparksServer.Parse(Crafted));
        var rifle = Entry(list, 10101);
        // Weapon 10101 is selected on opening; its count, x 2 here, becomes x 3 after one craft,
        // and its recipe rows read x 800 and x 10.
        Assert.True(Field<GameObject>(rifle, "selectedFrame").activeSelf);
        Assert.Equal("x 2", Field<Text>(rifle, "amountText").text);
        Assert.Equal(new[] { "x 800", "x 10" }, detail.GetComponentsInChildren<MaterialItem>().Select(r => Field<Text>(r, "amountText").text));

        EventSystem.Click(Field<Button>(detail, "craftButton").gameObject);
        // The loading cover is up right after the click and gone one frame later, once the reply
        // has been handled.
        Assert.True(LoadingShown());
        Host.RunFrame();
        Assert.False(LoadingShown());
        Assert.Equal(10101, (int)GameSparksServer.Sent.Last().GetInt("DataId"));
        var player = GameMain.Instance.Player;
        Assert.Equal(10101, player.InventoryParts.Single(p => p.PlayerPartId == 2017).Id);
        Assert.Equal(new[] { 24200, 110 }, new[] { player.Metal, player.GetItemAmount(40001) });
        Assert.Equal("Metal: 24200, gems: 350", Game.LobbyLines()[1]);
        Assert.Equal("SUCCESSFULLY CRAFTED AUTO RIFLE", Toast());
        Assert.Equal("x 3", Field<Text>(rifle, "amountText").text);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void FiltersListWeaponsArmorAndModsAndTheTutorialFindsTheirButtons()
    {
        var list = OpenCraft();
        var view = UIController.Instance.CraftView;
        // The weapon entries are listed in this order. The tutorial search maps CraftFilter:<kind>
        // to a filter button and CraftSelect:<id> to an entry's button.
        Assert.Equal(new[] { "10101", "10202", "10501", "10601", "10301" }, Entries(list));
        Assert.Same(Field<Button>(list, "armorFilter"), view.HelpTutorialSearch("CraftFilter:Armor"));
        Assert.Same(Field<Button>(list, "weaponFilter"), view.HelpTutorialSearch("CraftFilter:Weapon"));
        Assert.Same(Entry(list, 10202).GetComponent<Button>(), view.HelpTutorialSearch("CraftSelect:10202"));

        Tap(list, "modFilter");
        // Under the mod filter the list shows two entries, each with a type header: Reactor and
        // Plating.
        Assert.Equal(new[] { "21101", "22101" }, Entries(list));
        Assert.Equal(new[] { "Reactor", "Plating" }, list.GetComponentsInChildren<CraftItemType>().Select(h => Field<Text>(h, "nameText").text));
        Tap(list, "armorFilter");
        Assert.Equal(new[] { "30101", "31101" }, Entries(list));
        // Switching filter selects the first entry of the new list.
        Assert.True(Field<GameObject>(Entry(list, 30101), "selectedFrame").activeSelf);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void LockedUnavailableOrUnaffordableRecipesAndRefusedCraftsChangeNothing()
    {
        var list = OpenCraft();
        var detail = Field<CraftItemDetail>(list, "craftItemDetail");
        var craft = Field<Button>(detail, "craftButton");

        // Entry 10601 requires level 8, so its lock and craft-limit marks show. The later check
        // that no CraftAttachment was sent covers this craft tap too.
        EventSystem.Click(Entry(list, 10601).gameObject);
        Assert.True(Field<GameObject>(Entry(list, 10601), "lockObject").activeSelf);
        Assert.True(Field<GameObject>(detail, "craftLimit").activeSelf);
        Assert.Equal("8", Field<Text>(detail, "requireLvText").text);
        Tap(detail, "craftButton");
        EventSystem.Click(Entry(list, 10301).gameObject);
        // Entry 10301 hides the craft button and shows a warning instead.
        Assert.False(craft.gameObject.activeSelf);
        Assert.True(Field<GameObject>(detail, "warningMsgObj").activeSelf);

        EventSystem.Click(Entry(list, 10101).gameObject);
        // 500 metal is below the recipe's 800, so the client refuses with a toast and sends
        // nothing.
        GameMain.Instance.Player.SavePlayerMetal(500);
        Tap(detail, "craftButton");
        Assert.Equal("Not Enough Materials!", Toast());
        Assert.DoesNotContain("CraftAttachment", GameSparksServer.SentKeys());

        GameMain.Instance.Player.SavePlayerMetal(25000);
        // With 25000 metal the client sends the request. The server's refusal must show the
        // localized error, hide the loading cover, and leave parts and currencies, including the
        // 120 of item 40001, unchanged.
        GameSparksServer.Handle("CraftAttachment", request => GameSparksServer.Error("error_601##recipe locked"));
        var parts = GameMain.Instance.Player.InventoryParts.Length;
        Tap(detail, "craftButton");
        Settle();
        Assert.Equal(ServerErrorLocalization.GetLocalization("{\"error\":\"error_601##recipe locked\"}"), Game.ModalMessage());
        Assert.False(LoadingShown());
        Assert.Equal(parts, GameMain.Instance.Player.InventoryParts.Length);
        Assert.Equal(new[] { 25000, 120 }, new[] { GameMain.Instance.Player.Metal, GameMain.Instance.Player.GetItemAmount(40001) });
    }
}
