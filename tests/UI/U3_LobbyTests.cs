using System.Linq;
using MiniGame;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using G1 = Tests.Gameplay.G1_Tests;

namespace Tests.UI
{
    public class U3_LobbyTests : EngineTest
    {
        // A prefab whose serialized parts are its own children, so each copy gets its own.
        internal static T Prefab<T>(params System.Type[] comps) where T : Component
        {
            var c = G1.Fill(EngineHost.CreatePrefab(typeof(T).Name, comps.Append(typeof(RectTransform)).ToArray()).AddComponent<T>());
            for (var t = typeof(T); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields((System.Reflection.BindingFlags)52).Select(f => f.GetValue(c)))
                    if (f is Component p) p.transform.SetParent(c.transform); else if (f is GameObject g) g.transform.SetParent(c.transform);
            return c;
        }

        static MatchFlowTeamController Column<T>() where T : MatchFlowTeamElement { var t = new GameObject("Team", typeof(RectTransform)).AddComponent<MatchFlowTeamController>(); Set(t, "teamElementPrefab", Prefab<T>(typeof(Button)).gameObject); return t; }

        // A pregame window on the scene's canvas, its team columns and mode icons wired.
        static T Win<T>(string teams, object cols) where T : Window
        {
            var w = new GameObject(typeof(T).Name, typeof(RectTransform), typeof(CanvasGroup)); w.SetActive(false); w.transform.SetParent(new GameObject("Canvas", typeof(CanvasScaler)).transform, false);
            var c = w.AddComponent<T>(); Set(c, teams, cols); Set(c, "gameModes", Enumerable.Range(0, 7).Select(i => new GameObject("m").AddComponent<Image>()).ToArray()); G1.Fill(c).Init();
            return c;
        }

        // The host loads a level of the mode (with team flags); another player is in the room. Returns that player's character.
        static PlayerCharacter Load(StartMode start, GameMode mode, int flags)
        {
            NetworkManager.startMode = start; ScoreManager.gameMode = mode;
            GameStateManager.gameState = GameState.earlyMenus; GameStateManager.isRestarting = GameStateManager.gameStarted = SaveLoadManager.gizmoCacheDirty = false;
            PlayerCharacter.localInstance = null; LoginManager.player = new ServerPlayer { matches = 3, states = new int[0] }; LoginManager.character = default; u.BellaRenFirebase.remoteConfigInitialized = false;
            PlayerCharacter.allPlayers.Clear(); PlayerOrAi.all.Clear(); u.VoxelLevel.voxels = new VoxelData[0]; Team.markerVoxels = new TeamMarkerVoxel[0];
            InventoryManager.GadgetRecordCache = new GadgetRecord[0]; InventoryManager.GizmoRecordCache = new[] { new GizmoRecord() }; Tests.Meta.M6_Tests.SetStatic<InventoryManager>("currentGizmoLoadout", null);
            var other = Tests.Gameplay.G3_Tests.JoinRoomWith(1)[1];
            SaveLoadManager.active = new LevelRef("Yard", 1, "g-match");
            G1.Scene().auraMaterial = new Material((Shader)null);
            Add<NetworkManager>().enabled = false; SingleWindow<LevelUpScreen>.instance = null; Add<LevelUpScreen>().gameObject.SetActive(false);
            PersistantSingletonMonobehaviour<NUXManager>.instance = null; SettingsManager.nUXState = NUXState.Passive;
            Set(Add<NUXManager>(), "nUXSequence", new System.Collections.Generic.List<NUXTarget>());
            var host = new GameObject("MiniGames"); host.SetActive(false); host.AddComponent<PhotonView>();
            foreach (var t in new[] { typeof(Tag), typeof(Infection), typeof(KeepAway), typeof(Rampage), typeof(HighestPointReached) }) ((MonoBehaviour)host.AddComponent(t)).enabled = false;
            host.SetActive(true);
            var pc = Tests.Gameplay.G2_Tests.Pc(other.ActorNumber, 0); pc.playerAvatar = pc.gameObject.AddComponent<PlayerAvatar>(); // the other player's character
            new GameObject("spawn") { tag = "SpawnPoint" };
            var build = new GameObject("build");
            for (int i = 0; i < flags; i++) { var v = new GameObject("flag").AddComponent<VoxelData>(); v.voxelType = VoxelType.teamMarker; v.transform.SetParent(build.transform); v.transform.position = new Vector3(i * 40, 1, 0); }
            System.IO.Directory.CreateDirectory(FileLocations.levelPath);
            GameArchive.SaveArchive(FileLocations.LevelNameToFilePath("Yard"), new byte[0], build, new u.UGWMeta { spanX = 100, height = 60 });
            GameArchive.ConvertFromFileArchiveToVoxelsAndImageAndGameMode("Yard", out _, out var voxels, out _); SaveLoadManager.remoteLevelData = voxels;
            return pc;
        }

