/*
 * Holds one callback and runs it when UE_InvokeCallback is called, for example from a button's
 * inspector event; SetCallback replaces the callback rather than adding to it.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UI.Generic.Prompts
{
    internal class Prompt : MonoBehaviour
    {
        #region FIELDS
        
        private UnityAction _callback = ()=>{};

        #endregion

        #region UPROVIDERS

        public void UE_InvokeCallback()
        {
            _callback.Invoke();
        }

        #endregion

        #region FUNCTIONS

        internal void SetCallback(UnityAction callback)
        {
            _callback = callback;
        }

        #endregion
    }
}
