using UnityEngine;

namespace DraraVan
{
    /// <summary>
    /// Holds the battle scene's game state. The scene starts in startState; End is set once the
    /// match is decided or left, and Debug keeps ammo from being spent.
    /// </summary>
    public class BattleMain : MonoBehaviour
    {
        public static BattleMain Instance;

        [SerializeField]
        private GameState startState = GameState.Running;

        public GameState CurrentGameState { get; set; }

        private void Awake()
        {
            Instance = this;
            CurrentGameState = startState;
        }

        private void OnDestroy()
        {
            Instance = null;
        }
    }
}
