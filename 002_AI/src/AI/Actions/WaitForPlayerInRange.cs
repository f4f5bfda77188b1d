/*
 * Returns Running until any player in PlayerCharacter.allPlayers is within range in 3D. It then
 * stores the first such player's position as "targetPosition" and succeeds. The range is squared
 * once in the constructor, so 10 becomes 100.
 */
using AI.Core;
using u;
using UnityEngine;

namespace AI.Actions
{
    public class WaitForPlayerInRange : Node
    {
        protected readonly float rangeSq;

        public WaitForPlayerInRange(string name, float range) : base(name)
        {
            rangeSq = FloatN.Squared(range);
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            // Find player within attack range.
            for (int i = 0, count = PlayerCharacter.allPlayers.Count; i < count; i++)
            {
                var player = PlayerCharacter.allPlayers[i];
                // This uses full 3D distance, so height counts, unlike the XZ test in Move.
                if (UGen.DistanceSquared(context.Source.tr.position, player.tr.position) <= rangeSq)
                {
                    context.Set("targetPosition", player.tr.position);
                    return NodeState.Success;
                }
            }
            
            return NodeState.Running;
        }
    }
}
