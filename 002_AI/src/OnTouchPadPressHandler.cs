/*
 * Invokes onTouchPadPress for each ITouchPadPressHandler callback, discarding the event data;
 * Awake creates the event when the field is missing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnTouchPadPressHandler : MonoBehaviour, ITouchPadPressHandler
{
    public UnityEvent onTouchPadPress;

    public void OnTouchPadPress(TouchPadEventData data)
    {
        onTouchPadPress.Invoke();
    }

    void Awake()
    {
        if(onTouchPadPress == null)
        {
            onTouchPadPress = new UnityEvent();
        }
    }
}
