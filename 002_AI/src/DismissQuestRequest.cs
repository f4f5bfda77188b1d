/*
 * Posts to player/quest/{id}/dismiss on the game server and expects a DailyQuestResponse.
 */
using Newtonsoft.Json;
using Daldatec;
using UnityEngine;

public class DismissQuestRequest: u.ServerRequest<DailyQuestResponse>
{
    public override string Endpoint => u.Server.game + $"player/quest/{questId}/dismiss";
    /// <summary>
    /// The id is read from urlParams[0]; the constructor hands the base a one-element array holding
    /// it, so "7" yields player/quest/7/dismiss.
    /// </summary>
    string questId => urlParams[0];

    public DismissQuestRequest(WWWForm _postData, string questId) : base(_postData, new string[] { questId })
    {
    }
}
