/// <summary>
/// The player's token state as the server sends it under "TokenInfo": the tokens held, the seconds
/// until the next refill, the tokens still to come in the refill and the price of the token chest.
/// </summary>
public class TokenInfo
{
    public int CurrentTokens;
    public long RemainTime;
    public int RemainTokens;
    public int ChestPrice;
}
