using UnityEngine;

/// <summary>
/// Frame-loop timing shared by physics code: Start (at boot) takes the fixed step from the engine
/// so hot paths read a plain static instead of Time.fixedDeltaTime.
/// </summary>
public static class PlayerLoopManager
{
    public static float fixedDeltaTime = 0.02f;

    public static void Start()
    {
        fixedDeltaTime = Time.fixedDeltaTime;
    }
}
