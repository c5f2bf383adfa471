using UnityEngine;

public static partial class HangarScene
{
    /// <summary>The shop, the item-acquired view and the level, league and combat result modals.</summary>
    static void BuildShopAndRewards(Transform canvas)
    {
        Panels.Tagged<LevelUpModalView>(canvas, UIController.Modal.LevelUpModal, "LevelUpModal");
        Panels.Tagged<PlayerLevelUpModalView>(canvas, UIController.Modal.PlayerLevelUpModal, "PlayerLevelUpModal");
        Panels.Tagged<CombatResultModal>(canvas, UIController.Modal.CombatResultModal, "CombatResultModal");
        Panels.Tagged<PlayerLeagueUpModalView>(canvas, UIController.Modal.PlayerLeagueUpModal, "PlayerLeagueUpModal");
        Panels.Tagged<ItemAcquiredView>(canvas, UIController.ItemAcquired.ScreenTag, "ItemAcquired");
        Panels.Tagged<ShopView>(canvas, UIController.ShopViewScreen.ScreenTag, "Shop");
        Panels.Tagged<ItemUpgradeModal>(canvas, UIController.ItemUpgradeModalScreen.ScreenTag, "ItemUpgradeModal");
    }
}
