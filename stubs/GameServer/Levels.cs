// Stand-in for the game's server: arenas (levels), gizmos and homes, with their uploaded files.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Server
    {
        public int PageSize = 50;

        object LevelJson(LevelRec l, PlayerRec viewer = null) => new
        {
            id = l.Id, created_at = l.CreatedAt, updated_at = l.UpdatedAt, deleted_at = l.DeletedAt, activated_at = l.ActivatedAt, rejected_at = l.RejectedAt,
            owner = l.Owner, title = l.Title, description = l.Description, kind = l.Kind,
            teams = l.Teams == null ? null : JToken.Parse(l.Teams), key = l.Id.ToString(),
            image = l.Image == null ? null : FileUrl(l.Image), voxels = l.Voxels == null ? null : FileUrl(l.Voxels),
            coop = l.Coop, @private = l.Private, feature = l.Feature, tags = l.Tags,
            rating = new { rating = l.Ratings.Values.Sum(), total = l.Ratings.Count, user = viewer != null && l.Ratings.TryGetValue(viewer.Ugid, out var r) ? r : 0 },
        };

        object Owners(IEnumerable<LevelRec> ls) => ls.Select(l => l.Owner).Distinct().Select(o => new { ugid = o, name = State.Name(o) }).ToArray();

        bool Live(LevelRec l) => l.DeletedAt == null;
        bool Published(LevelRec l) => Live(l) && l.ActivatedAt != null && l.RejectedAt == null;

        // Keeps the fields and files a save sends (title, kind, teams, tags, feature, private, image, voxels).
        void Fill(LevelRec l, Req req)
        {
            if (req.Has("title")) l.Title = req["title"];
            if (req.Has("kind")) l.Kind = req["kind"];
            if (req.Has("teams")) l.Teams = req["teams"];
            if (req.Has("coop")) l.Coop = req["coop"] == "1" || req["coop"] == "true";
            if (req.Has("private")) l.Private = req["private"] == "true";
            if (req.Has("description")) l.Description = req["description"];
            if (req.Has("tags") || req.Has("tag")) l.Tags = req.All("tags").Concat(req.All("tag")).Distinct().ToList();
            if (req.Has("feature")) l.Feature = req.All("feature").Distinct().ToList();
            if (req.Files.TryGetValue("image", out var img)) l.Image = State.SaveFile(img, "png");
            if (req.Files.TryGetValue("voxels", out var vox)) l.Voxels = State.SaveFile(vox, "uga");
            l.UpdatedAt = State.Now();
        }

        void LevelRoutes()
        {
            On("arenas/search", req =>
            {
                var status = req["status"] ?? "published";
                if (status != "published" && req.Caller?.IsAdmin != true) status = "published";
                // The published list also holds the caller's own pending arenas (the game finds its submissions there).
                IEnumerable<LevelRec> q = State.Levels.Values.Where(Live).Where(l => status == "published" ? Published(l) || (l.Owner == req.Caller?.Ugid && !l.IsHome && l.RejectedAt == null) : status == "pending" ? l.ActivatedAt == null && l.RejectedAt == null : status == "rejected" ? l.RejectedAt != null : true);
                var tags = req.All("tag").Where(t => !string.IsNullOrEmpty(t)).ToList();
                if (tags.Count > 0) q = q.Where(l => tags.Any(t => l.Tags.Contains(t, StringComparer.OrdinalIgnoreCase)));
                var s = req["search_string"];
                if (!string.IsNullOrEmpty(s)) q = q.Where(l => (l.Title ?? "").IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0 || State.Name(l.Owner)?.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0);
                var since = req["time_period"] switch { "day" or "dayFilterString" => TimeSpan.FromDays(1), "week" or "weekFilterString" => TimeSpan.FromDays(7), "month" or "monthFilterString" => TimeSpan.FromDays(30), _ => (TimeSpan?)null };
                if (since.HasValue) q = q.Where(l => DateTime.Parse(l.UpdatedAt ?? l.CreatedAt, null, System.Globalization.DateTimeStyles.RoundtripKind) > DateTime.UtcNow - since.Value);
                q = (req["sort_order"] ?? "alphanumeric") switch
                {
                    "alphanumeric" => q.OrderBy(l => l.Title, StringComparer.OrdinalIgnoreCase),
                    "rating" or "popular" => q.OrderByDescending(l => l.Ratings.Count == 0 ? 0 : l.Ratings.Values.Average()),
                    "oldest" => q.OrderBy(l => l.Id),
                    _ => q.OrderByDescending(l => l.UpdatedAt),
                };
                var page = q.Skip((Math.Max(1, req.Int("page", 1)) - 1) * PageSize).Take(PageSize).ToList();
                return Reply.Json(new { arenas = page.Select(l => LevelJson(l, req.Caller)).ToArray(), owners = Owners(page) });
            });
            On("player/{owner}/arenas", req =>
            {
                var mine = State.Levels.Values.Where(l => Live(l) && l.Owner.ToString() == req["owner"] && !l.IsHome).ToList();
                return Reply.Json(new { arenas = mine.Select(l => LevelJson(l, req.Caller)).ToArray(), owners = Owners(mine) });
            });
            On("arena/{id}", req => State.Levels.TryGetValue(req.Int("id"), out var l) && Live(l) ? Reply.Json(new { arena = LevelJson(l, req.Caller), owner = new { ugid = l.Owner, name = State.Name(l.Owner) } }) : Reply.Error(400, "arena", "NOT-FOUND"));
            On("player/{ugid}/arena/verify", Auth((req, me) =>
            {
                var l = State.Levels.Values.FirstOrDefault(x => Live(x) && !x.IsHome && string.Equals(x.Title, req["title"], StringComparison.OrdinalIgnoreCase));
                return l == null ? Raw404Title() : Reply.Json(new { arena = LevelJson(l) });
            }));
            On("player/{ugid}/arena", Auth((req, me) =>
            {
                if (string.IsNullOrEmpty(req["title"])) return Reply.Error(400, "title", "a title is required");
                if (State.Levels.Values.Any(x => Live(x) && !x.IsHome && x.Owner != me.Ugid && string.Equals(x.Title, req["title"], StringComparison.OrdinalIgnoreCase)))
                    return Reply.Error(409, "title", "title taken");
                var l = new LevelRec { Id = State.NextId(), Owner = me.Ugid, CreatedAt = State.Now() };
                Fill(l, req); State.Levels[l.Id] = l;
                return Reply.Json(new { arena = LevelJson(l) });
            }));
            On("player/{ugid}/arena/{id}/{op}", Auth((req, me) =>
            {
                if (!State.Levels.TryGetValue(req.Int("id"), out var l) || !Live(l)) return Reply.Error(400, "arena", "NOT-FOUND");
                if (req["op"] == "rate") { l.Ratings[me.Ugid] = Math.Clamp(req.Int("rating"), 0, 5); return Reply.Json(new { arena = LevelJson(l, me) }); }
                if (l.Owner != me.Ugid && !req.Caller.IsAdmin) return Reply.Error(403, "arena", "not yours");
                switch (req["op"])
                {
                    case "update": Fill(l, req); break;
                    case "delete": l.DeletedAt = State.Now(); break;
                    case "reject": if (!req.Caller.IsAdmin) return Reply.Error(403, "arena", "admins only"); l.RejectedAt = State.Now(); break;
                    default: return Reply.Error(400, "op", "unknown");
                }
                return Reply.Json(new { arena = LevelJson(l) });
            }));
            On("arena/{id}/activate", req =>
            {
                if (req.Caller?.IsAdmin != true) return Reply.Error(403, "arena", "admins only");
                if (!State.Levels.TryGetValue(req.Int("id"), out var l)) return Reply.Error(400, "arena", "NOT-FOUND");
                l.ActivatedAt = State.Now(); l.RejectedAt = null; return Reply.Json(new { arena = LevelJson(l) });
            });
            // Admin: sets tags/feature on the arenas named by repeated id= query fields.
            On("arenas", req =>
            {
                if (req.Caller?.IsAdmin != true) return Reply.Error(403, "arena", "admins only");
                foreach (var id in req.All("id")) if (int.TryParse(id, out var i) && State.Levels.TryGetValue(i, out var l)) { l.Tags = req.All("tags").ToList(); l.Feature = req.All("feature").ToList(); }
                return Reply.Ok();
            });

            // Homes: level records flagged as homes, one or more per player.
            On("player/{owner}/homes", req =>
            {
                var homes = State.Levels.Values.Where(l => l.IsHome && Live(l) && l.Owner.ToString() == req["owner"] && (!l.Private || l.Owner == req.Caller?.Ugid)).ToList();
                return Reply.Json(new { homes = homes.Select(l => LevelJson(l, req.Caller)).ToArray(), owner_name = State.Name(int.TryParse(req["owner"], out var o) ? o : 0) });
            });
            On("player/{ugid}/home", Auth((req, me) =>
            {
                var l = new LevelRec { Id = State.NextId(), Owner = me.Ugid, CreatedAt = State.Now(), IsHome = true, Kind = "Home" };
                Fill(l, req); State.Levels[l.Id] = l;
                return Reply.Json(new { home = LevelJson(l), owner_name = me.Name });
            }));
            On("player/{ugid}/home/{id}/update", Auth((req, me) =>
            {
                if (!State.Levels.TryGetValue(req.Int("id"), out var l) || !l.IsHome) return Reply.Error(400, "home", "NOT-FOUND");
                if (l.Owner != me.Ugid) return Reply.Error(403, "home", "not yours");
                Fill(l, req); return Reply.Json(new { home = LevelJson(l), owner_name = me.Name });
            }));

            // Gizmos: player-built vehicles; block counts are taken from the owner's blocks when saved.
            On("gizmos", req => Reply.Json(new { gizmos = State.Gizmos.Values.Where(g => !g.Deleted && g.Sort > 0).OrderBy(g => g.Sort).Select(GizmoJson).ToArray() }));
            On("player/{ugid}/gizmos", Auth((req, me) => GizmoReply(me)));
            On("player/{ugid}/gizmo", Auth((req, me) => req.Has("voxels") || req.Files.ContainsKey("voxels") ? SaveGizmo(req, me, null) : Reply.Error(400, "voxels", "a gizmo needs voxels")));
            On("player/{ugid}/gizmo/{id}/update", Auth((req, me) => State.Gizmos.TryGetValue(req.Int("id"), out var g) && !g.Deleted && g.Owner == me.Ugid ? SaveGizmo(req, me, g) : Reply.Error(400, "gizmo", "NOT-FOUND")));
            // Deleting returns the gizmo's blocks to the owner.
            On("player/{ugid}/gizmo/{id}", Auth((req, me) =>
            {
                if (!State.Gizmos.TryGetValue(req.Int("id"), out var g) || g.Deleted || g.Owner != me.Ugid) return Reply.Error(400, "gizmo", "NOT-FOUND");
                g.Deleted = true;
                foreach (var b in g.BlockCounts) me.Blocks[b.Key] = me.Blocks.GetValueOrDefault(b.Key) + b.Value;
                return Reply.Ok();
            }));
        }

        static Reply Raw404Title() => Reply.Raw(404, JsonConvert.SerializeObject(new { status = 404, errors = new { arena = new { title = new[] { "NOT-FOUND" } } } }));

        // A save takes the gizmo's blocks ("blocks" JSON id->count) out of the owner's stock, giving back those of the previous save.
        Reply SaveGizmo(Req req, PlayerRec me, GizmoRec g)
        {
            var counts = string.IsNullOrEmpty(req["blocks"]) ? new Dictionary<string, int>() : JsonConvert.DeserializeObject<Dictionary<string, int>>(req["blocks"]);
            var stock = new Dictionary<string, int>(me.Blocks);
            if (g != null) foreach (var b in g.BlockCounts) stock[b.Key] = stock.GetValueOrDefault(b.Key) + b.Value;
            foreach (var b in counts)
                if (stock.GetValueOrDefault(b.Key) < b.Value) return Reply.Error(400, "blocks", "not enough blocks: " + b.Key);
                else stock[b.Key] -= b.Value;
            me.Blocks.Clear(); foreach (var s in stock) me.Blocks[s.Key] = s.Value;
            g ??= new GizmoRec { Id = State.NextId(), Owner = me.Ugid, CreatedAt = State.Now() };
            g.BlockCounts = counts; g.Title = req["title"] ?? g.Title ?? "Gizmo" + g.Id;
            if (req.Has("meta")) g.Meta = req["meta"];
            if (req.Files.TryGetValue("image", out var img)) g.Image = State.SaveFile(img, "png");
            if (req.Files.TryGetValue("voxels", out var vox)) g.Data = State.SaveFile(vox, "uga");
            g.UpdatedAt = State.Now(); State.Gizmos[g.Id] = g;
            return GizmoReply(me);
        }

        Reply GizmoReply(PlayerRec me) => Reply.Json(new
        {
            gizmos = State.Gizmos.Values.Where(x => !x.Deleted && x.Owner == me.Ugid).Select(GizmoJson).ToArray(),
            player = PlayerJson(me), blocks = BlocksJson(me),
        });

        object GizmoJson(GizmoRec g)
        {
            var meta = JObject.Parse(g.Meta ?? "{}"); if (meta["sort"] == null) meta["sort"] = g.Sort;
            return new { id = g.Id, owner = g.Owner, title = g.Title, created_at = g.CreatedAt, updated_at = g.UpdatedAt, image = g.Image == null ? null : FileUrl(g.Image), voxels = g.Data == null ? null : FileUrl(g.Data), blocks = g.BlockCounts, meta, tags = new string[0], feature = new string[0] };
        }
    }
}
