using IxsaNia;
using UnityEngine.UI;

public static partial class BattleScene
{
    /// <summary>
    /// The hangar's matchmaking controls as its scene wires them: MatchmakingUIControl's cancel
    /// button calls CancelSearchMatch (the search's timeout presses that button too). HangarScene.Build
    /// calls it on the "Managers" object's MatchmakingUIControl once its scene is filled.
    /// </summary>
    public static void WireMatchmaking(MatchmakingUIControl matchmaking)
    {
        var cancel = SceneKit.Get<Button>(matchmaking, "cancelSearchMatchButton");
        cancel.onClick.AddPersistentListener(matchmaking.CancelSearchMatch);
    }
}
