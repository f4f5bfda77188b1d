/*
 * Forwards every pointer click on this object to onClick; Awake creates an empty event if none was
 * serialized.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnClickHandler : MonoBehaviour, IPointerClickHandler
{
    public UnityEvent onClick;

    public void OnPointerClick(PointerEventData data)
    {
        onClick.Invoke();
    }

    void Awake()
    {
        if(onClick == null)
        {
            onClick = new UnityEvent();
        }
    }
}
