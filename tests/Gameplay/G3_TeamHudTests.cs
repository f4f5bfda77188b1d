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
            EngineHost.RunFor(3.5f); // a 3 s wait, then it fades
            Assert.Equal(0f, fade.alpha);
            MiniGame.Rampage.onBlockDestroyed = null; ScoreManager.scoreOrLivesChanged = null; // the HUD goes with the scene
            ScoreManager.gameMode = GameMode.death_match; GameStateManager.gameState = GameState.earlyMenus; u.VoxelLevel.voxels = null; PhotonNetwork.Disconnect();
        }
    }
}
