/*
 * Invokes onTouchPadTouchDown for each ITouchPadTouchDownHandler callback, discarding the event
 * data; Awake creates the event when the field is missing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnTouchPadTouchDownHandler : MonoBehaviour, ITouchPadTouchDownHandler
{
    public UnityEvent onTouchPadTouchDown;

    public void OnTouchPadTouchDown(TouchPadEventData data)
    {
        onTouchPadTouchDown.Invoke();
    }

    void Awake()
    {
        if(onTouchPadTouchDown == null)
        {
            onTouchPadTouchDown = new UnityEvent();
        }
    }
}
