using System.Collections;
using System.Collections.Generic;
using EvviNex.TRoutines;

/// <summary>
/// Device vibration, honouring the player's setting. Delayed vibrations are keyed so a later
/// Stop can cancel one that has not fired yet. lastDurationMs records the last pulse sent.
/// </summary>
public static class Vibration
{
    public static long lastDurationMs { get; private set; }

    static readonly Dictionary<string, TRoutine> delayed = new Dictionary<string, TRoutine>();

    public static void Vibrate(long milliseconds)
    {
        if (!SettingsManager.allowVibration || milliseconds <= 0) return;
        lastDurationMs = milliseconds;
    }

    public static void StartDelayedVibration(string key, long milliseconds, float delaySeconds)
    {
        StopDelayedVibration(key);
        delayed[key] = TRoutine.Start(Delayed(key, milliseconds, delaySeconds));
    }

    public static void StopDelayedVibration(string key)
    {
        if (delayed.TryGetValue(key, out var routine))
        {
            routine.Stop();
            delayed.Remove(key);
        }
    }

    static IEnumerator Delayed(string key, long milliseconds, float delaySeconds)
    {
        yield return new UnityEngine.WaitForSeconds(delaySeconds);
        delayed.Remove(key);
        Vibrate(milliseconds);
    }
}
