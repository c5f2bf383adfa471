/// <summary>
/// The player's token state as the server sends it under "TokenInfo": the tokens held, the seconds
/// until the next refill, the tokens still to come in the refill and the price of the token chest.
/// </summary>
public class TokenInfo
{
    public int CurrentTokens;
    /// <summary>
    /// Seconds until the next token; -1, the default, means no countdown and leaves
    /// AddTokensCounter's deadline as it is.
    /// </summary>
    public long RemainTime = -1;
    public int RemainTokens;
    public int ChestPrice;
}
