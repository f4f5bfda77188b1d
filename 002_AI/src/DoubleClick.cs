/*
 * Invokes onDoubleClick when the event system reports exactly two clicks for a pointer click.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class DoubleClick : MonoBehaviour, IPointerClickHandler {

    [SerializeField] private UnityEvent onDoubleClick;
    int tap = 0;

    public void OnPointerClick(PointerEventData eventData) {
        tap = eventData.clickCount;
        if (tap == 2) {
            onDoubleClick?.Invoke();
        }
    }
}
