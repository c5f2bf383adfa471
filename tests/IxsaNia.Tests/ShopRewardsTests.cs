/*
 * Drives the game from sign-in to the lobby with scripted server answers, then checks shop
 * purchases, the token chest, level and league rewards and combat results through the screens and
 * the player's values. StartToLobby reads the account's answers from a JSON file, lets a test edit
 * them, and registers every key's answer before signing in as guest, so whatever the lobby asks
 * for on entry is answered from the edited data. Tests then register further answers, click
 * buttons found by field name, advance the host clock and assert on texts, Player values, sent
 * requests and Host.Errors.
 */
using System;
using System.IO;
using System.Linq;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>Shop, token chest, level-up and league-up rewards, combat result, from the lobby.</summary>
public class ShopRewardsTests
{
    /// <summary>Starts to the lobby with the account's answers, edited first (a key's answer as a JObject).</summary>
    public static void StartToLobby(Action<JObject> edit = null)
    {
        Game.Start();
        var account = JObject.Parse(File.ReadAllText(Game.AccountPath));
        // The edit runs on the parsed object before any answer is registered, so a test can
        // replace a file value or add a whole new key, which then becomes an answer of its own.
        edit?.Invoke(account);
        // Each top-level key is an event key; its value is turned back into JSON text here and
        // parsed again on every request by the handler Answer registers.
        foreach (var answer in account) Answer(answer.Key, answer.Value.ToString());
        // The result of this wait is not asserted, so a login screen that never shows surfaces
        // only as the lobby assertion below failing.
        Host.RunUntil(Game.LoginButtonShown, 600);
        Game.SignInAsGuest();
        Assert.True(Host.RunUntil(Game.LobbyShown, 3000));
    }

    static void Answer(string key, string json)
    {
        // The handler ignores the request's content and returns a fresh parse of the same JSON for
        // every request with this key.
        GameSparksServer.Handle(key, request => GameSparksServer.Parse(json));
    }

    static void Click(Component owner, string button)
    {
        // The button is looked up by the owner's field name through SceneKit, so a renamed field
        // fails here before any assertion runs.
        EventSystem.Click(SceneKit.Get<Button>(owner, button).gameObject);
    }

    static string TextOf(Component owner, string field)
    {
        return SceneKit.Get<Text>(owner, field).text;
    }

    static string Toast()
    {
        // Short messages are read from the messageText field of the fade-out modal, the same place
        // every Toast check in this class looks.
        return TextOf(UIController.Instance.FadeOutModal, "messageText");
    }

    static bool Shown(Component view)
    {
        // activeInHierarchy is false when any parent is inactive, so a view inside a hidden screen
        // counts as not shown.
        return view.gameObject.activeInHierarchy;
    }

    static bool Loading()
    {
        // The loading overlay counts as up while its alphaBg object is active; tests assert it is
        // gone after each request finishes.
        return SceneKit.Get<GameObject>(ConnectLoadingScreen.Instance, "alphaBg").activeInHierarchy;
    }

    static ShopItemCard Card(string productId)
    {
        // Single throws when no card or more than one card carries the product id, so a duplicated
        // id in the shop list fails the lookup.
        return UIController.Instance.ShopView.GetComponentsInChildren<ShopItemCard>().Single(c => SceneKit.Get<string>(c, "productId") == productId);
    }

    static Player Player => GameMain.Instance.Player;

    // Shop
    [Fact]
    public void LobbyShopListsMetalAndSellsItForGems()
    {
        StartToLobby();
        // Only a request naming metal_1 gets the balance; any other product id gets null.
        GameSparksServer.Handle("PurchaseMetal", request => request.GetString("productId") == "metal_1"
            ? GameSparksServer.Parse("{\"scriptData\":{\"balance\":{\"Metal\":30000,\"Gems\":300}}}") : null);

        Click(UIController.Instance.LobbyManager, "shopButton");
        Host.RunSeconds(0.5f);
        var shop = UIController.Instance.ShopView;
        Assert.True(Shown(shop));
        // The shop opens on the metal list, showing its two products in list order.
        Assert.Equal(new[] { "METAL PACK", "METAL CRATE" }, shop.GetComponentsInChildren<ShopItemCard>().Select(c => TextOf(c, "nameText")));
        Assert.Equal("200", TextOf(Card("metal_2"), "gemsAmountText"));

        Click(Card("metal_1"), "purchaseBtn");
        Host.RunSeconds(0.5f);

        // The answer's balance replaces the player's values rather than adding to them: 30000
        // metal and 300 gems.
        Assert.Equal(30000, Player.Metal);
        Assert.Equal(300, Player.Gems);
        Assert.Equal("30000", TextOf(shop, "metalCountText"));
        Assert.Equal("Purchase Completed", Toast());
        Assert.False(Loading());
        Assert.Empty(Host.Errors);
    }

