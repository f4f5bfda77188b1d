/*
 * Tests the mailbox window and the admin mail tool against a local game server. Static helpers
 * build the navigation bar and the full mailbox window inactive, set their private component
 * groups by reflection, then activate them. The first test seeds four letters and pushes the
 * window. It then checks order, counts against the server's limits, body markup, reading, reward
 * claiming, the save limit and deletion, comparing each step with the server's records. The second
 * test signs in as an admin, sends a direct letter with a link and credits, then an announcement.
 * It checks what the server stored and what the tool's history lists. Server records are changed
 * under the state's lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Rec = GameServer.PlayerRec;
using static Tests.Social.S1_Tests;
using State = GameServer.State;

namespace Tests.Social
{
    public class S6_Tests : EngineTest
    {
        readonly GameServer.Server srv = GameServer.Server.Start();
        public override void Dispose() { srv.Stop(); base.Dispose(); }

        // The HUD's navigation bar with one badge per kind.
        internal static NavigationPanel Nav()
        {
            // Clears the HUD singleton so the panel built here becomes the instance.
            HUDBehaviour<NavigationPanel>.instance = null;
            // Built inactive so every component is set before the panel's activation logic runs.
            var go = Go("Nav"); go.SetActive(false); var nav = go.AddComponent<NavigationPanel>();
            var c = Box(typeof(NavigationPanel), "Components", ("container", Go()), ("mainAlertContainer", Go()), ("buildButton", Go()), ("playEyeDrawContainer", Go()));
            // One badge per kind, stored in the field named kind plus "NotificationBang"; for
            // example, "mail" goes to "mailNotificationBang".
            foreach (var n in new[] { "main", "map", "play", "inventory", "quests", "friends", "mail", "avatar", "build" })
            {
                var bang = C<NotificationBang>(go, n);
                // Each badge gets one alert object named kind plus "!" and one count object named
                // kind plus "#". Lit later reads the first alert object.
                Put(bang, "Components", ("alertGameObjects", new[] { Go(n + "!") }), ("countGameObjects", new[] { Go(n + "#") }), ("countText", Tx(go)));
                Set(c, n + "NotificationBang", bang);
            }
            Set(nav, "_components", c); Put(nav, "Events", ("onExpand", Ev()), ("onContract", Ev()), ("onReset", Ev()));
            go.SetActive(true);
            return nav;
        }
        /// <summary>
        /// Lit follows the panel's components to the kind's badge, then the badge's components to
        /// its first alert object, and returns whether that object is active.
        /// </summary>
        internal static bool Lit(NavigationPanel nav, string n) => Get<GameObject[]>(Parts(Get<NotificationBang>(Get<object>(nav, "_components"), n + "NotificationBang")), "alertGameObjects")[0].activeSelf;

        /// <summary>
        /// Two distinct sprite objects so Assert.Same can tell them apart. In the read test, the
        /// letter with credits shows `present`, and shows `heart` once it is saved.
        /// </summary>
        static readonly Sprite present = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 1, 1), Vector2.zero), heart = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 1, 1), Vector2.zero);
        static Mailbox MailboxOf(GameObject parent, string n)
        {
            var m = C<Mailbox>(parent, n);
            // Each mailbox gets its own letter container, count text, empty-state object and
            // spacer, all parented under the mailbox.
            Put(m, "Components", ("letterContainer", Go("letters", m.gameObject).transform), ("countText", Tx(m.gameObject)), ("empty", Go("empty", m.gameObject)), ("spacer", Go("spacer", m.gameObject)));
            return m;
        }
        static GameObject Off() { var g = Go(); g.SetActive(false); return g; }
        /// <summary>
        /// Letters reads the mailbox's list of letter rows. Count reads its count text in the form
        /// "held/limit", for example "2/50".
        /// </summary>
        static List<MailboxLetter> Letters(Mailbox m) => Get<List<MailboxLetter>>(Parts(m), "mailboxLetters");
        static string Count(Mailbox m) => Get<TextMeshProUGUI>(Parts(m), "countText").text;
        static GameObject Part(object o, string f) => Get<GameObject>(Parts(o), f);

        // The mailbox window as the scene holds it, with its letter prefab and letter view.
        internal static (MailboxManager mm, Mailbox ann, Mailbox inbox, Mailbox saved, MailboxLetterView view) BuildMailbox()
        {
            // Resets the mailbox and modal singletons and the window stack, and stamps the client
            // user's created_at with the server's current time.
            SingleWindow<MailboxManager>.instance = null; LoginManager.user.created_at = State.Now(); SingleWindow<ModalWindow>.instance = null; WindowManager.stack.Clear(); Add<ModalWindow>().gameObject.SetActive(false);
            SingleMonoBehaviour<MarketplaceController>.instance = null; Tests.Meta.M6_Tests.ResetCatalog(); var mc = Add<MarketplaceController>();
            // The marketplace controller gets an item data asset whose private item array is
            // empty.
            var items = ScriptableObject.CreateInstance<MarketplaceItemData>(); Set(items, "_itemDatas", Array.CreateInstance(typeof(MarketplaceItemData).GetNestedType("ItemData", System.Reflection.BindingFlags.NonPublic), 0)); mc.marketplaceItemData = items;
            var row = Go("letter"); var l = row.AddComponent<MailboxLetter>();
            Put(l, "Components", ("present", present), ("heart", heart), ("selection", Go("sel", row)), ("checkmark", Go("check", row)), ("status", C<Image>(row)),
                ("fromText", Tx(row)), ("dateText", Tx(row)), ("subjectText", Tx(row)), ("expirationText", Tx(row)));
            // The configured row becomes the prefab the manager instantiates for each letter.
            EngineHost.MakePrefab(row);
            var go = Go("Mailbox"); go.SetActive(false); var mm = go.AddComponent<MailboxManager>();
            var vgo = Go("view", go); var view = vgo.AddComponent<MailboxLetterView>(); var content = Go("content", vgo);
            // The attachment view has two image slots and two text slots.
            var att = C<MailboxLetterViewAttachment>(vgo); Put(att, "Components", ("images", new[] { C<Image>(vgo), C<Image>(vgo) }), ("texts", new[] { Tx(vgo), Tx(vgo) }));
            var scroll = C<ScrollRect>(vgo); scroll.content = content.GetComponent<RectTransform>();
            Put(view, "Components", ("banner", C<Image>(vgo)), ("subjectText", Tx(vgo)), ("bodyText", Tx(vgo)), ("attachments", att),
                ("moveRight", Go("right", vgo)), ("moveLeft", Go("left", vgo)), ("saveButton", Go("save", vgo)), ("unsaveButton", Go("unsave", vgo)), ("delete", Go("del", vgo)), ("social", Go("social", vgo)), ("content", content), ("scrollRect", scroll));
            // Two alert elements, one for announcements and one for the inbox, each toggling its
            // own dot child.
            var alerts = new[] { C<NewAlertElement>(go), C<NewAlertElement>(go) }; foreach (var a in alerts) Set(a, "objectsToToggleOn", new[] { Go("dot", a.gameObject) });
            var (ann, inbox, saved) = (MailboxOf(go, "ann"), MailboxOf(go, "inbox"), MailboxOf(go, "saved"));
            // Put sets these by reflection, so every name must match the declared field exactly as
            // spelled.
            Put(mm, "Components", ("announcements", ann), ("inbox", inbox), ("saved", saved), ("mailboxLetterView", view),
                ("anouncementsNewAlertElement", alerts[0]), ("inboxNewAlertElement", alerts[1]),
                ("adminPanel", Go()), ("announcementsTab", Go()), ("inboxTab", Go()), ("savedTab", Go()), ("selectionPanel", Go()), ("selectionPanelSaveButton", Go()), ("deleteMailDialogue", Go()), ("cannotDeleteDialogue", Go()), ("cannontSaveDialogue", Go()));
            Put(mm, "Prefabs", ("mailboxLetter", l));
            SingleWindow<MailboxManager>.instance = mm;
            return (mm, ann, inbox, saved, view);
        }

        /// <summary>
        /// Mail adds a letter record straight into server state, so callers must hold the state
        /// lock. An announcement is addressed to 0, and CreatedAt is daysAgo days before now in
        /// round-trip ("o") format.
        /// </summary>
        GameServer.MailRec Mail(Rec to, string subject, int daysAgo, string body = "", bool announce = false, int credits = 0)
        {
            var m = new GameServer.MailRec { Id = srv.State.NextId(), To = announce ? 0 : to.Ugid, From = 7, Subject = subject, Body = body, Announcement = announce, CreatedAt = DateTime.UtcNow.AddDays(-daysAgo).ToString("o") };
            // With credits above zero, one attachment is added whose package holds the credit
            // amount and an empty traits array.
            if (credits > 0) m.Attachments.Add(new JObject { ["icon"] = "Tier1-Credits", ["package"] = new JObject { ["credit"] = credits, ["traits"] = new JArray() } }); // a currency reward lists no avatar items
            srv.State.Mail.Add(m); return m;
        }

        [Fact]
        public void S6_MailboxReadClaimSaveDelete()
        {
            Rec ada; GameServer.MailRec old, neu, news, kept;
            lock (srv.State)
            {
                // Ada signs in, and her ugid is also copied into the client user so the mailbox
                // treats letters to her as her own.
                ada = srv.State.CreatePlayer("Ada"); LoginManager.SetToken(srv.State.NewToken(ada), true); LoginManager.user.ugid = ada.Ugid;
                // Seeds four letters. Old is two days old, with a link, a list and 100 credits.
                // New is one day old. News is a three-day-old announcement. Kept is four days old
                // and already saved by Ada.
                old = Mail(ada, "Old", 2, "Hi <a href=\"https://x.example\">site</a><ul><li>Gold</li></ul>", credits: 100); neu = Mail(ada, "New", 1);
                news = Mail(ada, "News", 3, announce: true); kept = Mail(ada, "Kept", 4); kept.SavedBy[ada.Ugid] = GameServer.State.Now();
                // The limits tuple shows up in the counts checked below. The inbox holds Old and
                // New, so 2 of 50. The saved box holds Kept, so 1 of 2. Announcements hold News,
                // so 1 of 10.
                srv.MailSettings = (50, 2, 10);
            }
            Add<u.Server>(); var nav = Nav();
            var (mm, ann, inbox, saved, view) = BuildMailbox();

            mm.Push();
            // W polls until the sync has placed two rows in the inbox; Kept is not among them
            // because it sits in the saved box.
            Assert.True(W(() => Letters(inbox).Count == 2));
            // The announcements box is the one shown after Push.
            Assert.True(ann.gameObject.activeSelf && !inbox.gameObject.activeSelf);
            Assert.Equal(("1/10", "2/50", "1/2"), (Count(ann), Count(inbox), Count(saved)));
            var (o, n) = (Letters(inbox).Single(x => x.id == old.Id.ToString()), Letters(inbox).Single(x => x.id == neu.Id.ToString()));
            // New, one day old, sits above Old, two days old.
            Assert.True(n.transform.GetSiblingIndex() < o.transform.GetSiblingIndex());   // newest on top
            Assert.True(Lit(nav, "mail"));
            // Old still has an unclaimed reward and shows the present sprite.
            Assert.Same(present, Get<Image>(Parts(o), "status").sprite);

            // Opening the old letter: markup for links and lists, the reward, arrows to its neighbour; read on the server.
            mm.UE_ShowTabInbox();
            o.UE_Open();
            // The anchor becomes a coloured TMP link tag, and the list item becomes a new line
            // starting with " - ".
            Assert.Equal("Hi <color=#00ffff><link=\"https://x.example\">site</link></color>\n - Gold", Get<TextMeshProUGUI>(Parts(view), "bodyText").text);
            Assert.True(Get<MailboxLetterViewAttachment>(Parts(view), "attachments").gameObject.activeSelf && Part(view, "saveButton").activeSelf);
            // With Old as the lower of the two rows, only the moveLeft arrow is shown.
            Assert.True(Part(view, "moveLeft").activeSelf && !Part(view, "moveRight").activeSelf);
            // Marking read reaches the server asynchronously, so ReadBy is polled under the lock.
            Assert.True(W(() => { lock (srv.State) return old.ReadBy.ContainsKey(ada.Ugid); }));

            // An unclaimed reward stops the delete; claiming pays it out.
            view.UE_Delete();
            // The delete is refused with the cannot-delete dialog while Old's reward is unclaimed.
            Assert.True(Part(mm, "cannotDeleteDialogue").activeSelf);
            mm.UE_HideDeleteConfirmation();
            view.UE_ClaimAttachments();
            // Claiming pays out on the server, so Ada's credits are polled until they reach 100.
            Assert.True(W(() => { lock (srv.State) return ada.Credits == 100; }));

            // Saving two does not fit in the saved box (one of two held); one does.
            o.UE_Select(); n.UE_Select();
            mm.UE_SaveSelected();
            Assert.True(Part(mm, "cannontSaveDialogue").activeSelf);
            Assert.Single(Letters(saved));
            // Old is selected again and saved alone. The box then reads "2/2", and Old's status
            // sprite becomes the heart.
            o.UE_Select();
            mm.UE_SaveSelected();
            Assert.Equal(("2/2", heart), (Count(saved), Get<Image>(Parts(o), "status").sprite));

            // The new letter is deleted; a fresh sync matches what the server kept.
            n.UE_Select();
            mm.UE_ShowDeleteConfirmation();
            Assert.True(Part(mm, "deleteMailDialogue").activeSelf);
            // Deleting New records Ada in its DeletedBy on the server, while Old stays saved by
            // her.
            mm.UE_DeleteSelected();
            Assert.True(W(() => { lock (srv.State) return neu.DeletedBy.Contains(ada.Ugid) && old.SavedBy.ContainsKey(ada.Ugid); }));
            mm.SyncWithServer();
            // After a fresh sync, the inbox is empty because New was deleted and Old moved to the
            // saved box, which now holds Kept and Old.
            Assert.True(W(() => Letters(inbox).Count == 0 && Letters(saved).Count == 2));
        }

        [Fact]
        public void S6_AdminComposesAndSends()
        {
            Rec admin, bob;
            // Root is flagged admin and signed in by token; Bob is the recipient of the direct
            // letter.
            lock (srv.State) { admin = srv.State.CreatePlayer("Root"); admin.IsAdmin = true; bob = srv.State.CreatePlayer("Bob"); LoginManager.SetToken(srv.State.NewToken(admin), true); }
            LoginManager.user.ugid = admin.Ugid; EngineHost.PersistentDataPath = EngineHost.DataRoot;
            Add<u.Server>(); Nav(); var (mm, ann, inbox, _, _) = BuildMailbox();
            // Clears singletons so the dialog helper below builds its own modal window and dialog
            // box.
            SingleModalContent<DialogBox>.instance = null; SingleWindow<ModalWindow>.instance = null; SingleMonoBehaviour<GameStateManager>.instance = null; SingleWindow<LevelUpScreen>.instance = null;
            var dialog = Tests.Network.N4_Tests.Dialog();
            SingleWindow<AdminTool>.instance = null; var at = Go("Admin"); at.SetActive(false);
            // The admin tool window is registered with a canvas group attached to its own object.
            SingleWindow<AdminTool>.instance = at.AddComponent<AdminTool>(); Set(at.GetComponent<AdminTool>(), "_canvasGroup", at.AddComponent<CanvasGroup>());

            SingleMonoBehaviour<MailboxAdminTool>.instance = null;
            var go = Go("MailAdmin"); go.SetActive(false); var tool = go.AddComponent<MailboxAdminTool>();
            TMP_InputField In(string n) => C<TMP_InputField>(go, n);
            // Maps each input field name to a new input under the tool, so the test can set inputs
            // by key and pass the same pairs to Put.
            var f = new[] { "subjectInput", "bodyInput", "toInput", "bannerInput", "creditsInput", "crystalsInput", "linkURLInput", "linkTextInput" }.ToDictionary(n => n, In);
            var pgo = Go("preview", go); var prev = pgo.AddComponent<MailboxLetterViewPreview>(); var pc = Go("pc", pgo); var ps = C<ScrollRect>(pgo); ps.content = pc.GetComponent<RectTransform>();
            Put(prev, "Components", ("banner", C<Image>(pgo)), ("subjectText", Tx(pgo)), ("bodyText", Tx(pgo)), ("attachments", Go("att", pgo)), ("content", pc), ("scrollRect", ps));
            var past = Go("past"); var pm = past.AddComponent<MailboxAdminToolPastMessage>();
            Put(pm, "Components", ("uGID", Tx(past)), ("bannerUrl", Tx(past)), ("subject", Tx(past)), ("body", Tx(past)));
            var list = Go("list", go);
            // The sent and error screens start inactive, so the sent screen turning active is a
            // visible result of a send.
            Put(tool, "Components", f.Select(p => (p.Key, (object)p.Value)).Concat(new (string, object)[] { ("sendButtonText", Tx(go)),
                ("announcementCheckmark", Go()), ("sendButtonJuice", Go()), ("messageSentScreen", Off()), ("borkScreen", Off()), ("mailboxLetterPreview", prev),
                ("linkScreen", Go()), ("pastMessageList", list.transform), ("pastMessageContainer", Go("rows", list).transform) }).ToArray());
            Put(tool, "Dynamics", ("directSendText", "SEND"), ("announcementSendText", "ANNOUNCE"));
            // The history row prefab is instantiated once per past message when the list is shown.
            Put(tool, "Prefabs", ("mailboxAdminToolPastMessage", EngineHost.MakePrefab(past).GetComponent<MailboxAdminToolPastMessage>()));
            // An empty array of the private Template type, so the tool has no templates.
            Set(tool, "_templates", Array.CreateInstance(typeof(MailboxAdminTool).GetNestedType("Template", System.Reflection.BindingFlags.NonPublic), 0));
            // On activation the tool fills the recipient input with the signed-in admin's ugid.
            go.SetActive(true);
            Assert.Equal(admin.Ugid.ToString(), f["toInput"].text);   // to oneself by default

            // A missing subject is refused at once.
            tool.UE_Send();
            // The message is read from the dialog built by the network test helper.
            Assert.Equal("The subject field was left empty", Tests.Network.N4_Tests.Text(dialog));

            // A letter to Bob with a link and 25 credits, previewed, then sent after the button's delay.
            f["toInput"].text = bob.Ugid.ToString(); f["subjectInput"].text = "Gift"; f["bodyInput"].text = "Enjoy ";
            // The caret at 6 is the end of "Enjoy ", so the link is inserted there. The server
            // later stores it as an HTML anchor, while the preview shows it as coloured link tags.
            f["linkURLInput"].text = "https://x.example"; f["linkTextInput"].text = "this"; f["bodyInput"].caretPosition = 6; tool.UE_InsertLink();
            f["creditsInput"].text = "25";
            tool.UE_Preview();
            // The preview wraps the link in its own colour, which differs from the colour used in
            // the letter view.
            Assert.Equal("Enjoy <color=#F800BB><link=\"https://x.example\">this</link></color>", Get<TextMeshProUGUI>(Parts(prev), "bodyText").text);
            tool.UE_Send();
            // RunFor(3) advances engine time past the send button's delay before the sent screen
            // is polled.
            EngineHost.RunFor(3);
            Assert.True(W(() => Part(tool, "messageSentScreen").activeSelf));
            GameServer.MailRec sent; lock (srv.State) sent = srv.State.Mail.Single();
            // The server stores Bob as recipient, the body with an HTML anchor, and 25 credits in
            // the first attachment's package.
            Assert.Equal((bob.Ugid, "Gift", "Enjoy <a href=\"https://x.example\">this</a>", 25), (sent.To, sent.Subject, sent.Body, (int)sent.Attachments[0]["package"]["credit"]));
            // A successful send clears the subject input.
            Assert.Equal("", f["subjectInput"].text);

            // An announcement reaches everyone, the admin's own announcements tab too; the history lists both sends.
            tool.UE_ToggleAnnouncement(); f["subjectInput"].text = "News"; f["bodyInput"].text = "Update!";
            tool.UE_Send(); EngineHost.RunFor(3);
            // The admin's own announcements box receives the announcement after sending.
            Assert.True(W(() => Letters(ann).Count == 1));
            tool.UE_ShowPAstList();
            // History rows are compared in order. The first shows "TO: " with no recipient, which
            // is the announcement. The second shows "TO: " followed by Bob's ugid, which is the
            // direct letter.
            Assert.Equal(new[] { "TO: ", "TO: " + bob.Ugid }, list.GetComponentsInChildren<MailboxAdminToolPastMessage>().Select(r => Get<TextMeshProUGUI>(Parts(r), "uGID").text));
        }
    }
}
