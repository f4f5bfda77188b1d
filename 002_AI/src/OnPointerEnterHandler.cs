/*
 * Invokes onPointerEnter when a pointer moves onto this object; Awake creates the event if it is
 * missing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnPointerEnterHandler : MonoBehaviour, IPointerEnterHandler
{
    public UnityEvent onPointerEnter;

    public void OnPointerEnter(PointerEventData data)
    {
        onPointerEnter.Invoke();
    }

    void Awake()
    {
        if(onPointerEnter == null)
        {
            onPointerEnter = new UnityEvent();
        }
    }
}
