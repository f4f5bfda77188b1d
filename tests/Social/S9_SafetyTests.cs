/*
 * Covers the safety features: the age gate with parental email consent, invite rewards,
 * self-declared age, refusal and resending. It also covers rename validation and the suspension
 * and ban notice. `Gate` builds a fresh age gate showing only its first page. `SafeGuard` holds an
 * action until the player is approved and drops it on refusal. Approval comes from the local
 * server, either from the age the player declares or from `ParentAnswers`. The server's
 * restrictions answer later requests with the infraction the notice displays.
 */
using System.Linq;
using TMPro;
using Trackmania;
using UnityEngine;
using Xunit;
using M5 = Tests.Meta.M5_Tests;

namespace Tests.Social
{
    public class S9_Tests : EngineTest
    {
        readonly GameServer.Server srv = GameServer.Server.Start();
        public override void Dispose() { srv.Stop(); Tests.Meta.M6_Tests.Clean(); base.Dispose(); }
        static bool Wait(System.Func<bool> c) => Tests.Network.N1_Tests.Wait(c);
        /// <summary>
        /// Returns the gate page stored in the `_pages` field of the given name.
        /// </summary>
        static GameObject Page(YoungUserProtectionManager g, string name) => Get<GameObject>(Get<object>(g, "_pages"), name);
        /// <summary>
        /// Reads a field named `name` of the holder that the owner keeps in field `holder`.
        /// </summary>
        static T Part<T>(object owner, string holder, string name) => Get<T>(Get<object>(owner, holder), name);

        /// <summary>
        /// Builds a fresh, inactive age gate. Its short check delay lets tests see several polls
        /// quickly.
        /// </summary>
        static YoungUserProtectionManager Gate()
        {
            YoungUserProtectionManager.instance = null;
            var g = M5.Ui<YoungUserProtectionManager>(x => Set(x, "_verificationCheckDelay", 0.5f), active: false);
            // A slider maximum of 18 allows the ages 8 and 15 used below.
            Part<UnityEngine.UI.Slider>(g, "_pageComponents", "ageSlider").maxValue = 18;
            // Each private field of `_pages` is a page. Only selectAge is active, so every test
            // starts on the age page.
            foreach (var f in Get<object>(g, "_pages").GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)) Page(g, f.Name).SetActive(f.Name == "selectAge");
            // Each email input gets its own text component.
            foreach (var f in new[] { "sendEmailInput", "resendEmailInput" }) Part<TMP_InputField>(g, "_pageComponents", f).textComponent = new GameObject("t").AddComponent<TextMeshProUGUI>();
            return g;
        }

