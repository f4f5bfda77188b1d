// Stand-in for the Unity engine: animation, audio and particle components that keep their values (nothing plays).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class Motion : Object { }
    public sealed class AnimationClip : Motion
    {
        public float length { get; set; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; set; }
        public float weight { get; set; }
    }
    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; set; }
        public int shortNameHash { get; set; }
        public float normalizedTime { get; set; }
        public float length { get; set; }
        public float speed { get; set; }
        public bool loop { get; set; }
        public bool IsName(string name) => Animator.StringToHash(name) == shortNameHash || Animator.StringToHash(name) == fullPathHash;
    }
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
    }

    // Parameters set on an Animator are kept and read back; Play records the state asked for.
    public class Animator : Behaviour
    {
        Dictionary<int, object> parameters = new Dictionary<int, object>();
        AnimatorStateInfo state;
        internal override Object CloneObject() { var c = (Animator)base.CloneObject(); c.parameters = new Dictionary<int, object>(parameters); return c; }

        public static int StringToHash(string name)
        {
            uint h = 2166136261; foreach (char c in name ?? "") h = (h ^ c) * 16777619; return (int)h;
        }
        public float speed { get; set; } = 1f;
        public AnimatorCullingMode cullingMode { get; set; }

        T Get<T>(int id) => parameters.TryGetValue(id, out var v) && v is T t ? t : default;
        public void SetBool(string name, bool value) => parameters[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => parameters[id] = value;
        public bool GetBool(string name) => Get<bool>(StringToHash(name));
        public bool GetBool(int id) => Get<bool>(id);
        public void SetFloat(string name, float value) => parameters[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => parameters[id] = value;
        /// <summary>
        /// dampTime and deltaTime are ignored and the value is set at once, unlike Unity, which
        /// moves the parameter toward the value over time.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => Get<float>(StringToHash(name));
        public float GetFloat(int id) => Get<float>(id);
        public void SetInteger(string name, int value) => parameters[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => parameters[id] = value;
        public int GetInteger(string name) => Get<int>(StringToHash(name));
        public int GetInteger(int id) => Get<int>(id);
        // A trigger stays set until ResetTrigger (nothing consumes it here).
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => parameters[id] = new Trigger();
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => parameters.Remove(id);
        public bool IsTriggerSet(string name) => Get<Trigger>(StringToHash(name)) != null;
        sealed class Trigger { }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => Play(StringToHash(stateName), layer, normalizedTime);
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) => state = new AnimatorStateInfo { shortNameHash = stateNameHash, fullPathHash = stateNameHash, normalizedTime = normalizedTime, speed = 1 };
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => state;
        /// <summary>
        /// This is always empty here, while Unity lists the clips playing on that layer.
        /// </summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => Array.Empty<AnimatorClipInfo>();
        /// <summary>
        /// Nothing advances in this stub, while Unity steps the animator by deltaTime.
        /// </summary>
        public void Update(float deltaTime) { }
    }

    public sealed class AnimationState
    {
        public string name { get; internal set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float normalizedTime { get; set; }
        public float weight { get; set; } = 1f;
        public bool enabled { get; set; }
        public float length { get; set; }
    }

    // Legacy Animation component: remembers which clip was asked to play and each state's values.
    public sealed class Animation : Behaviour, System.Collections.IEnumerable
    {
        Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        internal override Object CloneObject() { var c = (Animation)base.CloneObject(); c.states = new Dictionary<string, AnimationState>(); return c; }
        /// <summary>
        /// An unknown name adds a new state here, unlike Unity, which gives null.
        /// </summary>
        public AnimationState this[string name] => states.TryGetValue(name, out var s) ? s : states[name] = new AnimationState { name = name };
        public AnimationClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public string playing { get; private set; }
        public float speed { get; set; } = 1f;
        public bool Play() { isPlaying = clip != null; playing = clip?.name; return isPlaying; }
        /// <summary>
        /// This gives true for any name here, while Unity gives false when no such clip can be
        /// played.
        /// </summary>
        public bool Play(string animation) { isPlaying = true; playing = animation; return true; }
        public void Stop() { isPlaying = false; playing = null; }
        public void Stop(string name) { if (playing == name) Stop(); }
        public bool IsPlaying(string name) => isPlaying && playing == name;
        public System.Collections.IEnumerator GetEnumerator() => states.Values.GetEnumerator();
    }

    public sealed class AudioClip : Object
    {
        public float length { get; set; }
        public int samples { get; set; }
        public int channels { get; set; } = 1;
        public int frequency { get; set; } = 44100;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
    }

    // Keeps what would be played; isPlaying stays true until Stop (or the clip's length passes, for non-looping clips).
    public sealed class AudioSource : Behaviour
    {
        float startedAt = -1f;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float time { get; set; }
        public int oneShots { get; private set; }
        public bool isPlaying => startedAt >= 0 && (loop || clip == null || clip.length <= 0 || Time.time - startedAt < clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));
        public void Play() { startedAt = Time.time; }
        /// <summary>
        /// The delay is ignored here and playback starts at once.
        /// </summary>
        public void Play(ulong delay) => Play();
        public void Stop() { startedAt = -1f; }
        /// <summary>
        /// Pause is the same as Stop here, so UnPause starts again from the beginning, while Unity
        /// resumes where it paused.
        /// </summary>
        public void Pause() { startedAt = -1f; }
        public void UnPause() => Play();
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => oneShots++;
    }

    public sealed class ParticleSystem : Component
    {
        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 rotation3D { get; set; }
            public Vector3 angularVelocity3D { get; set; }
            public Color32 startColor { get; set; }
        }
        // Module handles write through to the system, as in Unity.
        public struct EmissionModule
        {
            internal ParticleSystem ps;
            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
        }
        public struct MainModule
        {
            internal ParticleSystem ps;
            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.looping; set => ps.looping = value; }
        }
        bool emissionEnabled = true, looping = true, playing, paused;
        float duration = 5f;
        public EmissionModule emission => new EmissionModule { ps = this };
        public MainModule main => new MainModule { ps = this };
        public int particleCount { get; private set; }
        public float time { get; set; }
        public bool isPlaying => playing;
        public bool isPaused => paused;
        public bool isStopped => !playing && !paused;
        IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
        public void Play(bool withChildren = true) { foreach (var p in Systems(withChildren)) { p.playing = true; p.paused = false; } }
        public void Pause(bool withChildren = true) { foreach (var p in Systems(withChildren)) { p.playing = false; p.paused = true; } }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        { foreach (var p in Systems(withChildren)) { p.playing = p.paused = false; if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.particleCount = 0; } }
        public void Clear(bool withChildren = true) { foreach (var p in Systems(withChildren)) p.particleCount = 0; }
        /// <summary>
        /// Emitted particles are only counted here and never die off, unlike Unity, where each
        /// particle disappears when its lifetime ends.
        /// </summary>
        public void Emit(int count) => particleCount += Math.Max(0, count);
        public void Emit(EmitParams emitParams, int count) => Emit(count);
    }
}

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }
    // Keeps its sources; nothing is moved.
    public sealed class PositionConstraint : Behaviour
    {
        readonly List<ConstraintSource> sources = new List<ConstraintSource>();
        public int sourceCount => sources.Count;
        public void SetSource(int index, ConstraintSource source) { while (sources.Count <= index) sources.Add(default); sources[index] = source; }
        public ConstraintSource GetSource(int index) => sources[index];
    }
}
