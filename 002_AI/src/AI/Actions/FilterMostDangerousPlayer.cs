/*
 * Picks the player in "playersInRange" with the highest value from the context's hate list and
 * stores that player as "targetPlayer". If no player is picked, any earlier "targetPlayer" is
 * removed. Later nodes therefore never see a stale target after a failed pick.
 */
using System.Collections.Generic;
using AI.Core;

namespace AI.Actions
{
    public class FilterMostDangerousPlayer : Node
    {
        public FilterMostDangerousPlayer(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (!context.TryGet("playersInRange", out List<PlayerOrAi> playersInRange))
            {
                return NodeState.Failure;
            }

            if (DoFilterMostDangerousPlayer(context, playersInRange, out PlayerOrAi playerOrAi))
            {
                context.Set("targetPlayer", playerOrAi);
                return NodeState.Success;
            }
            
            // Removing the key is what makes nodes that read "targetPlayer" fail too, instead of
            // acting on an old choice.
            context.Remove("targetPlayer");
            return NodeState.Failure;
        }

        private bool DoFilterMostDangerousPlayer(BehaviorTreeContext context, List<PlayerOrAi> players, out PlayerOrAi targetPlayer)
        {
            // Starting from float.MinValue means the first player beats it even when every hate is
            // negative. The strict > keeps the earlier player on ties, so hates [3, 5, 5] pick
            // index 1.
            var mostHate = float.MinValue;
            PlayerOrAi mostDangerousPlayer = null;
            
            for (int i = 0, count = players.Count; i < count; i++)
            {
                var player = players[i];
                var hate = context.HateList.GetHate(player.playerId);
                if (hate > mostHate)
                {
                    mostHate = hate;
                    mostDangerousPlayer = player;
                }
            }

            targetPlayer = mostDangerousPlayer;
            // The result is null only when the list is empty, and then the caller fails.
            return mostDangerousPlayer != null;
        }
    }
}
