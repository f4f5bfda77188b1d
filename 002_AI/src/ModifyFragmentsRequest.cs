/*
 * Posts a form to admin/fragment on the game server; the paired ModifyFragmentsResponse has no
 * fields, so the reply carries no data.
 */
using Daldatec;
using UnityEngine;
using Newtonsoft.Json;

public class ModifyFragmentsRequest : u.ServerRequest<ModifyFragmentsResponse>
{
    public override string Endpoint
    {
        get
        {
            return u.Server.game + "admin/fragment";
        }
    }

    public ModifyFragmentsRequest(WWWForm _postData) : base(_postData)
    {

    }
}
public class ModifyFragmentsResponse
{
}
