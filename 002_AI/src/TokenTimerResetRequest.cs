/*
 * Posts to player/tokens/timers/refill/{rechargeId} on the game server, expecting
 * TokenTimerResetResponse.
 */
using Daldatec;
using UnityEngine;

public class TokenTimerResetRequest : u.ServerRequest<TokenTimerResetResponse>
{
    /// <summary>
    /// The id reaches the base as its string form and is read back from urlParams[0]; rechargeId 1
    /// yields .../refill/1.
    /// </summary>
    public override string Endpoint => u.Server.game + "player/tokens/timers/refill/" + m_rechargeId;
    string m_rechargeId => urlParams[0];

    public TokenTimerResetRequest(int rechargeId, WWWForm _postData) : base(_postData, new string[] { rechargeId.ToString() })
    {
    }
}
