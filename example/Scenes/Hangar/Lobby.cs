using UnityEngine;
using UnityEngine.UI;

public static partial class HangarScene
{
    /// <summary>
    /// The lobby screen (shown at start, tagged as the tutorial steps name it: its battle row, its
    /// buttons and menus) and the top bar.
    /// </summary>
    static void BuildLobby(Transform canvas)
    {
        var lobby = Panels.Panel<LobbyManager>(canvas, "LobbyPanel", true);
        lobby.gameObject.tag = UIController.LobbyScreen.ScreenTag;
        TutorialButtons(lobby, "EmptySlotBtn", "AddVehicleBtn", "VehicleMenu", "EquipBtn");
        SceneKit.Set(lobby, "strMainButtonsTop", "MainButtonsTop");
        SceneKit.Set(lobby, "strMainButtonBattle", "MainButtonBattle");
        SceneKit.Set(lobby, "selectBtnPrefab", SceneKit.Prefab<SelectVehicleButton>("SelectVehicleButton", button =>
        {
            // The label is itself its menu button: the tutorial's "VehicleMenu" event goes on the label's root.
            SceneKit.Set(button, "button", button.gameObject.AddComponent<Button>());
            // The edit menu, a UI object, slides open under the label; it is closed until the label is tapped.
            var menu = SceneKit.Get<LobbyVehicleEditMenu>(button, "editMenu");
            menu.gameObject.AddComponent<RectTransform>();
            SceneKit.Set(menu, "maxHeight", 150f);
            SceneKit.AddTo<SwitchColor>(menu, "changeButton");
            menu.gameObject.SetActive(false);
        }));
        SceneKit.Set(lobby, "slotBtnPrefab", SceneKit.Prefab<EmptySlotButton>("EmptySlotButton",
            slot => SceneKit.AddTo<SwitchColor>(slot, "unLockBtn", "SetupMechBtn")));
        Panels.Panel<RectTransform>(lobby.transform, "MainButtonsTop");
        Panels.Panel<RectTransform>(lobby.transform, "MainButtonBattle");
        Panels.Tagged<TopBarController>(canvas, UIController.TopBar.BarTag, "TopBar", true);
    }

    /// <summary>The tutorial's lookup of a screen's buttons: the keywords its steps name, each found through the screen's HelpTutorialSearch.</summary>
    static void TutorialButtons(ScreenBase screen, params string[] keywords)
    {
        var search = screen.gameObject.AddComponent<TutorialSearchButton>();
        SceneKit.Set(search, "buttonTags", keywords);
        SceneKit.Set(search, "buttons", new Button[keywords.Length]);
    }
}
