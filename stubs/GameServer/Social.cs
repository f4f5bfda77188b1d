// Stand-in for the game's server: friends and blocks, chat rooms, guestbooks, mail, reports, age gate.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Server
    {
        PlayerRec Target(Req req, string arg) => int.TryParse(req[arg], out var id) ? State.Player(id) : null;

        // A friend action on {fid}: the other player must exist and differ from the caller.
        Func<Req, Reply> Friend(Func<PlayerRec, PlayerRec, Reply> h) => Auth((req, me) =>
        {
            var other = Target(req, "fid");
            return other == null || other == me ? Reply.Error(400, "friend", "no such player") : h(me, other);
        });

        object Profile(int ugid) => new { ugid, name = State.Name(ugid), avatar = State.Player(ugid)?.AvatarUrl };

        void SocialRoutes()
        {
            On("player/{ugid}/friends", Auth((req, me) => Reply.Json(new
            {
                blocked = me.Blocked.Select(Profile).ToArray(), friends = me.Friends.Select(Profile).ToArray(),
                requests = me.RequestsIn.Select(Profile).ToArray(), outgoing = me.RequestsOut.Select(Profile).ToArray(),
            })));
            On("player/{ugid}/friend/{fid}/add", Friend((me, o) =>
            {
                if (me.Friends.Contains(o.Ugid)) return Reply.Error(409, "friend", "already friends");
                if (o.Blocked.Contains(me.Ugid)) return Reply.Error(403, "friend", "blocked");
                // A request both ways makes them friends.
                if (me.RequestsIn.Remove(o.Ugid)) { o.RequestsOut.Remove(me.Ugid); me.Friends.Add(o.Ugid); o.Friends.Add(me.Ugid); }
                else { me.RequestsOut.Add(o.Ugid); o.RequestsIn.Add(me.Ugid); }
                return Reply.Ok();
            }));
            On("player/{ugid}/friend/{fid}/accept", Friend((me, o) =>
            {
                if (!me.RequestsIn.Remove(o.Ugid)) return Reply.Error(400, "friend", "no request from this player");
                o.RequestsOut.Remove(me.Ugid); me.Friends.Add(o.Ugid); o.Friends.Add(me.Ugid);
                return Reply.Ok();
            }));
            On("player/{ugid}/friend/{fid}/reject", Friend((me, o) =>
                me.RequestsIn.Remove(o.Ugid) & o.RequestsOut.Remove(me.Ugid) ? Reply.Ok() : Reply.Error(400, "friend", "no request from this player")));
            On("player/{ugid}/friend/{fid}/request/cancel", Friend((me, o) =>
                me.RequestsOut.Remove(o.Ugid) & o.RequestsIn.Remove(me.Ugid) ? Reply.Ok() : Reply.Error(400, "friend", "no request to this player")));
            On("player/{ugid}/friend/{fid}/remove", Friend((me, o) =>
                me.Friends.Remove(o.Ugid) & o.Friends.Remove(me.Ugid) ? Reply.Ok() : Reply.Error(400, "friend", "not friends")));
            On("player/{ugid}/friend/{fid}/block", Friend((me, o) =>
            {
                me.Blocked.Add(o.Ugid); me.Friends.Remove(o.Ugid); o.Friends.Remove(me.Ugid);
                me.RequestsIn.Remove(o.Ugid); me.RequestsOut.Remove(o.Ugid); o.RequestsIn.Remove(me.Ugid); o.RequestsOut.Remove(me.Ugid);
                return Reply.Ok();
            }));
            On("player/{ugid}/friend/{fid}/unblock", Friend((me, o) => me.Blocked.Remove(o.Ugid) ? Reply.Ok() : Reply.Error(400, "friend", "not blocked")));

            // Chat: messages logged to a room (a channel name); rooms list what changed since last_checked.
            On("player/{ugid}/chat/message/log", Auth((req, me) =>
            {
                var msgs = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(req["messages"] ?? "[]");
                foreach (var m in msgs)
                    State.Chat.Add(new ChatMsg { Sender = me.Ugid, Room = m.GetValueOrDefault("receiver") ?? "", Message = m.GetValueOrDefault("message") ?? "", SentAt = m.GetValueOrDefault("sent_at") ?? State.Now() });
                return Reply.Ok();
            }));
            On("player/{ugid}/chat/rooms", Auth((req, me) =>
            {
                DateTime.TryParse(req["last_checked"], null, System.Globalization.DateTimeStyles.RoundtripKind, out var since);
                var rooms = State.Chat.GroupBy(m => m.Room).Where(g => g.Any(m => m.Sender == me.Ugid) || g.Key.Contains(me.Ugid.ToString()))
                    .Select(g => Room(g.Key, me, since)).Where(r => r != null).ToArray();
                return Reply.Json(new { rooms });
            }));
            On("player/{ugid}/chat/room/{room}/open", Auth((req, me) => Reply.Json(new { room = Room(req["room"], me, DateTime.MinValue) ?? new { id = req["room"], active = new[] { me.Ugid }, priority = false, summary = new object[0], @new = false } })));

            // Guestbooks: one entry per visitor per home (a visitor may name the owner by the home alone); the owner lists them, newest first.
            On("player/{owner}/home/{home}/guestbook", req =>
            {
                if (req.Caller == null) return Unauthorized(req);
                if (req.Verb == "GET" || !req.Has("emoji"))
                {
                    var entries = State.Guestbook.Where(g => g.Owner.ToString() == req["owner"] && g.HomeMatches(req["home"])).OrderByDescending(g => g.UpdatedAt ?? g.CreatedAt).ToList();
                    return Reply.Json(new { entries = entries.Select(GuestJson).ToArray(), owners = entries.Select(e => e.Visitor).Distinct().Select(v => new { ugid = v, name = State.Name(v), avatar_url = State.Player(v)?.AvatarUrl }).ToArray() });
                }
                var owner = Target(req, "owner") ?? (State.Levels.TryGetValue(req.Int("home"), out var hl) ? State.Player(hl.Owner) : null); if (owner == null) return Reply.Error(400, "owner", "no such player");
                var emojis = EmojiList(req);
                if (emojis.Length > 4) return Reply.Error(400, "emoji", "at most 4 emoji");
                var e = new GuestRec { Id = State.NextId(), Owner = owner.Ugid, Visitor = req.Caller.Ugid, Home = req["home"], Emojis = emojis, Message = req["message"] ?? "", CreatedAt = State.Now() };
                State.Guestbook.Add(e);
                return Reply.Json(new { entry = GuestJson(e) });
            });
            On("player/{owner}/home/{home}/guestbook/{id}", req =>
                State.Guestbook.FirstOrDefault(g => g.Id.ToString() == req["id"]) is GuestRec e ? Reply.Json(new { entry = GuestJson(e) }) : Reply.Error(400, "entry", "no such entry"));
            On("player/{owner}/home/{home}/guestbook/{id}/update", req =>
            {
                var e = State.Guestbook.FirstOrDefault(g => g.Id.ToString() == req["id"]);
                if (e == null) return Reply.Error(400, "entry", "no such entry");
                if (req.Caller == null || req.Caller.Ugid != e.Visitor) return Reply.Error(403, "entry", "not your entry");
                var emojis = EmojiList(req);
                if (emojis.Length > 4) return Reply.Error(400, "emoji", "at most 4 emoji");
                e.Emojis = emojis; e.Message = req["message"] ?? e.Message; e.UpdatedAt = State.Now();
                return Reply.Json(new { entry = GuestJson(e) });
            });

            // Mail.
            On("player/{ugid}/messages", Auth((req, me) =>
            {
                var mine = State.Mail.Where(m => !m.Deleted && (m.To == me.Ugid || m.Announcement) && !m.DeletedBy.Contains(me.Ugid)).ToList();
                return Reply.Json(new
                {
                    messages = mine.Select(m => MailJson(m, me)).ToArray(),
                    senders = mine.Select(m => m.From).Distinct().Select(f => new { ugid = f, dname = State.Name(f), is_admin = State.Player(f)?.IsAdmin ?? false }).ToArray(),
                    settings = new { messages_max = MailSettings.messages, saved_max = MailSettings.saved, announce_max = MailSettings.announce },
                });
            }));
            On("player/{ugid}/messages/{op}", Auth((req, me) =>
            {
                foreach (var id in req.All("message"))
                {
                    var m = State.Mail.FirstOrDefault(x => x.Id.ToString() == id && (x.To == me.Ugid || x.Announcement));
                    if (m == null) continue;
                    switch (req["op"])
                    {
                        case "read": m.ReadBy[me.Ugid] = State.Now(); break;
                        case "save": m.SavedBy[me.Ugid] = State.Now(); break;
                        case "delete": m.DeletedBy.Add(me.Ugid); break;
                        default: return Reply.Error(400, "op", "unknown");
                    }
                }
                return Reply.Ok();
            }));
            On("player/{ugid}/message/{id}/claim", Auth((req, me) =>
            {
                var m = State.Mail.FirstOrDefault(x => x.Id.ToString() == req["id"] && (x.To == me.Ugid || x.Announcement));
                if (m == null) return Reply.Error(400, "message", "no such message");
                var yields = new List<object>();
                foreach (var s in req.All("index"))
                {
                    if (!int.TryParse(s, out var i) || i < 0 || i >= m.Attachments.Count) return Reply.Error(400, "index", "no such attachment");
                    var key = me.Ugid + ":" + i;
                    if (m.ClaimedBy.ContainsKey(key)) continue;
                    m.ClaimedBy[key] = State.Now();
                    yields.AddRange(GivePackage(me, m.Attachments[i]["package"] as JObject ?? new JObject()));
                }
                return Reply.Json(new { claimed = m.Id.ToString(), success = true, yield = yields });
            }));
            // Admin mail: to a player ("to" = ugid or name) or, for announcement kinds, to everyone.
            On("send", req =>
            {
                if (req.Caller == null || !req.Caller.IsAdmin) return Reply.Error(403, "admin", "admins only");
                var kind = req["kind"] ?? "";
                var m = new MailRec { Id = State.NextId(), From = req.Caller.Ugid, Subject = req["subject"], Body = BodyText(req["data"]), Header = req["header"], CreatedAt = State.Now(), Announcement = kind.Contains("announce") };
                if (!m.Announcement)
                {
                    var to = int.TryParse(req["to"], out var t) ? State.Player(t) : State.Players.Values.FirstOrDefault(p => p.Name == req["to"]);
                    if (to == null) return Reply.Error(400, "to", "no such player");
                    m.To = to.Ugid;
                }
                if (req.Has("attachments"))
                {
                    var a = JToken.Parse(req["attachments"]);
                    foreach (var item in a is JArray arr ? arr.ToList() : new List<JToken> { a })
                        m.Attachments.Add(item is JObject o && o["package"] != null ? o : new JObject { ["package"] = item });
                }
                State.Mail.Add(m);
                return Reply.Ok();
            });

            // Reports (player, map, bug, ...) and logs.
            On("report/{kind}", req => Report(req, req["kind"]));
            On("report", req => Report(req, "player"));

            // App ratings and feedback.
            On("player/{ugid}/rate/{stars}", Auth((req, me) => { me.AppRating = Math.Clamp(req.Int("stars"), 1, 5); return Reply.Ok(); }));
            On("player/{ugid}/review", Auth((req, me) => Report(req, "review", false)));
            On("player/{ugid}/review/external", Auth((req, me) => { me.ReviewedExternally = true; return Reply.Ok(); }));

            On("player/{ugid}/email/resend", Auth((req, me) => me.Email == null && !(me.AgeGate ?? "").StartsWith("parent:") ? Reply.Error(400, "email", "no email") : Reply.Ok()));
            // 13+ (or a Yahoo address the player vouches for) is approved at once; a child waits for the parent's answer (ParentAnswers).
            On("player/{ugid}/agegate/verify", Auth((req, me) =>
            {
                bool adult = req["adult"] == "true", now = adult || req["yahoo"] == "true";
                if (!now && string.IsNullOrEmpty(req["email"])) return Reply.Error(400, "email", "parent email needed");
                me.AgeGate = adult ? "adult" : (now ? "yahoo:" : "parent:") + req["email"]; me.Approved = now ? true : (bool?)null;
                return Reply.Json(new { adult, email = req["email"], parent_created = !adult, success = true });
            }));
            On("player/{ugid}/agegate/reject", Auth((req, me) => { me.AgeGate = "rejected"; me.Approved = false; return Reply.Ok(); }));
        }

        // The parent follows (or refuses) the consent link sent to their address.
        public void ParentAnswers(int ugid, bool consent) { lock (State) State.Player(ugid).Approved = consent; }

        public (int messages, int saved, int announce) MailSettings = (50, 20, 10);

        // The letter template renders the posted data: a JSON object gives its "text", plain text stays as sent.
        static string BodyText(string data) => data != null && data.TrimStart().StartsWith("{") ? (string)JObject.Parse(data)["text"] ?? data : data;

        Reply Report(Req req, string kind, bool needsReason = true)
        {
            if (req.Caller == null) return Unauthorized(req);
            if (needsReason && kind != "log" && string.IsNullOrEmpty(req["reason"])) return Reply.Error(400, "reason", "a reason is required");
            var r = new ReportRec { Id = State.NextId(), From = req.Caller.Ugid, Kind = kind, CreatedAt = State.Now() };
            foreach (var f in req.Fields) r.Fields[f.Key] = string.Join(",", f.Value);
            foreach (var f in req.Files) r.Fields[f.Key] = State.SaveFile(f.Value, "dat");
            State.Reports.Add(r);
            return Reply.Json(new { reference_id = "R" + r.Id });
        }

        static string[] EmojiList(Req req) => req.All("emoji").SelectMany(e => e.Split(',')).Where(e => e.Length > 0).ToArray();

        object GuestJson(GuestRec e) => new { id = e.Id.ToString(), created_at = e.CreatedAt, updated_at = e.UpdatedAt, player = e.Visitor, home = int.TryParse(e.Home, out var h) ? h : 0, message = e.Message, emojis = e.Emojis, activity = new object[0] };

        object Room(string id, PlayerRec me, DateTime since)
        {
            var msgs = State.Chat.Where(m => m.Room == id).ToList();
            if (msgs.Count == 0) return null;
            var newer = msgs.Where(m => DateTime.TryParse(m.SentAt, null, System.Globalization.DateTimeStyles.RoundtripKind, out var t) && t > since && !me.Blocked.Contains(m.Sender)).ToList();
            return new { id, active = msgs.Select(m => m.Sender).Distinct().ToArray(), priority = false, @new = newer.Any(m => m.Sender != me.Ugid),
                summary = newer.Select(m => new { sender = m.Sender, updated_at = m.SentAt, message = m.Message }).ToArray() };
        }

        object MailJson(MailRec m, PlayerRec me) => new
        {
            id = m.Id.ToString(), announcement = m.Announcement, sender = m.From, owner = me.Ugid,
            content = new Dictionary<string, object> { ["en"] = new { subject = m.Subject, body = m.Body, header = m.Header } },
            sent_at = m.CreatedAt, read_at = m.ReadBy.GetValueOrDefault(me.Ugid), saved_at = m.SavedBy.GetValueOrDefault(me.Ugid),
            attachments = m.Attachments.Select((a, i) => new { icon = (string)a["icon"], claimed_at = m.ClaimedBy.GetValueOrDefault(me.Ugid + ":" + i), package = a["package"] }).ToArray(),
        };
    }
}
