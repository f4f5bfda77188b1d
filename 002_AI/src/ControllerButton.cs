/*
 * Turns pointer input on a UI element into Controller button flags. It supports an instant press,
 * a timed hold and a single-frame press. Pointer handlers only change the down and hold flags.
 * Update advances any hold and then reports down to Controller.SetButton under the main or the
 * alternate button type. With bleed-through on, each pointer down, drag and up is also raycast and
 * forwarded to any TouchPad under the pointer. That lets a button sit on top of the touch pad
 * without blocking it.
 */
using System.Collections.Generic;
using UnityStandardAssets.CrossPlatformInput;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

sealed class ControllerButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler {
    
    [Serializable]
    private class Components {
		[SerializeField]
		internal Image holdProgressImage;
    }

    [Serializable]
    private class Data {
        [SerializeField]
        internal ControllerButtonType button;
        [SerializeField]
        internal ControllerButtonType altButton;
        /// <summary>
        /// Chooses altButton over button when reporting. It is set through SetAltStatus.
        /// </summary>
        internal bool useAlt;
        internal bool down;
        /// <summary>
        /// When set, down is reported for one UpdateState and then cleared.
        /// </summary>
        internal bool clearNext;
        [SerializeField]
        internal float holdDuration;
        internal float heldDuration;
        internal bool holding;
        [SerializeField]
        internal bool tryBleedThroughToTouchpad;
    }

    [Serializable]
    private class Events {
        [SerializeField]
        internal UnityEvent onHoldComplete;
    }

    [SerializeField]
    private Components _components;

    [SerializeField]
    private Data _data;

    [SerializeField]
    private Events _events;
    
    private void OnEnable() {
        if (_components.holdProgressImage != null) {
            _components.holdProgressImage.gameObject.SetActive(false);
        }
        // Clears a press left over from before the button was disabled.
        _data.down = false;
    }

    private void OnDisable() {
        _data.down = false;
        _data.holding = false;
        _data.heldDuration = 0f;
    }

    internal void SetAltStatus(bool value) {
        _data.useAlt = value;
    }
    
    public void OnPointerDown(PointerEventData eventData) {
        // Presses are ignored while the local player is dead, but the following pointer up still
        // runs and resets state.
        if (PlayerCharacter.localInstance.isDead) {
            return;
        }
        if (_data.holdDuration > 0f) {
            _components.holdProgressImage.gameObject.SetActive(true);
            _data.holding = true;
        }
        else {
            // Without a hold duration the press counts at once and stays down until pointer up.
            _data.down = true;
        }
        TouchPadDown(eventData);
    }

    public void DownOneFrame() {
        _data.down = true;
        // Lets code emulate a tap that is reported to Controller exactly once.
        _data.clearNext = true;
    }
    
    public void OnPointerUp(PointerEventData eventData) {
        if (_components.holdProgressImage != null) {
            _components.holdProgressImage.gameObject.SetActive(false);
        }
        _data.holding = false;
        _data.heldDuration = 0f;

        _data.down = false;
        TouchPadUp(eventData);
    }

    public void OnDrag(PointerEventData eventData) {
        TouchPadDrag(eventData);
    }

    private void Update() {
        UpdateHoldTime();
        UpdateState();
    }

    private void UpdateHoldTime() {
        if (!_data.holding) {
            return;
        }
        _data.heldDuration += Time.deltaTime;
        // Fill grows linearly with time. Example: holdDuration 2 and 0.5 s held gives fill 0.25.
        _components.holdProgressImage.fillAmount = _data.heldDuration / _data.holdDuration;
        if (_data.heldDuration >= _data.holdDuration) {
            // When the hold completes, down stays true until pointer up, as with a normal press.
            // onHoldComplete fires once per hold.
            _data.down = true;
            _data.heldDuration = 0;
            _data.holding = false;
            _components.holdProgressImage.gameObject.SetActive(false);
            _events.onHoldComplete.Invoke();
        }
    }

    private void UpdateState() {
        if (SingleMonoBehaviour<GameStateManager>.instance.menuOn) {
            // While a menu is open, the press is dropped and nothing is reported to Controller.
            _data.down = false;
            return;
        }
        Controller.SetButton(_data.useAlt ? _data.altButton : _data.button, _data.down);

        // Clearing happens after the report, so a DownOneFrame press is seen by exactly one
        // SetButton call.
        if (_data.clearNext) {
            _data.down = false;
            _data.clearNext = false;
        }
    }

    private void TouchPadDown(PointerEventData eventData) {
	    if(!_data.tryBleedThroughToTouchpad){
		    return;
	    }
        List<RaycastResult> hitList = new List<RaycastResult>();
        // RaycastAll returns every UI hit under the pointer, including this button. Each hit's
        // parents are searched for a TouchPad, so one touch pad can receive the event more than
        // once.
        EventSystem.current.RaycastAll(eventData, hitList);
        foreach (RaycastResult hit in hitList) {
            TouchPad touchPad = hit.gameObject.GetComponentInParent<TouchPad>();
            if (touchPad == null) {
                continue;
            }
            touchPad.OnPointerDown(eventData);
        }
    }

    private void TouchPadUp(PointerEventData eventData) {
	    if(!_data.tryBleedThroughToTouchpad){
		    return;
	    }
        List<RaycastResult> hitList = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, hitList);
        foreach (RaycastResult hit in hitList) {
            TouchPad touchPad = hit.gameObject.GetComponentInParent<TouchPad>();
            if (touchPad == null) {
                continue;
            }
            // StunTapToAction runs before the forwarded pointer up, so the touch pad's handling of
            // that release is affected by it.
            touchPad.StunTapToAction();
            touchPad.OnPointerUp(eventData);
        }
    }

    private void TouchPadDrag(PointerEventData eventData) {
	    if(!_data.tryBleedThroughToTouchpad){
		    return;
	    }
        List<RaycastResult> hitList = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, hitList);
        foreach (RaycastResult hit in hitList) {
            TouchPad touchPad = hit.gameObject.GetComponentInParent<TouchPad>();
            if (touchPad == null) {
                continue;
            }
            touchPad.OnDrag(eventData);
        }
    }
}