    // Shop: a limited gem product is checked, then bought through the store and credited by the server.
    [Fact]
    public void PaidGemPurchaseIsCheckedSentAndCredited()
    {
        StartToLobby();
        // Both answers are registered before the shop opens, because the availability check and
        // the purchase request follow a single click.
        Answer("ChkShopItemAvailable", "{\"scriptData\":{\"available\":true}}");
        Answer("BuyStorePorduct", "{\"scriptData\":{\"balance\":{\"Metal\":25000,\"Gems\":900}}}");
        UIController.Instance.ShopView.OpenShopView(ShopView.ShopType.Gems);
        Host.RunSeconds(0.5f);
        Assert.Equal("$0.99", TextOf(Card("com.zombotstudio.ixsania.gems_2"), "priceText"));

        // Set right before the click so the store reports this purchase as paid; the refusal test
        // shows an unpaid answer stopping before the server is asked.
        StandInStore.NextPurchasePaid = true;
        Click(Card("com.zombotstudio.ixsania.gems_2"), "purchaseBtn");
        Host.RunSeconds(0.5f);

        // The availability check carries the clicked product id and is sent before the purchase
        // request.
        Assert.Equal("com.zombotstudio.ixsania.gems_2", GameSparksServer.Sent.Single(r => r.GetString("eventKey") == "ChkShopItemAvailable").GetString("productId"));
        var buy = GameSparksServer.Sent.Single(r => r.GetString("eventKey") == "BuyStorePorduct");
        Assert.Equal("google", buy.GetString("storeType"));
        // The receipt text sent to the server has to contain the bought product's id.
        Assert.Contains("com.zombotstudio.ixsania.gems_2", buy.GetString("receiptInfo2"));
        Assert.Equal(900, Player.Gems);
        Assert.Equal("900", TextOf(UIController.Instance.ShopView, "gemsCountText"));
        Assert.Equal("Purchase Completed", Toast());
        // One GetShopList request comes before the purchase and one after it, which is how the
        // list refreshes once a product is bought.
        Assert.Equal(2, GameSparksServer.SentKeys().Count(k => k == "GetShopList"));
        Assert.False(Loading());
    }

    [Fact]
    public void RefusedPurchasesCreditNothing()
    {
        StartToLobby();
        var shop = UIController.Instance.ShopView;
        shop.OpenShopView(ShopView.ShopType.Gems);
        Host.RunSeconds(0.5f);

        // The store answers unpaid: its failure is shown and the server is not asked.
        Click(Card("com.zombotstudio.ixsania.gems_1"), "purchaseBtn");
        // The store's failure reason and the product id go into the modal message verbatim.
        Host.RunSeconds(0.5f);
        Assert.Equal("Purchase Fail: PaymentDeclined product id => com.zombotstudio.ixsania.gems_1", Game.ModalMessage());
        Assert.DoesNotContain("BuyStorePorduct", GameSparksServer.SentKeys());

        // A limited product already bought: the list is asked again and nothing is bought.
        Answer("ChkShopItemAvailable", "{\"scriptData\":{\"available\":false}}");
        StandInStore.NextPurchasePaid = true;
        Click(Card("com.zombotstudio.ixsania.gems_2"), "purchaseBtn");
        Host.RunSeconds(0.5f);
        // An unavailable product triggers a second GetShopList and no BuyStorePorduct request.
        Assert.Equal(2, GameSparksServer.SentKeys().Count(k => k == "GetShopList"));
        Assert.DoesNotContain("BuyStorePorduct", GameSparksServer.SentKeys());

        // The server refuses the metal purchase: its message shows.
        GameSparksServer.Handle("PurchaseMetal", request => GameSparksServer.Error("error_999##not enough gems"));
        // Switching to the metal tab takes one frame before its cards can be found.
        Click(shop, "metalBtn");
        Host.RunFrame();
        Click(Card("metal_1"), "purchaseBtn");
        Host.RunSeconds(0.5f);
        // The expected text comes from the same localization call, so only the routing of the
        // error to the modal is checked, not its wording.
        Assert.Equal(ServerErrorLocalization.GetLocalization("{\"error\":\"error_999##not enough gems\"}"), Game.ModalMessage());

        // The test expects 25000 metal and 350 gems after all three refusals, none of which may
        // credit anything.
        Assert.Equal(25000, Player.Metal);
        Assert.Equal(350, Player.Gems);
        Assert.False(Loading());
    }

