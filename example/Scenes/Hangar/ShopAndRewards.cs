/*
 * Builds the hangar's reward and shop screens: each modal or view is a tagged panel on the canvas,
 * and its code's private fields get the prefabs and roots it fills at run time. BuildTokenChest
 * then adds the chest, the refill countdown and the token animation under the lobby. It needs a
 * LobbyManager already under the canvas. Its tweens start disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class HangarScene
{
    /// <summary>The shop, the item-acquired view, the level, league and combat result modals, and the lobby's token chest.</summary>
    static void BuildShopAndRewards(Transform canvas)
    {
        var levelUp = Panels.Tagged<LevelUpModalView>(canvas, UIController.Modal.LevelUpModal, "LevelUpModal");
        SceneKit.Set(levelUp, "propertyPrefab", SceneKit.Prefab<LevelUpInfo>("LevelUpInfo"));
        // The part icon gets its own "PartFrame" object with a RectTransform between it and the
        // modal.
        SceneKit.Set(levelUp, "partIcon", SceneKit.Make<Image>("partIcon", SceneKit.Obj("PartFrame", levelUp.transform, null, typeof(RectTransform)).transform));

        var playerLevelUp = Panels.Tagged<PlayerLevelUpModalView>(canvas, UIController.Modal.PlayerLevelUpModal, "PlayerLevelUpModal");
        SceneKit.Set(playerLevelUp, "unlockTitlePrefab", SceneKit.Prefab<UnlockTitle>("UnlockTitle"));
        SceneKit.Set(playerLevelUp, "unlockPrefab", SceneKit.Prefab<UnLockItem>("UnLockItem"));

        // The combat result modal and the sell view share the "RewardItem" prefab name.
        var combatResult = Panels.Tagged<CombatResultModal>(canvas, UIController.Modal.CombatResultModal, "CombatResultModal");
        SceneKit.Set(combatResult, "rewardPrefab", SceneKit.Prefab<RewardItem>("RewardItem"));

        var leagueUp = Panels.Tagged<PlayerLeagueUpModalView>(canvas, UIController.Modal.PlayerLeagueUpModal, "PlayerLeagueUpModal");
        SceneKit.Set(leagueUp, "leagueStructData", SocialLeagues());

        var acquired = Panels.Tagged<ItemAcquiredView>(canvas, UIController.ItemAcquired.ScreenTag, "ItemAcquired");
        SceneKit.Set(acquired, "itemPrefab", SceneKit.Prefab<AcquireItem>("AcquireItem"));
        SceneKit.Set(acquired, "root", SceneKit.Obj("root", acquired.transform, null, typeof(RectTransform)).transform);

        var shop = Panels.Tagged<ShopView>(canvas, UIController.ShopViewScreen.ScreenTag, "Shop");
        SceneKit.Set(shop, "productAtlas", Atlas("product"));
        SceneKit.Set(shop, "itemPrefab", SceneKit.Prefab<ShopItemCard>("ShopItemCard"));

        var upgrade = Panels.Tagged<ItemUpgradeModal>(canvas, UIController.ItemUpgradeModalScreen.ScreenTag, "ItemUpgradeModal");
        // "Requirement" is the same prefab name the upgrade parts and vehicle upgrade views use.
        SceneKit.Set(upgrade, "requirementPrefab", SceneKit.Prefab<UpgradeRequirement>("Requirement"));
        // Inactive children are searched too, so a hidden lobby panel is still found. With no
        // LobbyManager under the canvas, lobby is null and BuildTokenChest throws at
        // lobby.transform.
        BuildTokenChest(canvas.GetComponentInChildren<LobbyManager>(true));
    }

    /// <summary>The lobby's token chest (its box count on a badge), the refill countdown and the flying tokens.</summary>
    static void BuildTokenChest(LobbyManager lobby)
    {
        var chest = SceneKit.Make<TokenChest>("TokenChest", lobby.transform);
        var badge = SceneKit.Obj("BoxBadge", chest.transform, null, typeof(RectTransform));
        SceneKit.Set(chest, "boxNum", SceneKit.Make<Text>("boxNum", badge.transform));
        // The chest scales 1.2 in x and y while depth stays at 1.
        SceneKit.Set(chest, "scaleSize", new Vector3(1.2f, 1.2f, 1f));
        SceneKit.Set(chest, "tweenPos", Tween<TweenPos>("tweenPos", chest.transform));
        SceneKit.Set(chest, "tweenScale", Tween<TweenScale>("tweenScale", chest.transform));
        // The chest is made first so the token animation below can target its transform.
        lobby.TokenChest = chest;
        lobby.RemainTokenReward = SceneKit.Make<RemainTokenReward>("RemainTokenReward", lobby.transform);
        lobby.LobbyTokenAnimControl = SceneKit.Make<LobbyTokenAnimControl>("LobbyTokenAnimControl", lobby.transform);
        SceneKit.Set(lobby.LobbyTokenAnimControl, "targetTransform", chest.transform);
        // Each token gets an Image so the spawned copy is drawn on the canvas.
        SceneKit.Set(lobby.LobbyTokenAnimControl, "tokenPrefab", SceneKit.Prefab<TokenAnimation>("Token", token => token.gameObject.AddComponent<Image>()));
    }

    /// <summary>A tween as the scene holds it: off until the code plays it.</summary>
    static T Tween<T>(string name, Transform parent) where T : UITweener
    {
        var tween = SceneKit.Make<T>(name, parent);
        // A disabled Behaviour gets no Update, so the tween stays still until enabled.
        tween.enabled = false;
        return tween;
    }
}
