/// <summary>
/// Game-wide tunables. Some are overwritten at login from remote config (levelCap,
/// useLocalProfanityFilter, starterGizmoBlocks); the rest are fixed balance values and debug switches.
/// </summary>
public static class Config
{
    public enum MovementMode { Flight, forward, forwardAndLateral, forwardOnly, steps, teleport }

    // Remote config
    public static int levelCap = 20;
    public static int useLocalProfanityFilter = -1;
    public static string starterGizmoBlocks = "";

    // Services and debug switches
    public static bool serverOffline = false;
    public static bool steamLogin = false;
    public static bool voice = false;
    public static bool blockLabels = false;
    /// <summary>Every non-free block costs 1 instead of its own cost.</summary>
    public static bool disableBlockCosts = false;
    public static bool previewIsDestruction = false;
    public static bool hideAvatarsInBuildMode = false;
    public static bool extraAmmo = false;
    public static bool forceEnableIncomingIndicator = true;

    // Player
    public static float hpBase = 100f;
    public static float hpPerLevel = 5f;
    public static float speed = 8f;
    public static float incomingBotRange = 48f;

    // Baddies
    public static float baddieMeleeDamage = 20f;
    public static int baddieGunNumShots = 6;
    public static float baddieGunReloadTime = 2f;
    public static float baddieGunBaddieReloadTime = 1.5f;

    // Gizmo fuel, per engine tier (index 0 unused)
    public static float[] gizmoFuelRate = { 1f, 1f, 0.9f, 0.8f, 0.7f, 0.6f, 0.5f };
    public static float gizmoFuelDashRate = 4f;
}
