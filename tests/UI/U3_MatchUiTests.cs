using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.UI
{
    public class U3_Tests : EngineTest
    {
        static object Nested(object owner, string field)
        {
            var f = owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            var v = Activator.CreateInstance(f.FieldType, true);
            f.SetValue(owner, v);
            return v;
        }

        static KillFeedElement EntryPrefab()
        {
            var go = new GameObject("KillEntry", typeof(RectTransform), typeof(CanvasGroup));
            go.SetActive(false);
            var e = go.AddComponent<KillFeedElement>();
            var c = Nested(e, "_components");
            foreach (var n in new[] { "actionLeft", "actionRight", "methodIcon" }) Set(c, n, new GameObject(n).AddComponent<Image>());
            Set(c, "offset", new GameObject("offset").AddComponent<RectTransform>());
            Nested(e, "_data");
            return e;
        }

        [Fact]
        public void U3_KillFeedShowsRecyclesAndExpiresEntries()
        {
            NetworkManager.startMode = StartMode.joinLevel;
            RecordingTools.showHud = true;
            SingleMonoBehaviour<KillFeed>.instance = null;
            var go = new GameObject("KillFeed");
            go.SetActive(false);
            var feed = go.AddComponent<KillFeed>();
            Set(feed, "killEntryPrefab", EntryPrefab());
            Set(feed, "parentAnchor", new GameObject("anchor").transform);
            go.SetActive(true); // Awake builds a pool of 4
            var anchor = Get<Transform>(feed, "parentAnchor");
            Assert.Equal(4, anchor.childCount);

            // unknown player ids: the entry still shows, with no names filled in
            for (int i = 0; i < 4; i++) { feed.RegisterKill(100 + i, 200 + i); EngineHost.RunFor(0.5f); }
            int Visible() { int n = 0; foreach (Transform t in anchor) if (t.gameObject.activeSelf) n++; return n; }
            Assert.Equal(3, Visible()); // deathmatch keeps three, the oldest is recycled
            EngineHost.RunFor(4.5f); // 3 s display and 1 s fade-out
            Assert.Equal(0, Visible());

            // nothing is shown with the HUD hidden or in the outpost (pre-lobby)
            RecordingTools.showHud = false;
            feed.RegisterKill(1, 2);
            RecordingTools.showHud = true;
            NetworkManager.startMode = StartMode.preLobby;
            feed.RegisterKill(1, 2);
            Assert.Equal(0, Visible());
            NetworkManager.startMode = StartMode.overmap;
        }

        [Fact]
        public void U3_MatchQueueOverlayFollowsStateAndWindows()
        {
            WindowManager.stack.Clear();
            WindowManager.nonWindowStack.Clear();
            PersistantSingletonMonobehaviour<NUXManager>.instance = null;
            LoginManager.player = null;
            Set(Add<NUXManager>(), "nUXSequence", new System.Collections.Generic.List<NUXTarget>());
            SingleMonoBehaviour<GameStateManager>.instance = null;
            Add<GameStateManager>();
            var go = new GameObject("MatchQueue");
            go.SetActive(false);
            var q = go.AddComponent<MatchQueue>();
            var c = Nested(q, "_components");
            foreach (var n in new[] { "container", "exitButton", "matchQueued", "matchSearching", "matchLaunching" }) Set(c, n, new GameObject(n));
            foreach (var n in new[] { "queuedLabel", "searchingLabel", "launchingLabel" }) Set(c, n, new GameObject(n).AddComponent<TMPro.TextMeshProUGUI>());
            var p = Nested(q, "_portraits");
            var slots = new[] { new GameObject("p0").AddComponent<Image>(), new GameObject("p1").AddComponent<Image>(), new GameObject("p2").AddComponent<Image>() };
            Set(p, "matchedPortraits", slots);
            go.SetActive(true);

            q.Open("BATTLE");
            Assert.False(Get<GameObject>(c, "exitButton").activeSelf); // no leaving the queue during the tutorial
            SettingsManager.nUXState = NUXState.Passive;
            q.Open("BATTLE");
            Assert.Equal("QUEUED FOR BATTLE", Get<TMPro.TextMeshProUGUI>(c, "queuedLabel").text);
            Assert.True(q.isActive && Get<GameObject>(c, "matchQueued").activeSelf && Get<GameObject>(c, "exitButton").activeSelf);
            q.SetState(MatchQueue.QueueState.Launching);
            Assert.True(Get<GameObject>(c, "matchLaunching").activeSelf && !Get<GameObject>(c, "matchQueued").activeSelf);
            q.UpdatePortraits(new System.Collections.Generic.List<global::UI.Systems.Social.Profile.ProfileData>());
            Assert.Equal("Looking for 3 more players", Get<TMPro.TextMeshProUGUI>(c, "searchingLabel").text);
            Assert.DoesNotContain(slots, s => s.gameObject.activeSelf);

            // an open window hides the overlay until it closes
            SingleWindow<LevelUpScreen>.instance = null;
            Add<LevelUpScreen>().gameObject.SetActive(false);
            SingleWindow<ModalWindow>.instance = null;
            Add<ModalWindow>().gameObject.SetActive(false);
            var win = Add<Window>("Shop");
            win.Push();
            EngineHost.Step(1);
            Assert.False(q.isActive);
            win.Pop();
            EngineHost.Step(1);
            Assert.True(q.isActive);
            q.Open("RACE", reset: false); // already open: labels kept
            Assert.Equal("QUEUED FOR BATTLE", Get<TMPro.TextMeshProUGUI>(c, "queuedLabel").text);
        }
    }
}
