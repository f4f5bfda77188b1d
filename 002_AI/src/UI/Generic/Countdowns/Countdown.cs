/*
 * Rewrites a TextMeshPro label every frame, replacing the _timerStringIdentifier token in the
 * label's Awake-time text with the time left until a target moment. SetDuration sets that moment
 * and a completion action. When Time.time reaches it, the label shows zero and both the time-up
 * event and the action fire.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using System;

namespace UI.Generic.Countdowns
{
    internal sealed class Countdown : MonoBehaviour
    {
        #region FIELDS
        
        [SerializeField] private TextMeshProUGUI _text = default;

        [SerializeField] private string _timerStringFormat = "{0:D2}:{1:D2}:{2:D2}";
        [SerializeField] private string _timerStringIdentifier = "[TIMER]";

        /// <summary>
        /// An absolute target on the Time.time clock, not a length. SetDuration(100) at Time.time
        /// 40 leaves 60 seconds, shown as 00:01:00 with the default format.
        /// </summary>
        private int _duration = default;
        private bool _isTimeUp = default;
        private string _deltaText = default;
        private string _initialText = string.Empty;

        [SerializeField] private UnityEvent _onTimeUp = default;
        [SerializeField] private UnityEvent _onTick = default;
        private Action _onTimeUpAction = default;

        #endregion

        #region PROPERTIES

        internal UnityEvent onTimeUp
        {
            get { return _onTimeUp; }
        }

        #endregion
        
        #region UNITY CALLBACKS

        private void Awake()
        {
            Initialize();
        }

        private void Update()
        {
            UpdateTimeOutput();
        }

        #endregion

        #region FUNCTIONS

        private void Initialize()
        {
            // The placeholder must be in the label at Awake. It is captured once here and replaced
            // anew each frame, so later edits to the label text are overwritten.
            _initialText = _text.text;
        }

        private void UpdateTimeOutput()
        {
            if(_isTimeUp) return;
            TimeSpan timeSpan = TimeSpan.FromSeconds(Mathf.Max(0f, _duration - Time.time));
            // Only the Hours, Minutes and Seconds components are used, so whole days are dropped
            // from the display.
            string time = string.Format(_timerStringFormat, timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds);
            string text = _initialText.Replace(_timerStringIdentifier, time);

            // With the default format the text changes once per second, so _onTick fires once per
            // displayed second rather than every frame.
            if(text != _deltaText)
            {
                _onTick.Invoke();
            }

            _deltaText = text;
            _text.text = _deltaText;

            // Both callbacks fire once when time is up, until SetDuration is called again.
            // _onTimeUpAction is null until SetDuration is called.
            if(Time.time >= _duration)
            {
                _isTimeUp = true;
                _onTimeUp.Invoke();
                _onTimeUpAction?.Invoke();
            }
        }

        internal void SetDuration(int value, Action completionAction = null)
        {
            if(completionAction == null) _onTimeUpAction = ()=>{};
            else _onTimeUpAction = completionAction;
            _duration = value;
            _isTimeUp = false;
        }
        
        #endregion
    }
}
