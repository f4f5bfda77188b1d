/*
 * Raises onSwipeRTL on each ISwipeRTLHandler callback, ignoring the TouchPadEventData; Awake
 * supplies an empty event if null.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnSwipeRTLHandler : MonoBehaviour, ISwipeRTLHandler
{
    public UnityEvent onSwipeRTL;

    public void OnSwipeRTL(TouchPadEventData data)
    {
        onSwipeRTL.Invoke();
    }

    void Awake()
    {
        if(onSwipeRTL == null)
        {
            onSwipeRTL = new UnityEvent();
        }
    }
}
