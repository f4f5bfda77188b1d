/*
 * Requests game settings from the game server's settings endpoint and parses the reply as
 * SettingsResponse.
 */
using UnityEngine;

public class SettingsRequest : u.ServerRequest<SettingsResponse>
{
    public override string Endpoint
    {
        get
        {
            return u.Server.game + "settings";
        }
    }

    public SettingsRequest() : base()
    {

    }
}
