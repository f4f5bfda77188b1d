/*
 * Tests of the inventory window, gadget and part info cards, end-of-match rewards and admin token
 * grants, each run against a game server started per instance with one player. Fill and Scene
 * build scene objects by reflection, so serialized references point at child objects, components,
 * lists and nested data. ResetInventory clears the inventory statics and singletons, and Menu
 * builds the inventory window with its prefabs and data collections on top of that. PartCard
 * combines these with the store from M1_StoreTests to set up one red part's info card once the
 * server catalog, SKUs and player record have loaded. Most assertions poll with W.Wait because
 * server replies arrive asynchronously, and server state is only read under its lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using W = Tests.Network.N1_Tests;

namespace Tests.Meta
{
    /// <summary>
    /// The server starts in a field initializer and the player is created in the constructor, so
    /// every test gets its own server and a logged-in player with 20 crystals.
    /// </summary>
    public class M2_Tests : EngineTest
    {
        readonly GameServer.Server srv = GameServer.Server.Start();
        readonly GameServer.PlayerRec me;

        public M2_Tests()
        {
            StatisticsManager.tokenIsClosed = false;
            // The player is created and its token issued under the server state's lock, the same
            // lock every test takes before reading or changing server records.
            lock (srv.State) { me = srv.State.CreatePlayer("Crafter"); me.Crystals = 20; LoginManager.SetToken(srv.State.NewToken(me), true); }
            LoginManager.user.ugid = me.Ugid; LoginManager.user.activated_at = "2026-01-01";
            Add<u.Server>();
        }

        /// <summary>
        /// Undoes the statics the tests set: the force-factor response from ResetInventory and the
        /// gadget pip price, which goes back to −1.
        /// </summary>
        public override void Dispose() { srv.Stop(); M6_Tests.Clean(); ProgressionDataManager.playerForceFactorResponse = null; GadgetRecord.GadgetPipPrice = -1; base.Dispose(); }

        // Wires a scene object's serialized references as the scene file would: child objects and components, empty lists, nested data.
        internal static T Fill<T>(T target, int depth = 1) where T : class
        {
            // The walk goes from the concrete type up through its bases and stops at UnityEngine's
            // own assembly, so only the game's declared fields are filled and engine fields stay
            // as they are.
            for (var t = target.GetType(); t != null && t.Assembly != typeof(MonoBehaviour).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ft = f.FieldType; object v = null;
                    // A field is left alone if it already has a value, is not serialized (neither
                    // public nor marked SerializeField), is readonly, or has a type with a static
                    // instance member, since a singleton must not be created once per field.
                    if (f.GetValue(target) != null || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly || Single(ft)) continue; // a scene names its one singleton
                    // Each created object is named after its field and, when the target is a
                    // component, parented under it without moving its local transform, so
                    // GetComponentsInChildren finds it.
                    GameObject Child() { var g = new GameObject(f.Name, typeof(RectTransform)); if (target is Component c) g.transform.SetParent(c.transform, false); return g; }
                    if (ft == typeof(GameObject)) v = Child();
                    else if (typeof(Transform).IsAssignableFrom(ft)) v = Child().transform;
                    else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && depth >= 0) v = Fill((object)Child().AddComponent(ft), depth - 1);
                    else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), ft.GetElementType() == typeof(Sprite) ? 1 : 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
                    else if (ft.IsClass && ft.IsDefined(typeof(SerializableAttribute)) && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                        v = Fill(Activator.CreateInstance(ft, true), depth);
                    if (v != null) f.SetValue(target, v);
                }
            return target;
        }

        /// <summary>
        /// Checks every type up the inheritance chain for a static field or property named
        /// instance, declared at that level, and counts it as a singleton if one is found.
        /// </summary>
        static bool Single(Type t) { for (; t != null; t = t.BaseType) if (t.GetField("instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) != null || t.GetProperty("instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) != null) return true; return false; }

        internal static T Scene<T>(Action<T> setup = null) where T : Component
        {
            T c = null;
            // The component is filled to depth 2 before setup runs, so setup can read and replace
            // the created parts inside the same Build call.
            EngineHost.Build(() => { c = Fill(new GameObject(typeof(T).Name, typeof(RectTransform)).AddComponent<T>(), 2); setup?.Invoke(c); });
            return c;
        }

        /// <summary>
        /// Creates a data collection asset, puts the items in its collection field, then fills its
        /// remaining serialized fields.
        /// </summary>
        static V Coll<V, E>(params E[] items) where V : ScriptableObject { var c = ScriptableObject.CreateInstance<V>(); Set(c, "collection", items); return Fill(c); }

        /// <summary>
        /// A gadget catalog entry as JSON: card_cost defaults to 1, and rarity and revealed_at are
        /// always 1.
        /// </summary>
        static JObject Gadget(string id, int tier, int required, int cost = 1) => JObject.FromObject(new { gadget = id, tier, rarity = 1, cards_required = required, card_cost = cost, revealed_at = 1 });

        static bool On(Component c, string field) => Get<Component>(c, field).gameObject.activeSelf;

        /// <summary>
        /// Single throws unless exactly one slot's name ends with the id, so a lost or duplicated
        /// slot fails the test here.
        /// </summary>
        static InventorySlotElement Slot(InventoryGadgetsView v, string id) => Get<List<InventorySlotElement>>(v, "slotElements").Single(s => s.name.EndsWith(id));

        static void ResetInventory()
        {
            // Clears every inventory cache and initialisation flag, so each test loads its gadgets
            // and gizmos from its own server.
            InventoryManager.GadgetRecordCache = null; InventoryManager.GadgetsInitialized = false; InventoryManager.GizmoRecordCache = null; InventoryManager.GizmoBlocksCache = InventoryManager.GizmoStatsBlocksCache = null;
            InventoryManager.PlayerLevelToShowGadgetTierDictionary = new Dictionary<int, int>();
            // Three empty gadget loadout slots, written through reflection.
            M6_Tests.SetStatic<InventoryManager>("currentGadgetLoadout", new GadgetRecord[3]);
            M6_Tests.SetStatic<InventoryManager>("isRenting", false); InventoryManager.CurrencyRecordCache = null;
            SingleWindow<InventoryMenuController>.instance = null; SingleMonoBehaviour<DataCollectionManager>.instance = null;
            WindowManager.stack.Clear(); WindowManager.nonWindowStack.Clear(); SingleWindow<ModalWindow>.instance = null; SingleWindow<LevelUpScreen>.instance = null; SingleMonoBehaviour<GameStateManager>.instance = null;
            Add<GameStateManager>(); Add<LevelUpScreen>().gameObject.SetActive(false); Add<ModalWindow>().gameObject.SetActive(false);
            // A player level of 5 is preset for the code that reads the player's level from the
            // force-factor response.
            ProgressionDataManager.playerForceFactorResponse = new PlayerForceFactorResponse { player = new PlayerForceFactorResponse.Player { level = 5 } };
        }

        // The inventory window as the scene holds it: five views, a gadget tier-panel and slot prefab, slot data.
        static InventoryMenuController Menu()
        {
            // Four gadget data assets named 1-1, 1-2, 2-1 and 2-2, with each sprite carrying the
            // same short name. The slot lookup matches names by these endings, and the loadout
            // check reads the sprite names back.
            var items = new[] { "1-1", "1-2", "2-1", "2-2" }.Select(n => { var g = ScriptableObject.CreateInstance<GadgetItemData>(); g.name = "GadgetItemData" + n; g.AutoSetTierAndIndex();
                g.PrimaryGadgetMeshPrefab = EngineHost.MakePrefab(new GameObject("mesh")); g.ProjectilePrefab = EngineHost.MakePrefab(new GameObject("shot"));
                g.GadgetScreenShotSettings = new ScreenshotSettings(); g.GadgetMenuSettings = new GadgetMenuSettings(); g.GadgetSprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero); g.GadgetSprite.name = n; return g; }).ToArray();
            var dcm = Add<DataCollectionManager>();
            Set(dcm, "gadgetItemDataCollection", Coll<GadgetItemDataCollection, GadgetItemData>(items));
            // Three slot data entries, one more collection of colour data left empty, and two
            // currencies, Crystals and Golden; the token info header later shows "Golden".
            Set(dcm, "inventorySlotDataCollection", Coll<InventorySlotDataCollection, InventorySlotData>(Enumerable.Range(0, 3).Select(i => ScriptableObject.CreateInstance<InventorySlotData>()).ToArray()));
            Set(dcm, "inventorySlotColorDataCollection", Coll<InventorySlotColorDataCollection, InventorySlotColorData>());
            Set(dcm, "inventoryCurrencyDataCollection", Coll<InventoryCurrencyDataCollection, InventoryCurrencyData>(new[] { InventoryCurrencyType.Crystals, InventoryCurrencyType.Golden }.Select(t =>
            {
                var d = ScriptableObject.CreateInstance<InventoryCurrencyData>(); Set(d, "type", t); d.SlotData = ScriptableObject.CreateInstance<InventorySlotData>(); d.SlotColorData = ScriptableObject.CreateInstance<InventorySlotColorData>();
                d.PrimarySprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero); return d;
            }).ToArray()));
            InventorySlotElement slot = null; InventoryGadgetsTierPanel tier = null;
            // The slot and tier-panel prefabs are built inside one Build call: a slot with its
            // three panels, lock image, drag handle and five pips, and a tier panel that parents
            // slots to itself.
            EngineHost.Build(() => {
            slot = new GameObject("slot", typeof(RectTransform)).AddComponent<InventorySlotElement>();
            foreach (var f in new[] { "hiddenPanel", "revealedPanel", "readyToPurchasePanel" }) Set(slot, f, new GameObject(f, typeof(RectTransform)).transform);
            Set(slot, "lockedImage", new GameObject("lock").AddComponent<UnityEngine.UI.Image>());
            foreach (var f in new[] { "hiddenPanel", "revealedPanel", "readyToPurchasePanel", "lockedImage" }) Get<Component>(slot, f).transform.SetParent(slot.transform);
            var drag = new GameObject("drag", typeof(RectTransform)).AddComponent<InventoryDraggableElement>(); drag.slotElementSource = slot; drag.transform.SetParent(slot.transform); // the slot's drag handle
            var pips = new GameObject("pips", typeof(RectTransform)).AddComponent<InventorySlotPipView>(); pips.transform.SetParent(slot.transform); Set(slot, "pipView", pips); // five card pips
            // Five pips per slot; the fill check later reads them as a five-character string.
            for (var i = 0; i < 5; i++) Fill(new GameObject("pip", typeof(RectTransform)).AddComponent<InventorySlotPipElement>()).transform.SetParent(pips.transform);
            EngineHost.MakePrefab(Fill(slot).gameObject);
            tier = new GameObject("tier", typeof(RectTransform)).AddComponent<InventoryGadgetsTierPanel>();
            Set(tier, "slotElementParentTransform", tier.transform);
            EngineHost.MakePrefab(Fill(tier).gameObject); });
            Scene<SplashScreen>(); // the boot screen is still up
            var nav = Scene<NavigationPanel>();
            // Every NotificationBang field in the navigation panel's components gets its own scene
            // instance.
            foreach (var f in Get<object>(nav, "_components").GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(NotificationBang)))
                f.SetValue(Get<object>(nav, "_components"), Scene<NotificationBang>());
            return Scene<InventoryMenuController>(m =>
            {
                Set(m, "inventorySlotElementPrefab", slot);
                // Five tab toggles, and the listener added below makes the first one show the
                // gadgets view when it is switched on.
                Set(m, "toggles", Enumerable.Range(0, 5).Select(i => Scene<EvviNex.UGenToggle>()).ToArray());
                Set(m, "gadgetsView", Scene<InventoryGadgetsView>(v => { Set(v, "gadgetsTierPanelPrefab", tier); Set(v, "tierSprites", new Sprite[1]);
                    // Three gadget loadout elements under the view's loadout group, each with slot
                    // data and colours, mirroring the three loadout slots.
                    for (var i = 0; i < 3; i++) { var e = new GameObject("loadout" + i, typeof(RectTransform)).AddComponent<InventoryLoadoutElement>(); Set(e, "categoryType", InventoryType.Gadgets);
                        Set(e, "slotData", ScriptableObject.CreateInstance<InventorySlotData>()); Set(e, "slotColorData", ScriptableObject.CreateInstance<InventorySlotColorData>()); Fill(e); e.transform.SetParent(Get<CanvasGroup>(v, "loadoutView").transform, false); } }));
                Get<EvviNex.UGenToggle[]>(m, "toggles")[0].Toggle.onValueChanged.AddListener(on => { if (on) Get<InventoryGadgetsView>(m, "gadgetsView").UE_Show(); }); // the gadgets tab
            });
        }

        [Fact]
        public void M2_GadgetInventoryLoadoutsAndPipPurchase()
        {
            ResetInventory();
            lock (srv.State)
            {
                // Five catalog gadgets: g00000 at tier 0, two tier-1 gadgets needing one card
                // each, and two tier-2 gadgets needing five cards, where g02001 costs 2 pips per
                // card.
                srv.GadgetCatalog.AddRange(new[] { Gadget("g00000", 0, 0), Gadget("g01001", 1, 1), Gadget("g01002", 1, 1), Gadget("g02001", 2, 5, 2), Gadget("g02002", 2, 5) });
                // The player owns both tier-1 gadgets and holds 2 of the 5 cards for g02001.
                me.Gadgets.AddRange(new[] { "g01001", "g01002" }); me.GadgetCards["g02001"] = 2;
                me.GadgetLoadouts[0] = new List<string>(); // no loadout made yet
                me.Tokens[(int)TokenRecord.Type.treasure] = 2;
                me.Appearance = Newtonsoft.Json.JsonConvert.SerializeObject(new AvatarOutfitData { itemIDs = new int[11], altIDs = new int[11], primaryDyeIDs = new int[11], teamDyeIDs = new int[11] }); // a saved avatar
                // The pip price comes from SKU 9, whose price is 2 crystals.
                srv.State.Settings["GADGET.PIP.PRICE.SKU"] = 9; srv.Skus[9] = JObject.Parse("{id:9,prices:[{id:90,crystal:{base_price:2,discounted_price:2}}]}"); // a pip costs 2 crystals
                // The server settings go through a JSON round trip to become the client's settings
                // record.
                LoginManager.settingsRecord = Newtonsoft.Json.JsonConvert.DeserializeObject<SettingsRecord>(Newtonsoft.Json.JsonConvert.SerializeObject(srv.State.Settings)); // handed out at sign-in
            }
            M6_Tests.ResetCatalog();
            TokenRecord.all = new[] { new TokenRecord((int)TokenRecord.Type.treasure, 2, 0) }; // loaded at sign-in
            Add<MarketplaceController>();
            var menu = Menu();
            var view = Get<InventoryGadgetsView>(menu, "gadgetsView");
            // the marketplace records arrived: gadgets are fetched, the view builds a slot per gadget shown
            InventoryManager.InitializeGadgetsOnStartup();
            // Four slots, not five: the tier-0 gadget is dropped from the cache.
            Assert.True(W.Wait(() => Get<List<InventorySlotElement>>(view, "slotElements")?.Count == 4));
            Assert.Equal(new[] { "g01001", "g01002", "g02001", "g02002" }, InventoryManager.GadgetRecordCache.Select(g => g.friendlyId)); // the null gadget is dropped
            // 2-1 is g02001, which has cards but is not owned, so it shows revealed and locked;
            // 2-2 has no cards, so it shows hidden.
            var locked = Slot(view, "2-1"); var hidden = Slot(view, "2-2");
            Assert.True(On(locked, "lockedImage") && On(locked, "revealedPanel") && !On(locked, "hiddenPanel"));
            Assert.True(On(hidden, "hiddenPanel") && !On(hidden, "lockedImage"));
            // 2 of 5 cards gives two filled pips followed by three empty ones.
            Assert.Equal("FFEEE", string.Concat(locked.GetComponentsInChildren<InventorySlotPipElement>().Select(p => On(p, "filledPip") ? 'F' : 'E'))); // 2 of 5 cards

            // no loadout made yet: the default (second gadget, then first) is equipped and saved as loadout 1
            u.Server.GetPlayerRecord(u.Server.RefreshPlayer);
            Assert.True(W.Wait(() => InventoryManager.UnfilteredGadgetLoadout[0] != null));
            // Slot 0 takes the second owned gadget and slot 1 the first, and the server stores
            // that order as loadout 1.
            Assert.Equal(new[] { "g01002", "g01001" }, InventoryManager.CurrentGadgetLoadout.Select(g => g.friendlyId));
            lock (srv.State) Assert.Equal(new[] { "g01002", "g01001" }, me.GadgetLoadouts[1]);
            // the refreshed player also fills the currency tab: crystals from the player, tokens from the token records
            List<InventorySlotElement> Coins() => Get<List<InventorySlotElement>>(Get<InventoryCurrencyView>(menu, "currencyView"), "slotElements");
            Assert.True(W.Wait(() => Coins()?.Count == 2));
            // Crystals 20 come from the player and 2 treasure tokens from the token records, one
            // slot each.
            Assert.Equal(new[] { 20, 2 }, Coins().Select(e => e.Quantity));
            // the token's info button opens the token panel; before the tutorial ends the way to the vending machine shows a notice instead
            var tokens = ScriptableObject.CreateInstance<TokenDataCollection>(); var gold = ScriptableObject.CreateInstance<TokenData>(); Set(gold, "type", TokenRecord.Type.treasure); Set(tokens, "collection", new[] { gold });
            Set(SingleMonoBehaviour<DataCollectionManager>.instance, "tokenDataCollection", tokens);
            PersistantSingletonMonobehaviour<NUXManager>.instance = null; Set(Add<NUXManager>(), "nUXSequence", new List<NUXTarget>());
            SingleWindow<MiniGame.GenericNotificationManager>.instance = null; var notice = Scene<MiniGame.GenericNotificationManager>();
            var wallet = Get<InventoryCurrencyView>(menu, "currencyView"); var info = Get<InventoryInfoElement>(wallet, "infoElement");
            // The info element gets slot data, colours and a filled card background before the
            // token's info button is pressed.
            Set(info, "slotData", ScriptableObject.CreateInstance<InventorySlotData>()); Set(info, "slotColorData", ScriptableObject.CreateInstance<InventorySlotColorData>()); Fill(Get<Component>(info, "slotBackground"), 0); // the panel's card art
            Get<ButtonEvent>(Coins()[1], "infoButton").onClick[0].Invoke();
            Assert.Equal(("Golden", "2"), (Get<TMPro.TextMeshProUGUI>(info, "headerText").text, Get<TMPro.TextMeshProUGUI>(info, "bodyText").text));
            // The menu is parented under an object named tier2 before the vending-machine button
            // is pressed.
            menu.transform.SetParent(new GameObject("tier2", typeof(RectTransform)).transform); // the inventory's canvas tier
            wallet.UE_GoToVendingMachine();
            Assert.StartsWith("Keep playing to unlock", Get<TMPro.TextMeshProUGUI>(Get<object>(notice, "_components"), "topText").text);
            // open the inventory on the gadgets tab, swap the two and close: the loadout is saved
            menu.PushGadgetsView();
            Assert.True(menu.IsOpen && Get<EvviNex.UGenToggle[]>(menu, "toggles")[0].Toggle.isOn);
            // the loadout slots show the equipped gadgets; tap slot 0, then the gadget worn in slot 1: the two swap
            var slots = Get<CanvasGroup>(view, "loadoutView").GetComponentsInChildren<InventoryLoadoutElement>();
            string Shown(int i) => slots[i].PrimaryCardImage.sprite?.name;
            Assert.Equal(("1-2", "1-1", null), (Shown(0), Shown(1), Shown(2)));
            SingleMonoBehaviour<AdManager>.instance = null; Add<AdManager>(); // no rental running
            slots[0].UE_OnButtonClicked();
            Assert.True(slots[0].IsTapToSelect && !slots[1].IsTapToSelect);
            // Slot 0 is selected, so the info button on gadget 1-1 moves it into that slot, and
            // 1-2 moves to slot 1 instead of being shown twice.
            Get<ButtonEvent>(Slot(view, "1-1"), "infoButton").onClick[0].Invoke();
            Assert.Equal(new[] { "g01001", "g01002" }, InventoryManager.CurrentGadgetLoadout.Select(g => g.friendlyId));
            Assert.Equal(("1-1", "1-2", false), (Shown(0), Shown(1), slots[0].IsTapToSelect));
            // with nothing selected a tap opens the gadget's card instead; a locked gadget never fills a slot
            slots[2].UE_OnButtonClicked(); Get<ButtonEvent>(Slot(view, "2-1"), "infoButton").onClick[0].Invoke();
            Assert.True(InventoryManager.UnfilteredGadgetLoadout[2] == null && !slots[2].IsTapToSelect);
            menu.Pop();
            // Popping the menu sends the swapped order, which the wait checks on the server.
            Assert.True(W.Wait(() => { lock (srv.State) return me.GadgetLoadouts[1].SequenceEqual(new[] { "g01001", "g01002" }); }));

            // the info card of the half-crafted gadget: buy the 3 missing cards (2 pips each) with crystals; the card's price is what the server charges
            SingleWindow<VendingMachineMenu>.instance = null; Scene<VendingMachineMenu>(); // refreshed after a claim
            // The purchase button gets a ButtonEvent, because the invoke below goes through its
            // click list.
            var card = Scene<InventoryGadgetInfoMenuController>(c => Get<InventorySlotPurchaseButton>(c, "purchaseToUnlockAndOwnButton").gameObject.AddComponent<ButtonEvent>());
            var rec = InventoryManager.GetGadgetRecordByFriendlyId("g02001");
            // 5 cards needed − 2 held = 3 missing cards × 2 pips per card × 2 crystals per pip =
            // 12.
            Assert.Equal(12, rec.CrystalPriceValue);
            card.Push(rec);
            Get<InventorySlotPurchaseButton>(card, "purchaseToUnlockAndOwnButton").ButtonEvent.onClick[0].Invoke();
            Assert.True(W.Wait(() => { lock (srv.State) return me.Gadgets.Contains("g02001"); }));
            // 20 − 12 = 8 crystals remain once the server has granted the gadget.
            lock (srv.State) Assert.Equal(20 - 12, me.Crystals);
            Assert.True(W.Wait(() => InventoryManager.GetGadgetRecordByFriendlyId("g02001").State == GadgetState.OWNED));
            Assert.True(W.Wait(() => !On(Slot(view, "2-1"), "lockedImage")));
        }

        // The part info card over the inventory, the store and the catalog: one red part (block record json), its skus and the player's cards.
        (MarketplaceController, InventoryGizmoStatsBlocksInfoMenuController, VoxelMetadata) PartCard(string blockJson, Action edit)
        {
            // The gizmo data is read before ResetInventory replaces the data collection manager,
            // and it is put back on the new one further down.
            Tests.Gameplay.G9_Tests.GizmoData(); var gizmoData = SingleMonoBehaviour<DataCollectionManager>.instance.GizmoData; // a stat block for the red block
            ResetInventory(); M5_Tests.Ui<PersonalProfileWidget>();
            var red = M6_Tests.Block("red", VoxelType.blockRed, 1, 0); red.VoxelCategories = new List<VoxelCategories>(); M6_Tests.ResetCatalog(red);
            // The prefab table is sized so the red block type's index is its last entry, holding
            // the only shape.
            var shape = EngineHost.MakePrefab(new GameObject("redBlock")); shape.AddComponent<VoxelData>().voxelType = VoxelType.blockRed; var shapes = new GameObject[(int)VoxelType.blockRed + 1]; shapes[(int)VoxelType.blockRed] = shape;
            M6_Tests.SetStatic<SaveLoadManager>("prefabs", shapes);
            lock (srv.State)
            {
                me.Appearance = Newtonsoft.Json.JsonConvert.SerializeObject(new AvatarOutfitData { itemIDs = new int[11], altIDs = new int[11], primaryDyeIDs = new int[11], teamDyeIDs = new int[11] });
                // The caller's edit runs inside the same lock as the block catalog entry, so it
                // can change the player, settings and SKUs; SKU 12 sells one red part for 50
                // credits.
                srv.BlockCatalog.Add(JObject.Parse(blockJson)); edit();
                srv.Skus[12] = JObject.Parse("{id:12,prices:[{id:120,credit:{base_price:50}}],package:{blocks:{red:1}},content:{en:{title:'Red part'}}}");
            }
            var market = M1_StoreTests.Store();
            var menu = Menu(); var dcm = SingleMonoBehaviour<DataCollectionManager>.instance;
            // The metadata collection's static instance is read by reflection, its block groups
            // emptied, and it is then handed to the data collection manager.
            Set(dcm, "gizmoDataCollection", gizmoData); var parts = (VoxelMetadataCollection)typeof(VoxelMetadataCollection).GetField("m_instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            parts.blockGroupData = new BlockGroup[0]; Set(dcm, "voxelMetadataCollection", parts);
            Set(dcm, "inventorySlotColorDataCollection", Coll<InventorySlotColorDataCollection, InventorySlotColorData>(ScriptableObject.CreateInstance<InventorySlotColorData>())); // the common rarity's colours
            SingleMonoBehaviour<DataCollectionManager>.instance.InventorySlotColorData.GetData(0).InnerGradient = new Gradient();
            M2_Tests.Scene<UIManager>();
            Config.starterGizmoBlocks = "{}"; Daldatec.Catalog.Voxels.IsInitialized = false;
            u.Server.GetPlayerRecord(u.Server.RefreshPlayer);
            // Waits for both the marketplace records and the SKU lookup that maps the red block to
            // a SKU.
            Assert.True(W.Wait(() => market.IsInitialized && SkuData.BlockIdToSku.ContainsKey("red")));
            Daldatec.Catalog.Voxels.OnStartup(); // the part catalog and the player's cards
            // The wait ends once the catalog data and the player's cards have been copied onto the
            // red metadata: the stats description, the cards required (0 when the JSON has none),
            // the card count and the credits.
            Assert.True(W.Wait(() => red.GizmoStatsDescription != null && red.cards_required == ((int?)JObject.Parse(blockJson)["cards_required"] ?? 0) && red.cards == me.BlockCards.GetValueOrDefault("red") && LoginManager.player.credits == me.Credits));
            menu.PushGadgetsView();
            var card = Scene<InventoryGizmoStatsBlocksInfoMenuController>(c =>
            {
                foreach (var b in new[] { "purchaseToUnlockAndOwnButton", "purchaseToOwnButton", "buyMoreGizmoStatsBlocksButton" }) Get<InventorySlotPurchaseButton>(c, b).gameObject.AddComponent<ButtonEvent>();
                // A stat row's slider gets foreground and background images, one per graphic
                // field.
                var bar = Get<GraphicFillSlider>(Get<InventoryGizmoStatElement>(c, "inventoryGizmoStatElementPrefab"), "gizmoStatSlider"); // a stat row's bar and its two images
                foreach (var g in new[] { "foregroundGraphic", "backgroundGraphic" }) { var i = new GameObject(g).AddComponent<UnityEngine.UI.Image>(); i.transform.SetParent(bar.transform); Set(bar, g, i); }
            });
            return (market, card, red);
        }

        /// <summary>
        /// Clicks one of the card's purchase buttons through its ButtonEvent.
        /// </summary>
        static void Click(Component card, string button) => Get<InventorySlotPurchaseButton>(card, button).ButtonEvent.onClick[0].Invoke();

        [Fact]
        public void M2_PartCardCompletesItsPipsWithCrystals()
        {
            // 5 cards needed − 2 held = 3 × 2 pips × 1 crystal = 6, so confirming takes the player
            // from 20 to 14 crystals.
            var (market, card, red) = PartCard("{id:'red',group:'parts',ff_unlock:1,cards_required:5,card_cost:2,content:{en:{title:'Red part',desc:'Sturdy'}}}", () =>
            {
                me.BlockCards["red"] = 2; srv.State.Settings["BLOCK.PIP.PRICE.SKU"] = 9; srv.Skus[9] = JObject.Parse("{id:9,prices:[{id:90,crystal:{base_price:1}}]}");
            });
            Assert.Equal((GizmoStatsBlockState.UNLOCKED, 6), (red.GizmoStatsBlockState, red.CrystalPriceValue));
            card.Push(red);
            Get<InventorySlotPurchaseButton>(card, "purchaseToUnlockAndOwnButton").ButtonEvent.onClick[0].Invoke(); // the completion offer opens
            Assert.True(market.IsPurchaseConfirmModalOpen);
            Get<PurchasableDisplay>(SingleWindow<ModalWindow>.instance.ActiveModalContent, "display").ConfirmPurchase();
            // Buying the missing pips also completes the part: the player owns one red block and
            // holds all 5 cards.
            Assert.True(W.Wait(() => { lock (srv.State) return me.Crystals == 14 && me.Blocks.GetValueOrDefault("red") == 1; }));
            Assert.True(W.Wait(() => red.owned && red.cards == 5 && red.GizmoStatsBlockState == GizmoStatsBlockState.OWNED));
            lock (srv.State) Assert.Equal((14, 1), ((int)me.Crystals, me.Blocks["red"])); // the card's follow-up pip request is refused: no pips left
        }

        [Fact]
        public void M2_PartCardBuysWithCreditsThenBuysMore()
        {
            // 70 credits and one red part owned; at 50 credits each, one more can be bought.
            var (market, card, red) = PartCard("{id:'red',group:'parts',ff_unlock:1,content:{en:{title:'Red part',desc:'Sturdy'}}}", () => { me.Credits = 70; me.Blocks["red"] = 1; srv.Specials.Add(JObject.Parse("{id:1,kind:'rename',sku:12}")); });
            TMPro.TextMeshProUGUI held = Get<TMPro.TextMeshProUGUI>(card, "gizmoStatsBuyMoreBackpackText");
            Assert.True(W.Wait(() => InventoryManager.GetGizmoBlockQty("red") == 1)); card.Push(red);
            Assert.Equal((true, "x1"), (red.owned, held.text));
            Assert.True(Get<Component>(card, "gizmoStatsBlocksBuyMorePanel").gameObject.activeSelf); // owned: buy more is offered
            Click(card, "purchaseToOwnButton"); // owned parts are not sold again through this button
            Click(card, "buyMoreGizmoStatsBlocksButton");
            Assert.True(market.IsPurchaseConfirmModalOpen);
            Get<PurchasableDisplay>(SingleWindow<ModalWindow>.instance.ActiveModalContent, "display").ConfirmPurchase();
            Assert.True(W.Wait(() => held.text == "x2"));
            // 70 − 50 = 20 credits and 2 parts.
            lock (srv.State) Assert.Equal((20L, 2), (me.Credits, me.Blocks["red"]));
            SingleWindow<ModalWindow>.instance.Pop();
            Click(card, "buyMoreGizmoStatsBlocksButton"); // 20 credits left: the credit store opens instead
            // 20 credits is less than the 50 price, so buy more opens the currency store instead
            // of the confirm modal.
            Assert.True(market.IsCurrencyModalOpen && !market.IsPurchaseConfirmModalOpen);
        }

        // An end-of-match part reward's details: the part's card opens and the tile shows the part's price.
        [Fact]
        public void M2_EndOfMatchPartRewardShowsItsCardAndPrice()
        {
            var (_, card, red) = PartCard("{id:'red',group:'parts',ff_unlock:1,cards_required:5,content:{en:{title:'Red part',desc:'Sturdy'}}}", () => me.BlockCards["red"] = 2);
            // The progress element is made into a prefab after its rarity graphic is set, and the
            // reward tile uses it as its unlock-progress prefab.
            var piece = M5_Tests.Ui<EndOfMatchRewardProgressElement>(p => Set(Get<object>(p, "_components"), "rarityColoredGraphic", p.gameObject.AddComponent<UnityEngine.UI.Image>())); EngineHost.MakePrefab(piece.gameObject);
            var tile = M5_Tests.Ui<EndOfMatchReward>(r => { Set(Get<object>(r, "_prefabs"), "unlockProgressElement", piece); Set(Get<object>(r, "_components"), "borderGraphic", r.gameObject.AddComponent<UnityEngine.UI.Image>()); });
            // Shown as a part with 2 of 5 cards.
            tile.PopulateAsBlockProgressive(red, 2, 5, false, "red");
            tile.UE_ShowRewardDetails();
            Assert.True(card.isPushed);
            Assert.EndsWith("> 50", Get<TMPro.TextMeshProUGUI>(Get<object>(tile, "_components"), "purchasePrice").text); // the part sku's 50 credits
        }

        [Fact]
        public void M2_EndOfMatchGadgetRentalTakesALoadoutSlot()
        {
            ResetInventory();
            lock (srv.State)
            {
                // Four catalog gadgets, two of them owned, an empty loadout 1, and the tutorial
                // completed.
                srv.GadgetCatalog.AddRange(new[] { Gadget("g00000", 0, 0), Gadget("g01001", 1, 1), Gadget("g01002", 1, 1), Gadget("g02001", 2, 5) }); me.Gadgets.AddRange(new[] { "g01001", "g01002" }); me.GadgetLoadouts[1] = new List<string>();
                me.States.Add((int)PlayerState.CompletedNUX); me.Appearance = Newtonsoft.Json.JsonConvert.SerializeObject(new AvatarOutfitData { itemIDs = new int[11], altIDs = new int[11], primaryDyeIDs = new int[11], teamDyeIDs = new int[11] });
            }
            M6_Tests.ResetCatalog(); TokenRecord.all = new TokenRecord[0]; Add<MarketplaceController>();
            var menu = Menu();
            InventoryManager.InitializeGadgetsOnStartup();
            // Three records: the tier-0 gadget is dropped from the four.
            Assert.True(W.Wait(() => InventoryManager.GadgetRecordCache?.Length == 3));
            u.Server.GetPlayerRecord(u.Server.RefreshPlayer);
            Assert.True(W.Wait(() => InventoryManager.UnfilteredGadgetLoadout[0] != null));
            // A copy of the loadout before the rental, compared with the loadout after the rental
            // ends.
            var mine = InventoryManager.UnfilteredGadgetLoadout.ToArray();
            // the match ends: the host's rewards offer the third gadget for ten minutes, for an ad
            PersistantSingletonMonobehaviour<NUXManager>.instance = null; M5_Tests.Ui<NUXManager>(active: false); SingleWindow<VendingMachineMenu>.instance = null; M5_Tests.Ui<VendingMachineMenu>(active: false);
            // The network manager is created disabled, and its end-of-match RPC is then called
            // directly.
            NetworkManager.instance = null; EngineHost.Build(() => new GameObject("net").AddComponent<NetworkManager>().enabled = false);
            SingleWindow<EndOfMatchRewardsManager>.instance = null; MatchEndController.instance = null;
            var screen = M5_Tests.Ui<EndOfMatchRewardsManager>(w => { var c = Get<object>(w, "_components"); foreach (var f in new[] { "creditReward", "equipmentReward", "equipmentSubstitubeReward", "rentalReward", "dummyReward", "xpReward" }) Set(c, f, M5_Tests.Ui<EndOfMatchReward>());
                var row = new GameObject("row"); row.transform.SetParent(w.transform); Get<Component>(c, "dummyReward").transform.SetParent(row.transform); }, active: false);
            var credits = new PackageYield { kind = "currency.credits", pkey = "credits", quantity = 40 };
            // One record for this player: 40 credits as the reward and again as the bonus, plus an
            // ad reward whose preview is gadget g02001.
            NetworkManager.instance.RpcSendMatchEndRewards(BinaryUtils.Serialize(new[] { new MatchRewardsRecord { player = me.Ugid, rewards = new[] { credits }, bonus = new[] { credits }, ad_reward = new ItemPackageRecord(), ad_reward_preview = new ItemPackageRecord { gadgets = new[] { "g02001" } } } }));
            QualityManager.memory = QualityManager.Memory.high; LoginManager.wwwsInFlight = 0; SingleMonoBehaviour<AdManager>.instance = null; var ads = Add<AdManager>();
            M5_Tests.Ui<MatchEndController>().UE_Display();
            var rental = Get<EndOfMatchReward>(Get<object>(screen, "_components"), "rentalReward");
            Assert.True(rental.gameObject.activeSelf && Get<GameObject>(Get<object>(rental, "_components"), "adButton").activeSelf);
            SingleWindow<InventoryGadgetInfoMenuController>.instance = null; var card = Scene<InventoryGadgetInfoMenuController>(c => Get<InventorySlotPurchaseButton>(c, "purchaseToUnlockAndOwnButton").gameObject.AddComponent<ButtonEvent>());
            card.gameObject.SetActive(false);
            // Claiming the rental waits for an ad, so after 30 steps with no video ready the card
            // is still closed.
            screen.UE_RentalClaim();
            EngineHost.Step(30);
            Assert.False(card.isPushed); // no ad ready yet
            IronSource.Agent.TestMakeRewardedVideoReady();
            Assert.True(W.Wait(() => card.isPushed)); // the ad played: the gadget's card offers it
            Get<UnityEngine.UI.Button>(card, "rentalButton").onClick.Invoke(); // equip
            Assert.True(ads.RentalActive && !card.isPushed);
            // The loadout had two gadgets, so the rental goes into the empty slot 2.
            Assert.Equal("g02001", InventoryManager.UnfilteredGadgetLoadout[2].friendlyId); // into the free third slot
            ads.StopRentalTimer(); // over: the slot is free again
            // Ending the rental restores the saved loadout entry by entry, with slot 2 empty
            // again.
            Assert.Equal(mine.Select(g => g?.friendlyId), InventoryManager.UnfilteredGadgetLoadout.Select(g => g?.friendlyId));
        }

        [Fact]
        public void M2_AdminGrantedTokensReachTheWallet()
        {
            // Admin rights are needed for the tool, and key 4 starts at 1 token.
            lock (srv.State) { me.IsAdmin = true; me.Tokens[4] = 1; }
            MarketplaceController.instance = null; Add<MarketplaceController>(); SingleWindow<VendingMachineMenu>.instance = null; var wallet = M5_Tests.Ui<VendingMachineMenu>(active: false);
            var tool = M5_Tests.Ui<CheatAdminTool>();
            var c = Get<object>(tool, "_components");
            void In(string field, string text) => Get<TMPro.TMP_InputField>(c, field).text = text;
            In("basicTokenInput", "3"); In("commonTokenInput", "2"); In("treasureInput", "0"); // a zero count sends nothing
            tool.UE_Apply();
            // Key 4 ends at 4, the 1 seeded plus the 3 entered, and key 1 ends at 2.
            Assert.True(W.Wait(() => { lock (srv.State) return me.Tokens.GetValueOrDefault(4) == 4 && me.Tokens.GetValueOrDefault(1) == 2; }));
            lock (srv.State) Assert.False(me.Tokens.ContainsKey(5));
            // Clearing the token records makes the counts below come only from the wallet's
            // refresh.
            TokenRecord.all = null;
            wallet.Refresh(); // the wallet asks for the tokens again
            Assert.True(W.Wait(() => TokenRecord.CountFromType(4) == 4 && TokenRecord.CountFromType(1) == 2));
        }

        [Fact]
        public void M2_LoadoutDefaultsRentalsAndRefusals()
        {
            ResetInventory();
            GadgetRecord a = new GadgetRecord { gadget = "g01001" }, b = new GadgetRecord { gadget = "g01002" }, rent = new GadgetRecord { gadget = "g02001" };
            InventoryManager.GadgetRecordCache = new[] { a, b };
            // With every slot empty, the loadout is filled by default with the second record, then
            // the first.
            Assert.Equal(new[] { b, a }, InventoryManager.CurrentGadgetLoadout); // all slots empty: the defaults fill slots 0 and 1
            InventoryManager.RentGadget(rent); // a free slot takes the rental, nothing is set aside
            Assert.Same(rent, InventoryManager.UnfilteredGadgetLoadout[2]);
            // Restoring takes the rental out of slot 2 and leaves the two defaults untouched.
            InventoryManager.RestoreCachedGadget();
            Assert.Equal(new[] { b, a, null }, InventoryManager.UnfilteredGadgetLoadout);
            // the server refuses a loadout naming a gadget the player does not own
            LoginManager.player = new ServerPlayer { ugid = me.Ugid };
            ErrorMap err = null;
            u.Server.PostUpdateGadgetLoadout(1, new[] { "g01001" }, null, e => err = e);
            Assert.True(W.Wait(() => err != null));
            lock (srv.State) Assert.False(me.GadgetLoadouts.ContainsKey(1));
        }
    }
}
