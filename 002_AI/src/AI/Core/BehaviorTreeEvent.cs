namespace AI.Core
{
    /// <summary>
    /// Events that a behaviour tree can react to.
    /// </summary>
    public enum BehaviorTreeEvent
    {
        Attacked,
        Contacted
    }
}
