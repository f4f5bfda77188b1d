/*
 * Action that calls the source's burrow RPC and sets the isBurrowed flag, which Unburrow removes;
 * it always succeeds.
 */
using AI.Core;

namespace AI.Actions
{
    public class Burrow : Node
    {
        public const string BurrowedKey = "isBurrowed";
        
        public Burrow(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            context.Source.RpcBurrow();
            context.Set(BurrowedKey, true);
            return NodeState.Success;
        }
    }
}
