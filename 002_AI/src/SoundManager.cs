/*
 * Keeps the effective sound volume and drives MasterAudio from the mute flag and volume levels
 * stored in SettingsManager; ToggleMute and SetVolume save a setting and then call UpdateVolume to
 * apply it.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public static class SoundManager
{
    public static float volume = 1f;
    public static bool isMuted => volume <= 0f;

    private static readonly string[] soundIds = new string[]
    {
        "fireBazooka"
        , "throwGrenade"
        , "fireArtillery"
        , "hitTarget"
        , "impact"
        , "tntExplosion"
        , "rubberBounce"
        , "portalTrigger"
        , "levelUp"
        , "mapSuccess"
        , "bulletExplosion"
        , "bulletCollision"
        , "glassShatter"
        , "bowlingPinImpact"
        , "bowlingBallImpact"
        , "impact"
        , "metalImpact"
        , "iceImpact"
        , "hedgeImpact"
    };

    public static string Id(this SoundEvent _event)
    {
        // Events whose value is below zero as an sbyte map to "None"; all others index soundIds by
        // enum value, so the enum order must match the array.
        if ((sbyte)_event < 0)
        {
            return "None";
        }
        return soundIds[(int)_event];
    }

    public static void ToggleMute(bool mute)
    {
        SettingsManager.isSoundMuted = mute;
        UpdateVolume();
    }

    public static void UpdateVolume()
    {
        bool mute = SettingsManager.isSoundMuted;
        if (mute)
        {
            MasterAudio.MuteEverything();
        }
        else
        {
            MasterAudio.UnmuteEverything();
        }
        // The effective volume is soundVolume times masterVolume, for example 0.8 × 0.75 = 0.6, or
        // 0 when muted, which also makes isMuted true.
        volume = mute ? 0f : (SettingsManager.soundVolume * SettingsManager.masterVolume);
        MasterAudio.MasterVolumeLevel = volume;
    }

    public static void SetVolume(float percent)
    {
        percent = Mathf.Clamp(percent, 0f, 1f);
        SettingsManager.soundVolume = percent;
        UpdateVolume();
    }
}