    [Fact]
    public void TooFewGemsOpenTheGemsShopInsteadOfBuying()
    {
        // Three metal products and two gem products: the gem list hides the third metal card.
        StartToLobby(account =>
        {
            // Gems start at 100, below the 200 that metal_2 costs in the first shop test.
            account["AccountDetails"]["currency2"] = 100;
            var list = (JArray)account["GetShopList"]["scriptData"]["list"];
            // A deep clone keeps metal_1 unchanged when the copy's productId is set, and index 2
            // places it after the two metal entries.
            var third = (JObject)list[0].DeepClone();
            third["productId"] = "metal_3";
            list.Insert(2, third);
        });
        var shop = UIController.Instance.ShopView;
        shop.OpenShopView(ShopView.ShopType.Metal);
        Host.RunSeconds(0.5f);

        // Buying with too few gems switches the shop to the gem tab instead of sending
        // PurchaseMetal.
        Click(Card("metal_2"), "purchaseBtn");
        Host.RunSeconds(0.5f);

        Assert.Equal("Not Enough Gems", Toast());
        Assert.True(SceneKit.Get<GameObject>(shop, "gemsLight").activeSelf);
        // Only the two gem cards remain, so the cloned third metal card is not shown on the gem
        // tab.
        Assert.Equal(2, shop.GetComponentsInChildren<ShopItemCard>().Length);
        Assert.NotNull(Card("com.zombotstudio.ixsania.gems_1"));
        Assert.DoesNotContain("PurchaseMetal", GameSparksServer.SentKeys());
        Assert.Equal(100, Player.Gems);
        Assert.Empty(Host.Errors);
    }

    static string TokenInfo(int tokens, int remainTime, int remainTokens)
    {
        // ChestPrice is fixed at 5, so the token count sets the box count; for example
        // TokenInfo(12, 1800, 4) gives 12 tokens, 1800 seconds left and 4 remaining tokens.
        return "{\"CurrentTokens\":" + tokens + ",\"RemainTime\":" + remainTime + ",\"RemainTokens\":" + remainTokens + ",\"ChestPrice\":5}";
    }

