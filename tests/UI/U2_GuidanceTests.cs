/*
 * Drives the guidance and navigation UI through a headless engine: the tutorial sequencer, NPC
 * dialogue, the minimap, the overmap and the quick menu rows. Each test first resets the static
 * singletons and static state it reads, then builds only the components it needs. It fills their
 * private serialized fields by reflection, calls public entry points and steps or runs the engine
 * clock before asserting. The two NPC tests start a local game server, point the login token at it
 * and stop it in a finally block. Static values such as the login player, the force factor
 * response and the game state are shared between tests, so several tests put them back at their
 * end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.UI
{
    public class U2_Tests : EngineTest
    {
        /// <summary>
        /// Builds a tutorial manager with a three-step sequence that starts at
        /// GizmoTestDriveAssociation. It also gets a MaterialAnimator whose private _data holder is
        /// created from the field's declared type. Callers that want no tutorial steps overwrite
        /// nUXSequence with an empty list afterwards.
        /// </summary>
        NUXManager MakeNux()
        {
            // Cleared before adding, so the instance slot does not keep a manager from an earlier
            // test.
            PersistantSingletonMonobehaviour<NUXManager>.instance = null;
            var nux = Add<NUXManager>();
            Set(nux, "nUXSequence", new List<NUXTarget> { NUXTarget.GizmoTestDriveAssociation, NUXTarget.GizmoBuildAssociation, NUXTarget.PlayAssociation });
            Set(nux, "startingTarget", NUXTarget.GizmoTestDriveAssociation);
            var anim = Add<MaterialAnimator>();
            // The field type is read by reflection so it never has to be named here. Passing true
            // to CreateInstance allows a non-public parameterless constructor.
            var data = Activator.CreateInstance(typeof(MaterialAnimator).GetField("_data", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType, true);
            Set(anim, "_data", data);
            Set(nux, "_testDriveMaterialAnimator", anim);
            return nux;
        }

        [Fact]
        public void U2_NuxSequencerAdvancesAndPersists()
        {
            // An empty states array means the player has no CompletedNUX state yet, so Enter can
            // make the sequence active.
            LoginManager.player = new ServerPlayer { states = new int[0] };
            ProgressionDataManager.playerForceFactorResponse = null;
            NUXManager.nUXElements.Clear();
            // No server exists in the first phase. One is added only after the restart, before the
            // final step saves the player state.
            SingleMonoBehaviour<u.Server>.instance = null;
            var nux = MakeNux();
            nux.Enter();
            Assert.True(nux.isActive);
            Assert.Equal(NUXTarget.GizmoTestDriveAssociation, nux.target);
            // TryAdvanceTarget accepts only the current target. The active step is the first one,
            // so naming the third returns false and nothing moves.
            Assert.False(nux.TryAdvanceTarget(NUXTarget.PlayAssociation)); // not the current step
            Assert.True(nux.TryAdvanceTarget(NUXTarget.GizmoTestDriveAssociation));
            // Completing the first step marks only that step. The next step,
            // GizmoBuildAssociation, still reports not completed.
            Assert.True(nux.HasCompletedTarget(NUXTarget.GizmoTestDriveAssociation) && !nux.HasCompletedTarget(NUXTarget.GizmoBuildAssociation));
            Assert.False(nux.HasCompletedTarget(NUXTarget.CommonsUnlocked)); // outside the sequence while active

            // restart: progress comes back from the prefs file
            PlayerPrefs.Save();
            // Reset tears down the engine objects. The manager built next must recover its place
            // from the saved prefs alone.
            EngineHost.Reset();
            SingleMonoBehaviour<u.Server>.instance = null;
            Add<u.Server>(); // completing the tutorial saves the player state on the server
            nux = MakeNux();
            nux.Enter();
            // One step was finished before the restart, so the new manager resumes at the second
            // step instead of its startingTarget.
            Assert.Equal(NUXTarget.GizmoBuildAssociation, nux.target);
            nux.TryAdvanceTarget(NUXTarget.GizmoBuildAssociation);
            nux.TryAdvanceTarget(NUXTarget.PlayAssociation); // last step ends the tutorial
            Assert.False(nux.isActive);
            // Once the tutorial is over, CommonsUnlocked counts as completed, although it reported
            // false while the sequence was active.
            Assert.True(LoginManager.HasPlayerState(PlayerState.CompletedNUX) && nux.HasCompletedTarget(NUXTarget.CommonsUnlocked));
            // After the tutorial ends, even the last step can no longer be advanced.
            Assert.False(nux.TryAdvanceTarget(NUXTarget.PlayAssociation));
        }
            /// <summary>
            /// Calls the private static generic Scene method of U4_Tests through reflection, closed
            /// over T, with no instance and no arguments, and casts the result to T.
            /// </summary>
            static T Scene<T>() where T : Component => (T)typeof(U4_Tests).GetMethod("Scene", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).MakeGenericMethod(typeof(T)).Invoke(null, null);
        /// <summary>
        /// Reads a private field as a plain object, so the nested _components and _data holders can
        /// be passed on to Get and Set.
        /// </summary>
        static object Part(object o, string f) => Get<object>(o, f);

        [Fact]
        public void U2_NpcDialogueTypesOutSlidesAndCompletes()
        {
            // The server is stopped in the finally block, so a failed assertion does not leave it
            // running for later tests.
            var srv = GameServer.Server.Start();
            try
            {
                GameServer.PlayerRec me;
                // The server state is locked while the player, token and NPC definition are added.
                // The failed-request test takes the same lock.
                lock (srv.State)
                {
                    me = srv.State.CreatePlayer("Zed"); LoginManager.SetToken(srv.State.NewToken(me), true);
                    // One NPC with an alert indicator and two sequences. The intro lists slide b
                    // before slide a, but their order fields put a first, so the first line shown
                    // is the one with the name placeholder. Slide a carries the wave icon that the
                    // style's icon map resolves. completes:77 is the player state checked after
                    // the last slide. random_1 is what a second talk shows.
                    srv.Npcs.Add(Newtonsoft.Json.Linq.JObject.Parse(@"{id:2, meta:{indicators:[{id:1,type:'alert'}], sequences:[
                        {id:'intro',completes:77,indicator:1,indicator_text:'Hi!',slides:[{order:2,slide:'b'},{order:1,slide:'a',icon:'wave'}]},
                        {id:'random_1',slides:[{order:1,slide:'r'}]}]},
                        content:{en:{slides:[{id:'a',text:'Hello [PLAYERNAME]'},{id:'b',text:'Bye'},{id:'r',text:'Nice day'}]}}}"));
                }
                LoginManager.user.ugid = me.Ugid; NetworkManager.startMode = StartMode.joinLevel; // an NPC block in a level
                LoginManager.player = new ServerPlayer { name = "Zed", states = new int[0] };
                // Quest data is supplied as empty arrays rather than left null.
                ProgressionDataManager.getPlayerQuestsResponse = new GetPlayerQuestsResponse { quests = new GetPlayerQuestsResponse.Quest[0], quest_definitions = new GetPlayerQuestsResponse.QuestDefinition[0] };
                // Clears SingleMonoBehaviour<T>.instance for each listed type by closing the
                // generic type and writing its static instance field, in place of eight separate
                // assignments.
                foreach (var t in new[] { typeof(NPCManager), typeof(HUDDirector), typeof(NPCBackgroundFader), typeof(HUDTutorial), typeof(CameraManager), typeof(GameStateManager), typeof(u.Server), typeof(SaveLoadManager) })
                    typeof(SingleMonoBehaviour<>).MakeGenericType(t).GetField("instance").SetValue(null, null);
                SingleWindow<NPCDialogueView>.instance = null; SingleWindow<LevelUpScreen>.instance = null; HUDBehaviour<HUDFindersFalls>.instance = null;
                WindowManager.stack.Clear();
                SingleWindow<ModalWindow>.instance = null;
                Add<u.Server>(); Add<GameStateManager>(); Add<LevelUpScreen>().gameObject.SetActive(false); Add<ModalWindow>().gameObject.SetActive(false);
                // Components added to an inactive object do not get Awake. So the SaveLoadManager
                // is installed as the instance by hand, and the HUD is registered through
                // SetInstanceBeforeAwake.
                var off = new GameObject("off"); off.SetActive(false);
                SingleMonoBehaviour<SaveLoadManager>.instance = off.AddComponent<SaveLoadManager>(); // the level scene is loaded
                var ff = off.AddComponent<HUDFindersFalls>(); Set(ff, "_data", Activator.CreateInstance(typeof(HUDFindersFalls).GetField("_data", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType, true));
                HUDBehaviour<HUDFindersFalls>.SetInstanceBeforeAwake(ff);
                // Overwrites MakeNux's three steps with an empty sequence, so no tutorial target
                // is active during the dialogue.
                var nux = MakeNux(); Set(nux, "nUXSequence", new List<NUXTarget>());
                var cam = new GameObject("cam", typeof(Camera)).AddComponent<CameraManager>();
                var director = Scene<HUDDirector>();
                // Replaces slidesByEnum with a zero-length array of its own element type.
                Set(director, "slidesByEnum", Array.CreateInstance(typeof(HUDDirector).GetField("slidesByEnum", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType.GetElementType(), 0));
                Scene<NPCBackgroundFader>(); Scene<HUDTutorial>();
                // Style data: Axel gets a cyan bob colour, there are no action names, and one 4 by
                // 4 sprite is stored under the id wave.
                var style = ScriptableObject.CreateInstance<NPCDialogeStyleData>();
                style.style = new[] { new NPCDialogeStyleData.Style { nPCCharacter = NPCCharacter.Axel, bobColor = Color.cyan } };
                style.actionNames = new NPCDialogeStyleData.ActionName[0];
                style.iconMap = new[] { new NPCDialogeStyleData.IconMapEntry { id = "wave", icon = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero) } };
                // The indicator becomes a prefab; the NPC manager later hands out copies, one of
                // which is read from the Axel voxel.
                var ind = Scene<NPCWUIIndicator>(); EngineHost.MakePrefab(ind.gameObject);
                // The object stays inactive while the four private holders are filled, so the
                // manager's Awake and OnEnable see them set only once it is activated.
                var mgo = new GameObject("NPCManager"); mgo.SetActive(false);
                var npcs = mgo.AddComponent<NPCManager>();
                foreach (var f in new[] { "_components", "_prefabs", "_data", "_dataHelper" }) Set(npcs, f, Activator.CreateInstance(typeof(NPCManager).GetField(f, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType, true));
                Set(Part(npcs, "_components"), "npcWUIIndicatorContainer", new GameObject("indicators").AddComponent<RectTransform>());
                Set(Part(npcs, "_prefabs"), "nPCWUIIndicator", ind); Set(Part(npcs, "_data"), "nPCDialogeStyleData", style);
                mgo.SetActive(true);
                var view = Scene<NPCDialogueView>();
                var vd = Part(view, "_data");
                // Half-second linear camera move with an offset of 4 on z. With the speaker at z
                // 10, the camera range checked after the typing ends lies just below 14.
                Set(vd, "cameraAnimationDuration", 0.5f); Set(vd, "cameraAnimationSpeedOverDuration", AnimationCurve.Linear(0, 0, 1, 1)); Set(vd, "cameraOffset", new Vector3(0, 0, 4));
                // The view starts inactive; opening the dialogue shows it, and closing it is
                // asserted to hide it again.
                view.gameObject.SetActive(false);

                // The voxel is kept inactive until its character and position are set.
                var vgo = new GameObject("Axel"); vgo.SetActive(false);
                var axel = vgo.AddComponent<NPCVoxel>(); axel.nPCCharacter = NPCCharacter.Axel; axel.transform.position = new Vector3(0, 0, 10);
                vgo.SetActive(true); // registers before the definitions arrive
                // definitions come from the server once logged in and the scene is loaded; the indicator then shows the intro's prompt
                Assert.True(Tests.Network.N1_Tests.Wait(() => Part(npcs, "_data") is var d && Get<GetNpcDefinitionsResponse>(d, "getNpcDefinitionsResponse") != null));
                object IC(NPCWUIIndicator i) => Part(i, "_components");
                var indicator = axel.nPCWUIIndicator;
                // The indicator shows the intro's indicator_text. Its alert background is on
                // because the referenced indicator has the type alert.
                Assert.Equal("Hi!", Get<TMPro.TextMeshProUGUI>(IC(indicator), "textLabel").text);
                Assert.True(Get<GameObject>(IC(indicator), "alertBackground").activeSelf);

                axel.Grabbed(); // talk
                var vc = Part(view, "_components");
                var label = Get<TMPro.TextMeshProUGUI>(vc, "dialogueLabel");
                Assert.True(view.IsOpen);
                // The placeholder has been replaced with the login player's name.
                Assert.Equal("Hello Zed", label.text);
                Assert.True(Get<GameObject>(vc, "iconContainer").activeSelf);
                EngineHost.RunFor(0.35f); // the typewriter reveals a few characters
                // colors32 holds four vertices per character quad. Index 0 belongs to the first
                // quad and index 32 to the ninth.
                var alpha = label.textInfo.meshInfo[0].colors32;
                Assert.Equal(255, alpha[0].a);
                Assert.InRange(alpha[4 * 8].a, 1, 254); // the next ten fade in
                view.UE_Advance(); // taps are ignored while typing
                Assert.Equal("Hello Zed", label.text);
                // By now 1.55 s have passed in total, enough for the typing to finish and the
                // bobbing marker to appear.
                EngineHost.RunFor(1.2f);
                Assert.True(Get<Image>(vc, "bobbingMarkerImage").gameObject.activeSelf);
                Assert.InRange(cam.transform.position.z, 13.4f, 14f); // the camera eased towards the speaker
                view.UE_Advance();
                // The tap now moves to slide b, the second by order.
                Assert.Equal("Bye", label.text);
                EngineHost.RunFor(0.6f);
                view.UE_Advance(); // last slide: the intro completes its player state, the indicator moves on
                Assert.False(view.IsOpen || view.gameObject.activeSelf);
                // State 77 is the value of completes in the intro sequence.
                Assert.True(LoginManager.HasPlayerState((PlayerState)77));
                // The indicator's label is hidden once the intro is done.
                Assert.False(Get<TMPro.TextMeshProUGUI>(IC(indicator), "textLabel").gameObject.activeSelf);
                axel.Grabbed(); // next talk: a random anecdote
                // With the intro completed, talking again picks the random_1 sequence and its
                // single slide.
                Assert.Equal("Nice day", label.text);
            }
            finally { srv.Stop(); }
        }

        // The server is out of reach when the character definitions are asked for: the request tries again and they arrive.
        [Fact]
        public void U2_NpcDefinitionsArriveAfterAFailedRequest()
        {
            var srv = GameServer.Server.Start();
            // Keeps the real redirect so both the test body and the finally block can put it back.
            var live = UnityEngine.Networking.UnityWebRequest.HostRedirect;
            try
            {
                lock (srv.State) LoginManager.SetToken(srv.State.NewToken(srv.State.CreatePlayer("Zed")), true);
                SingleMonoBehaviour<NPCManager>.instance = null; SingleMonoBehaviour<SaveLoadManager>.instance = null; SingleMonoBehaviour<u.Server>.instance = null; Add<u.Server>();
                var mgo = new GameObject("NPCManager"); mgo.SetActive(false);
                var npcs = mgo.AddComponent<NPCManager>();
                // This test only needs the data holder, which receives the definitions response.
                Set(npcs, "_data", Activator.CreateInstance(typeof(NPCManager).GetField("_data", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).FieldType, true));
                mgo.SetActive(true);
                // Port 1 on the loopback address, so the first request fails to connect.
                UnityEngine.Networking.UnityWebRequest.HostRedirect = "http://127.0.0.1:1";   // nothing listens: no bytes back
                // The counter is zeroed so the wait below returning to zero means the failing
                // request has finished.
                LoginManager.wwwsInFlight = 0;
                npcs.SyncWithServer();
                Assert.True(Tests.Network.N1_Tests.Wait(() => LoginManager.wwwsInFlight == 0));
                UnityEngine.Networking.UnityWebRequest.HostRedirect = live;   // the server is back before the next try
                // The request made after the redirect is restored reaches the server, and the
                // response is stored.
                Assert.True(Tests.Network.N1_Tests.Wait(() => Get<GetNpcDefinitionsResponse>(Part(npcs, "_data"), "getNpcDefinitionsResponse") != null));
            }
            finally { UnityEngine.Networking.UnityWebRequest.HostRedirect = live; srv.Stop(); }
        }

            [Fact]
        public void U2_MinimapTracksPlayersAroundTheLocalOne()
        {
            SingleMonoBehaviour<GameStateManager>.instance = null;
            // The game state manager is disabled so its own updates do not change the game state
            // set by hand below.
            Add<GameStateManager>().enabled = false; Add<MiniGame.Tag>();
            var colors = ScriptableObject.CreateInstance<TeamColorData>();
            // Team 1 is blue and the other teams red. The colour data is registered at the
            // resource path read for team colours.
            colors.team1 = new TeamColor { primary = Color.blue }; colors.team2 = colors.team3 = colors.team4 = new TeamColor { primary = Color.red };
            EngineHost.RegisterResource("Data/Templates/TeamColors", colors);
            GameStateManager.gameState = GameState.earlyMenus; NetworkManager.startMode = StartMode.joinLevel;
            PlayerCharacter.allPlayers.Clear(); AiWander.allAis.Clear(); Team.markerVoxels = new TeamMarkerVoxel[0]; // no team flags from an earlier level
            // The single flag spawner at z 30 becomes the one static symbol.
            var flag = new GameObject("flagSpawn"); flag.transform.position = new Vector3(0, 0, 30);
            ScoreManager.flagSpawners = new[] { flag };
            // Creates an inactive player at (x, 0, 20) with the given team, 100 hp and one life,
            // and registers it in allPlayers.
            PlayerCharacter P(string n, float x, byte team)
            {
                var go = new GameObject(n); go.SetActive(false);
                var p = go.AddComponent<PlayerCharacter>(); p.tr = p.transform; p.transform.position = new Vector3(x, 0, 20); p.team = team; p.hp = 100; p.livesLeft = 1;
                PlayerCharacter.allPlayers.Add(p); return p;
            }
            // The local player stands at x 10, z 20 and faces 90 degrees about y, which the
            // rotation parent mirrors on z.
            var me = PlayerCharacter.localInstance = P("me", 10, 0);
            me.transform.rotation = Quaternion.Euler(0, 90, 0);
            var near = P("near", 12, 1); var far = P("far", 90, 1);
            var sym = EngineHost.CreatePrefab("symbol", typeof(RectTransform), typeof(MinimapElement)); var el = sym.GetComponent<MinimapElement>();
            // Eleven subelements, each with an Image as its primary graphic, serve as the symbol's
            // variants.
            var subs = new MinimapSubelement[11];
            for (int i = 0; i < subs.Length; i++)
            {
                subs[i] = new GameObject("s" + i, typeof(RectTransform)).AddComponent<MinimapSubelement>(); subs[i].transform.SetParent(sym.transform);
                Set(subs[i], "primaryGraphic", subs[i].gameObject.AddComponent<Image>());
            }
            Set(el, "mapSymbols", subs);
            var map = new GameObject("Minimap", typeof(RectTransform)); map.SetActive(false);
            ((RectTransform)map.transform).sizeDelta = new Vector2(200, 200);
            var mc = map.AddComponent<MinimapController>();
            // Creates a RectTransform under the map and assigns it to the controller field of the
            // same name, so each name must match a field.
            RectTransform R(string n) { var r = new GameObject(n).AddComponent<RectTransform>(); r.SetParent(map.transform, false); Set(mc, n, r); return r; }
            var pos = R("posParent"); var rot = R("rotParent"); R("staticParent"); R("dynamicParent"); var over = R("overParent");
            Set(mc, "mapSymbolPrefab", sym);
            map.SetActive(true);
            MinimapController.instance.SetMinimapDims(SaveLoadManager.SceneSize.Small); // level load: 100 x 100
            GameStateManager.gameState = GameState.destruction;
            // Toggling the map runs its enable path again, now in the destruction state.
            map.SetActive(false); map.SetActive(true); // the match HUD shows it: pool of 25 symbols, static symbols placed
            EngineHost.Step(1);

            // At 10 map units per world unit, the local position (10, 20) becomes an offset of
            // (-100, -200).
            Assert.Equal((-100f, -200f), (pos.anchoredPosition.x, pos.anchoredPosition.y)); // follows the local player (x10 map scale)
            Assert.Equal(90f, rot.localEulerAngles.z, 3);
            var shown = over.GetComponentsInChildren<MinimapSubelement>();
            Assert.Equal(2, shown.Length); // the other two players, not the local one
            Assert.All(shown, s => Assert.Equal(Team.GetTeamColor(near.uiTeam).primary, ((Image)Get<Graphic>(s, "primaryGraphic")).color));
            Assert.NotEqual(Color.gray, Team.GetTeamColor(near.uiTeam).primary);
            Vector2 At(PlayerCharacter p) => ((RectTransform)System.Array.Find(over.GetComponentsInChildren<MinimapElement>(), e => e.MapableTransform == p.transform).transform).anchoredPosition;
            // The near player at x 12 sits 2 world units, or 20 map units, from the local player's
            // 100 on x.
            Assert.Equal(new Vector2(120, 200), At(near));
            // The far player at x 90 would be 800 units out. The range 86 to 100 spans a hexagon
            // whose corners are 100 from the centre and whose flat sides are about 86.6 away.
            var d = (At(far) - new Vector2(100, 200)).magnitude; // far away: held on the hexagon's edge
            Assert.InRange(d, 86f, 100.01f);
            Assert.Single(Get<Transform>(mc, "staticParent").GetComponentsInChildren<MinimapSubelement>()); // the flag spawn

            // Removing a player and calling UpdateSymbols leaves one tracked symbol.
            PlayerCharacter.allPlayers.Remove(far); // a player leaves: the symbols are rebuilt
            mc.UpdateSymbols();
            EngineHost.Step(1);
            Assert.Single(over.GetComponentsInChildren<MinimapSubelement>());
            map.SetActive(false); EngineHost.Step(1);
            // Passing true includes inactive children, so an empty result means the pooled
            // elements are gone, not merely hidden.
            Assert.Empty(map.GetComponentsInChildren<MinimapElement>(true)); // pool cleared
            // Shared player and game state are put back for later tests.
            PlayerCharacter.allPlayers.Clear(); PlayerCharacter.localInstance = null; GameStateManager.gameState = GameState.earlyMenus;
        }
            [Fact]
        public void U2_OvermapLocksOutpostsByLevelAndSelectsNodes()
        {
            PersistantSingletonMonobehaviour<OvermapManager>.instance = null; SingleMonoBehaviour<OvermapView>.instance = null;
            // A non-admin player with two matches and no states.
            LoginManager.player = new ServerPlayer { matches = 2, states = new int[0] }; LoginManager.isAdmin = false; LoginManager.user.created_at = "2026-01-02T00:00:00Z";
            ProgressionDataManager.playerForceFactorResponse = null; // level 1
            var nux = MakeNux(); Set(nux, "nUXSequence", new List<NUXTarget>());
            SingleMonoBehaviour<CameraManager>.instance = null; new GameObject("cam", typeof(Camera)).AddComponent<CameraManager>(); var es = Add<UnityEngine.EventSystems.EventSystem>();
            GameObject Prefab(string n, params Type[] types) => EngineHost.CreatePrefab(n, types);
            // The node mesh prefab has a sphere collider, which gives the tap something to hit.
            var mesh = Prefab("Node", typeof(MeshRenderer), typeof(SphereCollider));
            mesh.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            // The popup's secondary body label is where a locked node's required level appears.
            var popup = Prefab("Popup", typeof(RectTransform), typeof(OvermapNodePopupMessage));
            var body = new GameObject("body").AddComponent<TMPro.TextMeshProUGUI>(); body.transform.SetParent(popup.transform);
            Set(popup.GetComponent<OvermapNodePopupMessage>(), "secondaryBodyText", body);
            // The selector prefab's CanvasGroup alpha shows whether a node is selected.
            var selector = Prefab("Selector", typeof(RectTransform), typeof(CanvasGroup), typeof(UnityEngine.UI.Extensions.RadialLayout), typeof(OvermapNodeSelector));

            // The root and the map stay inactive while they are wired, so the overmap starts
            // hidden.
            var root = new GameObject("Overmap"); root.SetActive(false);
            var om = root.AddComponent<OvermapManager>();
            var map = new GameObject("Map"); map.transform.SetParent(root.transform); map.SetActive(false);
            var view = map.AddComponent<OvermapView>();
            var rig = new GameObject("Rig").AddComponent<OvermapCamera>(); rig.transform.SetParent(root.transform); rig.transform.SetPositionAndRotation(rig.startPosition = new Vector3(0, 10, 0), Quaternion.Euler(90, 0, 0));   // above the map, looking down
            Set(om, "parentGameObject", map);
            // Places a Commons node at x along the map with the given outpost type and fills its
            // four prefab fields by name.
            OvermapNode Node(OvermapOutpostType outpost, float x)
            {
                var n = new GameObject(outpost.ToString()).AddComponent<OvermapNode>(); n.transform.SetParent(map.transform); n.transform.localPosition = new Vector3(x, 0, 0);
                n.NodeType = OvermapNodeType.Commons; n.OutpostType = outpost; n.IsPrimaryPopupMessage = false;
                foreach (var (f, v) in new[] { ("nodeMeshPrefab", mesh), ("nodeLockedPrefab", Prefab("Lock")), ("nodePopupMessagePrefab", popup), ("nodeSelectorPrefab", selector) }) Set(n, f, v);
                return n;
            }
            // The race node is at x -2 and the finders node at x 2, far enough apart for separate
            // taps.
            var race = Node(OvermapOutpostType.Movement, -2); var finders = Node(OvermapOutpostType.Discovery, 2);
            // A persistent listener calls SetActive(true) on a hidden marker, so the race node's
            // hit event can be seen firing.
            var picked = new GameObject("picked"); picked.SetActive(false); var onHit = new UnityEngine.Events.UnityEvent(); onHit.AddPersistentListener(picked, "SetActive", UnityEngine.Events.PersistentListenerMode.Bool, true); Set(race, "onRaycastHitColliderEvent", onHit);
            Set(view, "overmapNodes", new[] { race, finders }); Set(view, "overmapNodesParent", map);
            root.SetActive(true);
            view.InstantiateAllOvermapNodePrefabs(); // at start-up, while hidden
            Assert.False(OvermapManager.IsOverMapVisible);

            var nav = new GameObject("nav"); nav.SetActive(false);
            // The button handler is called directly on an inactive panel.
            nav.AddComponent<NavigationPanel>().UE_OpenOvermap(); // the map button
            Assert.True(OvermapManager.IsOverMapVisible && CameraManager.camera.orthographic);
            Assert.Same(om.OvermapCamera.transform, CameraManager.camera.transform.parent);
            Assert.False(race.IsUnlocked || finders.IsUnlocked); // level 1: race needs 3, finders 7
            Assert.True(finders.NodeLockedObject.activeSelf && !finders.enabled);
            finders.EnableOvermapPopupMessage(true); // a tap on a locked node
            Assert.True(finders.NodePopupMessageObject.gameObject.activeSelf);
            // The locked popup shows the finders level requirement.
            Assert.Equal("7", finders.NodePopupMessageObject.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text);
            race.EnableOvermapPopupMessage(true); // one popup at a time
            Assert.False(finders.NodePopupMessageObject.gameObject.activeSelf);

            om.Hide();
            // Level 4 meets the race requirement of 3 but not the finders requirement of 7.
            ProgressionDataManager.playerForceFactorResponse = new PlayerForceFactorResponse { player = new PlayerForceFactorResponse.Player { level = 4 } };
            om.Show(false); // reopened after levelling up: the race outpost is open
            Assert.True(race.IsUnlocked && race.enabled && !race.NodeLockedObject.activeSelf && !race.NodePopupMessageObject.gameObject.activeSelf);
            Assert.False(finders.IsUnlocked);
            // Feeds one finger to Input touches, LeanTouch and the mouse together over four
            // frames: down, move by drag pixels, button up, finger up.
            void Tap(OvermapNode n, float drag = 0)                     // a finger down and up on the node's marker (a drag moves the map instead)
            {
                Vector2 at = CameraManager.camera.WorldToScreenPoint(n.OvermapRaycastObject.transform.position);
                Input.SetTouches(new Touch { fingerId = 0, position = at }); global::Lean.Touch.LeanTouch.FingerDown(0, at); Input.mousePosition = at; Input.SetMouseButton(0, true); EngineHost.Step(1);
                Input.mousePosition = at + new Vector2(drag, 0); EngineHost.Step(1); Input.SetMouseButton(0, false); EngineHost.Step(1);
                global::Lean.Touch.LeanTouch.FingerUp(0); Input.SetTouches(); EngineHost.Step(1);
            }
            Set(om, "inputEnabled", true);                             // as the start-up sequence leaves it (its banner and galleries are not in this scene)
            Tap(finders);                                              // locked: its popup
            Assert.True(finders.NodePopupMessageObject.gameObject.activeSelf && om.OvermapCamera.CurrentOvermapNodeSelected == null);
            // An 80 pixel move between down and up counts as a drag.
            Tap(race, 80);                                             // dragged: no pick
            Assert.Null(om.OvermapCamera.CurrentOvermapNodeSelected);
            Tap(race);
            Assert.Same(race, om.OvermapCamera.CurrentOvermapNodeSelected);
            Assert.True(picked.activeSelf && !race.enabled);            // the node's own hit event ran
            Assert.Equal(1f, race.OvermapNodeSelector.CanvasGroup.alpha);
            om.SetCurrentOvermapNodeSelected(finders);
            // Selecting another node fades the race selector to 0 and records race as the previous
            // selection.
            Assert.Equal((0f, race), (race.OvermapNodeSelector.CanvasGroup.alpha, om.OvermapCamera.PreviousOvermapNodeSelected));
            om.Hide();
            Assert.False(OvermapManager.IsOverMapVisible || CameraManager.camera.orthographic);
            // Clears the force factor, disables the event system and drops the camera singleton
            // for later tests.
            ProgressionDataManager.playerForceFactorResponse = null; es.enabled = false; SingleMonoBehaviour<CameraManager>.instance = null;
        }

        // The quick menu's rows: a row gated by level that is also for admins only stays hidden from a player once the level is reached.
        [Fact]
        public void U2_QuickMenuLevelGateKeepsAnAdminRowHidden()
        {
            LoginManager.isAdmin = false; ProgressionDataManager.playerForceFactorResponse = null; // level 1
            var go = new GameObject("quickMenu"); go.SetActive(false);
            var list = go.AddComponent<global::UI.Generic.Collections.VisibilityControlledList>();
            // The row type is a private nested class, so it is found by name and instantiated with
            // its non-public constructor.
            var itemType = typeof(global::UI.Generic.Collections.VisibilityControlledList).GetNestedType("Item", System.Reflection.BindingFlags.NonPublic);
            var row = new GameObject("adminRow"); var item = Activator.CreateInstance(itemType, true);
            // The level gate is 1 and a null force factor response is level 1, so only the admin
            // flag can hide the row.
            Set(item, "gameObject", row); Set(item, "hideIfNotAdmin", true); Set(item, "hideUntilForceFactorLevel", 1);
            // Builds a List of the nested row type through MakeGenericType and fills it through
            // the non-generic IList.
            var items = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType)); items.Add(item);
            // Both events get empty instances rather than being left null.
            Set(list, "_items", items); Set(list, "_onActivate", new UnityEngine.Events.UnityEvent()); Set(list, "_onDeactivate", new UnityEngine.Events.UnityEvent());
            list.SetState(true);
            // A new GameObject starts active, so an inactive row means SetState hid it.
            Assert.False(row.activeSelf);
        }
    }
}
