/*
 * Abstract base for progress displays. Subclasses implement clearing and stepping and call
 * Complete, which raises the _onComplete event.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UI.Generic.ProgressBars
{
    internal abstract class ProgressBar : MonoBehaviour
    {
        #region FIELDS

        [SerializeField] private UnityEvent _onComplete = default;

        protected bool _complete = default;

        #endregion

        #region FUNCTIONS

        protected abstract void Clear();
        internal abstract void SetProgress(int value);
        internal abstract void StepProgress();

        internal void ClearCompleteCallbacks()
        {
            // Replacing the event drops listeners added in the inspector as well as those added
            // through AddCompletionCallback.
            _onComplete = new UnityEvent();
        }
        
        internal void AddCompletionCallback(UnityAction unityAction)
        {
            _onComplete.AddListener(unityAction);
        }

        protected virtual void Complete()
        {
            _onComplete.Invoke();
        }

        #endregion
    }
}
