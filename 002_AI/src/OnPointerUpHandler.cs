/*
 * Invokes onPointerUp when a pointer is released on this object; Awake creates the event if
 * missing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnPointerUpHandler : MonoBehaviour, IPointerUpHandler
{
    public UnityEvent onPointerUp;

    public void OnPointerUp(PointerEventData data)
    {
        onPointerUp.Invoke();
    }

    void Awake()
    {
        if(onPointerUp == null)
        {
            onPointerUp = new UnityEvent();
        }
    }
}
