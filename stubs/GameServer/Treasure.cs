// Stand-in for the game's server: treasure hunts (the hour's keys hidden in the commons, personal hunts, key claims and their rewards).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public partial class Server
    {
        // Each hunt lasts HuntPeriod and hides one key in each of HuntCommons commons instances.
        static readonly TimeSpan HuntPeriod = TimeSpan.FromHours(1); const int HuntCommons = 3;
        readonly Dictionary<long, string[]> huntKeys = new Dictionary<long, string[]>();              // hunt index -> its keys
        readonly Dictionary<int, List<string>> huntClaims = new Dictionary<int, List<string>>();      // ugid -> keys claimed, in order
        readonly Dictionary<int, List<string>> personalHunts = new Dictionary<int, List<string>>();   // ugid -> personal keys
        // A player's claims pay credits, crystals and a treasure token fragment (token type 5) in turn.
        static readonly (string kind, long qty)[] huntRewards = { ("credits", 100), ("crystals", 5), ("token.fragment", 1) };

        static string NewKey() => Guid.NewGuid().ToString("N").Substring(0, 12);
        List<string> Claims(PlayerRec me) => huntClaims.TryGetValue(me.Ugid, out var l) ? l : huntClaims[me.Ugid] = new List<string>();

        string[] CurrentHunt(out long left)
        {
            long now = DateTime.UtcNow.Ticks, p = HuntPeriod.Ticks, i = now / p;
            left = (p - now % p) / TimeSpan.TicksPerSecond;
            if (!huntKeys.TryGetValue(i, out var k)) huntKeys[i] = k = Enumerable.Range(0, HuntCommons).Select(_ => NewKey()).ToArray();
            return k;
        }

        object HuntsJson(IEnumerable<string> keys, PlayerRec me, long next, long remaining) =>
            new { hunts = keys.Select((k, i) => new { key = k, commons = i % HuntCommons }).Where(h => !Claims(me).Contains(h.key)).ToArray(), next, remaining };

        Reply ClaimHuntKey(PlayerRec me, string key)
        {
            var claims = Claims(me);
            if (claims.Contains(key)) return Reply.Error(409, "key", "already claimed");
            var (kind, qty) = huntRewards[claims.Count % huntRewards.Length];
            claims.Add(key);
            if (kind == "credits") me.Credits += qty; else if (kind == "crystals") me.Crystals += qty; else me.Fragments[5] = me.Fragments.GetValueOrDefault(5) + (int)qty;
            return Reply.Json(new { reward = new { kind, pkey = kind == "token.fragment" ? "5" : null, quantity = qty } });
        }

        void TreasureRoutes()
        {
            // The hour's keys the player has not claimed; next: when the next hunt starts (unix seconds), remaining: seconds left of this one.
            On("player/{ugid}/treasurehunt", Auth((req, me) =>
            {
                var keys = CurrentHunt(out var left);
                return Reply.Json(HuntsJson(keys, me, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + left, left));
            }));
            On("player/{ugid}/treasurehunt/{key}/claim", Auth((req, me) =>
                CurrentHunt(out _).Contains(req["key"]) ? ClaimHuntKey(me, req["key"]) : Reply.Error(400, "key", "no such key in this hunt")));
            // A personal hunt of count keys, kept until completed or reset; remaining: its keys still to find.
            On("player/{ugid}/personaltreasurehunt", Auth((req, me) =>
            {
                if (!personalHunts.TryGetValue(me.Ugid, out var keys))
                {
                    int n = req.Int("count"); if (n <= 0) return Reply.Error(400, "count", "count must be positive");
                    personalHunts[me.Ugid] = keys = Enumerable.Range(0, n).Select(_ => NewKey()).ToList();
                }
                return Reply.Json(HuntsJson(keys, me, 0, keys.Count(k => !Claims(me).Contains(k))));
            }));
            // total_complete: the keys the game counts as claimed already; a count out of step is refused.
            On("player/{ugid}/personaltreasurehunt/{key}/claim", Auth((req, me) =>
            {
                if (!personalHunts.TryGetValue(me.Ugid, out var keys) || !keys.Contains(req["key"])) return Reply.Error(400, "key", "no such personal key");
                if (req.Int("total_complete", -1) != keys.Count(k => Claims(me).Contains(k))) return Reply.Error(409, "total_complete", "claim count out of step");
                return ClaimHuntKey(me, req["key"]);
            }));
            // Succeeds once every key is found, and ends the hunt so the next request starts a new one.
            On("player/{ugid}/personaltreasurehunt/complete", Auth((req, me) =>
            {
                bool done = personalHunts.TryGetValue(me.Ugid, out var keys) && keys.All(Claims(me).Contains);
                if (done) personalHunts.Remove(me.Ugid);
                return Reply.Json(new { success = done });
            }));
            On("player/{target}/personaltreasurehunt/reset", Admin((req, p) =>
            {
                if (personalHunts.Remove(p.Ugid, out var keys)) Claims(p).RemoveAll(keys.Contains);
                return Reply.Json(new { success = true });
            }));
        }
    }
}
