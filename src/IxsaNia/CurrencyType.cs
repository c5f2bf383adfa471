/*
 * Explicit values leave a gap: Token is 3 while XP starts at 11.
 */
namespace IxsaNia
{
    public enum CurrencyType
    {
        Metal = 1,
        Gems = 2,
        Token = 3,

        XP = 11,
        RankPoints = 12
    }
}
