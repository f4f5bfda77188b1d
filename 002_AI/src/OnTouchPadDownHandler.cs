/*
 * Invokes onTouchPadDown for each ITouchPadDownHandler callback, discarding the event data; Awake
 * creates the event if it is missing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnTouchPadDownHandler : MonoBehaviour, ITouchPadDownHandler
{
    public UnityEvent onTouchPadDown;

    public void OnTouchPadDown(TouchPadEventData data)
    {
        onTouchPadDown.Invoke();
    }

    void Awake()
    {
        if(onTouchPadDown == null)
        {
            onTouchPadDown = new UnityEvent();
        }
    }
}
