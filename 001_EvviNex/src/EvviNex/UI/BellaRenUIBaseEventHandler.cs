/*
 * When OnEventFired is called and OverrideStandardEventBehavior is set, it sends only
 * alternateOnEventFired. Otherwise, on an active object, it stops the stored routine and starts a
 * new one that yields eventFiredDelay before sending UIEvent, so a repeat call replaces the
 * pending routine. On an inactive object it sends UIEvent at once.
 */
using System.Collections;
using EvviNex;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace EvviNex.UI
{
    public abstract class BellaRenUIBaseEventHandler : BellaRenUIBaseBehaviour
    {
        private UEvent uiEvent;
        [SerializeField] private float eventFiredDelay = 0f;
        public bool OverrideStandardEventBehavior = false;

        public UEvent alternateOnEventFired;
        
        public UEvent UIEvent
        {
            protected get => uiEvent;
            set => uiEvent = value;
        }

        protected void OnEventFired()
        {
            if (!OverrideStandardEventBehavior)
            {
                // Inactive objects skip the routine and its delay and send the event directly.
                if (gameObject.activeSelf && gameObject.activeInHierarchy)
                {
                    eventCoroutine.Stop();
                    eventCoroutine = TRoutine.Start(this, OnEventFiredCoroutine(eventFiredDelay), true);
                }
                else
                {
                    InvokeEvent();
                }
            }
            else
            {
                AlternateOnEventFired();
            }
        }

        public void AlternateOnEventFired()
        {
            alternateOnEventFired.SendEvent();
        }

        protected IEnumerator OnEventFiredCoroutine(float secondsToWait)
        {
            yield return secondsToWait;
            InvokeEvent();
        }
        private void InvokeEvent()
        {
            uiEvent.SendEvent();
        }
        /// <summary>
        /// Starts as TRoutine.Null. Holds the latest routine from OnEventFired so the next call, or
        /// StopEventFiredCorotuine, can stop it.
        /// </summary>
        private TRoutine eventCoroutine = TRoutine.Null;

        /// <summary>
        /// Stops the OnEventFiredCorotuine if its running. Otherwise no change.
        /// </summary>
        public void StopEventFiredCorotuine()
        {
            eventCoroutine.Stop();
        }
    }
}
