/*
 * Invokes onTouchPadTouchUp for each ITouchPadTouchUpHandler callback, discarding the event data;
 * Awake creates the event when the field is missing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnTouchPadTouchUpUpHandler : MonoBehaviour, ITouchPadTouchUpHandler
{
    public UnityEvent onTouchPadTouchUp;

    public void OnTouchPadTouchUp(TouchPadEventData data)
    {
        onTouchPadTouchUp.Invoke();
    }

    void Awake()
    {
        if(onTouchPadTouchUp == null)
        {
            onTouchPadTouchUp = new UnityEvent();
        }
    }
}
