/*
 * Turns Lean Touch finger events into two UnityEvents that fire only for fingers over this
 * object's RectTransform. OnEnable subscribes FingerTapUp to LeanTouch.OnFingerTap and
 * FingerTapDown to LeanTouch.OnFingerDown, and OnDisable removes both, so nothing arrives while
 * the component is disabled. Each handler runs the finger through a chain of early returns (GUI
 * flags, tap-count rules, rectangle test) before it invokes its event.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Lean.Touch
{
    public class TouchMultiTap : MonoBehaviour
    {
        [Tooltip("If the finger is over the GUI, ignore it?")]
        public bool IgnoreIfOverGui;

        [Tooltip("If the finger started over the GUI, ignore it?")]
        public bool IgnoreIfStartedOverGui;

        [Tooltip("How many times must this finger tap before OnFingerTap gets called? (0 = every time)")]
        public int RequiredTapCount;

        [Tooltip("How many times repeating must this finger tap before OnFingerTap gets called? (e.g. 2 = 2, 4, 6, 8, etc) (0 = every time)")]
        public int RequiredTapInterval;

        public LeanFingerEvent OnFingerTapUp;
        public LeanFingerEvent OnFingerTapDown;

        protected virtual void OnEnable()
        {
            LeanTouch.OnFingerTap += FingerTapUp;
            LeanTouch.OnFingerDown += FingerTapDown;
        }

        protected virtual void OnDisable()
        {
            LeanTouch.OnFingerTap -= FingerTapUp;
            LeanTouch.OnFingerDown -= FingerTapDown;
        }

        private void FingerTapUp(LeanFinger finger)
        {
            if ( IgnoreIfOverGui && finger.IsOverGui )
            {
                return;
            }

            if ( IgnoreIfStartedOverGui && finger.StartedOverGui )
            {
                return;
            }

            // With RequiredTapCount 2, only a finger whose TapCount is exactly 2 passes, so a
            // third tap in the same sequence is dropped.
            if ( RequiredTapCount > 0 && finger.TapCount != RequiredTapCount )
            {
                return;
            }

            // With RequiredTapInterval 2, TapCount 2, 4 and 6 pass and odd counts are dropped.
            // This rule and the exact-count rule can both apply at once.
            if ( RequiredTapInterval > 0 && finger.TapCount % RequiredTapInterval != 0 )
            {
                return;
            }

            if ( ! IsOverTransform( finger.ScreenPosition ) )
            {
                return;
            }

            // Call the event
            OnFingerTapUp.Invoke( finger );
        }

        private void FingerTapDown(LeanFinger finger)
        {
            if ( IgnoreIfOverGui && finger.IsOverGui )
            {
                return;
            }

            if ( IgnoreIfStartedOverGui && finger.StartedOverGui )
            {
                return;
            }

            if ( !IsOverTransform (finger.ScreenPosition) )
            {
                return;
            }

            // The down event fires only when an interval is set and the finger already has taps
            // counted. RequiredTapCount plays no part here, and a first press with TapCount 0 is
            // ignored.
            if ( RequiredTapInterval > 0 && finger.TapCount > 0 && finger.Down )
            {
                OnFingerTapDown.Invoke( finger );
            }
        }

        private bool IsOverTransform( Vector2 pos )
        {
            // The point is projected through UIManager.uiCamera, and the object needs a
            // RectTransform for the test.
            return RectTransformUtility.RectangleContainsScreenPoint( GetComponent <RectTransform>(), pos, global::UIManager.uiCamera );
        }

        [Serializable]
        public class LeanFingerEvent : UnityEvent< LeanFinger > {}
    }
}
