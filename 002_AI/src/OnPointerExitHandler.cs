/*
 * Invokes onPointerExit when a pointer leaves this object; Awake creates the event if it is
 * missing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnPointerExitHandler : MonoBehaviour, IPointerExitHandler
{
    public UnityEvent onPointerExit;

    public void OnPointerExit(PointerEventData data)
    {
        onPointerExit.Invoke();
    }

    void Awake()
    {
        if(onPointerExit == null)
        {
            onPointerExit = new UnityEvent();
        }
    }
}
