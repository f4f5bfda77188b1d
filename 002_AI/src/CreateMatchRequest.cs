/*
 * Request that posts a form to the game server's match endpoint and expects MatchResponse.Data
 * back.
 */
using Daldatec;
using UnityEngine;
using Newtonsoft.Json;

public class CreateMatchRequest : u.ServerRequest<MatchResponse.Data>
{
    public override string Endpoint => u.Server.game + "match";

    public CreateMatchRequest(WWWForm _postData) : base(_postData)
    {
    }
}
