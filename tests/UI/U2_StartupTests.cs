/*
 * Runs OvermapManager's start-up against a local GameServer on a hand-built scene: a signed-in
 * player, two galleries, an event banner with one data entry, a splash screen and an overmap root
 * holding one Toybox node. Startup is split from the test method so that the try/finally stops the
 * server and resets the static state the start-up changes. The start-up is fed its prerequisites
 * one at a time: the player, the galleries' initialization, then the NUXManager. The asserts
 * between steps check that the banner stays closed until each one is in place. Three starts run in
 * turn, covering the banner close path, the once-a-day skip and the banner's own action.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using G1 = Tests.Gameplay.G1_Tests;

namespace Tests.UI
{
    public class U2_StartupTests : EngineTest
    {
        // Start-up on the map (LoginManager's overmap start): it waits for the player and the galleries, shows the day's banner
        // over the splash, then, the NUX not done, sends the player on to the toybox outpost; a banner action ends it there instead.
        [Fact]
        public void U2_OvermapStartupShowsTheBannerThenGoesToTheOutpost()
        {
            var srv = GameServer.Server.Start();
            // The finally clears the private static commonsDataNames cache and restores the
            // player, start mode and commons instance, statics that both setup and start-up
            // change.
            try { Startup(srv); } finally { srv.Stop(); typeof(u.BellaRenChat).GetField("commonsDataNames", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null); LoginManager.player = null; NetworkManager.startMode = StartMode.overmap; NetworkManager.commonsInstance = -1; }
        }

        void Startup(GameServer.Server srv)
        {
            PersistantSingletonMonobehaviour<OvermapManager>.instance = null; SingleMonoBehaviour<OvermapView>.instance = null; HUDBehaviour<Wallet>.instance = null;
            foreach (var w in new[] { typeof(GalleryMenuController), typeof(BuildIndexController), typeof(EventBanner) }) typeof(SingleWindow<>).MakeGenericType(w).GetField("instance").SetValue(null, null);
            WindowManager.stack.Clear(); WindowManager.nonWindowStack.Clear(); SingleMonoBehaviour<SplashScreen>.instance = null; PersistantSingletonMonobehaviour<NUXManager>.instance = null;
            // An eventBannerTimestamp of 0 means today's banner has not been shown yet. The second
            // start relies on the timestamp the first start leaves behind.
            LoginManager.player = null; NetworkManager.startMode = StartMode.overmap; NetworkManager.commonsInstance = -1; GameStateManager.isRestarting = false; SettingsManager.eventBannerTimestamp = 0;
            SingleMonoBehaviour<CameraManager>.instance = null; new GameObject("cam", typeof(Camera)).AddComponent<CameraManager>(); Tests.Meta.M5_Tests.SignIn(srv, "Neu"); Tests.Meta.M5_Tests.Windows();
            var wallet = Tests.Meta.M5_Tests.Ui<Wallet>(); wallet.gameObject.AddComponent<Canvas>(); wallet.enabled = false; // (its canvas is rebuilt)
            var outposts = ScriptableObject.CreateInstance<OutpostDataCollection>(); var toybox = ScriptableObject.CreateInstance<OutpostData>(); Set(toybox, "type", OvermapOutpostType.Toybox); Set(toybox, "name", "Toybox");
            // The commonsDataNames cache is cleared here as well as in the finally, so no value
            // cached by an earlier test is used with this one-outpost collection.
            Set(outposts, "collection", new[] { toybox }); typeof(u.BellaRenChat).GetField("commonsDataNames", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            SingleMonoBehaviour<DataCollectionManager>.instance = null; Set(Add<DataCollectionManager>(), "outpostDataCollection", outposts);
            Add<NetworkManager>().enabled = false;
            var splash = G1.Place<SplashScreen>(null, new GameObject("SplashCanvas", typeof(Canvas)).transform);
            G1.Window<global::UI.Systems.Social.Chat.ChatManager>(); SingleWindow<MailboxManager>.instance = null; G1.Window<MailboxManager>(); SingleWindow<PersonalProfileView>.instance = null; G1.Window<PersonalProfileView>(2); var gallery = G1.Window<GalleryMenuController>(); var builds = G1.Window<BuildIndexController>(); var bw = new GameObject("EventBanner", typeof(RectTransform), typeof(CanvasGroup)); bw.SetActive(false); bw.transform.SetParent(new GameObject("Canvas").transform, false);
            var banner = bw.AddComponent<EventBanner>(); Set(banner, "closeButton", new GameObject("close").AddComponent<UnityEngine.UI.Button>()); banner.Init();
            var data = ScriptableObject.CreateInstance<EventBannerData>(); data.priorityOrder = 1; data.showCloseButton = true; Set(data, "type", EventBannerAction.OpenBuild);
            // Index 0 of banners is null, and index 1 holds the OpenBuild data with priority 1 and
            // a close button.
            Set(banner, "banners", new[] { null, data });
            // The root stays inactive while node, view and camera are wired, and is activated only
            // afterwards, so their Awake runs with the fields already set.
            var root = new GameObject("Overmap"); root.SetActive(false);
            var om = root.AddComponent<OvermapManager>();
            var map = new GameObject("Map"); map.transform.SetParent(root.transform); map.SetActive(false);
            var view = map.AddComponent<OvermapView>();
            var node = new GameObject("Toybox").AddComponent<OvermapNode>(); node.transform.SetParent(map.transform); node.NodeType = OvermapNodeType.Commons; node.OutpostType = OvermapOutpostType.Toybox;
            var popup = EngineHost.CreatePrefab("Popup", typeof(RectTransform), typeof(OvermapNodePopupMessage)); Set(popup.GetComponent<OvermapNodePopupMessage>(), "secondaryBodyText", new GameObject("body").AddComponent<TMPro.TextMeshProUGUI>());
            var mesh = EngineHost.CreatePrefab("Node", typeof(MeshRenderer), typeof(SphereCollider)); mesh.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            // Each (field, prefab) pair is assigned to the node's serialized field by name. The
            // mesh prefab gets a material from the Standard shader.
            foreach (var (f, v) in new[] { ("nodeMeshPrefab", mesh), ("nodeLockedPrefab", EngineHost.CreatePrefab("Lock")), ("nodePopupMessagePrefab", popup),
                ("nodeSelectorPrefab", EngineHost.CreatePrefab("Selector", typeof(RectTransform), typeof(CanvasGroup), typeof(UnityEngine.UI.Extensions.RadialLayout), typeof(OvermapNodeSelector))) }) Set(node, f, v);
            Set(view, "overmapNodes", new[] { node }); Set(view, "overmapNodesParent", map); Set(om, "parentGameObject", map);
            new GameObject("Rig").AddComponent<OvermapCamera>().transform.SetParent(root.transform);
            root.SetActive(true);

            om.ShowOnStartup();
            // Zero matches and no states describe a new player, for whom the NUX is not done.
            LoginManager.player = new ServerPlayer { matches = 0, states = new int[0] }; // (it waits for the signed-in player)
            EngineHost.Step(3);
            Assert.True(om.IsSetup && !banner.IsOpen); // the nodes are made; the galleries are still building theirs
            gallery.InitializeOnStartup(); builds.InitializeOnStartup(); // as the SaveLoadManager's start-up does
            EngineHost.Step(3);
            Assert.False(banner.IsOpen); // and the tutorial manager
            var nux = Add<NUXManager>(); Set(nux, "nUXSequence", new List<NUXTarget> { NUXTarget.PlayAssociation });
            EngineHost.Step(3);
            Assert.True(banner.IsOpen && !splash.IsVisible); // the banner over the faded splash
            Assert.True(Get<UnityEngine.UI.Button>(banner, "closeButton").gameObject.activeSelf);
            banner.UE_Close();
            EngineHost.Step(4);
            // A commons instance equal to the Toybox lobby id shows the start-up sent the player
            // to the outpost. isRestarting with the map hidden shows the level exit has begun.
            Assert.Equal(UGen.LobbyId(OvermapOutpostType.Toybox), NetworkManager.commonsInstance); // tutorial not done: the toybox
            Assert.True(GameStateManager.isRestarting && OvermapManager.IsStartup && !OvermapManager.IsOverMapVisible);
            // The pending exit-to-level routine is stopped and isRestarting reset, so the next
            // start begins from a clean state.
            Get<EvviNex.TRoutines.TRoutine>(SingleMonoBehaviour<GameStateManager>.instance, "exitToLevelTRoutine").Stop(); GameStateManager.isRestarting = false;

            // the next start: the banner is shown once a day only; today its button is taken instead, which ends the start-up there
            NetworkManager.commonsInstance = -1; NetworkManager.startMode = StartMode.overmap;
            // With the timestamp left by the first start, six steps pass and the banner stays
            // shut.
            om.ShowOnStartup(); EngineHost.Step(6);
            Assert.False(banner.IsOpen);
            Get<EvviNex.TRoutines.TRoutine>(SingleMonoBehaviour<GameStateManager>.instance, "exitToLevelTRoutine").Stop(); GameStateManager.isRestarting = false;
            // Clearing the timestamp again lets the banner show on the third start.
            SettingsManager.eventBannerTimestamp = 0; NetworkManager.commonsInstance = -1;
            om.ShowOnStartup(); EngineHost.Step(3);
            // Clicking the banner runs its OpenBuild action: the build index opens, no level exit
            // begins and the commons instance stays -1.
            banner.UE_BannerClicked();
            EngineHost.Step(4);
            Assert.True(builds.IsOpen && !GameStateManager.isRestarting && NetworkManager.commonsInstance == -1);
        }
    }
}
