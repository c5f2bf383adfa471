using UnityEngine;

public static partial class HangarScene
{
    /// <summary>The lobby screen (the battle row, its buttons and menus) and the top bar.</summary>
    static void BuildLobby(Transform canvas)
    {
        var lobby = Panels.Tagged<LobbyManager>(canvas, UIController.LobbyScreen.ScreenTag, "LobbyPanel");
        SceneKit.Set(lobby, "strMainButtonsTop", "MainButtonsTop");
        SceneKit.Set(lobby, "strMainButtonBattle", "MainButtonBattle");
        SceneKit.Set(lobby, "selectBtnPrefab", SceneKit.Prefab<SelectVehicleButton>("SelectVehicleButton"));
        SceneKit.Set(lobby, "slotBtnPrefab", SceneKit.Prefab<EmptySlotButton>("EmptySlotButton",
            slot => SceneKit.AddTo<SwitchColor>(slot, "unLockBtn", "SetupMechBtn")));
        Panels.Panel<RectTransform>(lobby.transform, "MainButtonsTop");
        Panels.Panel<RectTransform>(lobby.transform, "MainButtonBattle");
        Panels.Tagged<TopBarController>(canvas, UIController.TopBar.BarTag, "TopBar", true);
    }
}
