/*
 * Tests catalog data: block unlock, price, sort and new-block alert state, SKU lookups and price
 * text, gadget id parsing and stat formulas, emoji lookups, and parsing of settings JSON and
 * service error maps. The helpers build ScriptableObject instances and write private statics
 * through reflection. ResetCatalog registers the two currency assets and installs a fresh metadata
 * collection before any SKU is created, so SkuData.Create can link a SKU to a block named in its
 * package. Clean runs on Dispose to null those statics and empty the SKU tables. The network tests
 * also call ResetCatalog.
 */
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Tests.Meta
{
    public class M6_Tests : EngineTest
    {
        /// <summary>
        /// Looks the field up by name with static, public or non-public binding and sets it on a
        /// null target; a misspelt name gives a null FieldInfo and the call throws
        /// NullReferenceException.
        /// </summary>
        internal static void SetStatic<T>(string field, object value) => typeof(T).GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);

        // Game statics these tests set, put back so later tests start clean.
        internal static void Clean()
        {
            MarketplaceController.instance = null; LoginManager.player = null; TokenRecord.all = null; InventoryManager.CurrencyRecordCache = null;
            // The collection instance and m_voxelDataDB are reset together here and in
            // ResetCatalog.
            SetStatic<VoxelMetadataCollection>("m_instance", null); SetStatic<VoxelMetadataCollection>("m_voxelDataDB", null);
            SkuData.PurchasableData.Clear(); SkuData.IdToSku.Clear(); SkuData.BlockIdToSku.Clear(); SkuData.KeyToDlc.Clear();
        }

        /// <summary>
        /// Clean runs before the base teardown.
        /// </summary>
        public override void Dispose() { Clean(); base.Dispose(); }

        /// <summary>
        /// Registers the asset under "Data/Currency/" plus the name, so a resource load by that
        /// path returns this instance with the given key.
        /// </summary>
        internal static CurrencyData Currency(string name, string key)
        {
            var c = ScriptableObject.CreateInstance<CurrencyData>(); c.key = key;
            EngineHost.RegisterResource("Data/Currency/" + name, c);
            return c;
        }

        internal static void ResetCatalog(params VoxelMetadata[] metas)
        {
            // Nulled before the new assets are registered, so the Credits and Crystals values
            // asserted later cannot be ones from an earlier test.
            SetStatic<MarketplaceController>("m_credits", null); SetStatic<MarketplaceController>("m_crystals", null);
            Currency("Credits", "credits"); Currency("Crystals", "crystals");
            SkuData.PurchasableData.Clear(); SkuData.IdToSku.Clear(); SkuData.BlockIdToSku.Clear(); SkuData.KeyToDlc.Clear();
            var col = ScriptableObject.CreateInstance<VoxelMetadataCollection>();
            // Set writes the given blocks into the collection's private voxelMetadataCollection
            // field; an empty call gives an empty catalog.
            Set(col, "voxelMetadataCollection", metas);
            SetStatic<VoxelMetadataCollection>("m_instance", col); SetStatic<VoxelMetadataCollection>("m_voxelDataDB", null);
        }

        /// <summary>
        /// The id is used as both friendlyId and label, and it may be null, as in the first test.
        /// </summary>
        internal static VoxelMetadata Block(string id, VoxelType type, int unlock, int qty)
        {
            var m = ScriptableObject.CreateInstance<VoxelMetadata>();
            Set(m, "friendlyId", id); Set(m, "m_label", id);
            m.voxelType = type; m.unlockLevel = unlock; m.quantity = qty;
            return m;
        }

        /// <summary>
        /// Builds one price item whose id is the SKU id times ten (SKU 3 gives 30). A credit or
        /// crystal price is made only for a positive amount and is otherwise null, so a
        /// crystal-priced SKU has no credit price.
        /// </summary>
        internal static SkuRecord Sku(int id, int credits = 0, int crystals = 0, ItemPackageRecord package = default) => new SkuRecord
        {
            id = id, package = package,
            prices = new List<SkuRecord.PriceItem> { new SkuRecord.PriceItem { id = id * 10,
                credit = credits > 0 ? new PriceRecord { base_price = credits } : null,
                crystal = crystals > 0 ? new PriceRecord { base_price = crystals } : null } }
        };

        [Fact]
        public void M6_CatalogDataUnlocksPricesSortsAndAlerts()
        {
            // Clears admin and permissions so the unlock checks below use public access.
            LoginManager.isAdmin = false; LoginManager.userPermissions.Clear();
            var ramp = Block("ramp", VoxelType.kingOfTheHill, 1, 2);
            var door = Block("door", VoxelType.teamMarker, 30, -1);
            // The third block has a null id and is still accepted into the catalog.
            ResetCatalog(ramp, door, Block(null, VoxelType.kingOfTheHill, 1, 1));
            // The package grants one "door", which links the SKU and the door block both ways.
            var sku = SkuData.Create(Sku(7, credits: 150, package: new ItemPackageRecord { blocks = new Dictionary<string, int?> { ["door"] = 1 } }));
            Assert.Same(sku, SkuData.GetSkuById(7));
            Assert.Null(SkuData.GetSkuById(99)); // unknown id: warning, null
            Assert.Same(door, sku.VoxelMetadata);
            Assert.Same(sku, door.VoxelSkuData);
            // price, purchase and unlock state
            Assert.Equal("<sprite name=\"credits\" tint=1> 150", door.UnlockPriceText);
            // Ramp has no SKU, so its price text is empty and it cannot be bought.
            Assert.Equal("", ramp.UnlockPriceText);
            Assert.True(door.IsPurchasable);
            Assert.False(ramp.IsPurchasable);
            door.owned = true;
            // An owned block is no longer purchasable even with a SKU.
            Assert.False(door.IsPurchasable);
            Assert.True(ramp.isUnlocked);
            Assert.False(door.isUnlocked); // public access level 25 < 30
            LoginManager.isAdmin = true;
            // As admin the door counts as unlocked despite its level of 30.
            Assert.True(door.IsUnlocked(1));
            LoginManager.isAdmin = false;
            // sort keys
            Assert.Equal(new[] { 0, 30 }, new[] { ramp.UnlockLevelForSorting, door.UnlockLevelForSorting });
            Assert.Equal(new[] { 0, 150 }, new[] { ramp.PriceForSorting, door.PriceForSorting });
            // 999 when no sort is set; an explicit sort of 3 wins.
            Assert.Equal(999f, ramp.SortForSorting);
            ramp.sort = 3; Assert.Equal(3f, ramp.SortForSorting);
            // pip price: (required - owned) x card cost
            door.cards_required = 10; door.cards = 4; door.card_cost = 5;
            // Six cards missing (10 − 4) at 5 each gives 30.
            Assert.Equal("<sprite name=\"crystals\" tint=1> 30", door.CrystalPriceText);

            // new-block alerts: a gain since the saved count flags the block
            LoginManager.player = new ServerPlayer { ugid = 42 };
            // With the saved count cleared, saving records ramp's current quantity of 2.
            SetStatic<VoxelMetadata>("previousGizmoBlocksCount", null);
            VoxelMetadata.SaveGizmoBlocksPrefs();
            // Ramp goes from 2 to 5, a gain of 3 over the saved count.
            ramp.quantity = 5;
            VoxelMetadata.UpdateGizmoBlocksPrefs();
            Assert.True(ramp.IsNewAlert);
            Assert.Equal(new[] { ramp }, InventoryManager.GizmoBlocksCache);
            // The snapshot takes in the new count, so the next update finds no gain.
            VoxelMetadata.StoreOldGizmoBlocksCache();
            VoxelMetadata.UpdateGizmoBlocksPrefs();
            Assert.False(ramp.IsNewAlert); // seen: no gain since the snapshot
        }

        [Fact]
        public void M6_SkuLookupsAndPriceFormat()
        {
            ResetCatalog();
            // Two SKUs pay in credits for crystals and one pays in crystals for credits.
            var credits = SkuData.Create(Sku(1, credits: 500, package: new ItemPackageRecord { crystal = 50 }));
            var cheap = SkuData.Create(Sku(2, credits: 100, package: new ItemPackageRecord { crystal = 5 }));
            var crystals = SkuData.Create(Sku(3, crystals: 20, package: new ItemPackageRecord { credit = 1000 }));
            Assert.Equal("<sprite name=\"crystals\" tint=1> 20", crystals.PriceText);
            Assert.Equal(30, crystals.PriceId);
            // Lookup by the currency a package grants; the 100-credit SKU comes first though it
            // was created second.
            Assert.Equal(new[] { cheap, credits }, SkuData.GetCurrencySkus(MarketplaceController.Crystals));
            Assert.Equal(new[] { crystals }, SkuData.GetCurrencySkus(MarketplaceController.Credits));
            Assert.True(new ItemPackageRecord { crystal = 5 }.isCurrency);
            // Leading digits are kept ("12v3" gives "12"), and an empty id gives "-1".
            Assert.Equal(new[] { "12", "-1", "7" }, new[] { SkuData.ParseId("12v3"), SkuData.ParseId(""), SkuData.ParseId("7") });
        }

        [Fact]
        public void M6_GadgetIdsAndStatsFormula()
        {
            var g = ScriptableObject.CreateInstance<GadgetItemData>();
            // The tier and index come from the "3-7" at the end of the asset name and are
            // zero-padded into "g03007".
            g.name = "GadgetItemData3-7";
            g.AutoSetTierAndIndex();
            Assert.Equal("g03007", g.FriendlyId);
            Assert.Equal("3-7", GadgetItemData.GetTierAndIndexLookupString(g));
            var t = GadgetItemData.FriendlyIdToTierAndIndex("g02015"); var bad = GadgetItemData.FriendlyIdToTierAndIndex("gxx001");
            // A non-numeric tier parses as -1 while the index 001 still gives 1.
            Assert.Equal(new[] { 2, 15, -1, 1 }, new[] { t.First, t.Second, bad.First, bad.Second });
            // With 3 bursts 0.25 apart, the expected values are damage 75, area 15, stun gun
            // projectile speed 168, and rate of fire 30 with or without a family.
            var s = new GadgetStats { burstCount = 3, burstGap = 0.25f };
            Assert.Equal(75, s.GetStatValueFromFormula(GadgetStatType.Damage));
            Assert.Equal(15, s.GetStatValueFromFormula(GadgetStatType.AreaOfEffect));
            Assert.Equal(168, s.GetStatValueFromFormula(GadgetStatType.ProjectileSpeed, WeaponFamily.stunGun));
            Assert.Equal(30, s.GetStatValueFromFormula(GadgetStatType.RateOfFire, WeaponFamily.stunGun));
            Assert.Equal(30, s.GetStatValueFromFormula(GadgetStatType.RateOfFire));
            Assert.Equal(0, new GadgetRecord().GetStatValue(GadgetStatType.Damage)); // no stats
        }

        [Fact]
        public void M6_EmojiLookups()
        {
            // Sets type, server name and a chat text of the server name wrapped in colons.
            EmojiData E<T>(Emote t, string server) where T : EmojiData
            {
                var e = ScriptableObject.CreateInstance<T>();
                Set(e, "type", t); Set(e, "serverName", server); Set(e, "chatText", ":" + server + ":");
                return e;
            }
            var col = ScriptableObject.CreateInstance<EmojiDataCollection>();
            var happy = E<EmojiData>(Emote.happy, "happy"); var sad = E<EmojiData>(Emote.sad, "sad");
            // Wave is the only EmoteData, so it alone is returned as an emote.
            var wave = E<EmoteData>(Emote.heart, "wave");
            Set(col, "collection", new[] { happy, sad, wave });
            Assert.Same(sad, col.GetEmojiData(Emote.sad));
            Assert.Equal(":happy:", col.GetChatText(Emote.happy));
            Assert.Same(happy, col.GetEmojiData("nope")); // unknown name: error, first one
            // Names resolve in the order asked.
            Assert.Equal(new EmojiData[] { sad, wave }, col.GetEmojiCollection(new[] { "sad", "wave" }));
            Assert.Equal(new[] { wave }, col.GetEmoteCollection());
            Assert.Same(sad, col.GetGuestbookEmojiData("sad"));
            Assert.Null(col.GetGuestbookEmojiData("wave")); // emotes are not in the guestbook
            Assert.NotNull(col.GetData(Emote.bee)); // missing type: a fresh default
        }

        [Fact]
        public void M6_SettingsAndServiceErrorParsing()
        {
            // Dotted setting keys fill named fields, including nested maps for starting blocks and
            // dismiss counts.
            var s = JsonConvert.DeserializeObject<SettingsRecord>("{\"PLAYER.HP\":100,\"ACCOUNT.CREATION.STARTING_CREDITS\":250,\"MOVEMENT.SPEED\":6.5,\"GIZMO.STARTING.BLOCKS\":{\"ramp\":3},\"DAILY.QUEST.MAX.DISMISS\":{\"5\":2}}");
            Assert.Equal(100, s.hpBase);
            Assert.Equal(250, s.startingCredits);
            Assert.Equal(6.5f, s.movementSpeed);
            Assert.Equal(3, s.gizmoStartingBlocks["ramp"]);
            Assert.Equal(2, s.levelDismissalQuantities["5"]);
            // Only "form" yields messages: the first code for email and for pass is turned into
            // text, while "INVALID" for zip and the empty "nope" group add nothing.
            var errs = ServiceUtils.ParseErrorMessages(new Dictionary<string, Dictionary<string, string[]>>
            {
                ["form"] = new Dictionary<string, string[]> { ["email"] = new[] { "MISSING", "ODD" }, ["pass"] = new[] { "MISSING" }, ["zip"] = new[] { "INVALID" } },
                ["nope"] = new Dictionary<string, string[]>(),
            });
            Assert.Equal(new[] { "Enter valid email", "Password is required" }, errs);
        }
    }
}
