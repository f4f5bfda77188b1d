/*
 * Integration tests for avatar customization that run against a game server started inside the
 * test. Each test signs in a player who starts with 50 credits. It then drives the catalog, the
 * salon, the marketplace purchase routines, the editor window or the rental timers, and checks
 * both what the client shows and what the server record holds. Scene() sets up traits, skus, item
 * and dye assets and the avatar managers. Screen() builds the editor window on top of that and
 * opens it. The test reads server state only inside lock (srv.State), and Dispose clears the
 * static caches and handlers the tests fill.
 */
using System.Collections.Generic;
using System.Linq;
using Daldatec.Catalog;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using W = Tests.Network.N1_Tests;

namespace Tests.Meta
{
    /// <summary>
    /// Each test gets a new instance, so the constructor and Dispose run once per test and give
    /// each test its own server and player.
    /// </summary>
    public class M4_Tests : EngineTest
    {
        /// <summary>
        /// Started per instance. Its State is the object the server answers requests from, so the
        /// test locks it whenever it reads or writes it.
        /// </summary>
        readonly GameServer.Server srv = GameServer.Server.Start();
        /// <summary>
        /// The signed-in player's server record. Its Credits, Variants, AvatarKey and Appearance
        /// are what the purchase and save tests assert on.
        /// </summary>
        readonly GameServer.PlayerRec me;

