// Stand-in for the game's server: restrictions (bans, suspensions), admin grants, invites, asset bundles.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class Restriction { public int Id, Ugid; public string Action, StartedAt, EndedAt, Reason, Note; public bool Allowed; }

    public partial class Server
    {
        public readonly List<Restriction> Restrictions = new List<Restriction>();
        // Invite-a-friend reward tiers: sku ids (index 0 unused by the game).
        public readonly List<int> InviteRewardSkus = new List<int>();
        public readonly List<JObject> Bundles = new List<JObject>();
        // Ad-network event ids already rewarded (each counts once).
        public readonly HashSet<string> AdEvents = new HashSet<string>();

        bool Active(Restriction r) => !r.Allowed && (r.EndedAt == null || DateTime.Parse(r.EndedAt, null, System.Globalization.DateTimeStyles.RoundtripKind) > DateTime.UtcNow);

        // A player with an active ban or suspension: JSON requests get 401 with the reasons (the game's InfractionMananger reads them).
        Reply Restricted(Req req)
        {
            if (req.Caller == null || req.WantsFB) return null;
            var rs = Restrictions.Where(r => r.Ugid == req.Caller.Ugid && Active(r)).ToList();
            if (rs.Count == 0) return null;
            var reasons = rs.Select(r => new { id = r.Id, ugid = r.Ugid, action = r.Action, allowed = r.Allowed, started_at = r.StartedAt, ended_at = r.EndedAt, reason = r.Reason, note = r.Note });
            return Reply.Raw(401, JsonConvert.SerializeObject(new { status = 401, data = new { reasons }, errors = new { player = new { restricted = new[] { "restricted" } } } }));
        }

        void AdminRoutes()
        {
            On("player/{target}/action/update", Admin((req, p) =>
            {
                var r = new Restriction { Id = State.NextId(), Ugid = p.Ugid, Action = req["action"] ?? "play", Allowed = req["allowed"] == "true", StartedAt = State.Now(), EndedAt = req["end"], Reason = req["reason"], Note = req["note"] };
                if (r.EndedAt != null && DateTime.TryParse(r.EndedAt, out var end)) r.EndedAt = end.ToUniversalTime().ToString("o");
                Restrictions.Add(r);
                if (r.Allowed) { Restrictions.RemoveAll(x => x.Ugid == p.Ugid && x.Action == r.Action && !x.Allowed); if (!p.Actions.Contains(r.Action)) p.Actions.Add(r.Action); }
                else p.Actions.Remove(r.Action);
                return Reply.Ok();
            }));
            On("player/{target}/level/modify", req =>
            {
                if (req.Caller?.IsAdmin != true) return Fb.Error(403, "admins only");
                var p = Target(req, "target") ?? req.Caller; p.Level = req.Int("level", (int)p.Level);
                while (LevelFor(p.Xp) < p.Level && p.Level - 2 < XpLevels.Count) p.Xp = XpLevels[(int)p.Level - 2];
                return PlayerRecord(new Fb(), p).Reply();
            });
            On("player/{target}/xp/give", Admin((req, p) => { GiveXp(p, req.Int("play") + req.Int("build") + req.Int("citizen") + req.Int("xp")); return Reply.Ok(); }));
            On("player/{target}/forcefactor/reset", Admin((req, p) => { p.Xp = 0; p.Level = 1; return Reply.Ok(); }));
            On("admin/token", Admin((req, p) => { int t = req.Int("type"); p.Tokens[t] = p.Tokens.GetValueOrDefault(t) + 1; return Reply.Json(TokensJson(p)); }));
            On("admin/fragment", Admin((req, p) =>
            {
                int part = req.Int("part"), n = req.Int("amount") * (req["method"] == "subtract" || req["method"] == "remove" ? -1 : 1);
                p.Fragments[part] = Math.Max(0, p.Fragments.GetValueOrDefault(part) + n); return Reply.Json(TokensJson(p));
            }));

            // The ad network's server-to-server callback, forced by an admin: rewards custom_ugid once per event_id over the context socket.
            Func<Req, Reply> ad = req =>
            {
                if (req.Caller?.IsAdmin != true) return Reply.Error(403, "admin", "admins only");
                var p = int.TryParse(req["custom_ugid"], out var u) ? State.Player(u) : null;
                if (p == null) return Reply.Error(404, "custom_ugid", "no such player");
                var kinds = new Dictionary<string, Daldatec.PlayerAdKind> { ["match"] = Daldatec.PlayerAdKind.Match, ["daily"] = Daldatec.PlayerAdKind.DailyLogin, ["quest"] = Daldatec.PlayerAdKind.DailyQuest };
                if (!kinds.TryGetValue(req["custom_kind"] ?? "", out var kind)) return Reply.Error(400, "custom_kind", "unknown ad kind");
                if (string.IsNullOrEmpty(req["event_id"]) || !AdEvents.Add(req["event_id"])) return Reply.Error(409, "event_id", "event already rewarded");
                PushAdReward(p.Ugid, kind);
                return Reply.Ok();
            };
            On("player/{target}/ad", ad);
            On("admin/player/ad", ad);

            On("social/rewards", req => Reply.Json(new { rewards = InviteRewardSkus.Select((sku, tier) => new { tier, sku }).ToArray() }));

            On("bundles", req =>
            {
                var tags = req.All("tag").Where(t => t.Length > 0).ToList();
                return Reply.Json(new { bundles = Bundles.Where(b => tags.Count == 0 || tags.All(t => b["tags"]?.Values<string>().Contains(t) == true)).OrderBy(b => (int?)b["weight"] ?? 0).ToArray() });
            });
            On("bundle/{name}", req =>
            {
                if (req.Caller?.IsAdmin != true) return Reply.Error(403, "admin", "admins only");
                var b = Bundles.FirstOrDefault(x => (string)x["key"] == req["name"]);
                if (b == null) Bundles.Add(b = new JObject { ["key"] = req["name"] });
                b["version"] = req["version"]; b["weight"] = req.Int("weight");
                b["content"] = req.Has("content") ? JToken.Parse(req["content"]) : null;
                b["tags"] = new JArray(req.All("tag"));
                if (req.Has("meta")) b["meta"] = JToken.Parse(req["meta"]);
                if (req.Files.TryGetValue("asset", out var f)) b["asset"] = FileUrl(State.SaveFile(f, "bundle"));
                return Reply.Json(new { bundle = b });
            });
        }
    }
}
