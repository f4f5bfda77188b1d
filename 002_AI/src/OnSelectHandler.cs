/*
 * Forwards each select event to onSelect; Awake supplies an empty event when the field is null.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnSelectHandler : MonoBehaviour, ISelectHandler
{
    public UnityEvent onSelect;

    public void OnSelect(BaseEventData data)
    {
        onSelect.Invoke();
    }

    void Awake()
    {
        if(onSelect == null)
        {
            onSelect = new UnityEvent();
        }
    }
}
