/*
 * Counts clicks itself and fires on the second. The count resets once 0.5 s pass after the last
 * tap, so taps at 1.0 s and 1.3 s fire.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class DoubleTap : MonoBehaviour, IPointerClickHandler {

    [SerializeField] private UnityEvent onDoubleClick;
    private float tapThreshold = 500 / 1000f;

    private int tap = 0;
    private float age;

    public void OnPointerClick(PointerEventData eventData) {
        tap++;
        age = Time.time;
        if (tap == 2) {
            onDoubleClick?.Invoke();
        }
    }

    void Update() {
        if (Time.time > age + tapThreshold) {
            tap = 0;
        }
    }
}
