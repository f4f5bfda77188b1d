namespace AI.Core
{
    /// <summary>
    /// This is likely to be deprecated and is only a decent way to separate
    /// some of the different AI types.
    /// </summary>
    public enum AIType : byte
    {
        /// <summary>
        /// The stored byte is the member's position. Inserting members shifts every value after
        /// them.
        /// </summary>
        small,
        medium,
        large,
        target,
        tutorial,
        baddieGun,
        npc,
        Ranged,
        Patrol,
        Tank,
        Support,
        Guard,
        Human,
        Boss,
        Whirler,
        Charger,
        Flyer,
        PoisonGardener,
        PoisonGardenerTurret,
        Hider
    }
}
