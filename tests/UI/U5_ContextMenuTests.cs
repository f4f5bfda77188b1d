/*
 * Runs a local game server with an admin player and a second player, and logs the client in as the
 * admin. It then opens an admin index whose rows come from levels written straight into the server
 * state. Each test seeds levels, opens the index and waits for the expected number of active rows.
 * It then drives a row's context menu or the action modal and polls the server state until the
 * change shows up. Server state is read and written under its lock throughout. Dispose clears the
 * admin flag and the cached level records and stops the server.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.UI
{
    // The admin index row's context menu (actions fitting the level's status) and the action modal's other dialogs.
    public class U5_ContextMenuTests : EngineTest
    {
        /// <summary>
        /// Each test instance starts its own server, which Dispose stops.
        /// </summary>
        readonly GameServer.Server srv = GameServer.Server.Start();
        readonly GameServer.PlayerRec me, bob;
        AdminIndexController index;

        public U5_ContextMenuTests()
        {
            lock (srv.State)
            {
                me = srv.State.CreatePlayer("Admin"); me.IsAdmin = true;
                bob = srv.State.CreatePlayer("Bob");
                // The admin's new token becomes the client's login token; the client-side user id
                // and admin flag are set to match below.
                LoginManager.SetToken(srv.State.NewToken(me), true);
            }
            LoginManager.user.ugid = me.Ugid; LoginManager.isAdmin = true;
            Add<u.Server>();
        }

        public override void Dispose() { LoginManager.isAdmin = false; SaveLoadManager.levelRecordCache = new LevelRecord[0]; srv.Stop(); base.Dispose(); }

        /// <summary>
        /// Polls the condition through N1_Tests.Wait, for up to 8000 ms by default.
        /// </summary>
        static bool Wait(Func<bool> c, int ms = 8000) => Tests.Network.N1_Tests.Wait(c, ms);

        /// <summary>
        /// Inserts a level under the next id, owned by Bob. A live level gets an activation time, a
        /// pending one none. Returns the id so tests can look the record up again.
        /// </summary>
        int Level(string title, bool live, params string[] tags)
        {
            lock (srv.State) { var id = srv.State.NextId(); srv.State.Levels[id] = new GameServer.LevelRec { Id = id, Owner = bob.Ugid, Title = title, Tags = tags.ToList(), CreatedAt = GameServer.State.Now(), UpdatedAt = GameServer.State.Now(), ActivatedAt = live ? GameServer.State.Now() : null }; return id; }
        }

        // The admin scene: the index (a CanvasGroup, its grid of row prefabs each with a context menu, the action modal), listing all levels.
        void Open(int rows)
        {
            SingleMonoBehaviour<SaveLoadManager>.instance = null; Add<SaveLoadManager>();
            SingleMonoBehaviour<UIManager>.instance = null; Add<UIManager>();
            new GameObject("events").AddComponent<UnityEngine.EventSystems.EventSystem>(); System.IO.Directory.CreateDirectory(FileLocations.levelPath); // made once at start-up
            // The row prefab's AdminIndexElement has its serialized references filled, including
            // the context menu that Shown reads.
            var row = EngineHost.CreatePrefab("row", typeof(RectTransform), typeof(AdminIndexElement));
            Tests.Meta.M2_Tests.Fill(row.GetComponent<AdminIndexElement>());
            // The controller's object stays inactive while the grid, modals and hidden modes are
            // assigned. It is switched on only after the singleton slot is cleared.
            var go = new GameObject("Admin"); go.SetActive(false); go.AddComponent<CanvasGroup>();
            index = go.AddComponent<AdminIndexController>();
            index.hiddenGameModes = new GameObject[0]; index.gridView = go.AddComponent<LevelScrollList>(); Set(index.gridView, "elementPrefab", row);
            index.multiActionModal = new GameObject("multi").AddComponent<LevelAdminActions>();
            // The action modal gets two quick-match toggles, "qm" at index 0 and "qmai" at index
            // 1, which the tests address by index.
            index.actionModal = Tests.Gameplay.G1_Tests.Place<AdminActionModal>(m => Set(m, "quickMatchOptions", new[] { Toggle("qm"), Toggle("qmai") }));
            index.actionModal.gameObject.SetActive(false);
            SingleWindow<AdminIndexController>.instance = null; go.SetActive(true);
            Assert.True(Wait(() => index.gridView.MenuItems.Count(m => m.activeSelf) == rows)); // the list on opening: all levels
        }

        static UnityEngine.UI.Toggle Toggle(string n) => new GameObject(n).AddComponent<UnityEngine.UI.Toggle>();

        /// <summary>
        /// Picks the first active row whose title label equals the given text.
        /// </summary>
        AdminIndexElement Row(string t) => index.gridView.MenuItems.Select(m => m.GetComponent<AdminIndexElement>()).First(r => r.gameObject.activeSelf && Get<TextMeshProUGUI>(r, "title").text == t);

        static string[] Shown(AdminIndexElement row)
        {
            var menu = Get<AdminContextMenuController>(row, "contextMenu");
            // Lists the context menu's private GameObject fields that are currently active, sorted
            // by name, so each assert compares against an alphabetical list.
            return typeof(AdminContextMenuController).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly)
                .Where(f => f.GetValue(menu) is GameObject { activeSelf: true }).Select(f => f.Name).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void U5_RowContextMenuOffersTheFittingActionsAndRetagsTheLevel()
        {
            // Castle is pending, while Arena is live and tagged ranked and pc.
            var castle = Level("Castle", false); var arena = Level("Arena", true, "ranked", "pc");
            // Moat is pending and then marked rejected in the server state.
            lock (srv.State) srv.State.Levels[Level("Moat", false)].RejectedAt = GameServer.State.Now();
            Open(3);
            Row("Castle").AdminContextMenu(); // pending: approve or reject only (edit is always there)
            Assert.Equal(new[] { "approveForGeneral", "approveForQuickmatch", "edit", "reject" }, Shown(Row("Castle")));
            Row("Moat").AdminContextMenu();
            Assert.Equal(new[] { "approveForGeneral", "approveForQuickmatch", "edit" }, Shown(Row("Moat"))); // rejected: approvable again
            Row("Arena").AdminContextMenu(); // published: one of each add/remove pair, by its tags
            // For Arena's tags, pc and ranked get a remove entry, and every tag it lacks gets an
            // add entry.
            Assert.Equal(new[] { "addToFeatured", "addToMobile", "addToPlayground", "addToQuickmatch", "addToRace", "addToRampage", "edit", "removeFromPC", "removeFromRanked" }, Shown(Row("Arena")));
            var menu = Get<AdminContextMenuController>(Row("Arena"), "contextMenu");
            Assert.True(menu.gameObject.activeSelf);
            // Opening the menu makes it the event system's selected object.
            Assert.Same(menu.gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);

            // Holds the right mouse button for one step at a point far off the panel.
            Input.mousePosition = new Vector3(-500, -500); Input.SetMouseButton(1, true); EngineHost.Step(1); Input.SetMouseButton(1, false);
            Assert.False(menu.gameObject.activeSelf); // a click outside closes it

            Row("Arena").AdminContextMenu(); Row("Arena").RemoveFromRanked(); // the menu's button: the tag leaves the live level, the list is fetched again
            Assert.True(Wait(() => { lock (srv.State) return srv.State.Levels[arena].Tags.SequenceEqual(new[] { "pc" }); }));
            // The refetched list shows Arena's record without ranked, and the menu then offers
            // addToRanked.
            Assert.True(Wait(() => index.gridView.MenuItems.Any(m => m.activeSelf && m.GetComponent<AdminIndexElement>().LevelRecord is { isRanked: false, title: "Arena" })));
            Row("Arena").AdminContextMenu();
            Assert.Contains("addToRanked", Shown(Row("Arena")));

            Row("Castle").AdminContextMenu(); Row("Castle").UE_RejectSelectedLevel(); // reject, from its menu
            Assert.True(Wait(() => { lock (srv.State) return srv.State.Levels[castle].RejectedAt != null; }));
        }

        // The action modal's other dialogs: delete, feature, remove from quick match (only the tags it has, accept needs one ticked), reject.
        [Fact]
        public void U5_ActionModalFeaturesUnlistsRejectsAndDeletes()
        {
            var arena = Level("Arena", true, "quickmatch", "race"); var castle = Level("Castle", false); var moat = Level("Moat", true);
            Open(3);
            var modal = index.actionModal; var group = index.GetComponent<CanvasGroup>();
            T M<T>(string f) => Get<T>(modal, f);
            // Clicks accept, then checks that the modal has closed and the index is interactable
            // again.
            void Accept() { M<UnityEngine.UI.Button>("acceptButton").onClick.Invoke(); Assert.True(group.interactable && !modal.gameObject.activeSelf); }

            Row("Moat").OpenDeleteDialog(); // first, while the records delete looks up are the listed ones (each accept below fetches them again)
            Assert.Equal("Delete", M<TextMeshProUGUI>("acceptButtonLabel").text);
            Accept();
            Assert.True(Wait(() => { lock (srv.State) return srv.State.Levels[moat].DeletedAt != null; }));

            Row("Arena").OpenAddToFeaturedDialog();
            Assert.Equal("Feature this DALDATEC", M<TextMeshProUGUI>("header").text);
            Accept();
            // Featuring sets the level's feature list to exactly "staff".
            Assert.True(Wait(() => { lock (srv.State) return srv.State.Levels[arena].Feature.SequenceEqual(new[] { "staff" }); }));

            Row("Arena").OpenRemoveFromQuickmatchDialog();
            var opts = M<UnityEngine.UI.Toggle[]>("quickMatchOptions");
            // While the modal is open the index is not interactable. Only the "qm" toggle shows,
            // ticked, because Arena's only quick-match tag is quickmatch.
            Assert.True(!group.interactable && opts[0].gameObject.activeSelf && opts[0].isOn && !opts[1].gameObject.activeSelf);
            // The Step lets the modal react to the toggle before the accept button is checked.
            opts[0].isOn = false; EngineHost.Step(1);
            Assert.False(M<UnityEngine.UI.Button>("acceptButton").interactable); // nothing ticked: no accept
            opts[0].isOn = true; EngineHost.Step(1);
            Accept();
            // Removing quickmatch leaves race as Arena's only tag.
            Assert.True(Wait(() => { lock (srv.State) return srv.State.Levels[arena].Tags.SequenceEqual(new[] { "race" }); }));

            Row("Castle").OpenRejectDialog();
            // The reject dialog shows its reject group before accepting.
            Assert.True(M<GameObject>("rejectGroup").activeSelf);
            Accept();
            Assert.True(Wait(() => { lock (srv.State) return srv.State.Levels[castle].RejectedAt != null; }));
        }

        // Approving for quick match after a remove dialog hid a toggle: both toggles are offered again, and the level is published too.
        [Fact]
        public void U5_ApproveForQuickmatchOffersBothTogglesAndPublishes()
        {
            Level("Arena", true, "quickmatch"); var keep = Level("Keep", false);
            Open(2);
            var modal = index.actionModal; var opts = Get<UnityEngine.UI.Toggle[]>(modal, "quickMatchOptions");
            // The remove dialog hides the second toggle for a level tagged only quickmatch; the
            // modal is closed without accepting.
            Row("Arena").OpenRemoveFromQuickmatchDialog(); modal.Close();
            Row("Keep").OpenApproveQuickmatchDialog();
            Assert.True(opts[1].gameObject.activeSelf);
            opts[1].isOn = true; Get<UnityEngine.UI.Button>(modal, "acceptButton").onClick.Invoke();
            // Ticking the second toggle on approve both activates Keep and gives it the
            // quickmatchai tag.
            Assert.True(Wait(() => { lock (srv.State) return srv.State.Levels[keep].ActivatedAt != null && srv.State.Levels[keep].Tags.Contains("quickmatchai"); }));
        }
    }
}
