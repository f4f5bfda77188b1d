// Stand-in for the game's server: sign-in (init, device id, tickets, email), user and player records, character, names.
using System;
using System.Collections.Generic;
using System.Linq;
using Daldatec;
using FlatBuffers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Server
    {
        void Routes()
        {
            AuthRoutes(); SocialRoutes(); LevelRoutes(); EconomyRoutes(); ProgressionRoutes(); AdminRoutes(); StartRoutes(); TreasureRoutes();
            On("files/{name}", req => State.Files.TryGetValue(req["name"], out var f) ? Reply.Bytes(f) : Reply.Error(400, "file", "no such file"));
        }

        void AuthRoutes()
        {
            // A session token before sign-in (Model.String body).
            On("init", req => { var t = Guid.NewGuid().ToString("N"); State.InitTokens.Add(t); return new Fb().Str(null, t).Reply(); });
            On("auth", SignIn);
            On("login", req =>
            {
                var email = req["email"]?.Trim().ToLowerInvariant();
                if (email == null || !State.Identities.TryGetValue("email:" + email, out var u) || State.Player(u).Pass != req["pass"])
                    return Fb.Error(403, "wrong email or password");
                return SignedIn(State.Player(u));
            });
            // Creates an email account for the signed-in player (account creation) when sent email and pass.
            On("user", req =>
            {
                var me = req.Caller; if (me == null) return Unauthorized(req);
                if (req.Has("meta")) me.UserMeta = req["meta"];
                if (req.Has("email") && req.Has("pass"))
                {
                    var email = req["email"].Trim().ToLowerInvariant();
                    if (State.Identities.TryGetValue("email:" + email, out var other) && other != me.Ugid) return Fb.Error(409, "email taken");
                    State.Identities["email:" + email] = me.Ugid; me.Email = email; me.Pass = req["pass"]; me.ActivatedAt = State.Now();
                }
                return new Fb().Str("user", UserJson(me)).Reply();
            });
            // Links a sign-in ticket to the signed-in player; a ticket already linked names its own player.
            On("link", req =>
            {
                var me = req.Caller; if (me == null) return Unauthorized(req);
                var key = (req["service"] ?? "google") + ":" + req["ticket"];
                if (!State.Identities.TryGetValue(key, out var u)) State.Identities[key] = u = me.Ugid;
                return Reply.Json(new { token = u == me.Ugid ? State.NewToken(me) : null, ugid = u });
            });
            On("session/close", req => { if (req.Caller != null) State.Tokens.Where(t => t.Value == req.Caller.Ugid).Select(t => t.Key).ToList().ForEach(k => State.Tokens.Remove(k)); return Reply.Ok(); });

            On("player/{id}", req => int.TryParse(req["id"], out var id) && State.Player(id == 0 ? req.Caller?.Ugid ?? 0 : id) is PlayerRec p ? PlayerRecord(new Fb(), p).Reply() : Fb.Error(400, "no such player"), fb: true);
            On("player/{id}", req => int.TryParse(req["id"], out var id) && State.Player(id) is PlayerRec p ? Reply.Json(PlayerJson(p)) : Reply.Error(400, "player", "no such player"), fb: false);
            On("player/{ugid}/update", Auth((req, me) => { if (req.Has("meta")) me.Meta = req["meta"]; return PlayerRecord(new Fb(), me).Reply(); }));
            On("player/{ugid}/character/{cid}/update", Auth((req, me) =>
            {
                if (req.Has("name")) me.Name = req["name"];
                if (req.Has("appearance")) me.Appearance = req["appearance"];
                if (req.Has("meta")) me.CharacterMeta = req["meta"];
                if (req.Has("avatar_key")) { me.AvatarKey = req["avatar_key"]; me.AvatarUrl = FileUrl("avatar-" + me.AvatarKey); }
                var fb = new Fb(); return fb.Add(null, Model.Character, CharacterFb(fb, me).Value).Reply();
            }));
            On("random/name", req => Reply.Json(new { name = FreeName() }));
            // A name that is not allowed or taken is refused in the game's form-error shape (codes INVALID, USED).
            On("availability/dname", req => { var n = req["dname"]; return !Allowable(n) || Taken(n, req.Caller) ? Reply.Raw(400, JsonConvert.SerializeObject(new { status = 400, errors = new { form = new { dname = new[] { Allowable(n) ? "USED" : "INVALID" } } } })) : Reply.Json(new { allowable = true, available = true }); });
            On("player/{ugid}/rename", Auth((req, me) =>
            {
                var n = req["dname"] ?? req["name"];
                if (!Allowable(n)) return Reply.Error(400, "dname", "name not allowed");
                if (Taken(n, me)) return Reply.Error(409, "dname", "name taken");
                me.Name = n; if (me.Renames > 0 && !me.IsAdmin) me.Renames--; return Reply.Json(new { });   // renames: the player's rename credits
            }));
        }

        // Device id ("hash"), or a sign-in ticket (google/steam/gamecenter): finds the account, or creates it when create=true.
        Reply SignIn(Req req)
        {
            var service = req["service"] ?? "google"; var method = req["method"] ?? "hash";
            var id = method == "hash" ? req["hash"] : req["ticket"] ?? req["playerId"];
            if (string.IsNullOrEmpty(id)) return Fb.Error(400, "missing " + method);
            var key = method == "hash" ? "hash:" + id : service + ":" + id;
            if (!State.Identities.TryGetValue(key, out var u))
            {
                if (req["create"] != "true") return Fb.Error(404, "no account");
                var p = State.CreatePlayer();
                State.Identities[key] = u = p.Ugid;
            }
            return SignedIn(State.Player(u));
        }

        Reply SignedIn(PlayerRec p)
        {
            var fb = new Fb();
            fb.Str("token", State.NewToken(p)).Str("user", UserJson(p)).Str("settings", JsonConvert.SerializeObject(State.Settings));
            return SessionTables(PlayerRecord(fb, p), p).Reply();
        }

        // The sign-in's token counts (PlayerTokens) and daily calendar week of each track (DailyTracks), read by LoginManager.ApplyPlayerRecord.
        Fb SessionTables(Fb fb, PlayerRec p)
        {
            var b = fb.B;
            int Vec(int[] a) { b.StartVector(4, a.Length, 4); for (int i = a.Length - 1; i >= 0; i--) b.AddOffset(a[i]); return b.EndVector().Value; }
            int Root(int vec) { b.StartObject(1); b.AddOffset(0, vec, 0); return b.EndObject(); }
            var toks = p.Tokens.Where(t => t.Value > 0 || p.Fragments.ContainsKey(t.Key)).OrderBy(t => t.Key)
                .Select(t => { b.StartObject(3); b.AddLong(0, t.Key, 0); b.AddLong(1, t.Value, 0); b.AddLong(2, p.Fragments.GetValueOrDefault(t.Key), 0); return b.EndObject(); }).ToArray();
            fb.Add(null, Model.PlayerTokens, Root(Vec(toks)));
            // Today's entry is days[claims % count] (as the claim route offers); once claimed today, the week still shows that day.
            var today = DateTime.UtcNow.ToString("yyyy-MM-dd"); int d = p.LastDailyClaim == today ? p.DailyClaims - 1 : p.DailyClaims;
            int since = p.LastDailyClaim == null ? 1 : (DateTime.UtcNow.Date - DateTime.Parse(p.LastDailyClaim)).Days;
            var tracks = CalendarTracks.Where(t => t.Value.Count > 0).OrderBy(t => t.Key).Select(t =>
            {
                var week = Enumerable.Range(d - d % 7, 7).Select(i => t.Value[i % t.Value.Count]["skus"]?.Values<int>().ToArray() ?? new int[0]).ToArray();
                var rewards = b.CreateString(JsonConvert.SerializeObject(new { list = week }));
                var ad = b.CreateString(t.Value[d % t.Value.Count]["ad_reward"]?.ToString(Formatting.None) ?? "{}");
                var pos = Int.CreateInt(b, d % 7 + 1).Value; var days = Int.CreateInt(b, since).Value;
                b.StartObject(6); b.AddUlong(0, ulong.TryParse(t.Key, out var id) ? id : 0, 0); b.AddOffset(1, rewards.Value, 0);
                b.AddOffset(3, pos, 0); b.AddOffset(4, days, 0); b.AddOffset(5, ad.Value, 0); return b.EndObject();
            }).ToArray();
            if (tracks.Length > 0) fb.Add(null, Model.DailyTracks, Root(Vec(tracks)));
            return fb;
        }

        string UserJson(PlayerRec p) => JsonConvert.SerializeObject(new { ugid = p.Ugid, created_at = p.CreatedAt, activated_at = p.ActivatedAt, email = p.Email, is_admin = p.IsAdmin, meta = JToken.Parse(p.UserMeta ?? "{}") });

        static bool Allowable(string n) => !string.IsNullOrWhiteSpace(n) && n.Length >= 3 && n.Length <= 20 && n.All(c => char.IsLetterOrDigit(c) || c == '_' || c == ' ');
        bool Taken(string n, PlayerRec me) => State.Players.Values.Any(p => p != me && string.Equals(p.Name, n, StringComparison.OrdinalIgnoreCase));
        string FreeName()
        {
            string[] a = { "Brave", "Swift", "Clever", "Mighty", "Lucky", "Sunny" }, b = { "Builder", "Rocket", "Tinker", "Falcon", "Gizmo", "Pilot" };
            var rnd = new Random();
            while (true) { var n = a[rnd.Next(a.Length)] + b[rnd.Next(b.Length)] + rnd.Next(100, 1000); if (!Taken(n, null)) return n; }
        }

        Offset<Daldatec.Character> CharacterFb(Fb fb, PlayerRec p)
        {
            var b = fb.B;
            return Daldatec.Character.CreateCharacter(b, (ulong)p.CharacterId, p.Appearance == null ? default : b.CreateString(p.Appearance), fb.S(p.AvatarUrl));
        }

        Offset<Loadouts> LoadoutsFb(Fb fb, Dictionary<int, List<string>> l)
        {
            var recs = l.OrderBy(k => k.Key).Select(k => Loadout.CreateLoadout(fb.B, k.Key, fb.Strings(k.Value))).ToArray();
            return Loadouts.CreateLoadouts(fb.B, Loadouts.CreateRecordsVector(fb.B, recs));
        }

        // The player record bodies that Server.RefreshPlayer and LoginManager read.
        Fb PlayerRecord(Fb fb, PlayerRec p)
        {
            var b = fb.B;
            var name = fb.S(p.Name); var meta = b.CreateString(p.Meta ?? "{}");
            var renames = Int.CreateInt(b, p.Renames); var states = Daldatec.Player.CreateStatesVector(b, p.States.ToArray());
            var region = fb.S(p.Region); var country = fb.S(p.Country);
            var approved = p.Approved.HasValue ? Daldatec.Boolean.CreateBoolean(b, p.Approved.Value) : default;
            fb.Add(null, Model.Player, Daldatec.Player.CreatePlayer(b, (ulong)p.Ugid, name, p.Credits, p.Crystals, p.Xp, p.Delta, p.Level, p.Matches, p.Wins, p.Losses, p.Draws,
                meta, renames, states, region, country, approved, p.Invites, p.GadgetLoadouts.Count, p.GizmoLoadouts.Count).Value);
            var ch = CharacterFb(fb, p);
            fb.Add(null, Model.Characters, Characters.CreateCharacters(b, Characters.CreateCharsVector(b, new[] { ch })).Value);
            if (p.GadgetLoadouts.Count > 0) fb.Add("gadget_loadouts", Model.Loadouts, LoadoutsFb(fb, p.GadgetLoadouts).Value);
            if (p.GizmoLoadouts.Count > 0) fb.Add("gizmo_loadouts", Model.Loadouts, LoadoutsFb(fb, p.GizmoLoadouts).Value);
            fb.Add("dlc_owned", Model.OwnedDLCs, OwnedDLCs.CreateOwnedDLCs(b, OwnedDLCs.CreateListVector(b, p.Dlcs.Select(d => (ulong)d).ToArray())).Value);
            fb.Add(null, Model.Emojis, Daldatec.Emojis.CreateEmojis(b, Daldatec.Emojis.CreateRecordsVector(b, p.Emojis.Select(e => Daldatec.EmojiRecord.CreateEmojiRecord(b, b.CreateString(e))).ToArray())).Value);
            fb.Add(null, Model.Emotes, Daldatec.Emotes.CreateEmotes(b, Daldatec.Emotes.CreateRecordsVector(b, p.Emotes.Select(e => Daldatec.EmoteRecord.CreateEmoteRecord(b, b.CreateString(e))).ToArray())).Value);
            fb.Add(null, Model.PlayerVariantIDsList, PlayerVariantIDsList.CreatePlayerVariantIDsList(b, fb.Strings(p.Dyes.Select(d => d.ToString())), fb.Strings(p.Variants)).Value);
            fb.Add("actions", Model.Strings, Strings.CreateStrings(b, fb.Strings(p.Actions)).Value);
            return fb;
        }

        static object LoadoutsJson(Dictionary<int, List<string>> l) => l.OrderBy(k => k.Key).Select(k => new { loadout = k.Key, objects = k.Value }).ToArray();

        // The JSON player record (PlayerResponse).
        object PlayerJson(PlayerRec p) => new
        {
            characters = new[] { CharacterJson(p) },
            player = new
            {
                ugid = p.Ugid, name = p.Name, credits = p.Credits, crystals = p.Crystals, xp = p.Xp, delta = p.Delta, level = p.Level, matches = p.Matches,
                wins = p.Wins, losses = p.Losses, draws = p.Draws, meta = JToken.Parse(p.Meta ?? "{}"), renames = p.Renames, states = p.States,
                region = p.Region, country = p.Country, approved = p.Approved, invites = p.Invites,
            },
            wearables = new { dyes = p.Dyes, variants = p.Variants },
            dlc_owned = p.Dlcs, emojis = p.Emojis, emotes = p.Emotes,
            gadget_loadouts = LoadoutsJson(p.GadgetLoadouts), gizmo_loadouts = LoadoutsJson(p.GizmoLoadouts),
        };

        object CharacterJson(PlayerRec p) => new { id = p.CharacterId, appearance = p.Appearance == null ? null : JToken.Parse(p.Appearance), avatar_url = p.AvatarUrl };
    }
}
