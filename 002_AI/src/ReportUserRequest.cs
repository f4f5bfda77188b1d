/*
 * Posts a form to the game server's report endpoint, typed to ReportUserReponse.
 */
using Daldatec;
using UnityEngine;
using Newtonsoft.Json;

public class ReportUserRequest : u.ServerRequest<ReportUserReponse>
{
    public override string Endpoint => u.Server.game + "report";

    public ReportUserRequest(WWWForm _postData) : base(_postData)
    {
    }
}
