/// <summary>
/// How hard asset loading may compete with the frame: high while bundles a new session needs are
/// downloading, low once play has started.
/// </summary>
public static class LoadingManager
{
    public enum Priority { Low, BelowNormal, Normal, High }

    public static Priority priority { get; private set; } = Priority.Normal;

    public static void UseLowPriorityLoading() => priority = Priority.Low;
    public static void UseBelowNormalPriorityLoading() => priority = Priority.BelowNormal;
    public static void UseNormalPriorityLoading() => priority = Priority.Normal;
    public static void UseHighPriorityLoading() => priority = Priority.High;
}
