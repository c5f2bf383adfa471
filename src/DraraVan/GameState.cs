/*
 * Game phases from Idle to End, with training, tutorial and debug modes.
 */
namespace DraraVan
{
    public enum GameState
    {
        Idle,
        Running,
        BossIntro,
        Training,
        Tutorial,
        Debug,
        End,
    }
}
