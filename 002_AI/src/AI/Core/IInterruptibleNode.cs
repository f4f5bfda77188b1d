namespace AI.Core {
    /// <summary>Marks a node that a pending "interrupt" blackboard entry may cut short (see Node.Evaluate).</summary>
    public interface IInterruptibleNode {
    }
}
