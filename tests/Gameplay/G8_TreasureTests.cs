using System.Linq;
using Xunit;
using static Tests.Network.N1_Tests;

namespace Tests.Gameplay
{
    public class G8_TreasureTests : EngineTest
    {
        readonly GameServer.Server srv = GameServer.Server.Start();
        public override void Dispose() { srv.Stop(); base.Dispose(); }

        [Fact]
        public void G8_TreasureHuntKeysAreClaimedOnceForRewards()
        {
            GameServer.PlayerRec me, boss;
            lock (srv.State) { me = srv.State.CreatePlayer("Finder"); boss = srv.State.CreatePlayer("Boss"); boss.IsAdmin = true; LoginManager.SetToken(srv.State.NewToken(me), true); }
            LoginManager.user = new UserRecord { ugid = me.Ugid };
            Add<u.Server>();
            CurrentTreasureHuntsResponse hunt = null, personal = null;
            u.Server.TryGetCurrentTreasureHunts(r => hunt = r);
            u.Server.TryGetPersonalTreasureHunts(2, r => personal = r);
            Assert.True(Wait(() => hunt != null && personal != null));
            Assert.Equal(new[] { 0, 1, 2 }, hunt.hunts.Select(h => h.commons)); // one key in each commons
            Assert.InRange(hunt.remaining, 1, 3600);
            Assert.Equal(2, personal.remaining);

            ClaimTreasureHuntKeyResponse first = null, second = null; ErrorMap again = null, unknown = null, outOfStep = null;
            u.Server.TryPostClaimTreasureHuntKey(hunt.hunts[1].key, r => first = r);
            Assert.True(Wait(() => first != null));
            u.Server.TryPostClaimTreasureHuntKey(hunt.hunts[1].key, null, e => again = e);
            u.Server.TryPostClaimTreasureHuntKey("nokey", null, e => unknown = e);
            u.Server.TryPostClaimPersonalTreasureHuntKey(personal.hunts[0].key, 2, null, e => outOfStep = e); // not two claimed
            u.Server.TryPostClaimPersonalTreasureHuntKey(personal.hunts[0].key, 0, r => second = r);
            Assert.True(Wait(() => again != null && unknown != null && outOfStep != null && second != null));
            Assert.Equal(ClaimTreasureHuntKeyResponse.TreasureHuntRewardType.credits, first.reward.GetReward());
            Assert.Equal(ClaimTreasureHuntKeyResponse.TreasureHuntRewardType.crystals, second.reward.GetReward());
            Assert.Equal((100L, 5L), (me.Credits, me.Crystals));
            Assert.True(again.ContainsKey("key") && unknown.ContainsKey("key") && outOfStep.ContainsKey("total_complete"));

            // the hunt completes only once every key is found; an admin may reset it
            CurrentTreasureHuntsResponse now = null; CompletePersonalTreasureHuntKeyResponse early = null, done = null;
            u.Server.TryGetCurrentTreasureHunts(r => now = r);
            u.Server.TryPostCompletePersonalTreasureHuntKey(r => early = r);
            Assert.True(Wait(() => now != null && early != null));
            Assert.Equal(2, now.hunts.Length);
            Assert.False(early.success);
            ClaimTreasureHuntKeyResponse third = null;
            u.Server.TryPostClaimPersonalTreasureHuntKey(personal.hunts[1].key, 1, r => third = r);
            Assert.True(Wait(() => third != null));
            Assert.Equal((ClaimTreasureHuntKeyResponse.TreasureHuntRewardType.tokenFragment, "5"), (third.reward.GetReward(), third.reward.pkey));
            Assert.Equal(1, me.Fragments[5]);
            u.Server.TryPostCompletePersonalTreasureHuntKey(r => done = r);
            Assert.True(Wait(() => done != null) && done.success);

            CompletePersonalTreasureHuntKeyResponseAdmin reset = null, refused = null; ErrorMap notAdmin = null;
            u.Server.TryPostResetPersonalTreasureHuntKey(me.Ugid, r => refused = r, e => notAdmin = e);
            Assert.True(Wait(() => notAdmin != null));
            lock (srv.State) LoginManager.SetToken(srv.State.NewToken(boss), true);
            u.Server.TryPostResetPersonalTreasureHuntKey(me.Ugid, r => reset = r);
            Assert.True(Wait(() => reset != null) && reset.success && refused == null);
        }
    }
}
