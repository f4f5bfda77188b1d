namespace AI.Core
{
    /// <summary>
    /// Events that a behaviour tree can react to.
    /// </summary>
    public enum BehaviorTreeEvent
    {
        Attacked,
        Contacted,
        // Names the trees wait on: both are the agent being attacked (the Hider waits only while burrowed).
        WasAttacked = Attacked, Burrowed = Attacked
    }
}
