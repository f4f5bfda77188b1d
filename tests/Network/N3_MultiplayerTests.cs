/*
 * Drives the client's networking into Photon rooms from a signed-in state. It covers choosing an
 * outpost commons room from Firebase head counts, quick matchmaking into a host's room or hosting
 * one when nobody else queues, and the host's handling of a late joiner. The constructor signs a
 * player in against a local game server and resets statics, and Dispose undoes it. Forget, Ui and
 * Fill are also used by the other network tests: Forget clears scene singletons, and Ui creates a
 * component on an inactive object, fills its empty serialized fields by reflection, runs a
 * callback and then activates it. Outpost builds the outpost scene with these helpers and blocks
 * until NetworkManager is in a room.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Firebase.Database;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests.Network
{
    public class N3_Tests : EngineTest
    {
        readonly GameServer.Server srv = GameServer.Server.Start();

        public N3_Tests()
        {
            GameServer.PlayerRec me;
            // Each access to srv.State in this file takes this lock.
            lock (srv.State) { me = srv.State.CreatePlayer("Ada"); LoginManager.SetToken(srv.State.NewToken(me), true); }
            LoginManager.user = new UserRecord { ugid = me.Ugid, meta = new UserRecord.Meta() }; LoginManager.player = new ServerPlayer { ugid = me.Ugid, name = "Ada", meta = new ServerPlayer.Meta(), states = new int[0] }; PhotonNetwork.LocalPlayer.SetUGID(me.Ugid);   // as the sign-in does
            Forget();
            WindowManager.stack.Clear(); WindowManager.nonWindowStack.Clear(); SaveLoadManager.prefabs = null; SaveLoadManager.remoteLevelData = null;   // no blocks loaded yet
            PhotonNetwork.Disconnect(); GameStateManager.gameState = GameState.earlyMenus; GameStateManager.isRestarting = false; NetworkManager.soloPlay = false; ScoreManager.gameMode = GameMode.count;
            // Starts in preLobby with no commons instance chosen, so the outpost test sees
            // commonsInstance set by the room choice itself.
            NetworkManager.SetStartMode(StartMode.preLobby); NetworkManager.commonsInstance = -1;
            // Firebase is enabled and initialised here, before any test writes the head counts and
            // queue entries it reads.
            UGen.firebaseDisabled = false; u.BellaRenFirebase.InitializeFirebase();
        }

        /// <summary>
        /// Set only by the tests that add a host; Dispose passes it to RemovePlayer in every test.
        /// </summary>
        Photon.Realtime.Player host;

        public override void Dispose()
        {
            // Matchmaking stops before the host leaves and the client disconnects; srv.Stop
            // precedes base.Dispose, and Forget runs last so the next test starts with none of
            // this test's singletons.
            NetworkManager.StopMatchmaking(); PhotonServer.RemovePlayer(host); PhotonNetwork.Disconnect(); u.BellaRenFirebase.Shutdown();
            NetworkManager.SetStartMode(StartMode.overmap); GameStateManager.gameState = GameState.earlyMenus; srv.Stop(); base.Dispose(); Forget();
        }

        // The scene's singletons and player lists go with it (other tests' scenes too).
        internal static void Forget()
        {
            // Each singleton holder is reset by hand; a holder left out here would keep pointing
            // at an object from an earlier scene.
            SingleWindow<global::UI.Systems.Social.Chat.ChatManager>.instance = null; SingleWindow<PlayTerminal>.instance = null; PersistantSingletonMonobehaviour<NUXManager>.instance = null;
            SingleMonoBehaviour<CameraManager>.instance = null; SingleMonoBehaviour<DebrisHandler>.instance = null; SingleMonoBehaviour<SkidMarkManager>.instance = null; SingleMonoBehaviour<UndoStack>.instance = null;
            SingleMonoBehaviour<SplashScreen>.instance = null; SingleMonoBehaviour<GameStateManager>.instance = null; SingleMonoBehaviour<SaveLoadManager>.instance = null; SingleMonoBehaviour<u.PhotonPool>.instance = null;
            // Also clears the prefab pool and the Team.teamChanged handlers, so no callback from
            // an earlier test runs in the next one.
            NetworkManager.instance = null; PhotonNetwork.PrefabPool = null; Team.teamChanged = null; PlayerCharacter.allPlayers.Clear(); PlayerCharacter.localInstance = null;
        }

        // Scene objects as their prefabs hold them: each empty component or object field gets a blank child (also in nested parts).
        internal static void Ui(params Type[] types) { foreach (var t in types) Ui(t, _ => { }); }
        /// <summary>
        /// Typed form: the callback gets the component cast to T before its object is activated,
        /// and the component is returned as T.
        /// </summary>
        internal static T Ui<T>(Action<T> before) where T : Component => (T)Ui(typeof(T), c => before((T)c));
        /// <summary>
        /// The object is created inactive, so Unity defers the component's Awake and OnEnable until
        /// SetActive(true); the fields set by Fill and by the callback are already in place when
        /// they run.
        /// </summary>
        static Component Ui(Type t, Action<Component> before) { var go = new GameObject(t.Name, typeof(RectTransform)); go.SetActive(false); var c = go.AddComponent(t); Fill(c, go.transform, 0); before(c); go.SetActive(true); return c; }

        static void Fill(object target, Transform parent, int depth)
        {
            // Walks the type and its base types only while they come from Assembly-CSharp, so
            // fields declared by Unity's own base classes such as MonoBehaviour are never touched;
            // DeclaredOnly makes each level yield only its own fields.
            for (var t = target.GetType(); t != null && t.Assembly.GetName().Name == "Assembly-CSharp"; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var v = f.GetValue(target); var ft = f.FieldType;
                    // Serializable structs from the same assembly are filled recursively; GetValue
                    // returns a boxed copy, so the filled box has to be written back with SetValue
                    // or the change is lost. Depth stops at 3 to end nested or self-referencing
                    // types.
                    if (ft.IsValueType && !ft.IsEnum && ft.IsSerializable && ft.Assembly == t.Assembly && depth < 3) { Fill(v, parent, depth + 1); f.SetValue(target, v); continue; }
                    // A reference to a destroyed or unassigned UnityEngine.Object compares equal
                    // to null through Unity's overloaded operator, so it counts as empty; any
                    // other value is kept, though plain serializable classes from this assembly
                    // are still filled inside.
                    if (v != null && !(v is UnityEngine.Object o && o == null)) { if (depth < 3 && ft.IsClass && ft.IsSerializable && ft.Assembly == t.Assembly && !(v is UnityEngine.Object)) Fill(v, parent, depth + 1); continue; }
                    // An empty UnityEvent or List<> field gets a fresh instance, and an empty
                    // GameObject field gets a new child, named after the field, under the current
                    // parent.
                    if (ft == typeof(UnityEngine.Events.UnityEvent) || ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                    else if (ft == typeof(GameObject)) f.SetValue(target, new GameObject(f.Name, typeof(RectTransform)) { transform = { parent = parent } });
                    else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && ft != typeof(Transform) && depth < 3)
                    {
                        // The child stays inactive while its component is added and filled, for
                        // the same Awake ordering as Ui; a RectTransform field takes the child's
                        // own transform, which exists because the object was created with one.
                        var go = new GameObject(f.Name, typeof(RectTransform)) { transform = { parent = parent } }; go.SetActive(false);
                        var c = ft == typeof(RectTransform) ? go.transform : go.AddComponent(ft); f.SetValue(target, c); Fill(c, go.transform, depth + 1); go.SetActive(true);
                    }
                    else if (depth < 3 && ft.IsClass && ft.IsSerializable && ft.Assembly == t.Assembly && ft.GetConstructor(Type.EmptyTypes) != null) { var n = Activator.CreateInstance(ft); f.SetValue(target, n); Fill(n, parent, depth + 1); }
                }
        }

        // The outpost scene as the game starts it, signed in: the NetworkManager connects and joins an outpost room.
        void Outpost()
        {
            // The callback runs before GameStateManager wakes: it gets one melee hit prefab, a
            // ConstructionGameStateManager object, and a material on groundPlaneConstruction,
            // which Fill has already created.
            Ui<GameStateManager>(g => { g.hitEffectMelee = new[] { EngineHost.CreatePrefab("HitEffectMelee", typeof(ParticleSystem)) }; g.constructionObject = Add<ConstructionGameStateManager>().gameObject; g.groundPlaneConstruction.sharedMaterial = new Material((Shader)null); });
            Directory.CreateDirectory(Application.streamingAssetsPath + "/offline");   // the outpost levels the game ships
            // An empty outpost level named lobby1 is archived where the game's outpost levels
            // live; lobby1 is later asserted as the outpost room's display name.
            GameArchive.SaveArchive(FileLocations.LevelPathLobby("lobby1"), new byte[0], new GameObject("level"), new u.UGWMeta { spanX = 60, height = 40 });
            Add<SaveLoadManager>(); Add<u.Server>(); Ui(typeof(CameraManager), typeof(DebrisHandler), typeof(NUXManager), typeof(PlayTerminal), typeof(SkidMarkManager), typeof(UndoStack));
            // MatchQueue's private _portraits gets four images and the chat an empty emoji list,
            // both set before those components wake.
            Ui<MatchQueue>(q => Set(Get<object>(q, "_portraits"), "matchedPortraits", new[] { 1, 2, 3, 4 }.Select(i => Add<UnityEngine.UI.Image>()).ToArray())); Ui<global::UI.Systems.Social.Chat.ChatManager>(c => c._emojiDefinitions = new global::UI.Systems.Social.Chat.ChatManager.EmojiDefinition[0]);
            // The pool is built inactive so its prefab lists exist before it wakes; target-typed
            // new() makes each list with the field's own type.
            var pool = new GameObject("Pool"); pool.SetActive(false); var pp = pool.AddComponent<u.PhotonPool>(); pp.prefabs = new(); pp.pooledPrefabs = new(); pool.SetActive(true);
            Ui<SplashScreen>(x => x.transform.SetParent(new GameObject("Canvas", typeof(Canvas)).transform));
            Add<LoginManager>().enabled = false;                                  // signed in: its start-up is over
            Add<NetworkManager>();
            // Blocks until NetworkManager has joined a room; the tests read the chosen room right
            // after.
            Assert.True(N1_Tests.Wait(() => PhotonNetwork.InRoom));
        }

        [Fact]
        public void N3_ConnectOutpostChoiceMatchmakingAndMatchRoom()
        {
            var db = FirebaseDatabase.DefaultInstance;   // the outposts' head counts: commons rooms 1, 10, 19 (9 lobbies apart)
            // op/2 holds nine players, yet it is not on the 1, 10, 19 spacing, and the asserted
            // choice is 19, so it is not chosen: 10 is six away from nine (3 players) and 19 only
            // two (7 players).
            db.GetReference("op/1").SetValueAsync(12); db.GetReference("op/10").SetValueAsync(3); db.GetReference("op/19").SetValueAsync(7); db.GetReference("op/2").SetValueAsync(9);
            Outpost();
            Assert.Equal(19, NetworkManager.commonsInstance);                 // over the cap: 1; nearest to nine players: 19
            var room = PhotonNetwork.CurrentRoom;
            Assert.Equal(("l19", "lobby1", GameMode.count), (room.Name, room.GetDisplayName(), room.GetGameMode()));   // the room packs the level
            Assert.Equal(9, PhotonNetwork.LocalPlayer.GetTeam(9));          // the team is cleared before joining

            // quick match: two others wait in the queue (one needed more), a host's match room is open
            int level;
            // A second server player owns the match level, so the local player is not its owner.
            lock (srv.State) { var owner = srv.State.CreatePlayer("Host"); level = srv.State.NextId(); srv.State.Levels[level] = new GameServer.LevelRec { Id = level, Owner = owner.Ugid, Title = "Arena", Kind = "arena", Voxels = srv.State.SaveFile(new byte[] { 1 }, "uga"), CreatedAt = GameServer.State.Now() }; }
            // Entries 501 and 502 are queued now; with the local player they make three, one short
            // of the minimum of four set below.
            foreach (var id in new[] { 501, 502 }) db.GetReference("q/q/" + id).SetValueAsync(new System.Collections.Generic.Dictionary<string, object> { ["t"] = u.SmallTime.Now(), ["m"] = 0 });
            // An open match entry keyed 3 under m/q, matching the Photon room q3 created next with
            // the host inside.
            db.GetReference("m/q/3").SetValueAsync(new System.Collections.Generic.Dictionary<string, object> { ["t"] = u.SmallTime.Now(), ["l"] = level, ["p"] = 1 });
            host = PhotonServer.AddPlayer("Host", PhotonServer.CreateRoom("q3", new Photon.Realtime.RoomOptions { MaxPlayers = 8 }));
            // A 30-second limit against a three-second run keeps the wait from expiring, so only a
            // fourth player can end it.
            LoginManager.player.matches = 2; PregameMultiplayer.minPlayersToMatchMake = 4; NetworkManager.maxTimeToMatchMake = 30;
            NetworkManager.StartMatchmaking(NetworkManager.prefixQuickMatch, false, false);
            EngineHost.RunFor(3);
            Assert.True(NetworkManager.isMatchmaking && NetworkManager.isPreLobby);   // three of four: still waiting, registered in the queue
            Assert.NotNull(db.GetReference("q/q/" + LoginManager.ugid).GetValueAsync().Result.Value);
            // Entry 503 brings the queue to four, the minimum, so matchmaking can finish; the
            // client then joins the host's q3 room instead of hosting its own.
            db.GetReference("q/q/503").SetValueAsync(new System.Collections.Generic.Dictionary<string, object> { ["t"] = u.SmallTime.Now(), ["m"] = 0 });
            Assert.True(N1_Tests.Wait(() => PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.Name == "q3"));
            Assert.True(NetworkManager.isTimeTrial && !NetworkManager.isMatchmaking);
        }

        // Nobody else queues: when the wait runs out the player hosts a match room on a ranked level (a newcomer's: the beginner map).
        [Fact]
        public void N3_NoOneQueuedSoTheMatchIsHostedOnARankedLevel()
        {
            Outpost();
            int beginner = 0;
            // Three activated levels on the server, two tagged ranked and one race; the id of No
            // Man's Land is kept as the level expected to be picked.
            lock (srv.State)
                foreach (var (title, tag) in new[] { ("Arena", "ranked"), ("No Man's Land", "ranked"), ("Races", "race") })
                {
                    int id = srv.State.NextId(); if (title == "No Man's Land") beginner = id;
                    srv.State.Levels[id] = new GameServer.LevelRec { Id = id, Owner = LoginManager.ugid, Title = title, Kind = "arena", Tags = { tag }, Voxels = srv.State.SaveFile(new byte[] { 1 }, "uga"), CreatedAt = GameServer.State.Now(), ActivatedAt = GameServer.State.Now() };
                }
            // A 3-second limit with nobody else queued lets the wait run out, after which the
            // client hosts room q0; the wait below is given a longer timeout of 15000 for this.
            LoginManager.player.matches = 2; PregameMultiplayer.minPlayersToMatchMake = 4; NetworkManager.maxTimeToMatchMake = 3;
            NetworkManager.StartMatchmaking(NetworkManager.prefixQuickMatch, false, false);
            Assert.True(N1_Tests.Wait(() => PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.Name == "q0", 15000));
            // The Firebase entry m/q/0 belongs to the q0 room just hosted.
            var match = (System.Collections.Generic.IDictionary<string, object>)FirebaseDatabase.DefaultInstance.GetReference("m/q/0").GetValueAsync().Result.Value;
            Assert.True(PhotonNetwork.IsMasterClient && NetworkManager.isTimeTrial);
            Assert.Equal((beginner, 1L), (Convert.ToInt32(match["l"]), Convert.ToInt64(match["p"])));      // the room is announced with its level and one player
            Assert.Equal(beginner, PhotonNetwork.CurrentRoom.GetLevelId());
            Assert.Equal(4.25f, new LevelRecord { rating = new LevelRecord.Rating { rating = 17, total = 4 } }.GetRating()); // a level is weighted in the pick by its mean: 17 stars from 4 raters
        }

        // A player joins a match in play: the host counts the late joiner, gives it a team, updates the room's head count and answers its sync request.
        [Fact]
        public void N3_LateJoinerIsCountedTeamedAndSynced()
        {
            // Connects and creates or joins room q4 directly, each followed by an engine step;
            // with nobody else in the room the local client is its master, which makes this the
            // host's side.
            PhotonNetwork.ConnectUsingSettings(); EngineHost.Step(); PhotonNetwork.JoinOrCreateRoom("q4", new Photon.Realtime.RoomOptions { MaxPlayers = 8 }, null); EngineHost.Step();
            NetworkManager.SetStartMode(StartMode.timeTrial); GameStateManager.gameState = GameState.destruction; ScoreManager.gameMode = GameMode.death_match;   // the match runs
            // Two inactive team flags at x 0 and x 40, replacing the static markers and flagging
            // them as changed.
            Team.markerVoxels = new[] { 0, 40 }.Select(x => { var f = new GameObject("flag") { transform = { position = new Vector3(x, 0, 0) } }; f.SetActive(false); return f.AddComponent<TeamMarkerVoxel>(); }).ToArray(); Team.teamMarkersDirty = true;
            // The local player is on team 0, and the in-progress counters start at zero with a
            // peak of one, so one late join should give counts of 1 and 2.
            PhotonNetwork.LocalPlayer.SetTeam(0); StatisticsManager.playersJoinedInProgress = StatisticsManager.playersLeftInProgress = 0; StatisticsManager.peakPlayerCount = 1;
            Ui<GameStateManager>(g => { g.hitEffectMelee = new[] { EngineHost.CreatePrefab("HitEffectMelee", typeof(ParticleSystem)) }; g.constructionObject = Add<ConstructionGameStateManager>().gameObject; g.groundPlaneConstruction.sharedMaterial = new Material((Shader)null); });
            GameStateManager.gameState = GameState.destruction;
            var go = new GameObject("NetworkManager"); go.SetActive(false); go.AddComponent<PhotonView>().ViewID = 1; var nm = go.AddComponent<NetworkManager>(); nm.enabled = false; go.SetActive(true);   // in the room already: its own connect loop stays off
            // The local PlayerCharacter, owned by the local actor, is built inactive so its
            // photonView is set before it wakes.
            var mine = new GameObject("me"); mine.SetActive(false); var pc = mine.AddComponent<PlayerCharacter>(); pc.photonView = mine.AddComponent<PhotonView>(); pc.photonView.OwnerActorNr = PhotonNetwork.LocalPlayer.ActorNumber;
            pc.hits.Add(new HitRecord(-100, true, false, false, false, WeaponFamily.melee)); PlayerCharacter.allPlayers.Add(pc);   // my hits so far
            // Reads the head count stored under m/q/4, the key of this q4 room; a missing value
            // counts as 0.
            int Count() => Convert.ToInt32(FirebaseDatabase.DefaultInstance.GetReference("m/q/4/p").GetValueAsync().Result.Value ?? 0);

            host = PhotonServer.AddPlayer("Late");
            EngineHost.Step(2);
            // One join in progress and a peak of two: the local player plus Late.
            Assert.Equal((1, 2), (StatisticsManager.playersJoinedInProgress, StatisticsManager.peakPlayerCount));
            Assert.True(host.IsInitialized());
            Assert.Equal(1, host.GetTeam(9));                                     // the other team than mine
            Assert.Equal(2, Count());
            PhotonServer.SendRpc(host, nm.photonView, "RpcHostJoinedDestruction");   // the late joiner asks for the match so far
            EngineHost.RunFor(1.5f);
            Assert.True(GameStateManager.isStateDestruction && !ScoreManager.hasGameEnded);
            Assert.Contains(PhotonServer.Sent, s => s.to == host && s.method == "RpcSetPlayerKills" && ((int[])s.args[0])[0] == -100);   // my hits, to the late joiner only

            PhotonServer.RemovePlayer(host); EngineHost.Step(2);
            // After Late leaves, the left counter becomes one and the stored head count falls back
            // to one, the host alone.
            Assert.Equal((1, 1), (StatisticsManager.playersLeftInProgress, Count()));
            // The markers are static, so they are cleared here rather than carried into later
            // tests.
            Team.markerVoxels = new TeamMarkerVoxel[0];
        }
    }
}
