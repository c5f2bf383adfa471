using DarkTonic.MasterAudio;
using DraraVan;
using PathologicalGames;
using UnityEngine;

public static partial class BattleScene
{
    public const string PreloaderName = "Exobot_Battle_Preloader";

    /// <summary>
    /// Exobot_Battle_Preloader, the loading screen MatchmakingControl opens once the match's room is
    /// joined: its BattlePreloader pools the weapons' effects and sounds, fetches the bots and loads
    /// the battle. The "FX" pool and MasterAudio it fills go on into the battle, so they are kept
    /// across loads, as their own settings keep them (PoolManager's and MasterAudio's "persist
    /// between scenes"); a later match finds them there.
    /// </summary>
    public static void BuildPreloader()
    {
        if (!PoolManager.Pools.ContainsKey("FX"))
        {
            var fx = SceneKit.Make<SpawnPool>("FX");
            fx.poolName = "FX";
            // The pool's own prefab: the damage numbers DamageTextGenerator spawns by name.
            fx.CreatePrefabPool(new PrefabPool(SceneKit.Prefab<UnityEngine.UI.Text>("Damage Text").transform));
            Object.DontDestroyOnLoad(fx.gameObject);
        }
        if (MasterAudio.Instance == null)
        {
            Object.DontDestroyOnLoad(SceneKit.Make<MasterAudio>("MasterAudio").gameObject);
        }
        SceneKit.Make<BattlePreloader>("BattlePreloader");
        var canvas = SceneKit.Obj("Canvas", null, null, typeof(RectTransform));
        SceneKit.Make<IxsaNia.LoadingScreenGameTip>("Loading Screen", canvas.transform);
        SceneKit.Fill(canvas);
    }
}
