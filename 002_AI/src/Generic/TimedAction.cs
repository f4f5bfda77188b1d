/*
 * A one-shot countdown. SetDuration arms it with an end time, and Update polls Time.time each
 * frame. Once that time is reached, the timer disarms and invokes every registered callback once.
 * Stop disarms it without invoking anything. Callbacks keep accumulating until ClearCallbacks
 * replaces the delegate with an empty one.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Generic
{
    /// <summary>
    /// A timer that invokes its callbacks once the set duration has elapsed.
    /// </summary>
    internal sealed class TimedAction : MonoBehaviour
    {
        #region Fields and AutoProperties

        private bool            _updating   = false;
        private float           _endTime    = 0f;

        #endregion


        private void Update()
        {
            UpdateTimer();
        }

        private void UpdateTimer()
        {
            if(_updating == false)
            {
                return;              
            }

            if(Time.time >= _endTime)
            {
                // Disarming before invoking lets a callback call SetDuration to restart the timer
                // without being switched off right after.
                _updating = false;
                _onTimeUp.Invoke();
            }
        }

        internal void SetDuration(float duration)
        {
            _updating = true;
            _endTime = Time.time + duration;
        }

        internal void Stop()
        {
            _updating = false;
        }



        
        private UnityAction _onTimeUp = new UnityAction(() => { });

        internal void AddCallBack(UnityAction unityAction)
        {
            _onTimeUp += unityAction;
        }

        internal void ClearCallbacks()
        {
            _onTimeUp = new UnityAction(() => { });
        }
    }
}
