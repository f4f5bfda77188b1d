/*
 * Contract for types whose Create method builds and returns a behavior tree Node.
 */
using System.Runtime.CompilerServices;

namespace AI.Core
{
    public interface IBehaviorTreeDefinition
    {
        public Node Create();
    }
}
