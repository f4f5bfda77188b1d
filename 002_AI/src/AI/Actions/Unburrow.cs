/*
 * Reverses Burrow by calling the source's unburrow RPC and removing the isBurrowed key; it always
 * succeeds.
 */
using AI.Core;

namespace AI.Actions
{
    public class Unburrow : Node
    {
        public Unburrow(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            context.Source.RpcUnburrow();
            context.Remove(Burrow.BurrowedKey);
            return NodeState.Success;
        }
    }
}