    // Token chest
    [Fact]
    public void TokenChestCountsBoxesAndOpensOneShowingTheItems()
    {
        // Twelve tokens at a price of 5 make 2 boxes with 2 tokens over, which is the "2 / 5" on
        // the bar.
        StartToLobby(account => account["PlayerTokenInfo"]["scriptData"]["TokenInfo"] = JObject.Parse(TokenInfo(12, 1800, 4)));
        // The open answer brings back 7 tokens, the 12 less one chest price of 5.
        Answer("PurchaseCombatBox", "{\"scriptData\":{\"TokenInfo\":" + TokenInfo(7, 1800, 4)
            + ",\"balance\":{\"Metal\":25500,\"Gems\":350},\"rewardList\":[{\"Id\":1,\"Amount\":500},{\"Id\":40001,\"Amount\":2}]}}");
        var chest = UIController.Instance.LobbyManager.TokenChest;
        var bar = SceneKit.Get<ProgressBarAnimation>(chest, "tokenProgressAnim").GetProgressBar();
        Assert.Equal("2", TextOf(chest, "boxNum"));
        Assert.Equal("2 / 5", bar.FullBarText.text);

        Click(chest, "openBtn");
        Host.RunSeconds(0.5f);

        // With 7 tokens only one box remains, so the counter drops from 2 to 1.
        Assert.Equal(7, Player.Token);
        Assert.Equal(25500, Player.Metal);
        Assert.Equal("1", TextOf(chest, "boxNum"));
        var view = UIController.Instance.ItemAcquiredView;
        Assert.True(Shown(view));
        // Reward ids 1 and 40001 are displayed under the item names Metal and Steel Plate with
        // their amounts.
        Assert.Equal(new[] { "Metal x 500", "Steel Plate x 2" }, view.GetComponentsInChildren<AcquireItem>().Select(i => TextOf(i, "nameText") + " " + TextOf(i, "amountText")));
        Assert.False(Loading());
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TooFewTokensOpenNoBoxAndTheRefillCountdownAsksForTokens()
    {
        // Three tokens are fewer than the price of 5, and a RemainTime of 3 lets the refill
        // countdown run out within the test.
        StartToLobby(account => account["PlayerTokenInfo"]["scriptData"]["TokenInfo"] = JObject.Parse(TokenInfo(3, 3, 4)));
        var lobby = UIController.Instance.LobbyManager;
        // With no whole box the counter's parent object is hidden, not just set to zero.
        Assert.False(SceneKit.Get<Text>(lobby.TokenChest, "boxNum").transform.parent.gameObject.activeSelf);
        Assert.Equal("4/60", TextOf(lobby.RemainTokenReward, "remainTokenText"));
        Assert.StartsWith("+10 tokens in ", TextOf(lobby.RemainTokenReward, "remainTimeText"));

        Click(lobby.TokenChest, "openBtn");
        // The chest refuses on the client side: a message appears and no PurchaseCombatBox request
        // is sent.
        Assert.Equal("Collect 5 Tokens to get a Box!", Toast());
        Assert.DoesNotContain("PurchaseCombatBox", GameSparksServer.SentKeys());

        // The new answer is registered before the countdown ends so the refill request gets it.
        Answer("PlayerTokenInfo", "{\"scriptData\":{\"TokenInfo\":" + TokenInfo(13, 1800, 60) + "}}");
        // Four seconds pass the 3-second RemainTime; the second PlayerTokenInfo request is the
        // refill, the first one came at sign-in.
        Host.RunSeconds(4f);
        Assert.Equal(2, GameSparksServer.SentKeys().Count(k => k == "PlayerTokenInfo"));
        Assert.Equal(13, Player.Token);
        Assert.Equal("60/60", TextOf(lobby.RemainTokenReward, "remainTokenText"));
        // At 60 of 60 remaining tokens the countdown text is hidden.
        Assert.False(SceneKit.Get<Text>(lobby.RemainTokenReward, "remainTimeText").gameObject.activeSelf);
    }

    // Level-up and league-up rewards
    [Fact]
    public void LevelRewardIsClaimedShownWithTheUnlocksAndItsTokensFlyToTheChest()
    {
        StartToLobby(account =>
        {
            // Level and reward_level both at 8 make the lobby claim the level reward on entry; the
            // answer moves reward_level to 9.
            account["AccountDetails"]["scriptData"]["level"] = 8;
            account["AccountDetails"]["scriptData"]["reward_level"] = 8;
            account["LevelUpReward"] = JObject.Parse("{\"scriptData\":{\"balance\":{\"Metal\":26000,\"Gems\":350},\"TokenInfo\":{\"CurrentTokens\":13},"
                + "\"reward_level\":9,\"rewardList\":[{\"Id\":1,\"Amount\":1000},{\"Id\":3,\"Amount\":10}]}}");
            // Each mechList entry is itself a JSON string, hence the double escaping; its UnlockLv
            // of 8 equals the new level, so it is listed as an unlock.
            account["MechShopList"] = JObject.Parse("{\"scriptData\":{\"mechList\":[\"{\\\"UnlockLv\\\":8,\\\"MechSetId\\\":3,\\\"MechId\\\":3}\"]}}");
        });
        // No click is needed: the claim and the modal come from the lobby's entry checks alone.
        Host.RunSeconds(0.5f);
        var modal = UIController.Instance.PlayerLevelUpModalView;
        Assert.True(Shown(modal));
        Assert.Equal("8", TextOf(modal, "newLevelText"));
        Assert.Equal("1000", TextOf(modal, "metalAmountText"));
        Assert.Equal("10", TextOf(modal, "tokenAmountText"));
        Assert.Equal(new[] { "NEW VEHICLE", "NEW PARTS" }, modal.GetComponentsInChildren<UnlockTitle>().Select(t => TextOf(t, "title")));
        Assert.Equal(new[] { "Scorpion", "Scatter" }, modal.GetComponentsInChildren<UnLockItem>().Select(i => TextOf(i, "vehicleNameText") + TextOf(i, "attachmentNameText")));
        Assert.Equal(26000, Player.Metal);
        Assert.Equal(13, Player.Token);
        Assert.Equal(9, Player.RewardLevel);

        Click(modal, "finishBtn");
        // Five seconds cover the animation of the reward tokens flying to the chest.
        Host.RunSeconds(5f);

        Assert.False(Shown(modal));
        // The received-token count is reset to 0 once the animation has delivered it.
        Assert.Equal(0, GameMain.Instance.LastReceivedToken);
        // Thirteen tokens at a price of 5 make 2 boxes.
        Assert.Equal("2", TextOf(UIController.Instance.LobbyManager.TokenChest, "boxNum"));

        // The dialog opened again shows its unlocks again.
        Player.UpdateRewardLevel(8);
        Player.CheckLevelUp();
        Host.RunSeconds(0.5f);
        Assert.Equal(new[] { "Scorpion", "Scatter" }, modal.GetComponentsInChildren<UnLockItem>().Select(i => TextOf(i, "vehicleNameText") + TextOf(i, "attachmentNameText")));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void LeagueRewardIsClaimedOnceForTheNewLeague()
    {
        StartToLobby(account =>
        {
            account["AccountDetails"]["scriptData"]["league"] = 3;
            account["RankUpReward"] = JObject.Parse("{\"scriptData\":{\"balance\":{\"Metal\":25000,\"Gems\":400},\"reward_league\":4,\"rewardList\":[{\"Id\":2,\"Amount\":50}]}}");
            // The stored league 2 is below the account's league 3, which makes the lobby claim the
            // league reward.
            PlayerPrefs.SetInt("League_100042", 2); // the league this device last showed
        });
        Host.RunSeconds(0.5f);
        var modal = UIController.Instance.PlayerLeagueUpModalView;
        Assert.True(Shown(modal));
        Assert.Equal("BRONZE 3", TextOf(modal, "leagueName"));
        Assert.Equal("2000 - 2999", TextOf(modal, "leagueRange"));
        Assert.Equal("+ 50", TextOf(modal, "rewardAmount"));
        Assert.Equal(400, Player.Gems);
        Assert.Equal(3, Player.League);
        Assert.Equal(4, Player.RewardLeague);
        // The stored league is raised to the shown league, so the next sign-in does not claim this
        // reward again.
        Assert.Equal(3, PlayerPrefs.GetInt("League_100042"));

        Click(modal, "finishBtn");
        Host.RunSeconds(0.5f);
        Assert.False(Shown(modal));
        // Closing the league dialog leaves CheckLoginLeague set on the lobby's token animation
        // control.
        Assert.True(UIController.Instance.LobbyManager.LobbyTokenAnimControl.CheckLoginLeague);
    }

    static void StartWithAResultWaiting()
    {
        // One waiting match id in the notification makes the lobby show the combat result button.
        StartToLobby(account => account["MatchNotification"]["scriptData"]["matchList"] = new JArray("match-7"));
        Host.RunSeconds(0.5f);
        Assert.True(SceneKit.Get<Button>(UIController.Instance.LobbyManager, "combatResultButton").gameObject.activeSelf);
    }

    // Combat result
    [Fact]
    public void CombatResultIsClaimedAndPlayedWithItsRewards()
    {
        StartWithAResultWaiting();
        Answer("EndBattleResult", "{\"scriptData\":{\"matchResult\":1,\"rewardList\":[{\"Id\":1,\"Amount\":800},{\"Id\":3,\"Amount\":4},{\"Id\":11,\"Amount\":300},"
            + "{\"Id\":12,\"Amount\":30},{\"Id\":40001,\"Amount\":3}],\"balance\":{\"Metal\":25800,\"Gems\":350},\"matchList\":[],"
            + "\"playerInfo\":{\"expCurrent\":1500,\"expNext\":3000,\"level\":6,\"RankPoints\":1280,\"league\":2},"
            + "\"myTeam\":[{\"Name\":\"Raven\",\"Kill\":3}],\"enemyTeam\":[{\"Name\":\"Bot\",\"Kill\":1}],\"TokenInfo\":" + TokenInfo(7, 1800, 4) + "}}");
        var lobby = UIController.Instance.LobbyManager;

        Click(lobby, "combatResultButton");
        // Six seconds let the result modal play its animations before the checks.
        Host.RunSeconds(6f);

        // The claim request names the waiting match id.
        Assert.Equal("match-7", GameSparksServer.Sent.Single(r => r.GetString("eventKey") == "EndBattleResult").GetString("matchId"));
        var modal = UIController.Instance.CombatResultModal;
        Assert.True(Shown(modal));
        // A matchResult of 1 shows the victory title.
        Assert.True(SceneKit.Get<GameObject>(modal, "victoryTitle").activeSelf);
        // The 300 of reward id 11 is shown as the added experience.
        Assert.Equal("+ 300", TextOf(modal, "additionExpText"));
        // Metal 800 and tokens 4 from ids 1 and 3 are shown plainly, the 30 rank points of id 12
        // with a "+ " prefix.
        Assert.Equal(new[] { "800", "4", "+ 30" }, new[] { "metalText", "tokensText", "rankPointText" }.Select(f => TextOf(SceneKit.Get<Component>(modal, f), "numberText")));
        // Of the five rewards only id 40001 becomes an item entry.
        Assert.Single(modal.GetComponentsInChildren<RewardItem>());
        Assert.Equal(25800, Player.Metal);
        Assert.Equal(1500, Player.CurrentExp);
        Assert.Equal(1280, Player.RankPoint);
        Assert.Equal(7, Player.Token);
        // The answer's empty matchList hides the result button.
        Assert.False(SceneKit.Get<Button>(lobby, "combatResultButton").gameObject.activeSelf);

        Click(modal, "closeBtn");
        Host.RunSeconds(4f);
        Assert.False(Shown(modal));
        // After the modal closes, 7 tokens at a price of 5 show one box.
        Assert.Equal("1", TextOf(lobby.TokenChest, "boxNum"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ResultStillWaitingOrRefusedClosesTheOverlayAndShowsNoResult()
    {
        StartWithAResultWaiting();
        var lobby = UIController.Instance.LobbyManager;
        // A waiting answer closes the overlay without any message or result modal.
        Answer("EndBattleResult", "{\"scriptData\":{\"waiting\":1}}");
        Click(lobby, "combatResultButton");
        Host.RunSeconds(0.5f);
        Assert.False(Loading());
        Assert.Null(Game.ModalMessage());
        Assert.Empty(Host.Errors);

        GameSparksServer.Handle("EndBattleResult", request => GameSparksServer.Error("error_999##no such match"));
        Click(lobby, "combatResultButton");
        Host.RunSeconds(0.5f);
        Assert.Equal(ServerErrorLocalization.GetLocalization("{\"error\":\"error_999##no such match\"}"), Game.ModalMessage());
        Assert.False(Loading());
        Assert.False(Shown(UIController.Instance.CombatResultModal));
        // After a refusal the result button stays visible, so the claim can be tried again.
        Assert.True(SceneKit.Get<Button>(lobby, "combatResultButton").gameObject.activeSelf);
    }
}
