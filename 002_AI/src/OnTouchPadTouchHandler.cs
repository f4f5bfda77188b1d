/*
 * Invokes onTouchPadTouch for each ITouchPadTouchHandler callback, discarding the event data;
 * Awake creates the event when the field is missing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnTouchPadTouchHandler : MonoBehaviour, ITouchPadTouchHandler
{
    public UnityEvent onTouchPadTouch;

    public void OnTouchPadTouch(TouchPadEventData data)
    {
        onTouchPadTouch.Invoke();
    }

    void Awake()
    {
        if(onTouchPadTouch == null)
        {
            onTouchPadTouch = new UnityEvent();
        }
    }
}
