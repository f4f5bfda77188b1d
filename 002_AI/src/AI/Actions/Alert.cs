/*
 * Behavior-tree action that sends a spotted-by-enemy RPC to every client on the target player's
 * photon view, then blocks repeat alerts for a cooldown stored in the context.
 */
using AI.Components;
using AI.Core;

namespace AI.Actions
{
    public class Alert : Node
    {
        /// <summary>
        /// Seconds before this node can alert again.
        /// </summary>
        private const float Cooldown = 3f;
        
        public Alert(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            if (!context.TryGet<PlayerOrAi>("targetPlayer", out var targetPlayer))
            {
                return NodeState.Failure;
            }

            // The expiry time is kept under this node's Hash() key, so each Alert instance has its
            // own timer; alerting at time 10 stores 13, and evaluations before 13 fail.
            var key = Hash();
            if (context.TryGet(key, out float time) && UnityEngine.Time.time < time)
            {
                return NodeState.Failure;
            }

            var sourceId = context.Source.photonView.ViewID;
            // The RPC arguments are false and an array holding the source's view ID.
            targetPlayer.photonView.RPC("RpcSpottedByEnemy", Photon.Pun.RpcTarget.All, false, new object[] {sourceId});
            context.Set(key, UnityEngine.Time.time + Cooldown);
            return NodeState.Success;
        }
    }
}
