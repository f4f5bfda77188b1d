namespace AI.Core {
    /// <summary>Baddie factions; the value is the tier a [BehaviorTree] is registered under.</summary>
    public static class Factions {
        public const byte Scurgon = 0;
        public const byte Krios = 1;
        public const byte KriosPoison = 2;
    }
}
