// Stand-in for the game's server: metrics, force factor, achievements, quests, rewards, leaderboards, matches, media.
using System;
using System.Collections.Generic;
using System.Linq;
using Daldatec;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Server
    {
        // Definitions in the game's JSON shapes; tests fill them. Quest definitions may carry "goals": [{metric, goal}].
        public readonly List<JObject> MetricDefs = new List<JObject>(), AchievementDefs = new List<JObject>(), RewardDefs = new List<JObject>(),
            QuestDefs = new List<JObject>(), Npcs = new List<JObject>(), OutpostRewards = new List<JObject>(),
            Traits = new List<JObject>(), TraitDyes = new List<JObject>(), TraitGroups = new List<JObject>(), TraitVariants = new List<JObject>();
        // Interval rewards: name -> (reward ids, hours between claims). Daily calendar: track id -> days ({skus:[...]}).
        public readonly Dictionary<string, (int[] rewards, double hours)> IntervalRewards = new Dictionary<string, (int[], double)>();
        public readonly Dictionary<string, List<JObject>> CalendarTracks = new Dictionary<string, List<JObject>>();
        // Cumulative xp needed for level 2, 3, ...; the sku each level gives.
        public List<long> XpLevels = new List<long>();
        public readonly Dictionary<int, int> LevelRewardSkus = new Dictionary<int, int>();
        // Leaderboard metrics where a lower value ranks higher (race times).
        public Func<string, bool> LowerIsBetter = m => m != null && m.IndexOf("time", StringComparison.OrdinalIgnoreCase) >= 0;

        class Score { public float Value; public string At; }
        readonly Dictionary<string, Dictionary<int, Score>> weekly = new Dictionary<string, Dictionary<int, Score>>(), best = new Dictionary<string, Dictionary<int, Score>>();
        readonly Dictionary<int, List<(string metric, long count, DateTime at)>> metricLog = new Dictionary<int, List<(string, long, DateTime)>>();
        readonly Dictionary<int, Dictionary<string, string>> achievementsDone = new Dictionary<int, Dictionary<string, string>>();   // "id:tier" -> completed at
        static string Tier(JObject a) => (int)a["id"] + ":" + ((int?)a["tier"] ?? 0);
        readonly Dictionary<int, Dictionary<string, DateTime>> intervalNext = new Dictionary<int, Dictionary<string, DateTime>>();

        public int LevelFor(long xp) => 1 + XpLevels.Count(t => xp >= t);

        long MetricSince(PlayerRec p, string metric, DateTime since) =>
            metricLog.TryGetValue(p.Ugid, out var l) ? l.Where(e => e.metric == metric && e.at >= since).Sum(e => e.count) : 0;

        void AddMetric(PlayerRec me, string metric, long count)
        {
            me.Metrics[metric] = me.Metrics.GetValueOrDefault(metric) + count;
            if (!metricLog.TryGetValue(me.Ugid, out var l)) metricLog[me.Ugid] = l = new List<(string, long, DateTime)>();
            l.Add((metric, count, DateTime.UtcNow));
            if (!achievementsDone.TryGetValue(me.Ugid, out var done)) achievementsDone[me.Ugid] = done = new Dictionary<string, string>();
            foreach (var a in AchievementDefs.Where(a => ((int?)a["metric"])?.ToString() == metric))
            {
                int id = (int)a["id"];
                if (!done.ContainsKey(Tier(a)) && me.Metrics[metric] >= ((int?)a["goal"] ?? 0))
                {
                    done[Tier(a)] = State.Now();
                    Send(me.Ugid, 0, Response.AchievementComplete, b => AchievementComplete.CreateAchievementComplete(b, id).Value);
                }
            }
            foreach (var q in me.QuestStarted.Keys.ToList())
                if (!me.QuestCompleted.ContainsKey(q) && QuestGoals(me, q).All(g => g.progress >= g.goal))
                {
                    me.QuestCompleted[q] = State.Now();
                    Send(me.Ugid, 0, Response.QuestComplete, null);
                }
        }

        // Every generic quest is the player's for the day (a dismissed one stays away until the next day).
        void AssignDailyQuests(PlayerRec me)
        {
            foreach (var d in QuestDefs.Where(d => (string)d["kind"] != "directed"))
            {
                int id = (int)d["id"];
                if (!me.QuestStarted.TryGetValue(id, out var at) || at.Date < DateTime.UtcNow.Date) { me.QuestStarted[id] = DateTime.UtcNow; me.QuestCompleted.Remove(id); me.QuestClaimed.Remove(id); me.QuestDismissed.Remove(id); }
            }
        }

        // Goals of a started quest, counted from when it started.
        List<(int metric, int goal, long progress)> QuestGoals(PlayerRec me, int quest)
        {
            var def = QuestDefs.FirstOrDefault(q => (int?)q["id"] == quest);
            var start = me.QuestStarted.TryGetValue(quest, out var s) ? s : DateTime.MaxValue;
            return (def?["goals"] as JArray ?? new JArray()).Select(g => ((int)g["metric"], (int)g["goal"], MetricSince(me, ((int)g["metric"]).ToString(), start))).ToList();
        }

        // Gives reward definitions (by id) to the player; returns PackageYield records.
        List<object> GiveRewards(PlayerRec me, IEnumerable<int> ids)
        {
            var y = new List<object>();
            foreach (var id in ids)
            {
                var d = RewardDefs.FirstOrDefault(r => (int?)r["id"] == id); if (d == null) continue;
                string kind = (string)d["kind"], key = (string)d["pkey"] ?? (string)d["key"] ?? ""; int n = (int?)d["count"] ?? 1;
                switch (kind)
                {
                    case "xp": GiveXp(me, n); break;
                    case "credits": me.Credits += n; break;
                    case "crystals": me.Crystals += n; break;
                    case "emojis": if (!me.Emojis.Contains(key)) me.Emojis.Add(key); break;
                    case "emotes": if (!me.Emotes.Contains(key)) me.Emotes.Add(key); break;
                    case "wearables": if (!me.Variants.Contains(key)) me.Variants.Add(key); break;
                    case "parts": me.Blocks[key] = me.Blocks.GetValueOrDefault(key) + n; break;
                    case "gadget": if (!me.Gadgets.Contains(key)) me.Gadgets.Add(key); break;
                    case "token": { int t = int.TryParse(key, out var tt) ? tt : 0; me.Tokens[t] = me.Tokens.GetValueOrDefault(t) + n; kind = "progression.token"; break; }
                }
                y.Add(new { kind, pkey = key, quantity = n });
            }
            return y;
        }

        void GiveXp(PlayerRec me, long n)
        {
            var before = LevelFor(me.Xp); me.Xp += n; var after = LevelFor(me.Xp); me.Level = after;
            if (after > before) Send(me.Ugid, 0, Response.ForceFactorLevel, b => ForceFactorLevel.CreateForceFactorLevel(b, after).Value);
        }

        object ForceFactor(PlayerRec p)
        {
            int level = LevelFor(p.Xp); long target = level - 1 < XpLevels.Count ? XpLevels[level - 1] : p.Xp;
            return new { player = new { ugid = p.Ugid, level, target_xp = target, remaining_xp = Math.Max(0, target - p.Xp), play_total_xp = p.Xp, build_total_xp = 0, citizen_total_xp = 0 }, reward_id = LevelRewardSkus.TryGetValue(level, out var sku) ? sku : (int?)null };
        }

        // Keeps the player's weekly and best score on a board; true when the weekly board changed.
        bool RecordScore(PlayerRec me, string outpost, string metric, float value)
        {
            var key = outpost + "/" + metric; bool low = LowerIsBetter(metric);
            bool Better(Score old) => old == null || (low ? value < old.Value : value > old.Value);
            Score Get(Dictionary<string, Dictionary<int, Score>> d) { if (!d.TryGetValue(key, out var b)) d[key] = b = new Dictionary<int, Score>(); return b.GetValueOrDefault(me.Ugid); }
            if (Better(Get(best))) best[key][me.Ugid] = new Score { Value = value, At = State.Now() };
            if (!Better(Get(weekly))) return false;
            weekly[key][me.Ugid] = new Score { Value = value, At = State.Now() };
            return true;
        }

        // Board entries ranked best first: (ugid, value, position).
        List<(int ugid, float value, int position)> Ranked(string key)
        {
            if (!weekly.TryGetValue(key, out var b)) return new List<(int, float, int)>();
            var metric = key.Substring(key.IndexOf('/') + 1);
            var order = LowerIsBetter(metric) ? b.OrderBy(e => e.Value.Value) : b.OrderByDescending(e => e.Value.Value);
            return order.Select((e, i) => (e.Key, e.Value.Value, i + 1)).ToList();
        }

        // Starts a new leaderboard week (a test's call, or the server's weekly rollover).
        // Each ranked player is told their final position on every board.
        public void RolloverLeaderboards()
        {
            lock (State)
            {
                foreach (var k in weekly.Keys.ToList())
                    foreach (var e in Ranked(k)) { int pos = e.position; Send(e.ugid, 0, Response.LeaderboardReward, b => LeaderboardReward.CreateLeaderboardReward(b, pos).Value); }
                weekly.Clear();
            }
        }

        void ProgressionRoutes()
        {
            On("metrics/definitions", req => Reply.Json(new { definitions = MetricDefs }));
            On("achievements/definitions", req => Reply.Json(new { definitions = AchievementDefs }));
            On("rewards/definitions", req => Reply.Json(new { definitions = RewardDefs }));
            On("player/{id}/forcefactor", req => Target(req, "id") is PlayerRec p ? Reply.Json(ForceFactor(p)) : Reply.Error(400, "player", "no such player"));
            On("player/{id}/metrics", req =>
            {
                if (!(Target(req, "id") is PlayerRec p)) return Reply.Error(400, "player", "no such player");
                var today = DateTime.UtcNow.Date;
                return Reply.Json(new { metrics = p.Metrics.Select(m => new { metric = int.TryParse(m.Key, out var i) ? i : 0, daily = MetricSince(p, m.Key, today), weekly = MetricSince(p, m.Key, today.AddDays(-7)), lifetime = m.Value }).ToArray() });
            });
            On("player/{ugid}/achievements", Auth((req, me) =>
            {
                var done = achievementsDone.GetValueOrDefault(me.Ugid) ?? new Dictionary<string, string>();
                return Reply.Json(new { achievements = AchievementDefs.OrderBy(a => (int?)a["tier"] ?? 0).Select(a => new { ugid = me.Ugid, achievement = (int)a["id"], tier = (int?)a["tier"] ?? 0, progress = me.Metrics.GetValueOrDefault(((int?)a["metric"])?.ToString() ?? ""), completed_at = done.GetValueOrDefault(Tier(a)), claimed_at = me.ClaimedAchievements.Contains(Tier(a)) ? done.GetValueOrDefault(Tier(a)) : null }).ToArray() });
            }));
            On("player/{ugid}/achievement/{id}/tier/{tier}/claim", Auth((req, me) =>
            {
                var id = req.Int("id"); var def = AchievementDefs.FirstOrDefault(a => (int?)a["id"] == id && ((int?)a["tier"] ?? 0) == req.Int("tier"))
                    ?? AchievementDefs.FirstOrDefault(a => (int?)a["id"] == id);
                if (def == null || !(achievementsDone.GetValueOrDefault(me.Ugid)?.ContainsKey(Tier(def)) ?? false)) return Reply.Error(400, "achievement", "not completed");
                if (!me.ClaimedAchievements.Add(Tier(def))) return Reply.Error(409, "achievement", "already claimed");
                return Reply.Json(new { rewards = GiveRewards(me, def["rewards"]?.Values<int>() ?? Enumerable.Empty<int>()) });
            }));

            // Quests.
            On("player/{ugid}/quests", Auth((req, me) => { AssignDailyQuests(me); return Reply.Json(new
            {
                quest_definitions = QuestDefs.Select(q => { var o = (JObject)q.DeepClone(); o.Remove("goals"); return o; }).ToArray(),
                goal_definitions = QuestDefs.SelectMany(q => (q["goals"] as JArray ?? new JArray()).Select(g => new { quest = (int)q["id"], metric = (int)g["metric"], content = g["content"], meta = g["meta"] })).ToArray(),
                quests = me.QuestStarted.Keys.Where(q => !me.QuestDismissed.Contains(q)).Select((q, slot) => new { ugid = me.Ugid, slot, quest = q, created_at = me.QuestStarted[q].ToString("o"), started_at = me.QuestStarted[q].ToString("o"), completed_at = me.QuestCompleted.GetValueOrDefault(q), claimed_at = me.QuestClaimed.GetValueOrDefault(q) })
                    .Concat(QuestDefs.Where(d => (string)d["kind"] == "directed" && !me.QuestStarted.ContainsKey((int)d["id"])).Select(d => new { ugid = me.Ugid, slot = -1, quest = (int)d["id"], created_at = (string)null, started_at = (string)null, completed_at = (string)null, claimed_at = (string)null })).ToArray(),
                goals = me.QuestStarted.Keys.Where(q => !me.QuestDismissed.Contains(q)).SelectMany(q => QuestGoals(me, q).Select(g => new { quest = q, metric = g.metric, goal = g.goal, progress = Math.Min(g.progress, g.goal) })).ToArray(),
            }); }));
            On("player/{ugid}/quest/{id}/start", Auth((req, me) =>
            {
                int id = req.Int("id"); if (!QuestDefs.Any(q => (int?)q["id"] == id)) return Reply.Error(400, "quest", "no such quest");
                if (me.QuestStarted.ContainsKey(id) && !me.QuestClaimed.ContainsKey(id) && !me.QuestDismissed.Contains(id)) return Reply.Error(409, "quest", "already started");
                me.QuestStarted[id] = DateTime.UtcNow; me.QuestCompleted.Remove(id); me.QuestClaimed.Remove(id); me.QuestDismissed.Remove(id);
                return Reply.Json(new { definitions = new object[0], quests = new object[0] });
            }));
            On("player/quest/{id}/dismiss", req =>
            {
                var me = req.Caller; if (me == null) return Unauthorized(req);
                int id = req.Int("id"); if (!me.QuestStarted.ContainsKey(id)) return Reply.Error(400, "quest", "not started");
                me.QuestDismissed.Add(id); me.QuestDismissals++; return Reply.Json(new { dismissals = me.QuestDismissals });
            });
            On("player/{ugid}/quest/{id}/claim", Auth((req, me) =>
            {
                int id = req.Int("id"); var def = QuestDefs.FirstOrDefault(q => (int?)q["id"] == id);
                if (def == null || !me.QuestCompleted.ContainsKey(id)) return Reply.Error(400, "quest", "not completed");
                if (me.QuestClaimed.ContainsKey(id)) return Reply.Error(409, "quest", "already claimed");
                me.QuestClaimed[id] = State.Now();
                var ids = (def["rewards"]?.Values<int>() ?? Enumerable.Empty<int>()).ToList();
                if (req["ad"] == "1") ids.AddRange(def["ad_rewards"]?.Values<int>() ?? Enumerable.Empty<int>());
                GiveRewards(me, ids);
                return Reply.Json(new { definitions = new object[0], quests = new object[0] });
            }));

            // Interval rewards and the daily calendar.
            On("player/{ugid}/interval/rewards", Auth((req, me) =>
            {
                var next = intervalNext.GetValueOrDefault(me.Ugid) ?? new Dictionary<string, DateTime>();
                return Reply.Json(new { definitions = RewardDefs, rewards = IntervalRewards.Select(r => new { name = r.Key, rewards = r.Value.rewards, available_at = (next.TryGetValue(r.Key, out var t) ? t : DateTime.UtcNow).ToString("o") }).ToArray() });
            }));
            On("player/{ugid}/interval/reward/{name}/claim", Auth((req, me) =>
            {
                if (!IntervalRewards.TryGetValue(req["name"], out var r)) return Reply.Error(400, "reward", "no such reward");
                if (!intervalNext.TryGetValue(me.Ugid, out var next)) intervalNext[me.Ugid] = next = new Dictionary<string, DateTime>();
                if (next.TryGetValue(req["name"], out var t) && t > DateTime.UtcNow) return Reply.Error(409, "reward", "not available yet");
                next[req["name"]] = DateTime.UtcNow.AddHours(r.hours);
                GiveRewards(me, r.rewards); return Reply.Ok();
            }));
            // The calendar: today's entry of the track (by the streak) offers skus; the chosen one is given once a day.
            On("player/{ugid}/daily/rewards/claim", Auth((req, me) =>
            {
                var today = DateTime.UtcNow.ToString("yyyy-MM-dd");
                if (me.LastDailyClaim == today) return Reply.Error(409, "daily", "already claimed today");
                if (!CalendarTracks.TryGetValue(req["track"] ?? "", out var days) || days.Count == 0) return Reply.Error(400, "track", "no such track");
                int choice = req.Int("choice");
                if (!(days[me.DailyClaims % days.Count]["skus"]?.Values<int>().Contains(choice) ?? false) || !Skus.TryGetValue(choice, out var sku)) return Reply.Error(400, "choice", "not offered today");
                me.LastDailyClaim = today; me.DailyClaims++;
                var y = GivePackage(me, sku["package"] as JObject ?? new JObject());
                // The bonus for watching an ad: the day's ad_reward package on top (the game sends watch_ad before the ad plays).
                if (req["watch_ad"] == "true" && days[(me.DailyClaims - 1) % days.Count]["ad_reward"] is JObject ad) y.AddRange(GivePackage(me, ad));
                return Reply.Json(new { purchased = new { records = y.Select(o => JObject.FromObject(o)).Select(o => new { kind = (string)o["kind"], quantity = (int)o["quantity"] }).ToArray() } });
            }));

            // Leaderboards (weekly boards fed by the context socket and by score posts).
            On("player/{ugid}/leaderboards", Auth((req, me) => Reply.Json(new
            {
                personal_best = best.Where(b => b.Value.ContainsKey(me.Ugid)).Select(b => new { updated_at = b.Value[me.Ugid].At, outpost = b.Key.Split('/')[0], metric = b.Key.Substring(b.Key.IndexOf('/') + 1), value = b.Value[me.Ugid].Value }).ToArray(),
                leaderboards = weekly.Keys.SelectMany(k => Ranked(k).Where(e => e.ugid == me.Ugid).Select(e => new { outpost = k.Split('/')[0], metric = k.Substring(k.IndexOf('/') + 1), position = e.position, value = e.value, ugid = e.ugid })).ToArray(),
            })));
            On("outpost/{outpost}/leaderboard/weekly", req => Reply.Json(new
            {
                leaderboards = weekly.Keys.Where(k => k.StartsWith(req["outpost"] + "/")).SelectMany(k => Ranked(k).Take(10).Select(e => new { metric = k.Substring(k.IndexOf('/') + 1), position = e.position, value = e.value, ugid = e.ugid })).ToArray(),
            }));
            On("player/{ugid}/leaderboard", Auth((req, me) =>
            {
                var r = Ranked(req["outpost"] + "/" + req["metric"]);
                return Reply.Json(new { leaderboards = r.Where(e => e.position <= 10 || e.ugid == me.Ugid).Select(e => new { metric = req["metric"], position = e.position, value = e.value, ugid = e.ugid }).ToArray() });
            }));
            On("player/{ugid}/outpost/{outpost}/games/rewards", Auth((req, me) => Reply.Json(new { definitions = RewardDefs, rewards = OutpostRewards.Where(o => (string)o["outpost"] == req["outpost"]).ToArray() })));
            // A score post: records it and gives each reward tier of that outpost and metric the score reaches, once a week.
            On("player/{ugid}/outpost/{outpost}/metric/{metric}/score", Auth((req, me) =>
            {
                string o = req["outpost"], m = req["metric"];
                if (!float.TryParse(req["score"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v)) return Reply.Error(400, "score", "not a number");
                if (RecordScore(me, o, m, v)) Send(me.Ugid, 0, Response.LeaderboardChange, null);
                var week = System.Globalization.ISOWeek.GetWeekOfYear(DateTime.UtcNow);
                var rewards = new List<object>();
                foreach (var t in OutpostRewards.Where(x => (string)x["outpost"] == o && (string)x["metric"] == m))
                {
                    int goal = (int?)t["goal"] ?? 0; bool reached = LowerIsBetter(m) ? v <= goal : v >= goal;
                    if (reached && me.ClaimedRewards.Add($"outpost:{o}:{m}:{t["tier"]}:{week}")) rewards.Add(GiveRewards(me, t["rewards"]?.Values<int>() ?? Enumerable.Empty<int>()));
                }
                return Reply.Json(new { rewards });
            }));
            On("player/{ugid}/outpost/{outpost}/metric/{metric}/score/store", Auth((req, me) =>
            {
                float.TryParse(req["score"] ?? req["value"], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v);
                if (RecordScore(me, req["outpost"], req["metric"], v)) Send(me.Ugid, 0, Response.LeaderboardChange, null);
                return Reply.Ok();
            }));

            // Matches.
            On("match", req =>
            {
                if (req.Caller == null) return Unauthorized(req);
                var m = new MatchRec { Id = Guid.NewGuid().ToString("N"), Host = req.Int("host", req.Caller.Ugid), Arena = req.Int("arena"), Kind = req["kind"], Ranked = req["ranked"] == "true", Room = req["room"], StartedAt = State.Now() };
                State.Matches[m.Id] = m;
                return Reply.Json(new { match = MatchJson(m) });
            });
            On("match/{id}", req => State.Matches.TryGetValue(req["id"], out var m) ? Reply.Json(new { match = MatchJson(m) }) : Reply.Error(400, "match", "no such match"));
            On("match/{id}/start", req => State.Matches.TryGetValue(req["id"], out var m) ? Reply.Json(new { match = MatchJson(m) }) : Reply.Error(400, "match", "no such match"));
            On("match/{id}/update", req =>
            {
                if (!State.Matches.TryGetValue(req["id"], out var m)) return Reply.Error(400, "match", "no such match");
                if (req.Has("host")) m.Host = req.Int("host"); return Reply.Json(new { match = MatchJson(m) });
            });
            On("match/{id}/end", req =>
            {
                if (!State.Matches.TryGetValue(req["id"], out var m)) return Reply.Error(400, "match", "no such match");
                if (m.EndedAt != null) return Reply.Error(409, "match", "already ended");
                m.EndedAt = State.Now(); m.Summary = req["summary"]; if (req.Has("kind")) m.Kind = req["kind"];
                foreach (var t in (m.Summary == null ? null : JObject.Parse(m.Summary)["teams"] as JArray) ?? new JArray())
                    foreach (var u in t["players"]?.Values<int>() ?? Enumerable.Empty<int>())
                        if (State.Player(u) is PlayerRec p) { p.Matches++; if ((bool?)t["won"] == true) p.Wins++; else p.Losses++; }
                return Reply.Json(new { match = MatchJson(m) });
            });

            On("npcs", req => Reply.Json(new { npcs = Npcs }));
            On("traits", req => Reply.Json(new { dyes = TraitDyes, groups = TraitGroups, traits = Traits, variants = TraitVariants }));
            On("media/upload/avatar", req =>
            {
                if (req.Caller == null) return Unauthorized(req);
                if (!req.Files.TryGetValue("file", out var f)) return Reply.Error(400, "file", "no file");
                var name = State.SaveFile(f, "png"); req.Caller.AvatarUrl = FileUrl(name);
                return Reply.Json(new { media = new { id = State.NextId(), player = req.Caller.Ugid, key = name, kind = "avatar", file = FileUrl(name) } });
            });
        }

        object MatchJson(MatchRec m) => new { id = m.Id, host = m.Host, arena = m.Arena, kind = m.Kind, ranked = m.Ranked, summary = m.Summary == null ? null : JToken.Parse(m.Summary), teams = new object[0] };
    }
}