        public M4_Tests()
        {
            // These flags are static, so values left by an earlier test are reset before anything
            // reads them.
            StatisticsManager.tokenIsClosed = false; LoginManager.isAdmin = false;
            // The player is created and signed in under the lock. The 50 credits are the base the
            // purchase tests count from: 50 - 10 - 20 = 20 for the whole set, and 50 - 20 = 30
            // when only the coat is bought.
            lock (srv.State) { me = srv.State.CreatePlayer("Stylist"); me.Credits = 50; LoginManager.SetToken(srv.State.NewToken(me), true); }
            // A non-null activation time counts as a registered player. The new-player test clears
            // it to take the sign-up path.
            LoginManager.user.ugid = me.Ugid; LoginManager.user.activated_at = "2026-01-01";
            Add<u.Server>();
            // The object stays inactive while its parts are filled in, so the widget's Awake and
            // OnEnable run only once the portrait image is in place.
            var go = new GameObject("Profile"); go.SetActive(false);   // the scene's profile widget with its portrait image
            var w = go.AddComponent<PersonalProfileWidget>();
            // The private _components holder is reached by reflection. An instance is made from
            // the field's type, with the true argument allowing a non-public constructor.
            var parts = System.Activator.CreateInstance(typeof(PersonalProfileWidget).GetField("_components", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType, true);
            Set(parts, "image", new GameObject("Portrait").AddComponent<UnityEngine.UI.Image>()); Set(w, "_components", parts); go.SetActive(true);
        }

        /// <summary>
        /// Static state outlives this instance. The sku lookup and the level-changed delegate are
        /// cleared here so the next test starts with neither. The salon test checks that a
        /// destroyed salon leaves nothing in that delegate.
        /// </summary>
        public override void Dispose() { srv.Stop(); M6_Tests.Clean(); SkuData.AvatarFriendlyIdToSku.Clear(); typeof(ProgressionDataManager).GetField("onLevelChanged", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null); base.Dispose(); } // the salon's level handler

        /// <summary>
        /// Builds one avatar item asset from an id, a doll part and one category. Its lookup key is
        /// the id plus "v1", so 101 gives "101v1", the key that traits and sku packages name. Both
        /// mesh pairs hold the same mesh, so a doll part showing MeshMaterialPair[0].mesh proves
        /// the item is worn.
        /// </summary>
        static AvatarItemData Item(int id, DollParts part, AvatarCategory cat)
        {
            var d = ScriptableObject.CreateInstance<AvatarItemData>();
            var mesh = new MeshMaterialPair { mesh = new Mesh { name = "m" + id }, material = new Material(Shader.Find("Lit")) };
            d.MeshData = new AvatarItemMeshData { MeshMaterialPair = new[] { mesh, mesh } };
            d.LookupData = new AvatarItemLookupData("item" + id, "", part) { FriendlyId = id, FriendlyIdLookup = id + "v1", AvatarCategories = new[] { cat }, Variants = new[] { new TraitVariant { friendlyId = id + "v1" } } };
            return d;
        }

        /// <summary>
        /// Builds a dye with a single tag and registers it as a resource under its id. The sort
        /// value is stored twice. The skin dyes made in Scene (id 1 with sort 2, id 2 with sort 1)
        /// are expected back in the order 2, 1.
        /// </summary>
        static DyeItemData Dye(int id, DyeTag tag, float sort)
        {
            var d = ScriptableObject.CreateInstance<DyeItemData>(); d.friendlyId = id; d.tags = new[] { tag }; d.sortOrder = new[] { sort, sort };
            EngineHost.RegisterResource("Data/DyeItems/dye" + id, d);
            return d;
        }

        /// <summary>
        /// Assigned by Scene() in each test and used by the test body after it.
        /// </summary>
        MarketplaceController market; AvatarItemManager aim; CatalogManager catalog; SalonController salon; SkuData hatSku, coatSku;
        AvatarItemData basic, hat, coat, pants;

        // The avatar scene: server traits and skus, item and dye assets, the item manager, catalog and salon; then the player record loads.
        void Scene()
        {
            // Singletons are static, so old instances are cleared before new ones are added below.
            SingleMonoBehaviour<CatalogManager>.instance = null; SingleMonoBehaviour<AssetBundleDownloadManager>.instance = null; PlayerCharacter.localInstance = null; // no player walks here
            // The static dye table is dropped so a table built in an earlier test is not reused.
            typeof(DyeItemManager).GetField("m_dyeItemDB", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            lock (srv.State)
            {
                // The pirate group requires a hat and a top. The tests expect RequiredCategories
                // in that order, Hat then Top.
                srv.TraitGroups.Add(JObject.Parse("{id:'pirate',content:{en:{title:'Pirate'}},discount:{credit:'1',crystal:'1'},categories:{required:['hat','top'],optional:[]}}"));
                // ff_unlock is each trait's unlock level: 101 and 102 at level 1, 103 at level 50.
                // Trait 999 has no item asset among those built below.
                srv.Traits.AddRange(new[] { "{id:101,group:'pirate',ff_unlock:1,meta:{sort_order:2}}", "{id:102,group:'pirate',ff_unlock:1,meta:{sort_order:1}}", "{id:103,ff_unlock:50,meta:{sort_order:0}}", "{id:100,ff_unlock:1,meta:{}}", "{id:999,meta:{}}" }.Select(JObject.Parse));
                // The variant 102v1 carries its own ff_unlock of 3. The first test expects this
                // value over its trait's 1.
                srv.TraitVariants.Add(JObject.Parse("{id:'102v1',ff_unlock:3,meta:{sort_order:4}}"));
                // The server prices match the client skus built below: 10 credits for the hat
                // package and 20 for the coat, 30 for both.
                srv.Skus[11] = JObject.Parse("{id:11,prices:[{id:110,credit:{base_price:10}}],package:{traits:['101v1']}}");
                srv.Skus[12] = JObject.Parse("{id:12,prices:[{id:120,credit:{base_price:20}}],package:{traits:['102v1']}}");
            }
            M6_Tests.ResetCatalog(); MarketplaceController.instance = null; // not one left by an earlier test
            market = Add<MarketplaceController>();
            // Nothing is owned at the start, so every item counts as unbought until a test sets
            // ownership.
            market.SetOwnedWearables(new WearablesRecord { variants = new string[0], dyes = new int[0] });
            Add<SaveLoadManager>(); // the game scene is loaded
            M2_Tests.Scene<AssetBundleDownloadManager>(a => Set(a, "assetBundleMode", AssetBundleMode.NoBundles));
            var defaults = ScriptableObject.CreateInstance<AvatarDataDefaults>();
            // Every int field of the defaults becomes 100, so each default item id points at the
            // basic top 100. The save test relies on this when the locked pants fall back to 100.
            foreach (var f in typeof(AvatarDataDefaults).GetFields().Where(f => f.FieldType == typeof(int))) f.SetValue(defaults, 100);
            // Body ids are the enum value plus one. These are the ids 1 and 2 that the catalog
            // lists first and that GetBodyType takes.
            var bodies = new[] { BodyType.Curvy, BodyType.Straight }.Select(b => { var d = ScriptableObject.CreateInstance<BodyTypeData>(); d.id = (int)b + 1; d.body = b; return d; }).ToArray();
            defaults.Body = bodies[0];
            EngineHost.RegisterResource("Data/AvatarDataDefaults", defaults);
            // Skin dyes 1 and 2 get sort values 2 and 1. The default skin is dye 1 and the default
            // hair dye is dye 3.
            defaults.SkinColor = Dye(1, DyeTag.skin, 2); Dye(2, DyeTag.skin, 1); defaults.HairDye = Dye(3, DyeTag.hair, 0);
            var items = new[] { basic = Item(100, DollParts.Torso, AvatarCategory.Top), hat = Item(101, DollParts.Hat, AvatarCategory.Hat), coat = Item(102, DollParts.Torso, AvatarCategory.Top), pants = Item(103, DollParts.Pants, AvatarCategory.Bottom) };
            // The lookup is keyed by FriendlyIdLookup ("100v1" to "103v1"). The unlock-level
            // assertions read it by those keys.
            aim = M2_Tests.Scene<AvatarItemManager>(a => { Set(a, "avatarItemData", items); a.avatarBodyData = bodies; a.avatarItemDataLookups = items.ToDictionary(i => i.LookupData.FriendlyIdLookup, i => i.LookupData); });
            M6_Tests.SetStatic<AvatarItemManager>("m_bodyTypeDB", null);
            catalog = Add<CatalogManager>();
            // The display is cleared here; the roleplay-list test assigns its own.
            salon = M2_Tests.Scene<SalonController>(s => Set(s, "catalogDisplay", null));
            hatSku = SkuData.Create(M6_Tests.Sku(11, credits: 10, package: new ItemPackageRecord { traits = new[] { "101v1" } }));
            coatSku = SkuData.Create(M6_Tests.Sku(12, credits: 20, package: new ItemPackageRecord { traits = new[] { "102v1" } }));
            u.Server.GetPlayerRecord(u.Server.RefreshPlayer);
            Assert.True(W.Wait(() => aim.IsInitialized)); // traits arrived, the catalog and the salon were refreshed
        }

        [Fact]
        public void M4_AvatarCatalogRoleplaySetAndSalon()
        {
            Scene();
            var lk = aim.avatarItemDataLookups;
            // Trace: 101 takes its trait's 1. 102 has trait 1 but variant 3, giving 3. 103 takes
            // 50.
            Assert.Equal(new[] { 1, 3, 50 }, new[] { lk["101v1"].UnlockLevel, lk["102v1"].UnlockLevel, lk["103v1"].UnlockLevel }); // the variant's own level wins
            var pirate = AvatarItemManager.GetTraitGroupRecord("pirate");
            Assert.Equal(new[] { "101v1", "102v1" }, pirate.SetItems.Select(i => i.FriendlyIdLookup));
            Assert.Equal(new[] { AvatarCategory.Hat, AvatarCategory.Top }, pirate.RequiredCategories);
            // catalog: owned first, then unlock level, price, id; a locked unpriced item above the level cap is hidden
            Assert.Equal(new[] { 1, 2, 100, 101, 102, 103 }, catalog.GetAllAvatarDataSorted().Select(c => c.id)); // body types first
            // Only 100 and 102 are tops; the hat 101 and the pants 103 fall out of this category.
            Assert.Equal(new[] { 100, 102 }, catalog.GetValidAvatarItems(AvatarCategory.Top).Select(c => c.id));
            Assert.Null(catalog.GetValidAvatarItem("gadget7")); // a bought item that is no avatar item
            // Dye 2 with sort 1 comes before dye 1 with sort 2.
            Assert.Equal(new[] { 2, 1 }, catalog.GetDyeDataByTag(Daldatec.Catalog.Dye.Tag.skin).Select(d => d.id)); // dyes by their sort order

            // the salon: trying on an unowned coat marks the avatar modified and wearing unbought clothes
            salon.SetItem(DollParts.Torso, coat, false);
            // The coat 102 is missing from the empty owned list, so wearing it counts as unbought.
            Assert.True(salon.modified && salon.IsWearingStolenClothing());

            // completing the set buys both pieces at once in credits; the wallet's credit counter follows, a drop raises no "increased" cue
            var wallet = M5_Tests.Ui<WalletItemDisplay>(w => w.currency = MarketplaceController.Credits); EngineHost.Step(1);
            // The flag records any "increased" event. It must still be false after the balance
            // drops from 50 to 20.
            var up = false; Get<UnityEngine.Events.UnityEvent>(Get<object>(wallet, "_events"), "onValueIncreased").AddListener(() => up = true);
            // The count text is read anew on each call, so the waits below see each update.
            TMPro.TextMeshProUGUI Shown() => Get<TMPro.TextMeshProUGUI>(Get<object>(wallet, "_components"), "countText");
            Assert.True(W.Wait(() => Shown().text == "50")); // the signed-in player's credits
            SkuMultiBuyResponse? bought = null;
            // Both skus go in one request. The callback stores the response, and the next line
            // waits on that response together with the coat's ownership.
            market.RoleplaySetCompletionRoutineRequest("pirate", new List<SkuData> { hatSku, coatSku }, r => bought = r);
            Assert.True(W.Wait(() => bought != null && market.IsVariantOwned("102v1")));
            // 50 - 10 - 20 = 20 credits remain, and two variants are owned.
            lock (srv.State) Assert.Equal(new[] { 20L, 2 }, new[] { me.Credits, me.Variants.Count });
            Assert.True(pirate.OwnsCompleteSet());
            // The coat worn since the try-on is now owned.
            Assert.False(salon.IsWearingStolenClothing());
            Assert.True(W.Wait(() => Shown().text == "20") && !up);
            // short of credits (a repeated sku is sent once): the server refuses, nothing changes
            lock (srv.State) me.Variants.Clear();
            // With the repeated hat sent once, the order costs 10 + 20 = 30, more than the 20
            // left. The credits therefore stay at 20 and no variant is added.
            market.RoleplaySetCompletionRoutineRequest("pirate", new List<SkuData> { hatSku, coatSku, hatSku });
            // No callback is given, so the test steps a fixed number of frames instead of waiting
            // on a response.
            EngineHost.Step(30);
            lock (srv.State) Assert.Equal(new[] { 20L, 0 }, new[] { me.Credits, me.Variants.Count });

            // the salon saves the outfit into the outfit data; unowned pieces fall back to the defaults
            AvatarCustomizationController.outfitData = new AvatarOutfitData();
            salon.SetSkinColor(DyeItemManager.GetItem(2), false); salon.SetHairDye(DyeItemManager.GetItem(3), false);
            // Body id 2 is the Straight body.
            salon.SetBody(AvatarItemManager.GetBodyType(2), false);
            salon.SetItem(DollParts.Pants, pants, false);
            salon.SaveConfiguration();
            var o = AvatarCustomizationController.outfitData;
            // The pants 103 are neither owned nor unlocked below level 50, so the default 100
            // takes their slot.
            Assert.Equal(new[] { 102, 100 }, new[] { o.itemIDs[(int)DollParts.Torso], o.itemIDs[(int)DollParts.Pants] }); // bought coat kept, locked pants back to the default
            Assert.Equal(new[] { 2, 3 }, new[] { o.skinColorId, o.hairDyeId });

            // a destroyed salon leaves no level handler behind
            Object.DestroyImmediate(salon.gameObject);
            // The delegate is private and static, so it is read by reflection.
            var onLevel = (System.Action<int>)typeof(ProgressionDataManager).GetField("onLevelChanged", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            // A null delegate means no handlers; the empty array keeps the assertion valid in that
            // case.
            Assert.DoesNotContain(onLevel?.GetInvocationList() ?? new System.Delegate[0], d => ReferenceEquals(d.Target, salon));
        }

        [Fact]
        public void M4_SetSentWithoutRequiredListAnswersOwnership()
        {
            Scene();
            var set = new TraitGroupRecord { id = "pirate", categories = new TraitGroupCategoryRecord { optional = new string[0] } };   // the group's items, no required names
            // The categories record sets only its optional list, so the required names stay unset.
            // The test expects ownership to be answered without an exception and the required
            // categories to be empty.
            Assert.Null(Record.Exception(() => set.OwnsCompleteSet()));
            Assert.Empty(set.RequiredCategories);
        }

        [Fact]
        public void M4_RoleplaySetModalBuysTheMissingPieces()
        {
            Scene();
            // the data assets: category icons and the credit currency's art
            var sets = ScriptableObject.CreateInstance<RoleplaySetDataCollection>();
            // Category data exists only for the pirate set's two required categories, hat and top.
            Set(sets, "avatarCategoryDataCollection", new[] { AvatarCategory.Hat, AvatarCategory.Top }.Select(c => new AvatarCategoryData { Category = c }).ToArray());
            // A credits currency entry, the currency the set's pieces are priced in.
            var coins = ScriptableObject.CreateInstance<InventoryCurrencyDataCollection>(); var credit = ScriptableObject.CreateInstance<InventoryCurrencyData>(); Set(credit, "type", InventoryCurrencyType.Credits); Set(coins, "collection", new[] { credit });
            // The manager singleton is replaced, and the new one is given both collections.
            SingleMonoBehaviour<DataCollectionManager>.instance = null; var dcm = Add<DataCollectionManager>(); Set(dcm, "roleplaySetDataCollection", sets); Set(dcm, "inventoryCurrencyDataCollection", coins);
            // the set modal prefab: a row per required category, an option (a toggle) per piece
            RoleplaySetCompletionModal modal = null;
            // Prefabs are built from the inside out: the option first, then the row holding the
            // option prefab, then the modal holding the row prefab. Each one is made a prefab only
            // after its child is set.
            EngineHost.Build(() =>
            {
                var opt = M2_Tests.Fill(new GameObject("option", typeof(RectTransform)).AddComponent<RoleplaySetCompletionOption>()); opt.gameObject.AddComponent<UnityEngine.UI.Toggle>(); EngineHost.MakePrefab(opt.gameObject);
                var row = M2_Tests.Fill(new GameObject("row", typeof(RectTransform)).AddComponent<RoleplaySetCompletionCategory>()); Set(row, "setCompletionOptionPrefab", opt.gameObject); EngineHost.MakePrefab(row.gameObject);
                modal = M2_Tests.Fill(new GameObject("setModal", typeof(RectTransform)).AddComponent<RoleplaySetCompletionModal>()); Set(modal, "setCompleteCatPrefab", row); EngineHost.MakePrefab(modal.gameObject);
            });
            var store = M1_StoreTests.Store(m => Set(m, "roleplaySetCompletionModalPrefab", modal));
            // With the hat owned, only the coat is left to buy.
            store.SetOwnedWearables(new WearablesRecord { variants = new[] { "101v1" }, dyes = new int[0] }); // the hat is owned already
            store.OpenRoleplaySetModal(AvatarItemManager.GetTraitGroupRecord("pirate")); // the set's "complete" button
            Assert.True(store.IsRoleplaySetModal);
            // Options without ItemData are skipped. Sorting by id puts the hat 101 first and the
            // coat 102 second.
            var options = Object.FindObjectsOfType<RoleplaySetCompletionOption>().Where(o => o.ItemData.HasValue).OrderBy(o => o.ItemData.Value.id).ToArray();
            var bar = SingleMonoBehaviour<ModalBottomBar>.instance; var confirm = Get<UnityEngine.UI.Button>(bar, "confirmPurchaseButton");
            // The middle element compares the coat toggle's interactable with false. A false
            // result there means the coat can be picked.
            Assert.Equal((2, false, false), (options.Length, options[1].Toggle.interactable == false, confirm.interactable)); // the coat still missing: no purchase yet
            Assert.False(options[0].Toggle.interactable); // owned: crossed out
            // The toggle state is set and the option's handler is called directly, so the
            // selection reaches the bottom bar.
            options[1].Toggle.isOn = true; options[1].UE_SetToggle(true);
            Assert.True(confirm.interactable);
            // Only the coat is selected: 20 credits selected, 20 in total, and no discount shown.
            Assert.Equal(("20", "20", "0%"), (Get<TMPro.TextMeshProUGUI>(bar, "selectedCost").text, Get<TMPro.TextMeshProUGUI>(bar, "totalCostLabel").text, Get<TMPro.TextMeshProUGUI>(bar, "discountLabel").text));
            bar.UE_ConfirmPurchase();
            Assert.True(W.Wait(() => store.IsVariantOwned("102v1")));
            // 50 - 20 = 30 credits remain, and the coat is the only variant on the server.
            lock (srv.State) Assert.Equal((30L, "102v1"), (me.Credits, string.Join(",", me.Variants)));
        }

        // The salon's roleplay tab: a row per shown set, markers for its required pieces, lit as they are worn; the complete button while one is missing.
        [Fact]
        public void M4_RoleplaySetListShowsProgressPerSet()
        {
            // The group is added before Scene() so it is among the server's groups when the traits
            // load. It requires only a hat, and its set data below hides it.
            lock (srv.State) srv.TraitGroups.Add(JObject.Parse("{id:'ninja',content:{en:{title:'Ninja'}},categories:{required:['hat'],optional:[]}}"));
            Scene();
            var sets = ScriptableObject.CreateInstance<RoleplaySetDataCollection>();
            Set(sets, "roleplaySetCollection", new[] { new RoleplaySetData { GroupId = "pirate" }, new RoleplaySetData { GroupId = "ninja", Hide = true } });
            SingleMonoBehaviour<DataCollectionManager>.instance = null; Set(Add<DataCollectionManager>(), "roleplaySetDataCollection", sets);
            RoleplaySetListItem row = null; RoleplaySetListView list = null; SingleMonoBehaviour<RoleplaySetListView>.instance = null;
            EngineHost.Build(() =>
            {
                row = M2_Tests.Fill(new GameObject("row", typeof(RectTransform), typeof(UnityEngine.UI.Toggle)).AddComponent<RoleplaySetListItem>());
                // Three markers: hat, top and RoleplaySets. Only the first two are required
                // categories of the pirate set.
                Set(row, "progressItems", new[] { AvatarCategory.Hat, AvatarCategory.Top, AvatarCategory.RoleplaySets }.Select(c => { var m = M2_Tests.Fill(new GameObject(c.ToString(), typeof(RectTransform)).AddComponent<RoleplaySetProgressItem>()); Set(m, "avatarCategory", c); m.transform.SetParent(row.transform); return m; }).ToArray());
                // The listener is persistent, so copies made from the prefab keep the call.
                row.Toggle.onValueChanged.AddPersistentListener(row, "UE_ShowRoleplaySetItems"); EngineHost.MakePrefab(row.gameObject);
                list = new GameObject("sets", typeof(RectTransform), typeof(UnityEngine.UI.ToggleGroup)).AddComponent<RoleplaySetListView>(); Set(list, "listItemPrefab", row); M2_Tests.Fill(list);
                var tile = new GameObject("tile", typeof(RectTransform)).AddComponent<CatalogItemDisplay>(); Set(tile, "buyButtonBackground", M2_Tests.Fill(tile).gameObject.AddComponent<UnityEngine.UI.Image>()); salon.catalogItemPrefab = EngineHost.MakePrefab(tile.gameObject);
            });
            Set(salon, "catalogDisplay", M2_Tests.Scene<CatalogDisplay>(d => Set(d, "toggleGroups", Enumerable.Range(0, 11).Select(i => new GameObject().AddComponent<UnityEngine.UI.ToggleGroup>()).ToArray())));
            // The colour map is dropped so the palette is read from the template registered here.
            EngineHost.RegisterResource("Data/Templates/Colors", new TextAsset("[{colors:[{id:'lighterGray'},{id:'darkPurple'}]}]")); typeof(ColorManager).GetField("m_colorMap", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null); // the tiles' palette
            var page = ScriptableObject.CreateInstance<CatalogPageData>(); Set(page, "m_section", CatalogSection.roleplay);
            // The page's section is roleplay, which opens the set list.
            salon.OpenCatalogDisplay(page); // the roleplay tab
            // The true argument includes inactive markers, so the hidden third marker is found
            // too.
            var rows = list.GetComponentsInChildren<RoleplaySetListItem>(); var marks = rows[0].GetComponentsInChildren<RoleplaySetProgressItem>(true);
            Assert.Equal(new[] { "pirate" }, rows.Select(r => r.TraitGroupRecord.id)); // the hidden set has no row
            Assert.Equal(new[] { true, true, false }, marks.Select(m => m.gameObject.activeSelf)); // hat and top required, no optional piece
            Assert.True(list.CurrentTraitGroup.id == "pirate" && Get<UnityEngine.UI.Button>(list, "roleplaySetCompletionButton").gameObject.activeSelf);
            // The pirate hat is fetched by its friendly id with its mesh data.
            EngineHost.Step(1); salon.SetItem(DollParts.Hat, AvatarItemManager.GetItemWithMeshData(101), false); // trying on the pirate hat lights its marker
            // The hat marker is lit. The top marker stays off because the worn top is the basic
            // top 100, which is not part of the set.
            Assert.Equal(new[] { true, false }, marks.Take(2).Select(m => m.State));
        }

        // A selected tile shows its unlock level; the lock stays on the locked item only.
        [Fact]
        public void M4_SelectedTileShowsItsUnlockLevelWithItsLock()
        {
            Scene();
            // The tile prefab the salon creates catalog tiles from.
            EngineHost.Build(() => { var t = new GameObject("tile", typeof(RectTransform)).AddComponent<CatalogItemDisplay>(); Set(t, "buyButtonBackground", M2_Tests.Fill(t).gameObject.AddComponent<UnityEngine.UI.Image>()); salon.catalogItemPrefab = EngineHost.MakePrefab(t.gameObject); });
            var display = M2_Tests.Scene<CatalogDisplay>();
            // Each tile gets the catalog entry for its id and is told to show its unlock level.
            // The result is whether its lock overlay is active.
            var locks = new[] { 100, 103 }.Select(id => { var t = CatalogItemDisplay.Create(display.transform, display, null); t.SetData(catalog.GetAllAvatarDataSorted().Single(c => c.id == id)); t.UE_ShowUnlockLevel(true); return Get<CatalogItemLock>(t, "lockedOverlay").gameObject.activeSelf; });
            Assert.Equal(new[] { false, true }, locks); // level 1 unlocks the basic top; the pants wait for level 50
        }

        /// <summary>
        /// Assigned by Screen() and used by the editor tests.
        /// </summary>
        AvatarCustomizationController editor; DialogBox dialog; SplashScreen splash; PaperdollBody curvy;

        // The avatar editor scene on top of Scene(), opened.
        void Screen()
        {
            Scene();
            // Window and modal singletons are static, so any left from an earlier test are cleared
            // first.
            HUDBehaviour<HUDFindersFalls>.instance = null; SingleWindow<PersonalProfileView>.instance = null; SingleWindow<ModalWindow>.instance = null; SingleModalContent<DialogBox>.instance = null; SingleWindow<OptionsManager>.instance = null;
            WindowManager.stack.Clear(); WindowManager.nonWindowStack.Clear(); SingleMonoBehaviour<GameStateManager>.instance = null; SingleWindow<LevelUpScreen>.instance = null;
            // The level-up screen exists but stays hidden during the tests.
            Add<GameStateManager>(); Add<LevelUpScreen>().gameObject.SetActive(false);
            // the avatar screen: splash canvas, modal and dialog, lights, paperdoll with two bodies, the editor window
            var canvas = new GameObject("splashCanvas", typeof(Canvas));
            splash = M2_Tests.Scene<SplashScreen>(x => x.transform.SetParent(canvas.transform));
            M2_Tests.Scene<ModalWindow>(m => Set(m, "bottomBar", M2_Tests.Scene<ModalBottomBar>())).gameObject.SetActive(false); M2_Tests.Scene<OptionsManager>().gameObject.SetActive(false);
            dialog = M2_Tests.Scene<DialogBox>();
            M2_Tests.Scene<UIManager>(); M2_Tests.Scene<LightManager>(); M2_Tests.Scene<PersonalProfileWidget>();
            // Each body gets an Animator, and its stunned effect starts off so the dizzy test can
            // see it switch on.
            PaperdollBody Body(BodyType t) => M2_Tests.Scene<PaperdollBody>(b => { b.bodyType = t; b.gameObject.AddComponent<Animator>(); Get<GameObject>(b, "stunnedEffect").SetActive(false); });
            curvy = Body(BodyType.Curvy); var straight = Body(BodyType.Straight);
            M2_Tests.Scene<PaperdollView>(v => { Set(v, "curvyDoll", curvy); Set(v, "straightDoll", straight); });
            M2_Tests.Scene<PaperdollController>();
            // The render camera object gets a Camera, and the editor is given the catalog built by
            // Scene().
            editor = M2_Tests.Scene<AvatarCustomizationController>(c => { Get<GameObject>(c, "renderCamera").AddComponent<Camera>(); Set(c, "catalogManager", catalog); });
            editor.Push();
            Assert.True(W.Wait(() => !splash.IsVisible)); // shown: the saved outfit is on the doll, the splash faded out
        }

        [Fact]
        public void M4_SalonEditSaveAndExit()
        {
            Screen();
            // The default outfit puts the basic top 100 on the curvy body, the defaults' Body.
            Assert.Equal(basic.MeshData.MeshMaterialPair[0].mesh, Get<SkinnedMeshRenderer>(curvy, "torso").sharedMesh);
            // try on the owned hat, leave and save
            market.SetOwnedWearables(new WearablesRecord { variants = new[] { "101v1" }, dyes = new int[0] });
            salon.SetItem(DollParts.Hat, hat, false);
            Assert.Equal(hat.MeshData.MeshMaterialPair[0].mesh, Get<SkinnedMeshRenderer>(curvy, "hat").sharedMesh);
            salon.OnExit();
            Assert.True(dialog.isOpen && editor.savedChanges);
            dialog.ExecuteOnAccept();
            // Accepting the prompt sends the outfit, so the server record gets an avatar key and
            // an appearance.
            Assert.True(W.Wait(() => { lock (srv.State) return me.AvatarKey != null && me.Appearance != null; }));
            // The stored appearance is JSON whose itemIDs array is indexed by doll part.
            lock (srv.State) Assert.Equal(101, (int)JObject.Parse(me.Appearance)["itemIDs"][(int)DollParts.Hat]);
            Assert.True(W.Wait(() => !editor.isPushed && !splash.IsVisible)); // window closed after the save
            Assert.False(salon.modified);
        }

        [Fact]
        public void M4_SalonOtherExits()
        {
            Screen();
            // The warning for unbought clothes is a separate dialog from the save prompt.
            SingleModalContent<AvatarDialogBox>.instance = null; var warning = M2_Tests.Scene<AvatarDialogBox>();
            // nothing changed: no prompt, the outfit is saved on the way out
            salon.OnExit();
            Assert.False(dialog.isOpen || warning.isOpen);
            Assert.True(W.Wait(() => { lock (srv.State) return me.AvatarKey != null && !editor.isPushed; }));
            // The key is cleared so the end of the test can show that the second exit saved
            // nothing.
            lock (srv.State) me.AvatarKey = null;
            editor.Push();
            Assert.True(W.Wait(() => !splash.IsVisible));
            var page = ScriptableObject.CreateInstance<CatalogPageData>(); Set(page, "m_category", AvatarCategory.Hat);
            // Every tab found in the scene gets the hat page as well.
            foreach (var t in Object.FindObjectsOfType<SalonNavToggle>()) Set(t, "pageData", page); // the scene's tabs show their pages
            var tab = M2_Tests.Scene<SalonNavToggle>(t => { Set(t, "partCategory", DollParts.Hat); Set(t, "pageData", page); });
            tab.UpdateCatalogAndBangs(); // the hat tab is opened
            Assert.True(W.Wait(() => salon.CurrentNavToggle == tab));
            // wearing an unbought hat: a warning instead of the save prompt; "Go Back" stays, "Don't Save" leaves without saving
            salon.SetItem(DollParts.Hat, hat, false);
            salon.OnExit();
            Assert.True(warning.isOpen && !dialog.isOpen);
            // Accepting the warning means "Go Back", so the editor stays open.
            warning.ExecuteOnAccept();
            Assert.True(editor.isPushed && !warning.isOpen);
            salon.OnExit();
            // Rejecting the warning means "Don't Save".
            warning.ExecuteOnReject();
            Assert.True(W.Wait(() => !editor.isPushed && !splash.IsVisible));
            Assert.False(editor.savedChanges);
            lock (srv.State) Assert.Null(me.AvatarKey);
        }

        [Fact]
        public void M4_SalonNewPlayerExitSavesAndOpensSignUp()
        {
            Screen();
            // Disabled so its start-up does not run during the test.
            Add<LoginManager>().enabled = false; // signed in: its start-up is over
            SingleWindow<GoogleAccountCreation>.instance = null; var signUp = M2_Tests.Scene<GoogleAccountCreation>(); signUp.gameObject.SetActive(false);
            LoginManager.user.activated_at = null; // a new player, not yet registered
            market.SetOwnedWearables(new WearablesRecord { variants = new[] { "101v1" }, dyes = new int[0] });
            salon.SetItem(DollParts.Hat, hat, false);
            salon.OnExit(); // changed, yet no prompt: the outfit is saved and the registration form follows
            Assert.False(dialog.isOpen);
            Assert.True(W.Wait(() => !editor.isPushed && signUp.gameObject.activeSelf && !splash.IsVisible));
            lock (srv.State) Assert.Equal(101, (int)JObject.Parse(me.Appearance)["itemIDs"][(int)DollParts.Hat]);
        }

        [Fact]
        public void M4_PaperdollSwitchesBodyAndSpinsItselfDizzy()
        {
            Screen();
            var view = SingleMonoBehaviour<PaperdollView>.instance;
            // Id Straight + 1 is the Straight body, per the ids set in Scene().
            salon.SetBody(AvatarItemManager.GetBodyType((int)BodyType.Straight + 1), false); // the body tab
            Assert.True(view.IsStraightDoll && !curvy.gameObject.activeSelf && salon.modified);
            // The test expects the Straight body to set the gender to male.
            Assert.Equal(LoginManager.PlayerSex.male, SettingsManager.gender);
            // The rotation is stored before the spin so a change can be detected.
            var doll = Get<RectTransform>(view, "paperdoll"); var turned = doll.rotation;
            UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.SetAxis("AvatarRotateX", 2f); // spun hard with the stick
            // The finally block resets the axis so the input does not carry into later tests.
            try { EngineHost.Step(10); Assert.NotEqual(turned, doll.rotation); Assert.False(Get<GameObject>(view.currentPaperdoll, "stunnedEffect").activeSelf);
                  EngineHost.Step(10); Assert.True(Get<GameObject>(view.currentPaperdoll, "stunnedEffect").activeSelf); } // past 16 fast frames the doll is dizzy
            finally { UnityStandardAssets.CrossPlatformInput.CrossPlatformInputManager.SetAxis("AvatarRotateX", 0f); }
        }

        [Fact]
        public void M4_OutfitRentedForAnAdComesOffAfterTenMinutes()
        {
            // The saved appearance has all item ids at zero, the Straight body, hair dye 3 and
            // skin dye 2.
            lock (srv.State) me.Appearance = Newtonsoft.Json.JsonConvert.SerializeObject(new AvatarOutfitData { itemIDs = new int[11], altIDs = new int[11], primaryDyeIDs = new int[11], teamDyeIDs = new int[11], hairDyeId = 3, skinColorId = 2, bodyType = (int)BodyType.Straight }); // saved zero-based
            Scene();
            // Joining a room lets the test compare the appearance published for the local player.
            Photon.Pun.PhotonNetwork.ConnectUsingSettings(); EngineHost.Step(); Photon.Pun.PhotonNetwork.JoinOrCreateRoom("c2", null, null); EngineHost.Step(); // in a room: others see the outfit
            QualityManager.memory = QualityManager.Memory.high; SingleMonoBehaviour<AdManager>.instance = null; var ads = Add<AdManager>();
            try
            {
                // Renting caches the player's own outfit and puts on the hat and the coat.
                ads.TryStartRentalTimer(AdManager.AdRewardType.RoleplayRental, new EndOfMatchReward.Data { rentalOutfit = new[] { hat, coat } }); // the ad was watched
                Assert.True(ads.RentalActive && salon.HasCachedOutfit);
                // The rented hat 101 and coat 102 are worn, and the saved Straight body stays.
                Assert.Equal((101, 102, BodyType.Straight), (salon.GetItem(DollParts.Hat).FriendlyId, salon.GetItem(DollParts.Torso).FriendlyId, salon.GetBody().body));
                // After two frames the appearance published to the room equals the current
                // appearance.
                EngineHost.Step(2); Assert.Equal(LoginManager.appearance, PhotonProps.GetAppearance(Photon.Pun.PhotonNetwork.LocalPlayer));
                market.SetOwnedWearables(new WearablesRecord { variants = new[] { "102v1" }, dyes = new int[0] });   // owned, yet not the one worn
                salon.RentOutfit(new[] { hat, coat });   // rented again before the return: the own outfit stays cached
                // 601 frames of one second each pass the ten-minute rental.
                EngineHost.FrameDeltaTime = 1f; EngineHost.RunFor(601);
                Assert.False(ads.RentalActive || salon.HasCachedOutfit); // returned: the own outfit is back on
                // With all saved ids at zero, the expected torso 100 is the defaults' value.
                Assert.Equal(100, salon.GetItem(DollParts.Torso).FriendlyId);
            }
            finally { Photon.Pun.PhotonNetwork.Disconnect(); }
        }

        [Fact]
        public void M4_CostumeAndGadgetRentalsLastTenMinutes()
        {
            // No scene is needed; the rental manager keeps its own timers.
            var rentals = Add<RentalManager>();
            AvatarOutfitData mine = new AvatarOutfitData(), pirate = new AvatarOutfitData();
            Assert.True(rentals.TryRentRoleplaySet(mine, pirate));
            Assert.False(rentals.TryRentRoleplaySet(mine, new AvatarOutfitData())); // one costume at a time
            // A costume rental lasts 600 seconds.
            Assert.Equal(600, (int)System.Math.Round(rentals.GetRoleplaySetRentalTimeLeft()));
            // With no gadget rented, the time left shows 00:00.
            Assert.Equal("00:00", rentals.GadgetRentalTimeLeft);
            EngineHost.FrameDeltaTime = 1f;
            EngineHost.RunFor(240);
            // A gadget rented 240 seconds in starts with its full 600 seconds.
            Assert.True(rentals.TryRentGadget(ScriptableObject.CreateInstance<GadgetItemData>(), ScriptableObject.CreateInstance<GadgetItemData>()));
            Assert.StartsWith("0", rentals.RoleplaySetRentalTimeLeft); // mm:ss
            // 600 - 240 = 360 seconds left on the costume and 600 on the gadget.
            Assert.Equal(new[] { 360, 600 }, new[] { rentals.GetRoleplaySetRentalTimeLeft(), rentals.GetGadgetRentalTimeLeft() }.Select(t => (int)System.Math.Round(t)));
            // After 361 more seconds the costume is past zero, and the gadget has 600 - 361 = 239
            // left.
            EngineHost.RunFor(361);
            Assert.Equal(0f, rentals.GetRoleplaySetRentalTimeLeft()); // expired: a new costume can be rented
            // With the costume expired, a new rental is accepted.
            Assert.True(rentals.TryRentRoleplaySet(mine, pirate));
            Assert.Equal(239, (int)System.Math.Round(rentals.GetGadgetRentalTimeLeft()));
        }
    }
}
