/*
 * Runs the Tag mini-game, tracking which player or AI is it. The authority picks a random it
 * whenever none is set, and SetIt broadcasts the choice over Photon. Late joiners receive the
 * current it directly. RPCTagItSet applies a choice on each client, refreshing auras, counting
 * tags and notifying listeners.
 */
using Photon.Pun;
using Photon.Realtime;
using System;

namespace MiniGame
{
    class Tag : MiniGameS<Tag>
    {
        internal PlayerOrAi it;
        internal bool isReverseTag;

        internal static Action<PlayerOrAi, PlayerOrAi> itChanged;

        internal static bool IsIt(PlayerOrAi pc)
        {
            return pc == instance.it;
        }

        internal void SetIt(PlayerOrAi pc)
        {
            photonView.RPC("RPCTagItSet", RpcTarget.All, true, pc.playerId);
        }

        internal override void PlayerJoined(Player newPlayer, float timeSinceMatchStart)
        {
            base.PlayerJoined(newPlayer, timeSinceMatchStart);

            if (hasAuthority && it != null)
            {
                photonView.RPC("RPCTagItSet", newPlayer, true, it.playerId);
            }
        }

        internal override bool EvaluateEligability()
        {
            return ScoreManager.isTag;
        }

        [PunRPC]
        void RPCTagItSet(int photonPlayerId)
        {
            var previousIt = it;
            // An id that matches nobody leaves it null and returns early, so the authority's
            // Update then picks a new random it.
            it = PlayerOrAi.GetFromPlayerId(photonPlayerId);

            if (it == null)
            {
                return;
            }

            if (previousIt)
            {
                previousIt.UpdateAuraMaterial();
            }

            if (it)
            {
                it.UpdateAuraMaterial();
            }

            if (previousIt && it)
            {
                // A tag is counted only when someone was it before, so the first pick adds nothing
                // to TagCount.
                it.stats["TagCount"]++;
            }

            if (it)
            {
                itChanged?.Invoke(previousIt, it);
            }

            if (SingleWindow<PlaygroundFlowStart>.instance && SingleWindow<PlaygroundFlowStart>.instance.IsOpen)
            {
                SingleWindow<PlaygroundFlowStart>.instance.CheckIt();
            }
        }

        void Update()
        {
            if (it == null && hasAuthority)
            {
                SetIt(UGen.SelectRandom(PlayerOrAi.all));
            }
        }
    }
}
