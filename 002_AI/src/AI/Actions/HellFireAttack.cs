/*
 * Behavior tree node whose evaluation does nothing and always reports Failure to its parent.
 */
using AI.Core;

namespace AI.Actions
{
    public class HellFireAttack : Node
    {
        public HellFireAttack(string name) : base(name)
        {
        }

        protected override NodeState DoEvaluate(BehaviorTreeContext context)
        {
            return NodeState.Failure;
        }
    }
}
