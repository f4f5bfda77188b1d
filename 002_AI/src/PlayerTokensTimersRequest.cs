/*
 * Request without form data for player/tokens/timers on the game server, typed to
 * PlayerTokensTimersResponse.
 */
using Daldatec;
using UnityEngine;
using Newtonsoft.Json;

public class PlayerTokensTimersRequest : u.ServerRequest<PlayerTokensTimersResponse>
{
    public override string Endpoint => u.Server.game + "player/tokens/timers";

    public PlayerTokensTimersRequest() : base()
    {
    }
}
