// Stand-in for DarkTonic Master Audio: sound-group playback is recorded (no audio output); volume and mute are kept.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    // One playing voice of a sound group.
    public class SoundGroupVariation
    {
        public string GroupName { get; internal set; }
        public bool IsPlaying { get; internal set; }
        public Vector3 Position { get; internal set; }
        public Transform FollowTransform { get; internal set; }
        public float VolumePercentage { get; internal set; }
        public void Stop(bool stopEndDetection = false, bool skipLinked = false) => IsPlaying = false;
    }

    public class PlaySoundResult
    {
        public bool SoundPlayed { get; internal set; }
        public bool SoundScheduled { get; internal set; }
        public SoundGroupVariation ActingVariation { get; internal set; }
    }

    public static class MasterAudio
    {
        // Every play request in order (what a test reads); voices stay "playing" until stopped.
        public static readonly List<SoundGroupVariation> Played = new List<SoundGroupVariation>();
        public static bool IsMuted { get; private set; }
        static float masterVolume = 1f;
        static MasterAudio() => EngineHost.Resetting += () => { Played.Clear(); IsMuted = false; masterVolume = 1f; };

        public static float MasterVolumeLevel { get => masterVolume; set => masterVolume = Mathf.Clamp01(value); }
        public static void MuteEverything() => IsMuted = true;
        public static void UnmuteEverything() => IsMuted = false;

        static PlaySoundResult Play(string sType, float volumePercentage, Vector3 position, Transform follow, float delaySoundTime)
        {
            // Any non-empty group name is recorded and counts as played, and pitch, variation name
            // and schedule time are ignored. Master Audio reports failure for a group that isn't
            // set up in the scene.
            if (string.IsNullOrEmpty(sType)) return null;
            var v = new SoundGroupVariation { GroupName = sType, IsPlaying = true, Position = position, FollowTransform = follow, VolumePercentage = volumePercentage };
            Played.Add(v);
            return new PlaySoundResult { SoundPlayed = delaySoundTime <= 0f, SoundScheduled = delaySoundTime > 0f, ActingVariation = v };
        }

        public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null)
            => Play(sType, volumePercentage, Vector3.zero, null, delaySoundTime) != null;

        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null)
            => Play(sType, volumePercentage, Vector3.zero, null, delaySoundTime);

        public static bool PlaySound3DAtVector3AndForget(string sType, Vector3 sourcePosition, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null)
            => Play(sType, volumePercentage, sourcePosition, null, delaySoundTime) != null;

        public static bool PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null)
            => Play(sType, volumePercentage, sourceTrans != null ? sourceTrans.position : Vector3.zero, null, delaySoundTime) != null;

        public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, double? timeToSchedulePlay = null)
            => Play(sType, volumePercentage, sourceTrans != null ? sourceTrans.position : Vector3.zero, sourceTrans, delaySoundTime);

        public static void StopAllOfSound(string sType)
        {
            foreach (var v in Played) if (v.GroupName == sType) v.IsPlaying = false;
        }
    }
}
