/*
 * Takes a selfie, frames it and shares it, checking the camera, the map and the metrics sent to
 * the server. The player starts with zero matches, so the selfie camera is locked until a match is
 * recorded. The first photo unlocks the map's selfie node and passes control to the editor. Saving
 * without a sharing app logs both the taken and the shared metric through the socket. Many
 * singletons and static flags are set for this flow, and Dispose clears them all so that they do
 * not leak into other tests.
 */
using System.Linq;
using MiniGame;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using M2 = Tests.Meta.M2_Tests;
using M5 = Tests.Meta.M5_Tests;

namespace Tests.Social
{
    public class S8_SelfieTests : EngineTest
    {
        readonly GameServer.Server srv = GameServer.Server.Start();
        public override void Dispose()
        {
            // These statics outlive the test object, so they are reset even when an assert fails
            // partway.
            PlayerCharacter.localInstance = null; SelfieCameraController.selfieModeActive = false; SingleMonoBehaviour<CameraManager>.instance = null; SingleWindow<SelfieCameraController>.instance = null; SingleWindow<SelfieEditor>.instance = null;
            SingleWindow<YoungUserProtectionManager>.instance = null; SingleWindow<GenericNotificationManager>.instance = null; PersistantSingletonMonobehaviour<NUXManager>.instance = null; SingleMonoBehaviour<OvermapView>.instance = null;
            u.SocketManager.Shutdown(); srv.Stop(); u.ContextServer.globalMessageHandlers.Clear(); u.ContextServer.inFlight.Clear(); Tests.Meta.M6_Tests.Clean(); base.Dispose();
        }
        static bool Wait(System.Func<bool> c) => Tests.Network.N1_Tests.Wait(c);
        static T Part<T>(object owner, string name) => Get<T>(Get<object>(owner, "_components"), name);

        [Fact]
        public void S8_SelfieTakenFramedAndShared()
        {
            // Zero matches keeps the camera locked for the first show attempt.
            var me = M5.SignIn(srv, "Ada", p => p.Matches = 0);
            M5.Windows(); u.ContextServer.globalMessageHandlers.Clear(); u.ContextServer.inFlight.Clear();
            LoginManager.player.approved = true; LoginManager.wwwsInFlight = 0;   // no consent gate; no request left running by an earlier test
            // Clears the singletons so that the windows built below register as new instances.
            SingleMonoBehaviour<CameraManager>.instance = null; SingleWindow<SelfieCameraController>.instance = null; SingleWindow<SelfieEditor>.instance = null;
            SingleWindow<YoungUserProtectionManager>.instance = null; SingleWindow<GenericNotificationManager>.instance = null;
            PersistantSingletonMonobehaviour<NUXManager>.instance = null; SingleMonoBehaviour<OvermapView>.instance = null;
            // The player object stays inactive, so only the fields set here matter. The filter
            // object is given to the player's test filter field.
            var pgo = new GameObject("me"); pgo.SetActive(false);                  // the local player and its photo filter
            PlayerCharacter.localInstance = pgo.AddComponent<PlayerCharacter>(); Set(PlayerCharacter.localInstance, "_testFilter", new GameObject("filter"));
            var cam = M5.Ui<CameraManager>();
            M5.Ui<YoungUserProtectionManager>(active: false); M5.Ui<NUXManager>(active: false);
            var notice = M5.Ui<GenericNotificationManager>(active: false);
            var view = new GameObject("map").AddComponent<OvermapView>();
            // A selfie-type commons node, the node that the first photo should unlock.
            var node = new GameObject("selfie").AddComponent<OvermapNode>(); node.OutpostType = OvermapOutpostType.Selfie; node.NodeType = OvermapNodeType.Commons;
            node.transform.SetParent(view.transform);                              // the map lists its nodes
            // Setting the tutorial state to passive keeps tutorial steps out of the selfie flow.
            SettingsManager.nUXState = NUXState.Passive;                           // past the tutorial
            var selfie = M2.Scene<SelfieCameraController>(); selfie.gameObject.SetActive(false);
            var editor = M2.Scene<SelfieEditor>(); editor.gameObject.SetActive(false);
            EngineHost.Build(() => new GameObject("socket").AddComponent<u.SocketManager>());
            // The metrics below travel over the socket, so the test waits for the connection
            // first.
            Assert.True(Wait(() => srv.IsConnected(me.Ugid)));

            selfie.UE_Show();                                                      // no match played yet: locked
            Assert.False(selfie.IsOpen);
            // Only the local count changes, which is enough for the next show to pass.
            LoginManager.player.matches = 1;
            selfie.UE_Show();
            Assert.True(selfie.IsOpen && SelfieCameraController.selfieModeActive && Get<bool>(cam, "selfieMode"));
            selfie.UE_ToggleView();                                                // first person: no emotes
            Assert.False(Part<GameObject>(selfie, "emoteContainer").activeSelf || Get<bool>(cam, "selfieThirdPerson"));
            // The slider value and the handler argument match, and 0.8 is shown as "80%".
            Part<Slider>(selfie, "zoomSlider").value = 0.8f; selfie.UE_ZoomScroll(0.8f);
            Assert.Equal("80%", Part<TMPro.TextMeshProUGUI>(selfie, "zoomScrollPercentageText").text);

            selfie.UE_TakePhoto();                                                 // the first photo opens Vanity Square on the map
            Assert.True(node.IsUnlocked && editor.IsOpen && !selfie.IsOpen && !SelfieCameraController.selfieModeActive);
            Assert.False(Part<Button>(editor, "facebook").interactable);           // no sharing app on this machine

            editor.UE_ContinueToSaveShare();                                       // the framed picture
            EngineHost.RunFor(0.2f);
            // The short run lets the framed preview be produced before the check.
            Assert.True(Part<RectTransform>(editor, "saveOrShareContainer").gameObject.activeSelf && Part<Image>(editor, "saveTestPreview").sprite != null);
            editor.UE_ShowSharePanel();                                            // no app: saved to the gallery and counted as shared
            Assert.True(Wait(() => !Part<RectTransform>(editor, "saveOrShareContainer").gameObject.activeSelf));
            // Builds the log entry's text as the metric definition's id, or the enum's number when
            // no definition exists, followed by ":1".
            string Metric(ProgressionMetric m) => (ProgressionDataManager.GetMetricDefinitionByMetric(m)?.id ?? (int)m) + ":1";
            // One photo taken and one counted as shared should each log a count of 1 for this
            // player.
            Assert.True(Wait(() => { lock (srv.State) return new[] { ProgressionMetric.SelfiesTaken, ProgressionMetric.SelfiesShared }.All(m => srv.State.ContextLog.Contains((me.Ugid, "metric", Metric(m)))); }));

            editor.UE_Retake();                                                    // back to the camera
            Assert.True(selfie.IsOpen && !editor.IsOpen && SelfieCameraController.selfieModeActive);
            selfie.UE_Hide();
            Assert.False(selfie.IsOpen || Get<bool>(cam, "selfieMode"));
        }
    }
}
