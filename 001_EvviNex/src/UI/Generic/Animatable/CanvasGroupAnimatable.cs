/*
 * Drives a CanvasGroup's alpha from animations set in the inspector and handed to the Animatable
 * base class. Each entry is cast back to the nested Animation type. While its start delay is
 * pending, the alpha holds a fixed value; during playback it follows a curve sampled at the
 * current scale.
 */
using UnityEngine;

namespace UI.Generic.Animatable
{
    internal sealed class CanvasGroupAnimatable : Animatable
    {
        [SerializeField]
        private CanvasGroup _canvasGroup;

        [SerializeField]
        private Animation[] _animations;

        protected override AnimatableAnimation[] _animatableAnimations
            => _animations;

        protected override void OnPendingStartDelay(AnimatableAnimation animation)
        {
            // An entry of any other AnimatableAnimation type would throw InvalidCastException
            // here.
            var animationAsAnimation = (Animation)animation;

            if (animationAsAnimation.opacity.use)
            {
                CanvasHider.SetAlpha(_canvasGroup, animationAsAnimation.opacity.startDelayValue);
            }
        }

        protected override void Animate(AnimatableAnimation animation, float scale)
        {
            var animationAsAnimation = (Animation)animation;

            if (animationAsAnimation.opacity.use)
            {
                CanvasHider.SetAlpha(_canvasGroup, animationAsAnimation.opacity.scaleOverDuration.Evaluate(scale));
            }
        }

        [System.Serializable]
        internal class Animation : AnimatableAnimation
        {
            [SerializeField]
            internal Opacity opacity;

            [System.Serializable]
            internal class Opacity
            {
                [SerializeField]
                internal bool use;

                /// <summary>
                /// Sampled with the scale passed to Animate; for example, a linear 0-to-1 curve at
                /// scale 0.5 gives alpha 0.5.
                /// </summary>
                [SerializeField]
                internal AnimationCurve scaleOverDuration;

                [SerializeField]
                internal float startDelayValue;
            }
        }
    }
}
