/*
 * Runs the client's treasure-hunt calls against a local game server. It fetches the current and
 * personal hunts, claims a key from each and has an admin reset a player's personal hunt. Each
 * request answers through a callback, so the test polls with Wait until the response is set. The
 * player's own token is used for the claims, and the admin's token is switched in only for the
 * reset.
 */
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
        public void G8_TreasureHuntKeysAreClaimedForRewards()
        {
            GameServer.PlayerRec me, boss;
            // Two players are made: a finder who signs in, and an admin kept for the reset at the
            // end.
            lock (srv.State) { me = srv.State.CreatePlayer("Finder"); boss = srv.State.CreatePlayer("Boss"); boss.IsAdmin = true; LoginManager.SetToken(srv.State.NewToken(me), true); }
            LoginManager.user = new UserRecord { ugid = me.Ugid };
            Add<u.Server>();
            CurrentTreasureHuntsResponse hunt = null, personal = null;
            u.Server.TryGetCurrentTreasureHunts(r => hunt = r);
            // The personal request is made with 2, and the response reports 2 remaining.
            u.Server.TryGetPersonalTreasureHunts(2, r => personal = r);
            Assert.True(Wait(() => hunt != null && personal != null));
            Assert.Equal(new[] { 0, 1, 2 }, hunt.hunts.Select(h => h.commons)); // one key in each commons
            Assert.InRange(hunt.remaining, 1, 3600);
            Assert.Equal(2, personal.remaining);

            // the game's claims parse their rewards; the admin reset reaches the admin host once
            ClaimTreasureHuntKeyResponse first = null, second = null;
            // The claim uses the key from the second hunt, the one in commons 1.
            u.Server.TryPostClaimTreasureHuntKey(hunt.hunts[1].key, r => first = r);
            Assert.True(Wait(() => first != null));
            u.Server.TryPostClaimPersonalTreasureHuntKey(personal.hunts[0].key, 0, r => second = r);
            Assert.True(Wait(() => second != null));
            Assert.Equal(ClaimTreasureHuntKeyResponse.TreasureHuntRewardType.credits, first.reward.GetReward());
            Assert.Equal(ClaimTreasureHuntKeyResponse.TreasureHuntRewardType.crystals, second.reward.GetReward());
            // The balances are read from the server's own record of the finder: 100 credits from
            // the first claim and 5 crystals from the personal one.
            Assert.Equal((100L, 5L), (me.Credits, me.Crystals));
            CompletePersonalTreasureHuntKeyResponseAdmin reset = null;
            // The admin's token replaces the finder's, so the reset is sent as the admin on behalf
            // of the finder's ugid.
            lock (srv.State) LoginManager.SetToken(srv.State.NewToken(boss), true);
            u.Server.TryPostResetPersonalTreasureHuntKey(me.Ugid, r => reset = r);
            Assert.True(Wait(() => reset != null) && reset.success);
        }
    }
}
