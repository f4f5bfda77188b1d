/*
 * A single stage marker that raises one of two inspector events to show itself complete or
 * incomplete; it stores no state of its own.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UI.Generic.ProgressBars
{
    internal sealed class ProgressStage : MonoBehaviour
    {
        #region FIELDS

        [SerializeField] private bool _incompleteOnAwake = default;

        [SerializeField] private UnityEvent _onComplete = default;
        [SerializeField] private UnityEvent _onIncomplete = default;

        #endregion

        #region UNITY CALLBACKS

        private void Awake()
        {
            Initialize();
        }

        #endregion

        #region FUNCTIONS

        private void Initialize()
        {
            // Lets a stage start in its incomplete look without waiting for a progress call.
            if(_incompleteOnAwake) InvokeByCompletionState(false);
        }

        internal void InvokeByCompletionState(bool state)
        {
            (state ? _onComplete : _onIncomplete).Invoke();
        }

        #endregion
    }
}
