/*
 * Runs timed animations by id. Play picks the first entry whose id matches in the subclass's array
 * and resets the clock. It lets the subclass show a waiting state only when there is a start
 * delay. Update then advances the clock and hands Animate a 0-1 progress. GraphicAnimatable
 * supplies colour entries: startDelayColor during the delay, then its gradient sampled by
 * progress. Only one animation plays per component, so a new Play replaces the current one.
 */
using System;
using UnityEngine;

namespace UI.Generic.Animatable
{
    /// <summary>
    /// Plays one of its animations at a time: after the start delay, Animate gets the 0-1 progress
    /// each frame; looping animations start over, others end at 1.
    /// </summary>
    public abstract class Animatable : MonoBehaviour
    {
        private AnimatableAnimation _playing;
        private float _time;

        protected abstract AnimatableAnimation[] _animatableAnimations { get; }
        protected abstract void OnPendingStartDelay(AnimatableAnimation animation);
        protected abstract void Animate(AnimatableAnimation animation, float scale);

        public void Play(string id)
        {
            var animations = _animatableAnimations;
            // Array.Find returns the first match, so a later duplicate id never plays; a null
            // array or an unknown id leaves nothing playing and Update idle.
            _playing = animations == null ? null : Array.Find(animations, a => a.id == id);
            _time = 0f;
            if (_playing != null && _playing.startDelay > 0f)
                OnPendingStartDelay(_playing);
        }

        protected virtual void Update()
        {
            if (_playing == null)
                return;
            _time += Time.deltaTime;
            // Before the start delay has passed, t is negative and the frame is skipped.
            float t = _time - _playing.startDelay;
            if (t < 0f)
                return;
            // A zero or negative duration ends at once with progress 1 and no division.
            if (_playing.duration <= 0f || t >= _playing.duration)
            {
                if (_playing.loop && _playing.duration > 0f)
                {
                    // Keeps only the overshoot, so the delay is not replayed; e.g. delay 0.5,
                    // duration 2 and t 2.3 set _time to 0.8 and animate at 0.15.
                    _time = _playing.startDelay + t % _playing.duration;
                    Animate(_playing, (t % _playing.duration) / _playing.duration);
                    return;
                }
                // Clearing _playing before the final Animate means a Play called from inside
                // Animate is kept.
                var done = _playing;
                _playing = null;
                Animate(done, 1f);
                return;
            }
            Animate(_playing, t / _playing.duration);
        }
    }

    [Serializable]
    public class AnimatableAnimation
    {
        public string id;
        public float startDelay;
        public float duration = 1f;
        public bool loop;
    }

    /// <summary>Animates the colour of a Graphic along a gradient.</summary>
    public sealed class GraphicAnimatable : Animatable
    {
        [SerializeField]
        private UnityEngine.UI.Graphic _graphic;

        [SerializeField]
        private Animation[] _animations;

        protected override AnimatableAnimation[] _animatableAnimations => _animations;

        protected override void OnPendingStartDelay(AnimatableAnimation animation)
        {
            // The cast holds because the base class only passes entries it found in _animations.
            var a = (Animation)animation;
            if (a.useColor && _graphic != null)
                _graphic.color = a.startDelayColor;
        }

        protected override void Animate(AnimatableAnimation animation, float scale)
        {
            var a = (Animation)animation;
            if (a.useColor && _graphic != null)
                _graphic.color = a.colorOverDuration.Evaluate(scale);
        }

        [Serializable]
        public class Animation : AnimatableAnimation
        {
            public bool useColor;
            public Gradient colorOverDuration;
            public Color startDelayColor = Color.white;
        }
    }
}
