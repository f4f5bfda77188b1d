/*
 * Shows one of several state GameObjects at a time, chosen by id, by stepping forward with
 * wraparound, or by stepping back. A state with resetToPreviousDuration above zero arms a timer in
 * ActivateActiveState, and Update steps back one index once Time.time reaches it. Each switch
 * raises onActive on the new state and onDeactivate on the state at the previous index. Switching
 * to the index that is already active does nothing.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using System;

namespace UI.Generic.Statebased
{
    internal sealed class ButtonStateGroup : MonoBehaviour
    {
        #region FIELDS

        [SerializeField] private State[] _states = default;

        /// <summary>
        /// Starts at 0 without any GameObject being toggled, so the scene's initial active objects
        /// stay as they are until the first switch.
        /// </summary>
        private int _activeIndex = default;
        private float _resetTime = default;
        private bool _waitingToReset = default;

        #endregion

        #region UNITY CALLBACKS

        private void Update()
        {
            UpdateResetDuration();
        }

        #endregion

        #region UPROVIDERS

        public void UE_SetState(string id)
        {
            // An id with no match hides every state while _activeIndex keeps its old value. If
            // several states share an id, the last one ends up shown.
            int previousState = _activeIndex;

            for (int i = 0; i < _states.Length; i++)
            {
                
                State state = _states[i];

                bool active = state.id == id;
                state.gameObject.SetActive(active);

                if(active)
                {
                    _activeIndex = i;
                    // Returns early when the id names the state already active, so that state's
                    // onActive event and reset timer are not run again.
                    ActivateActiveState(_activeIndex, previousState);
                }
            }
        }
        
        public void UE_AdvanceState()
        {
            int previousIndex = _activeIndex;
            // Wraps around: with three states, advancing from index 2 goes to 0; with a single
            // state nothing happens.
            IncreaseIndex();
            ActivateActiveState(_activeIndex, previousIndex);
        }

        public void UE_TryDecreaseState()
        {
            TryDecreaseState();
        }

        public void UE_ClearDecreaseTimer()
        {
            // Leaves _waitingToReset set, so the next Update passes the time check and the step
            // back runs on that frame.
            _resetTime = 0;
        }

        #endregion

        #region FUNCTIONS

        private void UpdateResetDuration()
        {
            if(!_waitingToReset) return;
            if(Time.time < _resetTime) return;

            TryDecreaseState();
        }
        
        private void IncreaseIndex()
        {
            _activeIndex++;
            if(_activeIndex > _states.Length - 1)
                _activeIndex = 0;
        }
        
        private void DecreaseIndex()
        {
            _activeIndex--;
            if(_activeIndex < 0)
                _activeIndex = _states.Length - 1;
        }

        private void ActivateActiveState(int activeState, int previousState)
        {
            if(activeState == previousState) return;

            for (int i = 0; i < _states.Length; i++)
            {
                State state = _states[i];
                
                bool active = i == activeState;
                state.gameObject.SetActive(active);

                if(active)
                { 
                    // Any switch replaces a pending timer with the new state's own timer, or stops
                    // waiting when the new state's duration is zero.
                    _waitingToReset = state.resetToPreviousDuration > 0;
                    if(_waitingToReset)
                    {
                        _resetTime = Time.time + state.resetToPreviousDuration;
                    }
                    else
                    {
                        _resetTime = 0;
                    }

                    state.onActive.Invoke();
                }
                else if(i == previousState)
                {
                    state.onDeactivate.Invoke();
                }
            }
        }

        internal void TryDecreaseState()
        {
            if(!_waitingToReset) return;

            // Cleared before stepping back so the step runs once. The state stepped to may arm a
            // new timer of its own.
            _waitingToReset = false;

            int previousIndex = _activeIndex;
            // Steps to the index below, not to the state shown before. After UE_SetState jumps
            // from 0 to 3, the reset goes to 2; from index 0 it wraps to the last state.
            DecreaseIndex();
            ActivateActiveState(_activeIndex, previousIndex);
        }

        #endregion
        
        #region SUBCLASSES

        [Serializable]
        private class State
        {
            [SerializeField] internal string id = default;
            [SerializeField] internal GameObject gameObject = default;
            [SerializeField, InfoBox("NOTE: If this is set to zero, it will be ignored.")] internal float resetToPreviousDuration = default;
            [SerializeField] internal UnityEvent onActive = default;
            [SerializeField] internal UnityEvent onDeactivate = default;
        }

        #endregion
    }
}
