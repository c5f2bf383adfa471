/*
 * Drives the example's hangar scene through its lobby with simulated taps, drags, key presses and
 * frames, while a fake GameSparks server answers the lobby's requests with canned JSON or errors.
 * Each test reaches the lobby by a plain start or by one whose account details were edited
 * beforehand. It then checks the on-screen text, the player's saved balances and lists, and the
 * events the fake server received. Handlers are registered before the tap that sends their event.
 * Many tests end by asserting that the host logged no errors.
 */
using System.Linq;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using uGUIPanelManager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The hangar shell, the lobby's battle row, the lobby's upgrade header, through the example's hangar scene.</summary>
public class LobbyTests
{
    /// <summary>Taps a button the component holds in an inspector field, then runs a frame.</summary>
    static void Tap(Component owner, string field)
    {
        // One frame is enough for the click's handlers and any synchronous fake-server answer to
        // settle, so callers can assert right after.
        EventSystem.Click(SceneKit.Get<Button>(owner, field).gameObject);
        Host.RunFrame();
    }

    /// <summary>Frames until no panel is in a transition (the back key waits for that).</summary>
    static void Settle()
    {
        Host.RunUntil(() => !uGUIManager.instance.atleastonepanelismoving, 120);
    }

    static T Field<T>(Component owner, string field)
    {
        return SceneKit.Get<T>(owner, field);
    }

    static bool Shown(string panel)
    {
        // Reads only the manager's recorded state, so a panel still animating in already counts as
        // shown.
        return uGUIManager.instance.FindPanelInst(panel).panelState == PanelState.Show;
    }

    /// <summary>The lobby of the account with its battle list and hangar slot price replaced.</summary>
    static void StartToLobbyWith(int[] battleList, int slotCost)
    {
        // Replaces the battle list wholesale and sets only the nested price, leaving the rest of
        // the price object as it is.
        StartToLobbyWith(account =>
        {
            account["battleList"] = new JArray(battleList);
            account["hangar_unlock_cost"]["cost"] = slotCost;
        });
    }

    /// <summary>The lobby of the account with its details (the answer's scriptData) changed.</summary>
    static void StartToLobbyWith(System.Action<JToken> change)
    {
        Game.Start();
        // The test account's saved file holds the AccountDetails answer. Its scriptData is edited
        // in place, and the whole details object is served back.
        var details = JObject.Parse(System.IO.File.ReadAllText(Game.AccountPath))["AccountDetails"];
        change(details["scriptData"]);
        // Registered before the guest sign-in, which is what sends AccountDetails, so the lobby is
        // built from the edited data.
        GameSparksServer.Handle("AccountDetails", request => GameSparksServer.Parse(details.ToString()));
        Host.RunUntil(Game.LoginButtonShown, 600);
        Game.SignInAsGuest();
        Assert.True(Host.RunUntil(Game.LobbyShown, 3000));
    }

    static SelectVehicleButton RowLabel(string name)
    {
        // Finds a row by its displayed name, so the lookup follows the labels rather than the row
        // order. First throws if no row has that name.
        return UIController.Instance.LobbyManager.GetComponentsInChildren<SelectVehicleButton>()
            .First(b => Field<Text>(b, "nameText").text == name);
    }

    /// <summary>The last message the toast showed.</summary>
    static string Toast()
    {
        return Field<Text>(UIController.Instance.FadeOutModal, "messageText").text;
    }

    static bool LoadingShown()
    {
        return Field<GameObject>(ConnectLoadingScreen.Instance, "alphaBg").activeSelf;
    }

