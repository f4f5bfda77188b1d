/*
 * Invokes onClick only for clicks made with the right mouse button, so left and middle clicks do
 * nothing; Awake creates the event if it is missing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnRightClickHandler : MonoBehaviour, IPointerClickHandler
{
    public UnityEvent onClick;

    public void OnPointerClick(PointerEventData data)
    {
        if(data.button == PointerEventData.InputButton.Right)
        {
            onClick.Invoke();
        }
    }

    void Awake()
    {
        if(onClick == null)
        {
            onClick = new UnityEvent();
        }
    }
}
