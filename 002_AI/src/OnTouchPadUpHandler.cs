/*
 * Invokes onTouchPadUp for each ITouchPadUpHandler callback, discarding the event data; Awake
 * creates the event if it is missing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnTouchPadUpHandler : MonoBehaviour, ITouchPadUpHandler
{
    public UnityEvent onTouchPadUp;

    public void OnTouchPadUp(TouchPadEventData data)
    {
        onTouchPadUp.Invoke();
    }

    void Awake()
    {
        if(onTouchPadUp == null)
        {
            onTouchPadUp = new UnityEvent();
        }
    }
}
