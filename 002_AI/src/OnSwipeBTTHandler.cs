/*
 * Raises onSwipeBTT on each ISwipeBTTHandler callback, ignoring the TouchPadEventData; Awake
 * supplies an empty event if null.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnSwipeBTTHandler : MonoBehaviour, ISwipeBTTHandler
{
    public UnityEvent onSwipeBTT;

    public void OnSwipeBTT(TouchPadEventData data)
    {
        onSwipeBTT.Invoke();
    }

    void Awake()
    {
        if(onSwipeBTT == null)
        {
            onSwipeBTT = new UnityEvent();
        }
    }
}
