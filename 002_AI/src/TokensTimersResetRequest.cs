/// <summary>
/// Requests the game server's player tokens timers endpoint and parses the reply as
/// PlayerTokensTimersResponse.
/// </summary>
public class TokensTimersResetRequest : u.ServerRequest<PlayerTokensTimersResponse>
{
    public override string Endpoint
    {
        get
        {
            return u.Server.game + "player/tokens/timers";
        }
    }

    public TokensTimersResetRequest() : base()
    {

    }

}
