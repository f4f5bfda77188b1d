/*
 * Posts a form to admin/token on the game server and expects the field-less ModifyTokensResponse.
 */
using Daldatec;
using UnityEngine;
using Newtonsoft.Json;

public class ModifyTokensRequest : u.ServerRequest<ModifyTokensResponse>
{
    public override string Endpoint
    {
        get
        {
            return u.Server.game + "admin/token";
        }
    }

    public ModifyTokensRequest(WWWForm _postData) : base(_postData)
    {

    }
}
public class ModifyTokensResponse
{
}
