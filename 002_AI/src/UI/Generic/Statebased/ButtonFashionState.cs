/*
 * Restyles a button from a list of named looks. SetState finds the first State whose id matches
 * and copies its text, colors, icon and interactable flag onto whichever referenced components are
 * assigned, then raises that state's onSet event. An id with no match leaves the button as it is.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System;

namespace UI.Generic.Statebased
{
    internal sealed class ButtonFashionState : MonoBehaviour
    {
        #region FIELDS
        
        [SerializeField] private TextMeshProUGUI _text = default;
        [SerializeField] private MaskableGraphic _background = default;
        [SerializeField] private Button _button = default;
        [SerializeField] private Image _icon = default;
        [SerializeField] private State[] _states = default;

        #endregion

        #region UPROVIDERS

        /// <summary>
        /// Public wrapper so the call can be bound from an inspector UnityEvent.
        /// </summary>
        public void UE_SetState(string id)
        {
            SetState(id);
        }

        #endregion

        #region FUNCTIONS

        internal void SetState(string id)
        {
            State state = Array.Find(_states, s => s.id == id);
            if(state == null) return;

            TryApplyState(state);
        }

        private void TryApplyState(State state)
        {
            if(_text != null)
            {
                _text.text = state.text;
                _text.color = state.textColor;
            }

            if(_background != null)
            {
                _background.color = state.backgroundColor;
            }

            if(_button != null)
            {
                _button.interactable = state.interactable;
            }

            if(_icon != null)
            {
                // Sets overrideSprite, which leaves the Image's own sprite unchanged underneath.
                _icon.overrideSprite = state.icon;
                _icon.color = state.iconColor;
            }
            
            // Raised after all visual changes have been applied.
            state.onSet.Invoke();
        }

        #endregion

        #region SUBCLASSES

        [Serializable]
        private class State
        {
            [SerializeField] internal string id = default;
            [SerializeField] internal string text = default;
            [SerializeField] internal Color textColor = default;
            [SerializeField] internal Color backgroundColor = default;
            [SerializeField] internal Sprite icon = default;
            [SerializeField] internal Color iconColor = default;
            /// <summary>
            /// Unlike the other fields this defaults to true, so a new state leaves the button
            /// clickable.
            /// </summary>
            [SerializeField] internal bool interactable = true;
            [SerializeField] internal UnityEvent onSet = default;
        }

        #endregion
    }
}
