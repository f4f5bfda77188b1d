/*
 * Drives the party (group) UI end to end against a local game server, the Firebase client and
 * Photon. Each test creates players under the server's state lock and builds the chat and the
 * party widgets. It then enters the commons and acts through the widgets' UE_ handlers or by
 * writing party and player paths directly. Wait pumps queued main-thread work until a condition
 * holds, so every database-driven change is awaited before it is asserted. Dispose puts back the
 * network and login statics captured at construction and stops the services the test started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Testing.Pelvidex;
using TMPro;
using UI.Systems.Social;
using UI.Systems.Social.Chat;
using UI.Systems.Social.Profile;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Rec = GameServer.PlayerRec;
using static Tests.Social.S1_Tests;
using PStatus = u.BellaRenFirebase.PlayerPartyMemberStatus;

namespace Tests.Social
{
    public class S3_Tests : EngineTest
    {
        /// <summary>
        /// A server is started per test instance and stopped in Dispose, so each test gets its own
        /// server state.
        /// </summary>
        readonly GameServer.Server srv = GameServer.Server.Start();
        /// <summary>
        /// Captures the start mode, commons instance and login player before a test changes them,
        /// so Dispose can put them back for later tests.
        /// </summary>
        readonly (StartMode, int, ServerPlayer) where = (NetworkManager.startMode, NetworkManager.commonsInstance, LoginManager.player);
        /// <summary>
        /// The captured statics are restored and the admin flag cleared before the services shut
        /// down. The base Dispose runs last, so the engine world is reset only after Firebase,
        /// Photon and the server have stopped.
        /// </summary>
        public override void Dispose() { (NetworkManager.startMode, NetworkManager.commonsInstance, LoginManager.player) = where; LoginManager.isAdmin = false; u.BellaRenFirebase.Shutdown(); Photon.Pun.PhotonNetwork.Disconnect(); srv.Stop(); base.Dispose(); }

        // Frames run at once; main-thread work queued off it is drained each frame, as the NetworkManager does.
        static bool Wait(Func<bool> c) => W(() => { SyncContext.Update(); return c(); });
        /// <summary>
        /// Shorthand for the party manager singleton that every test asserts on.
        /// </summary>
        static PartyManager P => PartyManager.instance;

        // The HUD group strip with its inspector, the invite window and the prompts, as the scene holds them.
        (GroupWidget gw, GroupWidgetMember[] slots, GroupMemberInspector gi, GroupInviteView iv) BuildParty()
        {
            // Installs the main-thread context first, so work queued by the widgets built below is
            // drained by Wait.
            SyncContext.Install();
            // Clears the party manager's party and validity along with the reset singletons, so no
            // party from an earlier test survives into this one.
            S2_Tests.Fresh(FriendManager.instance); S2_Tests.Fresh(P); Set(P, "_party", null); Set(P, "IsValid", false);
            // The instance is nulled before Add, so the new UIManager becomes the singleton
            // instead of finding a stale one.
            HUDBehaviour<GroupWidget>.instance = null; SingleMonoBehaviour<UIManager>.instance = null; Add<UIManager>();
            SingleWindow<GroupInviteView>.instance = null; SingleWindow<GroupSuggestionPrompt>.instance = null; SingleWindow<GroupInvitePrompt>.instance = null;
            // The prompt starts inactive and is registered by hand, because nothing else assigns
            // its singleton here.
            var sp = Go("Suggest"); sp.SetActive(false); var sug = sp.AddComponent<GroupSuggestionPrompt>(); SingleWindow<GroupSuggestionPrompt>.instance = sug;
            Put(sug, "Components", ("suggestionSentToLeaderContainer", Go()), ("suggestionFromMemberContainer", Go()), ("requestLabel", Tx(sp)), ("questionLabel", Tx(sp)));
            Put(sug, "Data");
            var ip = Go("Invite"); ip.SetActive(false); var prompt = ip.AddComponent<GroupInvitePrompt>(); SingleWindow<GroupInvitePrompt>.instance = prompt;
            Put(prompt, "Components", ("leaderInviteContainer", Go()), ("leaderProfileImage", C<Image>(ip)), ("leaderInviteLabel", Tx(ip)), ("joinDeclinedContainer", Go()), ("joinDeclinedLabel", Tx(ip)));
            var row = Go("friend"); var f = row.AddComponent<GroupInviteViewFriend>();
            Put(f, "Components", ("nameLabel", Tx(row)), ("onlineStatusLabel", Tx(row)), ("portraitImage", C<Image>(row)), ("statusColorGraphics", new Graphic[0]), ("pendingContainer", Go("pending", row)));
            // The friend row becomes the template the invite view instantiates, one row per listed
            // player.
            Put(f, "Data"); EngineHost.MakePrefab(row);
            var vgo = Go("InviteView"); vgo.SetActive(false); var iv = vgo.AddComponent<GroupInviteView>();
            Put(iv, "Components", ("friendsContianer", Go("rows", vgo).transform)); Put(iv, "Prefabs", ("groupInviteViewFriend", f));
            iv.Init();   // as the window loader does
            GroupWidget gw = null; GroupWidgetMember[] slots = null; GroupMemberInspector gi = null;
            // The widget, slots and inspector are created inside the build callback and handed out
            // through the captured locals.
            EngineHost.Build(() =>
            {
                var go = Go("Group"); gw = go.AddComponent<GroupWidget>(); var strip = Go("strip", go);
                // Exactly four slots are made; a leader plus three invites makes the party full,
                // as the second test asserts.
                slots = Enumerable.Range(0, 4).Select(i =>
                {
                    var s = C<GroupWidgetMember>(strip, "slot" + i);
                    Put(s, "Components", ("avatarImage", s.gameObject.AddComponent<Image>()), ("crown", Go("crown", s.gameObject)), ("friendBorder", Go()), ("personalBorder", Go()), ("pendingContainer", Go("pending", s.gameObject)));
                    Put(s, "Data"); Put(s, "Events", ("onSelected", Ev()), ("onUnselected", Ev()), ("onRebase", Ev()));
                    return s;
                }).ToArray();
                gi = C<GroupMemberInspector>(go);
                // The buttons are boxed to object so they can be concatenated with the transform
                // entries into one list of components.
                var parts = new[] { "nameContainer", "leaveGroupButton", "disbandGroupButton", "teleportToButton", "kickFromGroupButton", "promoteToLeaderButton", "cancelInvitation", "moreButton" }.Select(n => (n, (object)Go(n, gi.gameObject)));
                Put(gi, "Components", parts.Concat(new (string, object)[] { ("container", Go("panel", gi.gameObject).transform), ("inlet", Go("inlet", gi.gameObject).transform),
                    ("memberContainer", strip.transform), ("nameLabel", Tx(gi.gameObject)) }).ToArray());
                Put(gi, "Data");
                Put(gw, "Components", ("container", go), ("addContainer", Go("add", strip)), ("notificationContainer", Go("note", go)), ("groupMemberInspector", gi), ("groupWidgetMembers", slots));
                Put(gw, "Data");
            });
            return (gw, slots, gi, iv);
        }

        /// <summary>
        /// Uses Single, so it throws when no slot, or more than one, shows the player; a successful
        /// call therefore also checks the player appears exactly once.
        /// </summary>
        static GroupWidgetMember Slot(GroupWidgetMember[] slots, Rec p) => slots.Single(s => s.profileData?.ugid == p.Ugid);
        static bool Crown(GroupWidgetMember s) => Get<GameObject>(Parts(s), "crown").activeSelf;
        /// <summary>
        /// Includes inactive messages and skips pooled ones that carry no data.
        /// </summary>
        static string[] Lines(Chat chat) => chat.GetComponentsInChildren<ChatMessage>(true).Where(m => m.chatMessageData != null).Select(m => m.chatMessageData.text).ToArray();

        [Fact]
        public void S3_PartyInviteChatPromoteAndLeave()
        {
            Rec ada, bob, cid;
            // Players are created under the state's lock, the same object the server holds.
            lock (srv.State) (ada, bob, cid) = (srv.State.CreatePlayer("Ada"), srv.State.CreatePlayer("Bob"), srv.State.CreatePlayer("Cid"));
            var (cm, _, _) = BuildChat(srv, ada);
            var (gw, slots, gi, iv) = BuildParty();
            EnterCommons(ada, bob, cid);   // the social server starts the party manager with the commons

            // The add button lists the room's players without a party; tapping Bob makes the party and invites him.
            gw.UE_AddMember();
            var rows = Get<List<GroupInviteViewFriend>>(Parts(iv), "groupInviteViewFriends");
            // Ada is not listed, and the order is Bob then Cid, so rows[0] is Bob.
            Assert.Equal(new[] { bob.Ugid, cid.Ugid }, rows.Select(r => r.ugid));
            rows[0].UE_Click();
            Assert.True(Wait(() => P.GetMemberStatus(bob.Ugid) == PStatus.Pending));
            var pid = P.PartyId;
            // The invite under Bob's player record stores the inviter's ugid, read back as a long.
            Assert.Equal((long)ada.Ugid, Fb($"players/{bob.Ugid}/partyInvites/{pid}").GetValueAsync().Result.Value);
            Assert.True(Crown(Slot(slots, ada)) && Get<GameObject>(Parts(Slot(slots, bob)), "pendingContainer").activeSelf);
            var party = cm.GetPartyChat();
            // Sorted before comparing, because the three notices may arrive in any order.
            Assert.Equal(new[] { "Ada has joined the group", "Bob was invited to the group", "Group Created" }, Lines(party).OrderBy(x => x));

            // Bob's client accepts; Cid's declines his invite, and the party stays.
            Fb("").UpdateChildrenAsync(new Dictionary<string, object> { { $"parties/{pid}/members/{bob.Ugid}", 2 }, { $"players/{bob.Ugid}/party", pid }, { $"players/{bob.Ugid}/partyInvites/{pid}", null } });
            // Bob's member entry, party link and removed invite are written in one update, so his
            // client's acceptance lands all at once.
            Assert.True(Wait(() => P.HasActiveMember(bob.Ugid)));
            rows = Get<List<GroupInviteViewFriend>>(Parts(iv), "groupInviteViewFriends");
            rows.Single(r => r.ugid == cid.Ugid).UE_Click();
            Assert.True(Wait(() => P.GetMemberStatus(cid.Ugid) == PStatus.Pending));
            // Removing Cid's pending entry is his decline; the party must stay with two active
            // members.
            Fb($"parties/{pid}/members/{cid.Ugid}").RemoveValueAsync();
            Assert.True(Wait(() => Lines(party).Contains("Cid has left the group")));
            Assert.True(P.PartyExists && P.GetActiveMemberCount() == 2);

            // Party chat from the group tab; Bob suggests a battle and the leader is asked.
            cm.UE_GroupChat();
            var input = Get<TMP_InputField>(Parts(party), "messageInputField");
            input.text = "ready?"; party.UE_TrySendMessage();
            Assert.True(Wait(() => Lines(party).Contains("ready?")));
            // A queue request written by a non-leader member must raise the suggestion prompt on
            // the leader's client.
            Fb($"parties/{pid}/queueRequests/{bob.Ugid}").SetValueAsync("b");
            Assert.True(Wait(() => GroupSuggestionPrompt.instance.isPushed));
            Assert.Equal("Bob would like to play Team Battle", Get<TextMeshProUGUI>(Parts(GroupSuggestionPrompt.instance), "requestLabel").text);

            // Promotion from the inspector moves the crown; leaving with one other member ends the party for all.
            Slot(slots, bob).UE_Inspect();
            // The promote button shows because Ada, the leader, inspects another member.
            Assert.True(Get<GameObject>(Parts(gi), "promoteToLeaderButton").activeSelf);
            gi.UE_PromoteToLeader();
            Assert.True(Wait(() => P.LeaderUgid == bob.Ugid));
            Assert.True(Crown(Slot(slots, bob)) && !Crown(Slot(slots, ada)));
            Slot(slots, ada).UE_Inspect();
            // After the promotion Ada is no longer leader, so her own inspector hides the disband
            // button.
            Assert.False(Get<GameObject>(Parts(gi), "disbandGroupButton").activeSelf);
            gi.UE_LeaveGroup();
            // With only Bob left, leaving deletes the whole party node rather than handing it
            // over; every slot is then emptied.
            Assert.True(Wait(() => !P.PartyExists));
            Assert.False(Fb($"parties/{pid}").GetValueAsync().Result.Exists);
            Assert.Contains("The group was destroyed", Lines(party));
            Assert.All(slots, s => Assert.Null(s.profileData));
        }

        [Fact]
        public void S3_LeaderHandOverAndIncomingInvites()
        {
            Rec ada, bob, cid, dee, eve;
            lock (srv.State) (ada, bob, cid, dee, eve) = (srv.State.CreatePlayer("Ada"), srv.State.CreatePlayer("Bob"), srv.State.CreatePlayer("Cid"), srv.State.CreatePlayer("Dee"), srv.State.CreatePlayer("Eve"));
            BuildChat(srv, ada);
            var (gw, slots, gi, iv) = BuildParty();
            EnterCommons(ada, bob, cid, dee, eve);

            // A party of four: Eve is kicked from the inspector; the leader leaving hands over to the member with the lowest id.
            gw.UE_AddMember();
            var rows = Get<List<GroupInviteViewFriend>>(Parts(iv), "groupInviteViewFriends");
            // Each invite is awaited before the next, so the three pending entries are written one
            // at a time.
            foreach (var p in new[] { cid, bob, eve }) { rows.Single(r => r.ugid == p.Ugid).UE_Click(); Assert.True(Wait(() => P.GetMemberStatus(p.Ugid) == PStatus.Pending)); }
            Assert.True(P.IsFull);
            var pid = P.PartyId;
            // All three invitees are marked active in a single update under the members path.
            Fb($"parties/{pid}/members").UpdateChildrenAsync(new[] { bob, cid, eve }.ToDictionary(p => p.Ugid.ToString(), p => (object)2));
            Assert.True(Wait(() => P.GetActiveMemberCount() == 4));
            Slot(slots, eve).UE_Inspect(); gi.UE_KickFromGroup();
            // Waits until Eve is gone and Cid still has exactly one slot.
            Assert.True(Wait(() => !P.HasMember(eve.Ugid) && Slot(slots, cid) != null));
            Assert.DoesNotContain(slots, s => s.profileData?.ugid == eve.Ugid);
            // The task is discarded; completion is observed through Wait instead.
            _ = P.Leave();
            Assert.True(Wait(() => !P.PartyExists));
            var left = Fb($"parties/{pid}/members").GetValueAsync().Result;
            // Ada's entry is gone after she leaves. Bob, created before Cid, ends with 3 and Cid
            // keeps 2, sorted by ugid for a stable comparison.
            Assert.Equal(new[] { ((long)bob.Ugid, 3L), ((long)cid.Ugid, 2L) }, left.Children.Select(c => (long.Parse(c.Key), (long)c.Value)).OrderBy(x => x));

            // Dee's invite shows on the strip and is accepted from the prompt; Eve's later one is declined on its own.
            long dpid = ((long)dee.Ugid << 32) + 1;
            // The party id puts Dee's ugid in the high 32 bits plus 1; for ugid 7 that is 7 ×
            // 4294967296 + 1 = 30064771073. Members and Ada's invite are written together so the
            // invite never points at an empty party.
            Fb("").UpdateChildrenAsync(new Dictionary<string, object> { { $"parties/{dpid}/members/{dee.Ugid}", 3 }, { $"parties/{dpid}/members/{ada.Ugid}", 1 }, { $"players/{ada.Ugid}/partyInvites/{dpid}", dee.Ugid } });
            var note = Get<GameObject>(Parts(gw), "notificationContainer");
            // An incoming invite lights the strip's notification before any prompt is opened.
            Assert.True(Wait(() => note.activeSelf));
            gw.UE_ViewInvite();
            Assert.Equal("Dee invited you to join a group!", Get<TextMeshProUGUI>(Parts(GroupInvitePrompt.instance), "leaderInviteLabel").text);
            GroupInvitePrompt.instance.UE_Accept();
            Assert.True(Wait(() => P.PartyId == dpid && P.GetMemberStatus(ada.Ugid) == PStatus.Member && P.LeaderUgid == dee.Ugid));
            long epid = ((long)eve.Ugid << 32) + 1;
            Fb("").UpdateChildrenAsync(new Dictionary<string, object> { { $"parties/{epid}/members/{eve.Ugid}", 3 }, { $"parties/{epid}/members/{ada.Ugid}", 1 }, { $"players/{ada.Ugid}/partyInvites/{epid}", eve.Ugid } });
            // Ada is already in Dee's party, so Eve's invite is declined without a prompt and her
            // entry under Eve's party is removed.
            Assert.True(Wait(() => !Fb($"parties/{epid}/members/{ada.Ugid}").GetValueAsync().Result.Exists));
            Assert.Equal(dpid, P.PartyId);
        }

        [Fact]
        public void S3_JoinOfGonePartyJoinsNothing()
        {
            Rec zed, ada, bob;
            lock (srv.State) (zed, ada, bob) = (srv.State.CreatePlayer("Zed"), srv.State.CreatePlayer("Ada"), srv.State.CreatePlayer("Bob"));
            var (cm, _, _) = BuildChat(srv, ada);
            BuildParty();
            EnterCommons(ada, bob);

            // An invite to a party deleted meanwhile joins nothing and leaves the player free.
            var join = P.Join(((long)bob.Ugid << 32) + 1);
            Assert.True(Wait(() => join.IsCompleted));
            Assert.False(join.IsFaulted);
            Assert.False(P.PartyExists);

            // Zed, away from the room, disbands just after Ada joins: his removal, still loading his profile, lands after hers.
            long zpid = ((long)zed.Ugid << 32) + 1; var errs = Tests.Gameplay.G11_Tests.Errors();
            // Ada is written as a member before she joins, as an accepted invite would leave it.
            Fb($"parties/{zpid}/members").UpdateChildrenAsync(new Dictionary<string, object> { { $"{zed.Ugid}", 3 }, { $"{ada.Ugid}", 2 } });
            join = P.Join(zpid);
            Assert.True(Wait(() => join.IsCompleted));
            // The party is deleted only after the join completes, so Zed's removal is processed
            // after Ada's own arrival.
            Fb($"parties/{zpid}").RemoveValueAsync();
            Assert.True(Wait(() => Lines(cm.GetPartyChat()).Contains("Zed has left the group")));
            Assert.DoesNotContain(errs, e => e.Contains("PartyManager"));
        }

        [Fact]
        public void S3_FirstInviteWhileOwnProfileLoads()
        {
            Rec ada, bob;
            lock (srv.State) (ada, bob) = (srv.State.CreatePlayer("Ada"), srv.State.CreatePlayer("Bob"));
            BuildChat(srv, ada);
            BuildParty();
            EnterCommons(ada, bob);

            // Between rooms the own profile loads from the database, after the party is made: the first invite still goes out.
            Photon.Pun.PhotonNetwork.LeaveRoom(); EngineHost.Step();
            // The profile cache is emptied so Ada's own profile must load from the database while
            // the party is created.
            ProfileData.profileDatas.Clear();
            P.SendRequest(PartyManagerRequestArgs.Create(ada.Ugid, ProfileData.Get(bob.Ugid, "Bob")));
            // The leader entry must appear first; the pending invite for Bob is checked only after
            // it.
            Assert.True(Wait(() => P.GetMemberStatus(ada.Ugid) == PStatus.Leader));
            Assert.True(Wait(() => P.GetMemberStatus(bob.Ugid) == PStatus.Pending));
        }
    }
}
