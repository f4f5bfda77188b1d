// Stand-in for the Unity engine: Social (no platform sign-in), Profiler, Analytics records, Video and Playables values, Unity.IO.Compression.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string userName { get; }
        string id { get; }
        void Authenticate(Action<bool> callback);
        void Authenticate(Action<bool, string> callback);
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    // No social platform here: the local user is never signed in.
    public class LocalUser : ILocalUser
    {
        public bool authenticated => false;
        public string userName => "Uninitialized";
        public string id => "0";
        public void Authenticate(Action<bool> callback) => callback?.Invoke(false);
        public void Authenticate(Action<bool, string> callback) => callback?.Invoke(false, "No social platform");
    }
}

namespace UnityEngine
{
    public static class Social
    {
        public static SocialPlatforms.ILocalUser localUser { get; } = new SocialPlatforms.Impl.LocalUser();
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        /// <summary>
        /// These settings are only stored; no profiling data or log file is produced, unlike Unity.
        /// </summary>
        public static bool enabled { get; set; }
        public static bool enableBinaryLog { get; set; }
        public static string logFile { get; set; } = "";
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }
    // Events are kept in Sent, newest last.
    public static class Analytics
    {
        public static bool enabled { get; set; } = true;
        public static List<(string name, IDictionary<string, object> data)> Sent { get; } = new List<(string, IDictionary<string, object>)>();
        public static AnalyticsResult CustomEvent(string customEventName) => CustomEvent(customEventName, null);
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (!enabled) return AnalyticsResult.AnalyticsDisabled;
            Sent.Add((customEventName, eventData == null ? null : new Dictionary<string, object>(eventData)));
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Video
{
    public sealed class VideoClip : Object { public double length { get; set; } }
    // Keeps its settings; isPlaying is what Play/Stop/Pause last asked for.
    public sealed class VideoPlayer : Behaviour
    {
        public VideoClip clip { get; set; }
        public string url { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Set only by callers or reset by Stop; it never advances while playing, unlike Unity.
        /// </summary>
        public double time { get; set; }
        public RenderTexture targetTexture { get; set; }
        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public void Stop() { isPlaying = false; time = 0; }
        /// <summary>
        /// Does nothing here, whereas Unity loads the clip and raises prepareCompleted.
        /// </summary>
        public void Prepare() { }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }
    public abstract class PlayableAsset : ScriptableObject { }
    public sealed class PlayableDirector : Behaviour
    {
        public PlayableAsset playableAsset { get; set; }
        public PlayState state { get; private set; }
        /// <summary>
        /// Does not advance in the Playing state, and nothing in the asset is evaluated, unlike
        /// Unity.
        /// </summary>
        public double time { get; set; }
        public void Play() => state = PlayState.Playing;
        public void Pause() => state = PlayState.Paused;
        public void Stop() { state = PlayState.Paused; time = 0; }
    }
}

namespace Unity.IO.Compression
{
    public enum CompressionMode { Decompress = 0, Compress = 1 }
    // Unity's GZipStream, handing on to System.IO.Compression.
    public class GZipStream : System.IO.Compression.GZipStream
    {
        public GZipStream(Stream stream, CompressionMode mode) : base(stream, (System.IO.Compression.CompressionMode)mode) { }
        public GZipStream(Stream stream, CompressionMode mode, bool leaveOpen) : base(stream, (System.IO.Compression.CompressionMode)mode, leaveOpen) { }
    }
}
