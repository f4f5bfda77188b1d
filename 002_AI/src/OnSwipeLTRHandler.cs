/*
 * Raises onSwipeLTR on each ISwipeLTRHandler callback, ignoring the TouchPadEventData; Awake
 * supplies an empty event if null.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnSwipeLTRHandler : MonoBehaviour, ISwipeLTRHandler
{
    public UnityEvent onSwipeLTR;

    public void OnSwipeLTR(TouchPadEventData data)
    {
        onSwipeLTR.Invoke();
    }

    void Awake()
    {
        if(onSwipeLTR == null)
        {
            onSwipeLTR = new UnityEvent();
        }
    }
}