        static void Leave()
        {
            PhotonNetwork.Disconnect(); GameStateManager.gameState = GameState.earlyMenus; NetworkManager.startMode = StartMode.overmap; Team.markerVoxels = new TeamMarkerVoxel[0];
            PlayerCharacter.localInstance = null; InventoryManager.GadgetRecordCache = null; InventoryManager.GizmoRecordCache = null; PlayerCharacter.allPlayers.Clear(); PlayerOrAi.all.Clear();
        }

        static string Text(Component o, string n) => Get<TextMeshProUGUI>(o, n).text;

        // A playground (Tag) quick match: the lobby lists the players in open slots, counts down, starts
        // as soon as all are ready, shows who the host picked as "it", then the match starts.
        [Fact]
        public void U3_PlaygroundLobbyReadiesPicksItAndStarts()
        {
            var remote = Load(StartMode.playground, GameMode.tag, 0);
            SingleWindow<PregameMultiplayer>.instance = null; G1.Window<PregameMultiplayer>();
            SingleWindow<PlaygroundFlowStart>.instance = null; var team = Column<PlaygroundTeamElement>();
            var lobby = Win<PlaygroundFlowStart>("matchTeam", team);

            EngineHost.Step(3); // the level is in: the host opens the playground lobby
            var me = PlayerCharacter.localInstance;
            Assert.True(GameStateManager.isStateLobby && lobby.IsOpen);
            var rows = team.GetComponentsInChildren<PlaygroundTeamElement>(true);
            Assert.Equal(14, rows.Length);
            Assert.Equal(new[] { remote, me }, rows.Take(2).Select(r => (PlayerCharacter)r.player));
            Assert.Equal("OPEN PLAYER SPOT", Text(rows[2], "playerName"));
            Assert.Equal("Playground Mode: Tag", Text(lobby, "gameModeLabel"));
            lobby.Exit(); // leaving asks first, in the playground's words
            Assert.Equal("Leave the Playground?", Tests.Network.N4_Tests.Text(SingleModalContent<DialogBox>.instance));
            SingleModalContent<DialogBox>.instance.ExecuteOnReject();

            lobby.SetReady(); // the ready button: shown on our row; the match waits for the other player
            Assert.Equal(("READY", false), (Text(rows[1], "joinText"), Get<TextMeshProUGUI>(rows[0], "joinText").gameObject.activeSelf));
            EngineHost.RunFor(1);
            Assert.True(GameStateManager.isStateLobby && Get<Button>(lobby, "readyButton").gameObject.activeSelf);
            me.photonView.RPC("RpcPlayerReady", RpcTarget.All, remote.photonView.OwnerActorNr, true); // the other client's ready arrives
            EngineHost.Step(2); // all ready: the countdown ends, the host picks who is "it"
            Assert.False(Get<Button>(lobby, "readyButton").gameObject.activeSelf);
            var it = rows.Single(r => Get<GameObject>(r, "taggedItIndicator").activeSelf);
            Assert.Same(Tag.instance.it, it.player);
            EngineHost.RunFor(2.1f); // shown 2 s, then the match starts
            Assert.True(GameStateManager.isStateDestruction && Tag.isActive);
            Assert.Same(it.player, Tag.instance.it);
            Leave();
        }

