/*
 * Request that posts a form to media/upload/avatar on the game server and expects a
 * MediaUploadResponse.
 */
using Daldatec;
using UnityEngine;
using Newtonsoft.Json;

public class MediaUploadRequest : u.ServerRequest<MediaUploadResponse>
{
    public override string Endpoint
    {
        get
        {
            return u.Server.game + "media/upload/avatar";
        }
    }

    public MediaUploadRequest(WWWForm _postData) : base(_postData)
    {
    }

}
