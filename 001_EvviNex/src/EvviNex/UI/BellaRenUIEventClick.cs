/*
 * Passes each pointer click on this element to OnEventFired, so the base handler's delay and
 * override rules apply.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace EvviNex.UI
{

    #region Mouse/Event Interactions
    [DisallowMultipleComponent]
    public class BellaRenUIEventClick : BellaRenUIBaseEventHandler, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            OnEventFired();
        }
    }
    #endregion
}
