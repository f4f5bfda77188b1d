// Stand-in for the game's server: what the outpost start-up reads back (the player's stored outpost scores).
using System.Linq;

namespace GameServer
{
    public partial class Server
    {
        void StartRoutes()
        {
            // The best score each outpost metric recorded for the player (score posts and score/store), as JSON.
            On("player/{ugid}/outposts/scores", Auth((req, me) => Reply.Json(new
            {
                scores = best.Where(b => b.Value.ContainsKey(me.Ugid)).Select(b => new
                    { ugid = me.Ugid, outpost = b.Key.Split('/')[0], metric = b.Key.Substring(b.Key.IndexOf('/') + 1), value = b.Value[me.Ugid].Value }).ToArray()
            })));
        }
    }
}
