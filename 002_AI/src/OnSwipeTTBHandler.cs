/*
 * Raises onSwipeTTB on each ISwipeTTBHandler callback, ignoring the TouchPadEventData; Awake
 * supplies an empty event if null.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class OnSwipeTTBHandler : MonoBehaviour, ISwipeTTBHandler
{
    public UnityEvent onSwipeTTB;

    public void OnSwipeTTB(TouchPadEventData data)
    {
        onSwipeTTB.Invoke();
    }

    void Awake()
    {
        if(onSwipeTTB == null)
        {
            onSwipeTTB = new UnityEvent();
        }
    }
}
