/*
 * Carries the given form data to the auth server's display name availability endpoint and parses
 * the reply as VerifyUsernameResponse.
 */
using UnityEngine;

public class VerifyUsernameRequest : u.ServerRequest<VerifyUsernameResponse>
{
    public override string Endpoint
    {
        get
        {
            return u.Server.auth + "availability/dname";
        }
    }

    public VerifyUsernameRequest(WWWForm _postData) : base(_postData)
    {

    }

}
