/*
 * Animates a RectTransform's sizeDelta toward a configured size with the TRoutines tween library.
 * StartTween is offered as an inspector button in play mode. It creates the tween with the
 * serialized duration and easing curve, applies the loop mode, and restarts the stored routine
 * with it. The loop properties control which loop fields the inspector shows.
 */
using EvviNex.TRoutines;
using UnityEngine;
using Sirenix.OdinInspector;

namespace EvviNex.UI
{
    /// <summary>
    /// This class provides is a style of UI animation that tweens the RectTransform. This animation style is very customizable
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class UGenRectTransformTween : BellaRenUIBaseBehaviour
    {
        /// <summary>
        /// Kept across calls so StartTween restarts this same handle on each press.
        /// </summary>
        private TRoutine rectTransformTweenTRoutine = TRoutine.Null;
        private Tween rectTransformTween = null;

        [SerializeField]
        private Curve animationCurve = Curve.Smooth;
        [SerializeField]
        private AnimationCurve unityAnimationCurve = null;
        [SerializeField]
        private Vector2 sizeToTweenTo = Vector2.one;
        [SerializeField]
        private TweenLoopMode loopMode = TweenLoopMode.YoyoForever;
        [SerializeField]
        private float animationTimeInSeconds = 1f;
        [SerializeField]
        [ShowIf("IsLoopModeByAmount")]
        private int numberOfLoops = 1;
        [SerializeField]
        [ShowIf("IsLoopModeYoyo")]
        private bool isMirrored = false;

        /// <summary>
        /// Named in ShowIf, so numberOfLoops appears only for the two by-amount modes, the only
        /// ones that read it.
        /// </summary>
        private bool IsLoopModeByAmount
        {
            get
            {
                return loopMode == TweenLoopMode.LoopByAmount || loopMode == TweenLoopMode.YoyoByAmount;
            }
        }
        /// <summary>
        /// Likewise shows isMirrored only for the three yoyo modes, the only ones that pass it on.
        /// </summary>
        private bool IsLoopModeYoyo
        {
            get 
            {
                return loopMode == TweenLoopMode.YoyoOnce || loopMode == TweenLoopMode.YoyoByAmount || loopMode == TweenLoopMode.YoyoForever;
            }

        }
        private void SetTweenParameters()
        {
            TRoutines.Tween tween = TRoutines.Tween.Value(0f, 1f, (float f) =>
            {
                CanvasHider.SetAlpha(CanvasGroup, f);
            }, Mathf.Lerp, 1f);

            tween.Once();
            tween.Ease(Curve.Linear);
        }

        [HideInEditorMode]
        [Button]
        public void StartTween()
        {
            Vector2 startingSizeDelta = RectTransform.sizeDelta;
            // The target is the configured sizeToTweenTo.
            Vector2 tweenToSizeDelta = sizeToTweenTo;
            // Duration comes from animationTimeInSeconds.
            rectTransformTween = TweenShortcuts.SizeDeltaTo(RectTransform, tweenToSizeDelta, animationTimeInSeconds, Axis.Both).Ease(animationCurve);
            // Passes the loop count and mirroring set in the inspector.
            SetTweenLoopMode(ref rectTransformTween, numberOfLoops, isMirrored);
            // Restart takes the freshly built tween, and the returned handle is stored for the
            // next call.
            rectTransformTweenTRoutine = rectTransformTweenTRoutine.Restart(rectTransformTween);
        }

        private TRoutines.Tween SetTweenLoopMode(ref TRoutines.Tween tween, int numberOfLoops = -1, bool isMirrored = false)
        {
            // Values outside the listed modes fall to Once. Example: YoyoByAmount with
            // numberOfLoops 3 calls YoyoLoop with 3 and the mirror flag, while LoopForever ignores
            // both.
            switch (loopMode)
            {
                case TweenLoopMode.Once:
                default:
                    return tween.Once();
                case TweenLoopMode.LoopForever:
                    return tween.Loop();
                case TweenLoopMode.LoopByAmount:
                    return tween.Loop(numberOfLoops);
                case TweenLoopMode.YoyoOnce:
                    return tween.Yoyo(isMirrored: isMirrored);
                case TweenLoopMode.YoyoForever:
                    return tween.YoyoLoop(isMirrored: isMirrored);
                case TweenLoopMode.YoyoByAmount:
                    return tween.YoyoLoop(numberOfLoops: numberOfLoops, isMirrored: isMirrored);
            }    
        }
    }
}