        [Fact]
        public void S9_AgeGateParentalConsentThenInvite()
        {
            // Approved null means no answer is on record yet. The player has two invites.
            var me = M5.SignIn(srv, "Kid", p => { p.Approved = null; p.Invites = 2; });
            M5.Windows();
            var gate = Gate();
            UserAcquisitionManager.instance = null;
            // The `_components` holder is written back after its items are set, so the change
            // holds even if `Get` returned a copy.
            var ua = M5.Ui<UserAcquisitionManager>(x => { var c = Get<object>(x, "_components"); Set(c, "selectionItems", Enumerable.Range(0, 6).Select(i => new GameObject("tier" + i)).ToArray()); Set(x, "_components", c); });
            // The reward list holds four SKUs, and SKUs 11 to 13 exist in the store.
            lock (srv.State) srv.InviteRewardSkus.AddRange(new[] { 0, 11, 12, 13 });
            // SKU i gives i×10 credits and i−10 crystals: 11 gives 110 and 1, 12 gives 120 and 2,
            // 13 gives 130 and 3. These are the tier texts asserted below.
            MarketplaceController.instance.skuRecords = new[] { 11, 12, 13 }.Select(i => Tests.Meta.M6_Tests.Sku(i, package: new ItemPackageRecord { credit = i * 10, crystal = i - 10 })).ToArray();
            ua.SyncWithServer();                                                     // the store's catalog arrived
            var comps = Get<object>(ua, "_components");
            Assert.True(Wait(() => Get<TextMeshProUGUI>(comps, "thirdTierCreditText").text == "130"));
            Assert.Equal("2", Get<TextMeshProUGUI>(comps, "secondTierCrystalText").text);
            // With two invites on record, only the third of the six selection items is active.
            Assert.True(Wait(() => Get<GameObject[]>(comps, "selectionItems").Select(g => g.activeSelf).SequenceEqual(new[] { false, false, true, false, false, false })));

            // The invite is held by the gate rather than opened, which is why no URL has been
            // opened yet.
            ua.UE_Invite();                                                          // not yet approved: the age gate comes first
            Assert.True(gate.IsOpen && gate.active && Page(gate, "selectAge").activeSelf);
            Assert.Empty(EngineHost.OpenedURLs);
            var slider = Part<UnityEngine.UI.Slider>(gate, "_pageComponents", "ageSlider");
            slider.value = 8;
            Assert.Equal("8 years old", Part<TextMeshProUGUI>(gate, "_pageComponents", "ageText").text);
            gate.UE_Continue();
            Assert.True(Page(gate, "parentalConsent").activeSelf && !Page(gate, "selectAge").activeSelf);
            gate.UE_EnterEmail();
            var email = Part<TMP_InputField>(gate, "_pageComponents", "sendEmailInput");
            // An address with no valid form shows the error and keeps the email page.
            email.text = "not an address"; gate.UE_SendEmail();
            Assert.True(Part<GameObject>(gate, "_pageComponents", "sendEmailInvald").activeSelf && Page(gate, "enterEmail").activeSelf);
            email.text = "mom@home.example"; gate.UE_SendEmail();
            Assert.True(Page(gate, "waitingForVerification").activeSelf);
            // The server stores the consent request as "parent:" followed by the address.
            Assert.True(Wait(() => { lock (srv.State) return me.AgeGate == "parent:mom@home.example"; }));
            // 1.2 s is more than twice the 0.5 s check delay, so the gate has polled with no
            // answer yet.
            EngineHost.RunFor(1.2f);                                                 // polls the record: still waiting
            Assert.True(Page(gate, "waitingForVerification").activeSelf && LoginManager.player.approved == null);
            srv.ParentAnswers(me.Ugid, true);
            Assert.True(Wait(() => Page(gate, "verified").activeSelf));
            Assert.True(LoginManager.player.isApproved);
            gate.UE_Exit();                                                          // closing runs the held invite
            Assert.False(gate.IsOpen || gate.active);
            // The invite link carries the inviter's ugid, with "=" URL-encoded as %3D.
            Assert.Contains(EngineHost.OpenedURLs, u => u.StartsWith("mailto:") && u.Contains("inviter%3D" + me.Ugid));
        }

        [Fact]
        public void S9_AdultPassesRefusedChildIsBlocked()
        {
            // No approval on record, so the first `SafeGuard` call opens the gate.
            M5.SignIn(srv, "Teen", p => p.Approved = null);
            M5.Windows();
            SingleWindow<OptionsManager>.instance = null; M5.Ui<OptionsManager>(active: false);
            var gate = Gate(); int ran = 0;
            gate.SafeGuard(() => ran++);
            // At 15, the player is over 13 and needs no parent, so the server approves the answer
            // directly.
            Part<UnityEngine.UI.Slider>(gate, "_pageComponents", "ageSlider").value = 15;
            gate.UE_Continue();
            // Continue is disabled while the server's answer is pending.
            Assert.False(Part<UnityEngine.UI.Button>(gate, "_pageComponents", "continueButton").interactable);
            Assert.True(Wait(() => ran == 1));                                       // the server took the 13+ answer
            Assert.True(LoginManager.player.isApproved && !gate.IsOpen);
            gate.SafeGuard(() => ran++);                                             // approved: straight through
            Assert.Equal(2, ran);
            // An explicit false shows the noAccess page and drops the action, so the count stays
            // at 2.
            LoginManager.player.approved = false;                                    // a parent said no
            gate.SafeGuard(() => ran++);
            Assert.True(gate.IsOpen && Page(gate, "noAccess").activeSelf);
            Assert.Equal(2, ran);
        }

        [Fact]
        public void S9_ResentEmailStillWaitsForTheParent()
        {
            var me = M5.SignIn(srv, "Kid", p => p.Approved = null);
            M5.Windows();
            var gate = Gate(); int ran = 0;
            gate.SafeGuard(() => ran++);
            Part<UnityEngine.UI.Slider>(gate, "_pageComponents", "ageSlider").value = 8;
            gate.UE_Continue();
            gate.UE_EnterEmail();
            Part<TMP_InputField>(gate, "_pageComponents", "sendEmailInput").text = "mom@home.example"; gate.UE_SendEmail();
            Assert.True(Wait(() => { lock (srv.State) return me.AgeGate == "parent:mom@home.example"; }));
            // Resending moves the gate to its resent page. Approval must still reach that page.
            gate.UE_ResendEmail();                                                   // the mail got lost: sent again
            Assert.True(Page(gate, "verificationResent").activeSelf);
            srv.ParentAnswers(me.Ugid, true);
            Assert.True(Wait(() => Page(gate, "verified").activeSelf));             // the check goes on after the resend
            Assert.True(LoginManager.player.isApproved);
        }

