// Stand-in for the game's server: currency, catalog (skus, blocks, gadgets), purchases in game currency, tokens, loadouts.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class Server
    {
        // Catalog data the server sells or describes, in the game's JSON record shapes (SkuRecord, BlockRecord, GadgetRecord); tests fill them.
        public readonly Dictionary<int, JObject> Skus = new Dictionary<int, JObject>();
        public readonly List<JObject> BlockCatalog = new List<JObject>(), BlockGroups = new List<JObject>(), GadgetCatalog = new List<JObject>();
        // What spending a token of a type can give: packages in ItemPackageRecord shape, one picked at random.
        public readonly Dictionary<int, List<JObject>> TokenPrizes = new Dictionary<int, List<JObject>>();
        public Random Rng = new Random();
        // DLC records (DlcRecord JSON) the store lists; buying one needs a store receipt, which is never paid here.
        public readonly List<JObject> Dlcs = new List<JObject>();
        // Timed free rewards (RewardRecord JSON: id, sku, frequency.duration in seconds): claimable again once the duration has passed.
        public readonly List<JObject> Rewards = new List<JObject>();
        public readonly List<JObject> Specials = new List<JObject>(); // special offers (id, kind, sku), e.g. the rename price
        readonly Dictionary<(int, int), DateTime> rewardNext = new Dictionary<(int, int), DateTime>();

        JObject RewardJson(PlayerRec me, JObject r)
        {
            var o = (JObject)r.DeepClone(); int wait = rewardNext.TryGetValue((me.Ugid, (int)r["id"]), out var t) ? (int)Math.Ceiling((t - DateTime.UtcNow).TotalSeconds) : 0;
            o["available"] = wait <= 0; o["available_delay"] = Math.Max(0, wait); return o;
        }

        // Adds a package (ItemPackageRecord JSON) to the player; returns the yield records (kind, pkey, quantity).
        public List<object> GivePackage(PlayerRec p, JObject pkg)
        {
            var y = new List<object>();
            void Y(string kind, string key, int q) => y.Add(new { kind, pkey = key, quantity = q });
            if ((int?)pkg["credit"] is int c && c != 0) { p.Credits += c; Y("currency.credits", "credits", c); }
            if ((int?)pkg["crystal"] is int k && k != 0) { p.Crystals += k; Y("currency.crystals", "crystals", k); }
            foreach (var t in pkg["tokens"]?.Values<int>() ?? Enumerable.Empty<int>()) { p.Tokens[t] = p.Tokens.GetValueOrDefault(t) + 1; Y("tokens.token", t.ToString(), 1); }
            if (pkg["blocks"] is JObject blocks) foreach (var b in blocks.Properties()) { int q = (int?)b.Value ?? 1; p.Blocks[b.Name] = p.Blocks.GetValueOrDefault(b.Name) + q; Y("blocks.block", b.Name, q); }
            foreach (var g in pkg["gadgets"]?.Values<string>() ?? Enumerable.Empty<string>()) { if (!p.Gadgets.Contains(g)) p.Gadgets.Add(g); Y("gadgets.gadget", g, 1); }
            foreach (var d in pkg["dyes"]?.Values<int>() ?? Enumerable.Empty<int>()) { if (!p.Dyes.Contains(d)) p.Dyes.Add(d); Y("wearables.dye", d.ToString(), 1); }
            foreach (var e in pkg["emotes"]?.Values<string>() ?? Enumerable.Empty<string>()) { if (!p.Emotes.Contains(e)) p.Emotes.Add(e); Y("emotes.emote", e, 1); }
            foreach (var e in pkg["emojis"]?.Values<string>() ?? Enumerable.Empty<string>()) { if (!p.Emojis.Contains(e)) p.Emojis.Add(e); Y("emojis.emoji", e, 1); }
            if (pkg["roleplay"] is JObject rp) foreach (var v in rp.Properties().SelectMany(x => x.Value.Values<string>())) { if (!p.Variants.Contains(v)) p.Variants.Add(v); Y("wearables.variant", v, 1); }
            foreach (var v in pkg["variants"]?.Values<string>() ?? Enumerable.Empty<string>()) { if (!p.Variants.Contains(v)) p.Variants.Add(v); Y("wearables.variant", v, 1); }
            foreach (var g in pkg["gizmos"]?.Values<int>() ?? Enumerable.Empty<int>()) // a sold (demo) gizmo: the player gets an own copy
            {
                if (State.Gizmos.TryGetValue(g, out var d)) { var n = new GizmoRec { Id = State.NextId(), Owner = p.Ugid, Title = d.Title, Meta = d.Meta, Data = d.Data, Image = d.Image, CreatedAt = State.Now(), UpdatedAt = State.Now(), BlockCounts = new Dictionary<string, int>(d.BlockCounts) }; State.Gizmos[n.Id] = n; }
                Y("gizmos.gizmo", g.ToString(), 1);
            }
            foreach (var t in pkg["traits"]?.Values<string>() ?? Enumerable.Empty<string>()) { if (!p.Variants.Contains(t)) p.Variants.Add(t); Y("traits.trait", t, 1); } // trait packages name variants ("12v1")
            return y;
        }

        // Charges a sku's price (price id, count) in credits or crystals; null when paid, else the error reply.
        Reply Charge(PlayerRec me, JObject sku, int priceId, int count)
        {
            var price = sku["prices"]?.FirstOrDefault(p => (int?)p["id"] == priceId) ?? (priceId <= 0 ? sku["prices"]?.FirstOrDefault() : null);
            if (price == null) return Reply.Error(400, "price_id", "no such price");
            var credit = price["credit"] as JObject; var crystal = price["crystal"] as JObject;
            var rec = credit ?? crystal;
            if (rec == null) return Reply.Error(402, "price", "this item is sold for real money only");
            long cost = ((int?)rec["discounted_price"] ?? (int?)rec["base_price"] ?? 0) * (long)count;
            if (credit != null) { if (me.Credits < cost) return Reply.Error(402, "credits", "not enough credits"); me.Credits -= cost; }
            else { if (me.Crystals < cost) return Reply.Error(402, "crystals", "not enough crystals"); me.Crystals -= cost; }
            return null;
        }

        Reply BuySku(PlayerRec me, int skuId, int priceId, int count, Func<List<object>, object> shape)
        {
            if (!Skus.TryGetValue(skuId, out var sku)) return Reply.Error(400, "sku", "no such sku");
            if (count < 1) return Reply.Error(400, "count", "count must be positive");
            var err = Charge(me, sku, priceId, count); if (err != null) return err;
            var y = new List<object>();
            for (int i = 0; i < count; i++) y.AddRange(GivePackage(me, sku["package"] as JObject ?? new JObject()));
            me.SkusOwned.Add(skuId);
            return Reply.Json(shape(y));
        }

        object BlocksJson(PlayerRec me) => BlockCatalog.Count > 0
            ? BlockCatalog.Select(b =>
            {
                var o = (JObject)b.DeepClone(); string id = (string)b["id"]; o["quantity"] = me.Blocks.GetValueOrDefault(id);
                if ((int?)b["cards_required"] > 0) o["cards"] = me.BlockCards.GetValueOrDefault(id);
                if ((int?)b["cards_required"] > 0 || Skus.Values.Any(s => s["package"]?["blocks"]?[id] != null)) o["available"] = me.Blocks.GetValueOrDefault(id); // a part crafted from cards or sold by the piece: only as many as held
                return o;
            }).ToArray()
            : me.Blocks.Select(b => (object)new { id = b.Key, quantity = b.Value }).ToArray();

        // With a catalog: every gadget, its status from the player's cards (none HIDDEN, some LOCKED, all UNLOCKED) or OWNED.
        JObject GadgetJson(PlayerRec me, JObject c)
        {
            var o = (JObject)c.DeepClone(); string g = (string)c["gadget"]; int cards = me.GadgetCards.GetValueOrDefault(g), req = (int?)c["cards_required"] ?? 0;
            o["cards"] = cards; o["status"] = me.Gadgets.Contains(g) ? "OWNED" : cards > 0 && cards >= req ? "UNLOCKED" : cards > 0 ? "LOCKED" : "HIDDEN";
            return o;
        }

        object GadgetsJson(PlayerRec me) => new
        {
            gadgets = GadgetCatalog.Count > 0 ? GadgetCatalog.Select(c => (object)GadgetJson(me, c)).ToArray() : me.Gadgets.Select(g => (object)new { gadget = g, status = "OWNED" }).ToArray(),
            rarities = new object[0], tiers = new object[0],
        };

        object TokensJson(PlayerRec me) => new { tokens = me.Tokens.Where(t => t.Value > 0 || me.Fragments.ContainsKey(t.Key)).Select(t => new { token = t.Key, quantity = t.Value, fragments = me.Fragments.GetValueOrDefault(t.Key) }).ToArray() };

        void EconomyRoutes()
        {
            On("skus/{platform}", req => Reply.Json(new { skus = new { records = Skus.Values.ToArray() } }));
            On("sku/{id}", req => Skus.TryGetValue(req.Int("id"), out var s) ? Reply.Json(new { skuRecord = s }) : Reply.Error(400, "sku", "no such sku"));
            On("items/{platform}", req => Reply.Json(new { skus = Skus.Values.ToArray(), dlcs = Dlcs, rewards = Rewards.Select(r => req.Caller == null ? r : RewardJson(req.Caller, r)).ToArray(), special = Specials }));
            On("player/{ugid}/sku/{sku}/buy", Auth((req, me) => BuySku(me, req.Int("sku"), req.Int("price_id", -1), req.Int("count", 1), y => new { purchased = y })));
            On("player/{ugid}/wearables/group/{group}/complete", Auth((req, me) =>
            {
                var skus = JsonConvert.DeserializeObject<Dictionary<string, JToken>>(req["skus"] ?? "{}");
                // Checks every price first so a set is bought whole or not at all.
                long credits = me.Credits, crystals = me.Crystals;
                var y = new List<object>();
                foreach (var s in skus)
                {
                    var priceId = s.Value.Type == JTokenType.Object ? (int?)s.Value["price_id"] ?? (int?)s.Value["id"] ?? -1 : (int?)s.Value ?? -1;
                    if (!Skus.TryGetValue(int.Parse(s.Key), out var sku)) { me.Credits = credits; me.Crystals = crystals; return Reply.Error(400, "sku", "no such sku " + s.Key); }
                    var err = Charge(me, sku, priceId, 1);
                    if (err != null) { me.Credits = credits; me.Crystals = crystals; return err; }
                }
                foreach (var s in skus) y.AddRange(GivePackage(me, Skus[int.Parse(s.Key)]["package"] as JObject ?? new JObject()));
                return Reply.Json(new { yields = y });
            }));
            // Store receipts: no purchase with real money is ever paid here.
            On("player/{ugid}/dlc/{platform}/{dlc}/buy", req => Reply.Error(402, "receipt", "unpaid: store receipts are not accepted"));
            On("player/{ugid}/reward/{record}/buy", Auth((req, me) =>
            {
                var r = Rewards.FirstOrDefault(x => (int?)x["id"] == req.Int("record"));
                if (r == null || !Skus.TryGetValue((int?)r["sku"] ?? 0, out var s)) return Reply.Error(400, "reward", "no such reward");
                if (!(bool)RewardJson(me, r)["available"]) return Reply.Error(409, "reward", "not available yet");
                rewardNext[(me.Ugid, (int)r["id"])] = DateTime.UtcNow.AddSeconds((int?)r["frequency"]?["duration"] ?? 86400);
                var y = GivePackage(me, s["package"] as JObject ?? new JObject()).Select(o => JObject.FromObject(o));
                return Reply.Json(new { purchased = new { records = y.Select(o => new { kind = (string)o["kind"], quantity = (int)o["quantity"] }).ToArray() } });
            }));

            On("blocks", req => Reply.Json(new { blocks = BlockCatalog, groups = BlockGroups, stats = new object[0] }));
            On("player/{ugid}/blocks", Auth((req, me) => Reply.Json(new { blocks = BlocksJson(me), groups = BlockGroups, stats = new object[0] })));
            On("player/{ugid}/gadgets", Auth((req, me) => Reply.Json(GadgetsJson(me))));
            // Buys the missing crafting cards (pip price x missing cards x card cost) and so the gadget.
            On("player/{ugid}/gadget/{gadget}/pips/buy", Auth((req, me) =>
            {
                var c = GadgetCatalog.FirstOrDefault(x => (string)x["gadget"] == req["gadget"]);
                if (c == null && GadgetCatalog.Count > 0) return Reply.Error(400, "gadget", "no such gadget");
                if (me.Gadgets.Contains(req["gadget"])) return Reply.Error(409, "gadget", "already owned");
                int times = c == null ? 1 : Math.Max(1, ((int?)c["cards_required"] ?? 0) - me.GadgetCards.GetValueOrDefault(req["gadget"])) * Math.Max(1, (int?)c["card_cost"] ?? 1);
                return PipBuy(me, "GADGET.PIP.PRICE.SKU", () => { me.Gadgets.Add(req["gadget"]); return GadgetsJson(me); }, times);
            }));
            // With a catalog entry: buys the part's missing cards (pip price x missing cards x card cost) and so one of the part.
            On("player/{ugid}/block/{block}/pips/buy", Auth((req, me) =>
            {
                string id = req["block"]; var c = BlockCatalog.FirstOrDefault(x => (string)x["id"] == id); int required = (int?)c?["cards_required"] ?? 0;
                if (c == null && BlockCatalog.Count > 0) return Reply.Error(400, "block", "no such block");
                if (c != null && (required <= me.BlockCards.GetValueOrDefault(id) || me.Blocks.GetValueOrDefault(id) > 0)) return Reply.Error(409, "block", "no pips left to buy");
                int times = c == null ? 1 : (required - me.BlockCards.GetValueOrDefault(id)) * Math.Max(1, (int?)c["card_cost"] ?? 1);
                return PipBuy(me, "BLOCK.PIP.PRICE.SKU", () =>
                {
                    if (c != null) me.BlockCards[id] = required;
                    me.Blocks[id] = me.Blocks.GetValueOrDefault(id) + 1;
                    return new { yield = new[] { new { kind = "blocks.block", pkey = id, quantity = 1 } } };
                }, times);
            }));

            On("player/{ugid}/loadout/{id}/update", Auth((req, me) =>
            {
                var kind = req["kind"]; var objects = req.All("object").ToList();
                var store = kind == "gizmo" ? me.GizmoLoadouts : kind == "gadget" ? me.GadgetLoadouts : null;
                if (store == null) return Reply.Error(400, "kind", "unknown loadout kind");
                if (kind == "gadget" && objects.Any(o => !string.IsNullOrEmpty(o) && !me.Gadgets.Contains(o))) return Reply.Error(403, "object", "gadget not owned");
                if (kind == "gizmo" && objects.Any(o => int.TryParse(o, out var g) && g != 0 && !(State.Gizmos.TryGetValue(g, out var r) && (r.Owner == me.Ugid || r.Sort > 0) && !r.Deleted))) return Reply.Error(403, "object", "gizmo not owned");
                store[req.Int("id")] = objects;
                return Reply.Json(new { loadout = new { loadout = req.Int("id"), objects } });
            }));

            On("player/{ugid}/tokens", Auth((req, me) => Reply.Json(TokensJson(me))));
            On("player/{ugid}/tokens/spend", Auth((req, me) =>
            {
                int t = req.Int("token");
                if (me.Tokens.GetValueOrDefault(t) < 1) return Reply.Error(402, "token", "no token of this type");
                if (!TokenPrizes.TryGetValue(t, out var prizes) || prizes.Count == 0) return Reply.Error(400, "token", "nothing to win with this token");
                me.Tokens[t]--;
                return Reply.Json(new { yields = GivePackage(me, prizes[Rng.Next(prizes.Count)]) });
            }));
            // Recharging token timers: each refill adds a token of the recharge type while under the pouch limit.
            On("player/tokens/timers/refill/{id}", req =>
            {
                var me = req.Caller; if (me == null) return Unauthorized(req);
                int t = req.Int("id"); int max = Convert.ToInt32(State.Settings.GetValueOrDefault("VENDING.POUCH_MAX_COUNT") ?? 10);
                if (me.Tokens.GetValueOrDefault(t) >= max) return Reply.Error(409, "token", "pouch full");
                me.Tokens[t] = me.Tokens.GetValueOrDefault(t) + 1;
                return Reply.Json(new { timers = new { records = new object[0], remaining = max - me.Tokens[t] } });
            });

            // Admin tools.
            On("player/{target}/currency/modify", Admin((req, p) =>
            {
                long amount = req.Int("amount") * (req["method"] == "subtract" || req["method"] == "remove" ? -1 : 1);
                if (req["method"] == "set") { if (req["type"] == "crystals" || req["type"] == "crystal") p.Crystals = amount; else p.Credits = amount; }
                else if (req["type"] == "crystals" || req["type"] == "crystal") p.Crystals = Math.Max(0, p.Crystals + amount); else p.Credits = Math.Max(0, p.Credits + amount);
                return Reply.Ok();
            }));
            On("player/{target}/wearable/{variant}/give", Admin((req, p) => { if (!p.Variants.Contains(req["variant"])) p.Variants.Add(req["variant"]); return Reply.Ok(); }));
            On("player/{target}/blocks/give", Admin((req, p) =>
            {
                var given = req.Has("blocks") ? JsonConvert.DeserializeObject<Dictionary<string, int>>(req["blocks"]) : req.Fields.Where(f => f.Key != "ugid" && int.TryParse(f.Value[0], out _)).ToDictionary(f => f.Key, f => int.Parse(f.Value[0]));
                foreach (var b in given) p.Blocks[b.Key] = p.Blocks.GetValueOrDefault(b.Key) + b.Value; return Reply.Ok();
            }));
            On("player/{target}/gadgets/give", Admin((req, p) => { foreach (var g in req.All("gadget")) if (!p.Gadgets.Contains(g)) p.Gadgets.Add(g); return Reply.Json(GadgetsJson(p)); }));
            On("player/{target}/gadgets/reset", Admin((req, p) => { p.Gadgets.Clear(); p.GadgetLoadouts.Clear(); return Reply.Json(GadgetsJson(p)); }));
            // The cheat tool sends one field per token type, named by the type id, valued by the count ("4"=3: three basic tokens).
            On("player/{target}/token", Admin((req, p) =>
            {
                foreach (var f in req.Fields) if (int.TryParse(f.Key, out var t) && int.TryParse(f.Value[0], out var n) && n > 0) p.Tokens[t] = p.Tokens.GetValueOrDefault(t) + n;
                return Reply.Json(TokensJson(p));
            }));
            On("player/{target}/tokens/modify", Admin((req, p) => { int t = req.Int("type"); p.Tokens[t] = p.Tokens.GetValueOrDefault(t) + 1; return Reply.Json(TokensJson(p)); }));
        }

        Reply PipBuy(PlayerRec me, string priceKey, Func<object> give, int times = 1)
        {
            var skuId = Convert.ToInt32(State.Settings.GetValueOrDefault(priceKey) ?? 0);
            if (!Skus.TryGetValue(skuId, out var sku)) return Reply.Error(400, "sku", "no price set for " + priceKey);
            var err = Charge(me, sku, -1, times); if (err != null) return err;
            return Reply.Json(give());
        }

        // An admin action on the player named by {target} (or the "ugid" field).
        Func<Req, Reply> Admin(Func<Req, PlayerRec, Reply> h) => req =>
        {
            if (req.Caller?.IsAdmin != true) return Reply.Error(403, "admin", "admins only");
            var p = Target(req, "target") ?? Target(req, "ugid") ?? req.Caller;
            return h(req, p);
        };
    }
}
