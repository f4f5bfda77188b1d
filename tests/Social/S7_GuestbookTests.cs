/*
 * Runs the guestbook menu against a local game server. The first test makes the client a visitor
 * in another player's home room, picks emojis on the buttons, and checks three things: the
 * four-emoji limit, that a second post inside the edit window updates the same entry, and that a
 * post after the window makes a new one. The second test seeds two entries and opens the menu
 * outside any room, which gives the owner's list of visitors. Every read or write of the server's
 * records happens under `srv.State`'s lock, and the asserts wait on the server because posts are
 * sent asynchronously.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Social
{
    public class S7_Tests : EngineTest
    {
        /// <summary>
        /// The first test overwrites the static start mode, so its value is captured here and put
        /// back in Dispose.
        /// </summary>
        readonly StartMode mode = NetworkManager.startMode;
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own server and
        /// Dispose stops it.
        /// </summary>
        readonly GameServer.Server srv = GameServer.Server.Start();
        public override void Dispose() { NetworkManager.startMode = mode; Photon.Pun.PhotonNetwork.Disconnect(); srv.Stop(); base.Dispose(); }

        [Fact]
        public void S7_VisitorEntryWithEditWindow()
        {
            GameServer.PlayerRec olga, ada;
            lock (srv.State)
            {
                olga = srv.State.CreatePlayer("Olga"); ada = srv.State.CreatePlayer("Ada");
                // The level id is positive here, while the client's active level uses the negated
                // id.
                srv.State.Levels[77] = new GameServer.LevelRec { Id = 77, Owner = olga.Ugid, IsHome = true, Title = "Olga's home" };
                // Signs in as the visitor by storing a server-issued token and setting the
                // matching local ugid.
                LoginManager.SetToken(srv.State.NewToken(ada), true); LoginManager.user.ugid = ada.Ugid;
            }
            Add<u.Server>();
            // Visiting Olga's personal home: in her room, so the window is the visitor's.
            NetworkManager.startMode = StartMode.personalDaldatec;
            // Each Photon call is followed by a Step so that the engine processes it before the
            // next call.
            Photon.Pun.PhotonNetwork.ConnectUsingSettings(); EngineHost.Step();
            // Building the room name from the personal prefix and the owner's ugid puts the client
            // in the owner's home.
            Photon.Pun.PhotonNetwork.JoinOrCreateRoom(NetworkManager.prefixPersonalDaldatec.ToString() + olga.Ugid, null, null); EngineHost.Step();
            // Clears windows and the modal singleton that earlier tests may have left behind.
            WindowManager.stack.Clear(); SingleWindow<ModalWindow>.instance = null; Add<ModalWindow>().gameObject.SetActive(false);
            SaveLoadManager.active = new LevelRef("Olga's home", -77);   // homes are stored negated
            // Each emoji's server name is its enum name, which is why entries read "bear", "happy"
            // and so on. The button order follows the returned array: index 1 is sad, 3 is bear
            // and 4 is bee.
            var emotes = Emojis();
            // The object stays inactive, so Unity does not run the component's Awake or OnEnable.
            // This test calls the menu's methods directly instead.
            var go = new GameObject("Guestbook"); go.SetActive(false);
            var gb = go.AddComponent<GuestbookMenuController>(); SingleWindow<GuestbookMenuController>.instance = gb;
            var label = new GameObject().AddComponent<TextMeshProUGUI>();
            // `Set` writes private serialized fields by reflection, in place of wiring done in the
            // editor.
            Set(gb, "guestbookSubmitLabel", label);
            Set(gb, "emojiStrip", Enumerable.Range(0, 4).Select(_ => new GameObject("slot").AddComponent<Image>()).ToArray());
            var buttons = emotes.Select(e => { var b = new GameObject(e.ToString()).AddComponent<GuestbookEmojiElement>(); Set(b, "emojiType", e); Set(b, "button", b.gameObject.AddComponent<Button>()); return b; }).ToArray();
            Set(gb, "emojiButtons", buttons);
            // Returns the emojis of the newest guestbook entry on the server.
            string[] Entry() { lock (srv.State) return srv.State.Guestbook.Last().Emojis; }

            // First visit: pick five, only four fit and the fifth button is disabled; one is taken back.
            gb.GetVisitorGuestbook();
            Assert.Equal("SUBMIT", label.text);
            // Only buttons that are still interactable are tapped. Happy, sad, heart and bear fill
            // the four slots, and bee is then disabled.
            foreach (var b in buttons) if (b.GetComponent<Button>().interactable) b.UE_SelectEmoji();   // as a player taps them
            Assert.Equal(4, gb.EmojiCount);
            Assert.False(buttons[4].GetComponent<Button>().interactable);
            // Tapping an emoji that is already selected removes it. Removing sad leaves happy,
            // heart and bear, and the fifth button becomes usable again.
            buttons[1].UE_SelectEmoji();
            Assert.Equal(3, gb.EmojiCount);
            Assert.True(buttons[4].GetComponent<Button>().interactable);
            gb.Dismiss();
            Assert.True(Tests.Network.N1_Tests.Wait(() => { lock (srv.State) return srv.State.Guestbook.Count == 1; }));
            // The entry is compared sorted because the selection order may not be kept.
            Assert.Equal(new[] { "bear", "happy", "heart" }, Entry().OrderBy(x => x));
            lock (srv.State) Assert.Equal((olga.Ugid, ada.Ugid), (srv.State.Guestbook[0].Owner, srv.State.Guestbook[0].Visitor));

            // Within the hour the same entry is edited.
            Assert.True(Tests.Network.N1_Tests.Wait(() => PlayerPrefs.GetString(GuestbookMenuController.guestbookPPKey + 77) != ""));
            gb.GetVisitorGuestbook();
            // Reopening inside the window restores the three saved emojis. Tapping happy below
            // removes it, which leaves two.
            Assert.Equal("UPDATE", label.text);
            buttons[0].UE_SelectEmoji();
            gb.Dismiss();
            Assert.True(Tests.Network.N1_Tests.Wait(() => Entry().Length == 2));
            lock (srv.State) Assert.Single(srv.State.Guestbook);

            // Once the window is over, the strip is cleared and the next post makes a new entry.
            PlayerPrefs.SetInt(GuestbookMenuController.guestbookPPTimestamp + 77, 1);
            gb.GetVisitorGuestbook();
            Assert.Equal(("SUBMIT", 0), (label.text, gb.EmojiCount));
            buttons[3].UE_SelectEmoji();
            gb.Dismiss();
            Assert.True(Tests.Network.N1_Tests.Wait(() => { lock (srv.State) return srv.State.Guestbook.Count == 2; }));
            // A new entry holds only bear, so the old selection was not carried over.
            Assert.Equal(new[] { "bear" }, Entry());
        }

        [Fact]
        public void S7_OwnerSeesLastVisitors()
        {
            GameServer.PlayerRec olga, ada, bob;
            lock (srv.State)
            {
                olga = srv.State.CreatePlayer("Olga"); ada = srv.State.CreatePlayer("Ada"); bob = srv.State.CreatePlayer("Bob");
                // The second visitor's entry has the later CreatedAt, which makes it the newer
                // one.
                foreach (var (v, e, t) in new[] { (ada, "happy", "2026-01-02T10:00:00Z"), (bob, "bee", "2026-01-03T10:00:00Z") })
                    srv.State.Guestbook.Add(new GameServer.GuestRec { Id = srv.State.NextId(), Owner = olga.Ugid, Visitor = v.Ugid, Home = "77", Emojis = new[] { e }, Message = "", CreatedAt = t });
                LoginManager.SetToken(srv.State.NewToken(olga), true); LoginManager.user.ugid = olga.Ugid;
            }
            // Disconnecting from Photon leaves the client outside any room, so the menu takes the
            // owner path.
            Add<u.Server>(); Photon.Pun.PhotonNetwork.Disconnect(); EngineHost.Step();
            WindowManager.stack.Clear(); SingleWindow<ModalWindow>.instance = null; Add<ModalWindow>().gameObject.SetActive(false);
            SaveLoadManager.active = new LevelRef("Olga's home", -77);
            SaveLoadManager.personalQuirks.Clear();
            // The client's home record for the negated id names the signed-in player as its owner.
            SaveLoadManager.personalQuirks.Add(new LevelRecord { id = -77, owner = olga.Ugid, title = "Olga's home" });
            SingleMonoBehaviour<SaveLoadManager>.instance = null;
            // A new inactive SaveLoadManager replaces any instance that earlier tests left.
            var slm = new GameObject("slm"); slm.SetActive(false); SingleMonoBehaviour<SaveLoadManager>.instance = slm.AddComponent<SaveLoadManager>();
            Emojis();
            var row = EngineHost.CreatePrefab("row", typeof(GuestbookVisitorElement));
            var el = row.GetComponent<GuestbookVisitorElement>();
            // Creates a child component of type T on the row and stores it in the row field named
            // `f`.
            T Part<T>(string f) where T : Component { var c = new GameObject(f).AddComponent<T>(); c.transform.SetParent(row.transform); Set(el, f, c); return c; }
            Part<TextMeshProUGUI>("visitorName"); Part<TextMeshProUGUI>("visitTime"); Part<TextMeshProUGUI>("visitDate"); Part<Image>("visitorPortrait");
            var strip = new GameObject("emoji").AddComponent<Image>(); strip.transform.SetParent(row.transform); Set(el, "emojiStrip", new[] { strip });
            var go = new GameObject("Guestbook"); go.SetActive(false);
            var gb = go.AddComponent<GuestbookMenuController>();
            var list = new GameObject("list"); var none = new GameObject("none");
            foreach (var f in new[] { "guestbookTitle", "guestbookMenuOwner", "guestbookSubmitLabel" }) Set(gb, f, Txt());
            Set(gb, "guestbookOwnerPortrait", new GameObject().AddComponent<Image>());
            Set(gb, "visitorListLabelGroup", list); Set(gb, "noVisitorsLabelGroup", none);
            Set(gb, "visitorGuestbook", new GameObject()); Set(gb, "ownerGuestBook", new GameObject());
            Set(gb, "emojiStrip", new Image[0]); Set(gb, "emojiButtons", new GuestbookEmojiElement[0]);
            Set(gb, "visitorListParent", new GameObject("rows").transform); Set(gb, "visitorElementPrefab", el);
            // Activating the object starts the menu's own load, unlike the first test.
            go.SetActive(true);   // not in a room: the owner's view
            Assert.True(Tests.Network.N1_Tests.Wait(() => list.activeSelf));
            // A Stack's ToArray lists the last pushed item first, so rows pushed oldest first come
            // out newest first.
            var rows = Get<System.Collections.Generic.Stack<GuestbookVisitorElement>>(gb, "activePool").ToArray();
            Assert.Equal(new[] { "Bob", "Ada" }, rows.Select(r => Get<TextMeshProUGUI>(r, "visitorName").text).ToArray());   // built oldest first: newest on top
            Assert.False(none.activeSelf);
            // The newer visitor posted one emoji, so the first strip slot is shown.
            Assert.True(Get<Image[]>(rows[0], "emojiStrip")[0].gameObject.activeSelf);   // Bob's bee
        }

        /// <summary>
        /// Registers a new emoji collection with a fresh DataCollectionManager and returns the five
        /// emotes in button order.
        /// </summary>
        static Emote[] Emojis()
        {
            var emotes = new[] { Emote.happy, Emote.sad, Emote.heart, Emote.bear, Emote.bee };
            var col = ScriptableObject.CreateInstance<EmojiDataCollection>();
            Set(col, "collection", emotes.Select(e => { var d = ScriptableObject.CreateInstance<EmojiData>(); Set(d, "type", e); Set(d, "serverName", e.ToString()); return d; }).ToArray());
            SingleMonoBehaviour<DataCollectionManager>.instance = null;
            Set(Add<DataCollectionManager>(), "emojiDataCollection", col);
            return emotes;
        }
        static TextMeshProUGUI Txt() => new GameObject("t").AddComponent<TextMeshProUGUI>();
    }
}
