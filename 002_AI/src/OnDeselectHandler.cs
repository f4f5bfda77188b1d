/*
 * Forwards each deselect event to onDeselect; Awake supplies an empty event when the field is
 * null.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnDeselectHandler : MonoBehaviour, IDeselectHandler
{
    public UnityEvent onDeselect;

    public void OnDeselect(BaseEventData data)
    {
        onDeselect.Invoke();
    }

    void Awake()
    {
        if(onDeselect == null)
        {
            onDeselect = new UnityEvent();
        }
    }
}