    [Fact]
    public void TopBarBackButtonAndBackKeyLeadBackToTheLobbyWhichAsksBeforeLeaving()
    {
        Assert.True(Game.StartToLobby());
        var ui = UIController.Instance;
        var top = ui.TopBarController;
        // Only the first two lobby lines are compared: the pilot line and the currency line.
        Assert.Equal(new[] { "Pilot: RAVEN, level 6", "Metal: 25000, gems: 350" }, Game.LobbyLines().Take(2));
        Assert.False(Field<Button>(top, "backButton").gameObject.activeSelf);

        Tap(ui.LobbyManager, "craftButton");
        Assert.Same(ui.CraftView.gameObject, ui.GetCurrentScreenObj());
        Assert.True(Field<Button>(top, "backButton").gameObject.activeSelf);
        Tap(top, "backButton");
        Assert.True(Host.RunUntil(Game.LobbyShown, 60));
        // Back from the craft screen must also hide the craft list panel, not only switch the
        // screen.
        Assert.False(Shown("CraftList"));

        Tap(ui.LobbyManager, "craftButton");
        Settle();
        Input.Press(KeyCode.Escape);
        Assert.True(Host.RunUntil(Game.LobbyShown, 60));

        // In the lobby the back key asks before leaving: one frame opens the modal and Settle lets
        // its transition finish before its text is read.
        Settle();
        Input.Press(KeyCode.Escape);
        Host.RunFrame();
        Settle();
        Assert.Equal("Leave Game?", Game.ModalMessage());
        // Quit is requested only after the confirm button, never by the key alone.
        Assert.False(Application.QuitRequested);
        Tap(ui.ModalView, "confirmBtn");
        Assert.True(Application.QuitRequested);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TappingAVehicleOpensItsMenuWhoseButtonsOpenTheHangarAndTheStorage()
    {
        Assert.True(Game.StartToLobby());
        var ui = UIController.Instance;
        // A swipe to the right pans the camera along the row (two vehicles and a slot) to the later slots.
        var camera = Camera.main.transform;
        float start = camera.position.x;
        // Drags 150 pixels to the right; the camera's x must then drop by at least 5 and stay at
        // or above -50.
        EventSystem.Drag(ui.LobbyManager.gameObject, new Vector2(300f, 300f), new Vector2(450f, 300f));
        Host.RunSeconds(1f);
        Assert.InRange(camera.position.x, -50f, start - 5f);
        var mantis = Field<LobbyVehicleEditMenu>(RowLabel("Mantis"), "editMenu");
        var rhino = Field<LobbyVehicleEditMenu>(RowLabel("Rhino"), "editMenu");

        Tap(RowLabel("Mantis"), "button");
        Host.RunSeconds(1.1f);
        Assert.True(mantis.gameObject.activeSelf);
        Assert.Equal(150f, mantis.GetComponent<RectTransform>().sizeDelta.y);
        // Opening a second vehicle's menu closes the first one, so at most one edit menu is
        // visible.
        Tap(RowLabel("Rhino"), "button");
        Host.RunSeconds(1.1f);
        Assert.False(mantis.gameObject.activeSelf);
        Assert.True(rhino.gameObject.activeSelf);

        Tap(rhino, "equipButton");
        Assert.Same(ui.HangarScreen.gameObject, ui.GetCurrentScreenObj());
        // The Rhino row's equip button opens the hangar with vehicle 1001 selected.
        Assert.Equal(1001, ui.VehicleId);
        Tap(ui.TopBarController, "backButton");
        Assert.True(Host.RunUntil(Game.LobbyShown, 60));

        Tap(RowLabel("Mantis"), "button");
        Host.RunSeconds(1.1f);
        Tap(mantis, "changeButton");
        Assert.Same(ui.VehicleStorage.gameObject, ui.GetCurrentScreenObj());
        // The Mantis row's change button opens storage aimed at battle slot index 1.
        Assert.Equal(1, Field<int>(SceneKit.Get<VehicleStorageDetail>(ui.VehicleStorage, "storageDetail"), "battleIndex"));
        Assert.False(Shown("LobbyPanel"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void BuyingAHangarSlotUnlocksItForAVehicle()
    {
        // The list has two vehicles and a trailing -2 entry, and the slot costs 300 against the
        // account's 350 gems.
        StartToLobbyWith(new[] { 1001, 1002, -2 }, 300);
        GameSparksServer.Handle("UnlockHangarSlot", request => GameSparksServer.Parse(
            "{'scriptData':{'battleList':[1001,1002,-1,-2],'hangar_unlock_cost':{'id':2,'cost':800},'balance':{'Metal':25000,'Gems':50}}}"));
        var slot = UIController.Instance.LobbyManager.GetComponentInChildren<EmptySlotButton>();
        Assert.Equal("300", Field<Text>(slot, "costText").text);

        // Clicked without running a frame, so the loading overlay can be seen while the request is
        // still pending.
        EventSystem.Click(Field<Button>(slot, "unLockBtn").gameObject);
        Assert.True(LoadingShown());
        Host.RunFrame();
        Assert.False(LoadingShown());
        Assert.Equal("Metal: 25000, gems: 50", Game.LobbyLines()[1]);
        Assert.Equal(new[] { 1001, 1002, -1, -2 }, GameMain.Instance.Player.BattleIds);
        Assert.Equal(800, GameMain.Instance.Player.BattleSlotPrice.Cost);
        Assert.Equal("SPACE UNLOCKED!", Toast());
        Assert.False(Field<Button>(slot, "unLockBtn").gameObject.activeSelf);

        Tap(slot, "SetupMechBtn");
        Assert.Same(UIController.Instance.VehicleStorage.gameObject, UIController.Instance.GetCurrentScreenObj());
        // The newly unlocked entry sits at index 2 of the new list, and that index is the one
        // storage opens with.
        Assert.Equal(2, Field<int>(SceneKit.Get<VehicleStorageDetail>(UIController.Instance.VehicleStorage, "storageDetail"), "battleIndex"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ShortOfGemsASlotOpensTheShopAndARefusedPurchaseChangesNothing()
    {
        // A price of 500 against 350 gems is refused on the client: no UnlockHangarSlot event is
        // sent.
        StartToLobbyWith(new[] { 1001, 1002, -2 }, 500);
        var slot = UIController.Instance.LobbyManager.GetComponentInChildren<EmptySlotButton>();

        EventSystem.Click(Field<Button>(slot, "unLockBtn").gameObject);
        var toast = Field<CanvasGroup>(UIController.Instance.FadeOutModal, "canvasGroup");
        Assert.Equal("Need More Gems", Toast());
        // The toast starts opaque and blocks input, then after five seconds is fully faded and
        // lets input through.
        Assert.True(toast.alpha == 1 && toast.blocksRaycasts);
        Host.RunSeconds(5f);
        Assert.True(toast.alpha == 0 && !toast.blocksRaycasts);
        Assert.True(Shown("Shop"));
        Assert.DoesNotContain("UnlockHangarSlot", GameSparksServer.SentKeys());

        GameMain.Instance.Player.SavePlayerGems(600);
        // With enough gems the request goes out, but the server refuses it. The text after the
        // double hash must appear in the modal.
        GameSparksServer.Handle("UnlockHangarSlot", request => GameSparksServer.Error("error_302##not enough gems"));
        Tap(slot, "unLockBtn");
        Host.RunSeconds(0.5f);
        Assert.Contains("not enough gems", Game.ModalMessage());
        Assert.False(LoadingShown());
        Assert.Equal(600, GameMain.Instance.Player.Gems);
        // After the refusal the gems, the battle list and the unlock button stay as they were.
        Assert.Equal(new[] { 1001, 1002, -2 }, GameMain.Instance.Player.BattleIds);
        Assert.True(Field<Button>(slot, "unLockBtn").gameObject.activeSelf);
    }

    /// <summary>The lobby header's recommendation, its upgrade button tapped: the upgrade modal for it.</summary>
    static ItemUpgradeModal OpenRecommendedUpgrade()
    {
        var modal = UIController.Instance.ItemUpgradeModal;
        // Settle waits for the upgrade modal's opening transition before the caller reads it.
        Tap(Field<RecommendUpgrade>(Header(), "recommendUpgrade"), "upgradeBtn");
        Settle();
        return modal;
    }

    static UpgradeProgress Header()
    {
        return Field<UpgradeProgress>(UIController.Instance.LobbyManager, "upgradeProgress");
    }

    [Fact]
    public void TheRecommendedVehicleUpgradeStartsFromTheLobbyAndItsCountdownShows()
    {
        Assert.True(Game.StartToLobby());
        GameSparksServer.Handle("UpgradeMech", request => GameSparksServer.Parse(
            "{'scriptData':{'MechId':2,'playerPartId':1002,'endTime':300,'freeInstant':false,'items':[{'Id':1,'Amount':23500},{'Id':40001,'Amount':110}]}}"));
        var recommend = Field<RecommendUpgrade>(Header(), "recommendUpgrade");
        var upgrading = Field<PartUpgrading>(Header(), "partUpgrading");
        Assert.True(recommend.gameObject.activeSelf);
        Assert.Equal(new[] { "Mantis", "2" }, new[] { Field<Text>(recommend, "nameText").text, Field<Text>(recommend, "nextLevel").text });

        var modal = OpenRecommendedUpgrade();
        Assert.True(Shown("ItemUpgradeModal"));
        Assert.True(Field<GameObject>(modal, "vehicleRoot").activeSelf);
        // The modal's time and requirements are shown before any request, so they come from the
        // client's own data.
        Assert.Equal("TIME: 5M ", Field<Text>(modal, "upgradeTime").text);
        Assert.Equal(new[] { "x 1500", "x 10" }, modal.GetComponentsInChildren<UpgradeRequirement>().Select(r => Field<Text>(r, "amountText").text));

        Tap(modal, "upgradeBtn");
        Settle();
        // The mech upgrade event carries the part id under the key PlayerPartId.
        Assert.Equal(1002, (int)GameSparksServer.Sent.Last(r => r.GetString("eventKey") == "UpgradeMech").GetInt("PlayerPartId"));
        Assert.False(Shown("ItemUpgradeModal"));
        Assert.Equal("Metal: 23500, gems: 350", Game.LobbyLines()[1]);
        Assert.False(recommend.gameObject.activeSelf);
        Assert.True(upgrading.gameObject.activeSelf);
        Assert.Equal(new[] { "Mantis", "2", "4" }, new[] { "nameText", "nextLvText", "speedupCostText" }.Select(f => Field<Text>(upgrading, f).text));
        // Only the minutes prefix is checked. With the answer's endTime of 300 the countdown reads
        // 4M, one below the modal's 5M.
        Assert.StartsWith("4M ", Field<Text>(upgrading, "timeText").text);

        Tap(upgrading, "speedupBtn");
        var speedUp = GameSparksServer.Sent.Last(r => r.GetString("eventKey") == "MechWorkDone");
        // The speed-up sends MechWorkDone with the same part id and a speedUp flag of 1. No answer
        // is registered for it here.
        Assert.Equal(new[] { 1002, 1 }, new[] { (int)speedUp.GetInt("PlayerPartId"), (int)speedUp.GetInt("speedUp") });
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void UpgradesShortOfMaterialsOrGemsOrRefusedByTheServerChangeNothing()
    {
        Assert.True(Game.StartToLobby());
        // Metal of 1000 is below the 1500 requirement, so the modal closes with a toast and no
        // UpgradeMech event is sent.
        GameMain.Instance.Player.SavePlayerMetal(1000);
        var modal = OpenRecommendedUpgrade();
        Tap(modal, "upgradeBtn");
        Settle();
        Assert.Equal("Not Enough Materials", Toast());
        Assert.False(Shown("ItemUpgradeModal"));
        Assert.DoesNotContain("UpgradeMech", GameSparksServer.SentKeys());

        GameMain.Instance.Player.SavePlayerMetal(25000);
        GameSparksServer.Handle("UpgradeMech", request => GameSparksServer.Error("error_401##workshop busy"));
        Tap(OpenRecommendedUpgrade(), "upgradeBtn");
        Settle();
        // The expected text is built by passing the error, wrapped as a JSON error object, through
        // the game's own localization.
        Assert.Equal(ServerErrorLocalization.GetLocalization("{\"error\":\"error_401##workshop busy\"}"), Game.ModalMessage());
        Assert.False(LoadingShown());
        Assert.Equal(25000, GameMain.Instance.Player.Metal);
        // A refused upgrade starts no work of any type, and the header keeps offering the
        // recommendation.
        Assert.False(GameMain.Instance.Player.PlayerUpgrade.IsUpgrading(PlayerUpgrade.UpgradeType.All));
        Assert.True(Field<RecommendUpgrade>(Header(), "recommendUpgrade").gameObject.activeSelf);
    }

    [Fact]
    public void AnUpgradeInTheSecondWorkshopSlotIsTheOneTheHeaderShows()
    {
        Game.Start();
        GameSparksServer.Handle("WorkshopList", request => GameSparksServer.Parse(
            "{'scriptData':{'work_list':[{'DataId':0,'PlayerPartId':0,'level':0,'endtime':0,'status':0},{'DataId':10501,'PlayerPartId':2001,'level':3,'endtime':6000,'status':1}]}}"));
        Host.RunUntil(Game.LoginButtonShown, 600);
        Game.SignInAsGuest();
        Assert.True(Host.RunUntil(Game.LobbyShown, 3000));

        var upgrading = Field<PartUpgrading>(Header(), "partUpgrading");
        Assert.True(upgrading.gameObject.activeSelf);
        Assert.Equal(new[] { "Longshot", "3" }, new[] { Field<Text>(upgrading, "nameText").text, Field<Text>(upgrading, "nextLvText").text });
        // Ten gems are below the speed-up cost, so the tap opens the shop instead of sending
        // WeaponWorkDone.
        GameMain.Instance.Player.SavePlayerGems(10);
        Tap(upgrading, "speedupBtn");
        Settle();
        Assert.Equal("Not Enough Gems", Toast());
        Assert.True(Shown("Shop"));
        Assert.DoesNotContain("WeaponWorkDone", GameSparksServer.SentKeys());
    }

    [Fact]
    public void WithTheVehiclesUpToDateTheLowestWeaponIsRecommendedAndItsUpgradeStarts()
    {
        StartToLobbyWith(account =>
        {
            // Raising every level 1 and 2 in the mechs' JSON to 5 leaves no vehicle to recommend,
            // so the header falls back to a weapon.
            foreach (var mech in account["mechList"]["$values"])
                mech["JsonData"] = ((string)mech["JsonData"]).Replace("\"Level\":2", "\"Level\":5").Replace("\"Level\":1", "\"Level\":5");
        });
        var recommend = Field<RecommendUpgrade>(Header(), "recommendUpgrade");
        Assert.Equal(new[] { "Vulcan", "2" }, new[] { Field<Text>(recommend, "nameText").text, Field<Text>(recommend, "nextLevel").text });
        var modal = OpenRecommendedUpgrade();
        Assert.True(Field<GameObject>(modal, "itemRoot").activeSelf);
        Assert.Equal(new[] { "x 500", "x 5" }, modal.GetComponentsInChildren<UpgradeRequirement>().Select(r => Field<Text>(r, "amountText").text));
        GameSparksServer.Handle("UpgradeWeapon", request => GameSparksServer.Parse(
            "{'scriptData':{'DataId':10201,'playerPartId':2003,'endTime':600,'freeInstant':false,'items':[{'Id':1,'Amount':24000},{'Id':40001,'Amount':115}]}}"));

        Tap(modal, "upgradeBtn");
        Settle();
        // The weapon event uses the key playerPartId, in lower camel case, unlike the mech event.
        Assert.Equal(2003, (int)GameSparksServer.Sent.Last(r => r.GetString("eventKey") == "UpgradeWeapon").GetInt("playerPartId"));
        Assert.False(Shown("ItemUpgradeModal"));
        Assert.Equal(new[] { 24000, 115 }, new[] { GameMain.Instance.Player.Metal, GameMain.Instance.Player.GetItemAmount(40001) });
        var upgrading = Field<PartUpgrading>(Header(), "partUpgrading");
        Assert.Equal(new[] { "Vulcan", "2" }, new[] { Field<Text>(upgrading, "nameText").text, Field<Text>(upgrading, "nextLvText").text });
        // With the answer's endTime of 600 the countdown reads 9M.
        Assert.StartsWith("9M ", Field<Text>(upgrading, "timeText").text);

        // Its speed-up, with the hangar never opened: the gems are saved, the overlay goes and the header moves on.
        GameSparksServer.Handle("WeaponWorkDone", request => GameSparksServer.Parse(
            "{'scriptData':{'currency2':342,'attachment':{'DataId':10201,'JsonData':'{\"PlayerPartId\":2003,\"Level\":2,\"MaxArmor\":{\"Value\":220},\"Spec\":{\"Damage\":{\"Value\":20}}}'}}}"));
        Tap(upgrading, "speedupBtn");
        Host.RunSeconds(0.5f);
        Assert.Equal(new[] { 342, 2 }, new[] { GameMain.Instance.Player.Gems, GameMain.Instance.Player.InventoryParts.First(p => p.PlayerPartId == 2003).Level });
        Assert.False(LoadingShown());
        // Once the speed-up completes, the in-progress header hides.
        Assert.False(upgrading.gameObject.activeSelf);
        Assert.Empty(Host.Errors);
    }
}