        // Team deathmatch: the host's Start opens the pregame window, a column a team (ours first); tapping a free
        // slot joins that team, moves us to its flag and rebuilds the columns.
        [Fact]
        public void U3_PregameColumnsShowTeamsAndJoinOnTap()
        {
            var remote = Load(StartMode.joinLevel, GameMode.death_match, 2);
            SingleWindow<PregameMultiplayer>.instance = null; var cols = new[] { Column<MatchFlowTeamElement>(), Column<MatchFlowTeamElement>() };
            var pregame = Win<PregameMultiplayer>("matchTeams", cols);
            EngineHost.Step(3);
            var me = PlayerCharacter.localInstance;
            remote.team = (byte)(1 - me.team); Team.teamChanged?.Invoke();
            SingleWindow<MobileLobbyMenuController>.instance.StartOrWait(); // the host's Start button
            EngineHost.Step();
            Assert.True(GameStateManager.isStateLobby && pregame.IsOpen);
            MatchFlowTeamElement[] Rows(int c) => cols[c].GetComponentsInChildren<MatchFlowTeamElement>(true);
            Assert.Equal((me, remote), (Rows(0)[0].player, Rows(1)[0].player));
            Assert.Equal(("TAP\n TO JOIN", true), (Text(Rows(1)[1], "joinText"), Rows(1)[1].GetComponent<Button>().interactable));
            Assert.False(Rows(0)[0].GetComponent<Button>().interactable); // a taken slot

            Rows(1)[1].SetPlayerTeam(); // tapping a free slot of the other team
            EngineHost.Step();
            Assert.Equal(remote.team, me.team);
            Assert.InRange(me.tr.position.x - me.team * 40, -15, 15); // placed at the new team's flag
            Assert.Equal((2, 0), (Rows(0).Count(r => r.player), Rows(1).Count(r => r.player))); // both in our column now
            Leave();
        }

        // A moderator's preview: the lobby menu opens, the team picker has a flag a team listing its players
        // (the host starred); clicking another team's flag moves us there.
        [Fact]
        public void U3_AdminPreviewLobbyPicksTeams()
        {
            var remote = Load(StartMode.joinLevel, GameMode.death_match, 2);
            UGen.IsAdminPreview = LoginManager.isAdmin = true;
            SingleWindow<LobbyMenuController>.instance = null; var menu = G1.Window<LobbyMenuController>();
            var flags = Enumerable.Range(0, 3).Select(i =>
            {
                var b = G1.Fill(new GameObject("flag" + i, typeof(RectTransform)).AddComponent<TeamSelectButton>()); b.targetTeam = (byte)i;
                for (int n = 0; n < 2; n++) new GameObject(n.ToString()).AddComponent<TextMeshProUGUI>().transform.SetParent(b.components.players);
                return b;
            }).ToArray();
            SingleMonoBehaviour<TeamSelectController>.instance = null; G1.Place<TeamSelectController>(t => Set(t, "teamButtons", flags));
            EngineHost.Step(3);
            var me = PlayerCharacter.localInstance;
            remote.team = (byte)(1 - me.team); Team.teamChanged?.Invoke();
            Assert.True(GameStateManager.isStateLobby && menu.IsOpen);
            Assert.Equal("Yard", menu.primaryHeader.text);
            string Name(int team, int row) { var t = flags[team].components.players.GetChild(row); return t.gameObject.activeSelf ? t.GetComponent<TextMeshProUGUI>().text : null; }
            Assert.Equal(("*" + me.GetName(), null, remote.GetName()), (Name(me.team, 0), Name(me.team, 1), Name(remote.team, 0)));
            Assert.False(flags[2].gameObject.activeSelf); // two flags in the level: two teams
            flags[remote.team].OnPointerClick(null);
            Assert.Equal(remote.team, me.team);
            Assert.Equal(2, Enumerable.Range(0, 2).Count(r => Name(me.team, r) != null));
            UGen.IsAdminPreview = LoginManager.isAdmin = false;
            Leave();
        }
    }
}
