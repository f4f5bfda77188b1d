/*
 * Invokes onPointerDown whenever a pointer is pressed on this object; Awake creates the event if
 * it is missing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnPointerDownHandler : MonoBehaviour, IPointerDownHandler
{
    public UnityEvent onPointerDown;

    public void OnPointerDown(PointerEventData data)
    {
        onPointerDown.Invoke();
    }

    void Awake()
    {
        if(onPointerDown == null)
        {
            onPointerDown = new UnityEvent();
        }
    }
}