        [Fact]
        public void S9_RenameThenSuspensionAndBan()
        {
            // One free rename. The other player exists so that "bob" is already taken.
            var me = M5.SignIn(srv, "Ada", p => p.Renames = 1);
            lock (srv.State) srv.State.CreatePlayer("Bob");
            M5.Windows();
            SingleWindow<OptionsManager>.instance = null; NameChangeScreen.instance = null; InfractionMananger.instance = null;
            M5.Ui<OptionsManager>(active: false);
            var screen = M5.Ui<NameChangeScreen>(active: false);
            var input = Part<TMP_InputField>(screen, "_components", "nameInputField"); input.textComponent = new GameObject("t").AddComponent<TextMeshProUGUI>();
            screen.Push();
            Assert.Equal("Ada", input.text);
            Assert.True(Part<UnityEngine.UI.Button>(screen, "_components", "freeButton").gameObject.activeSelf);   // one free rename
            string Error() => Part<TextMeshProUGUI>(screen, "_components", "errorText").text;
            // The input is trimmed before comparison, so " Ada " equals the current name.
            input.text = " Ada "; screen.UE_TrySave();
            Assert.Contains("same as your current name", Error());
            // "bob" is rejected against "Bob", so the name check ignores case.
            input.text = "bob"; screen.UE_TrySave();
            Assert.True(Wait(() => Error().Contains("unavailable")));
            input.text = "B@d!"; screen.UE_TrySave();
            Assert.True(Wait(() => Error().Contains("invalid characters")));
            // The trailing space is trimmed before saving, and the free rename count drops from 1
            // to 0.
            input.text = "Ada Lovelace "; screen.UE_TrySave();
            Assert.True(Wait(() => Part<GameObject>(screen, "_components", "successScreenContainer").activeSelf));
            Assert.Equal(("Ada Lovelace", 0), (LoginManager.player.name, LoginManager.player.renames));
            lock (srv.State) Assert.Equal(("Ada Lovelace", 0), (me.Name, me.Renames));
            Assert.True(input.interactable);

            // a suspension answers the next request with 401 and its reasons: the notice shows them
            var bans = M5.Ui<InfractionMananger>(x => { var d = Get<object>(x, "_dynamics");
                // [R] and [D] in the texts are replaced by the infraction note and its remaining
                // duration.
                foreach (var (f, v) in new[] { ("infractionReasonInsert", "[R]"), ("infractionDurationInsert", "[D]"), ("bannedText", "Banned: [R]"), ("suspendedText", "Suspended: [R] for [D]") }) Set(d, f, v); });
            var box = Get<object>(bans, "_components");
            Assert.False(Get<GameObject>(box, "container").activeSelf);
            // The restriction ends 27.5 hours from now.
            lock (srv.State) srv.Restrictions.Add(new GameServer.Restriction { Id = 1, Ugid = me.Ugid, Action = "play", Note = "griefing", EndedAt = System.DateTime.UtcNow.AddHours(27.5).ToString("o") });
            // Any later request meets the restriction. The rename screen's randomize request is
            // used to trigger it.
            screen.UE_TryRandomizeName();
            Assert.True(Wait(() => Get<GameObject>(box, "container").activeSelf && input.interactable));
            // 27.5 hours is 1 day and 3.5 hours, shown in whole units as "1 Days 3 Hours".
            Assert.Equal("Suspended: griefing for 1 Days 3 Hours", Get<TextMeshProUGUI>(box, "infractionText").text);
            // Neither the exit button nor the continue button is shown for a suspension.
            Assert.False(Get<GameObject>(box, "exitDaldatecButton").activeSelf || Get<GameObject>(box, "continueButton").activeSelf);
            // With no end time the restriction has no duration, so the banned text replaces the
            // suspended one.
            lock (srv.State) srv.Restrictions[0].EndedAt = null;                    // made permanent
            screen.UE_TryRandomizeName();
            Assert.True(Wait(() => Get<TextMeshProUGUI>(box, "infractionText").text == "Banned: griefing"));
        }
    }
}
