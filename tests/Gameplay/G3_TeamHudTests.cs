using System.Linq;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.Gameplay
{
    public class G3_TeamHudTests : EngineTest
    {
        // Rampage's HUD: our team's points left on the ratio bar, the other team's right, the blocks left below;
        // only our own blocks pop the counter, which fades after its wait.
        [Fact]
        public void G3_RampageHudShowsTeamRatioAndOwnBlocks()
        {
            var (sm, pcs, _, _) = G2_Tests.Match(GameMode.rampage, 0, 1); // ours in team 0, theirs in 1
            G8_Tests.Meta(VoxelType.blockRed, false, default);
            u.VoxelLevel.voxels = Enumerable.Range(0, 4).Select(i => { var v = new GameObject("v" + i).AddComponent<VoxelData>(); v.voxelType = VoxelType.blockRed; return v; }).ToArray();
            var host = new GameObject("Rampage"); host.SetActive(false); host.AddComponent<PhotonView>(); host.AddComponent<MiniGame.Rampage>().enabled = false; host.SetActive(true);
            sm.DestructionStarted();
            HUDBehaviour<HUDMatch>.instance = null; G1_Tests.Place<HUDMatch>();
            var board = G1_Tests.Place<RatioScoreboard>();
            var pop = G1_Tests.Place<AccumulatorRampageElement>(a => Set(a, "blocksDestroyedAccumulatorCounter", a.gameObject.AddComponent<AccumulatorCounter>()));
            int left = 0; Get<UnityEngine.Events.UnityEvent>(Get<object>(board, "_events"), "onLeftAddScore").AddListener(() => left++);
            string Text(object o, string n) => Get<TextMeshProUGUI>(o, n).text;
            var c = Get<object>(board, "_components");
            EngineHost.Step();
            Assert.Equal("4 BLOCKS LEFT", Text(c, "blocksLeftCountText"));
            Assert.False(pop.gameObject.activeSelf);

            MiniGame.Rampage.BlockDestroyed(pcs[0]); // our block: a point for our team, shown left
            Assert.Equal(("1", "0", "3 BLOCKS LEFT", 1), (Text(c, "team1ScoreText"), Text(c, "team2ScoreText"), Text(c, "blocksLeftCountText"), left));
            Assert.Equal(0.85f, Get<GraphicFillSlider>(c, "slider").Slider.value); // all ours, held short of the end
            Assert.Equal(("1\n", "\nBlocks\nDestroyed"), (Text(pop, "blocksDestroyedValueHitLabel"), Text(pop, "blocksDestroyedHitLabel")));
            var fade = pop.GetComponent<CanvasGroup>();
            EngineHost.RunFor(1);
            Assert.Equal(1f, fade.alpha);
            MiniGame.Rampage.BlockDestroyed(pcs[1]); // theirs: scored on their client, no pop here
            Assert.Equal(("1", "2 BLOCKS LEFT"), (Text(c, "team1ScoreText"), Text(c, "blocksLeftCountText")));
            ScoreManager.AddTeamPoints(1, 3); ScoreManager.scoreOrLivesChanged(); // their team's points arrive
            Assert.Equal(("3", 0.25f), (Text(c, "team2ScoreText"), Get<GraphicFillSlider>(c, "slider").Slider.value));
            EngineHost.RunFor(2.75f); // into its fade-out, another of ours brings it back
            MiniGame.Rampage.BlockDestroyed(pcs[0]);
            EngineHost.RunFor(1);
            Assert.Equal(1f, fade.alpha);
            EngineHost.RunFor(3.5f); // a 3 s wait, then it fades
            Assert.Equal(0f, fade.alpha);
            MiniGame.Rampage.onBlockDestroyed = null; ScoreManager.scoreOrLivesChanged = null; // the HUD goes with the scene
            ScoreManager.gameMode = GameMode.death_match; GameStateManager.gameState = GameState.earlyMenus; u.VoxelLevel.voxels = null; PhotonNetwork.Disconnect();
        }

        // The scoreboard button opens the team overlay: a column a team (ours first), a row a player with its lives
        // and our own row framed; a respawn refreshes the rows.
        [Fact]
        public void G3_TeamOverlayListsTeamsAndLives()
        {
            var (_, pcs, _, _) = G2_Tests.Match(GameMode.death_match, 1, 0, 0);
            foreach (var p in pcs) { p.livesLeft = 3; p.animator = p.gameObject.AddComponent<Animator>(); }
            var row = Tests.UI.U3_LobbyTests.Prefab<OverlayFlagElement>(); Set(row, "genderIcons", new Sprite[2]);
            var frame = new GameObject("frame"); frame.transform.SetParent(row.transform); Set(row, "currentPlayerFrame", new[] { frame });
            var list = new GameObject("Flags", typeof(RectTransform)).transform;
            var flags = Enumerable.Range(0, 2).Select(i => G1_Tests.Place<OverlayFlag>(x => { Set(x, "teamID", i); x.gameObject.AddComponent<UnityEngine.UI.LayoutElement>(); }, list)).ToList();
            SingleMonoBehaviour<TeamOverlay>.instance = null;
            var overlay = G1_Tests.Place<TeamOverlay>(o => { Set(o, "overlayElementPrefab", row.gameObject); Set(o, "overlayFlags", flags); });
            EngineHost.Step();
            Assert.False(Get<GameObject>(overlay, "overlayParent").activeSelf);
            overlay.ToggleOverlay(); // the scoreboard button
            Assert.True(Get<GameObject>(overlay, "overlayParent").activeSelf);
            OverlayFlagElement[] Rows(int t) => flags[t].GetComponentsInChildren<OverlayFlagElement>(true);
            string Lives(PlayerOrAi p) => Get<TextMeshProUGUI>(Rows(p.team).Single(r => r.player == p), "livesLabel").text;
            Assert.Same(flags[1].transform, list.GetChild(0)); // our team's column first
            Assert.Equal((1, 2), (Rows(1).Length, Rows(0).Length));
            Assert.Equal((true, false), (Get<GameObject[]>(Rows(1)[0], "currentPlayerFrame")[0].activeSelf, Get<GameObject[]>(Rows(0)[0], "currentPlayerFrame")[0].activeSelf));
            pcs[1].livesLeft = 2; // a foe lost a life and comes back
            pcs[1].photonView.RPC("RpcPlayerRespawned", RpcTarget.All, Vector3.zero);
            Assert.Equal(("2", "3"), (Lives(pcs[1]), Lives(pcs[2])));
            ScoreManager.AddTeamPoints(1, 2); overlay.UpdateOverlay(); // our team's kills show under "Team Kills"
            Assert.Equal("2", Get<TextMeshProUGUI>(flags[1], "ctfTeamPoints").text);
            pcs[1].livesLeft = 0; pcs[2].SetHP(10); pcs[1].photonView.RPC("RpcPlayerRespawned", RpcTarget.All, Vector3.zero); // one foe out of lives, the other up: only the first greys
            float Grey(PlayerOrAi p) => Get<UnityEngine.UI.Image>(Rows(p.team).Single(r => r.player == p), "playerPortrait").material.GetFloat("_EffectAmount");
            Assert.Equal((1f, 0f), (Grey(pcs[1]), Grey(pcs[2])));
            ScoreManager.scoreOrLivesChanged = null; PhotonNetwork.Disconnect();
        }
    }
}
