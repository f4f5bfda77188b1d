/*
 * Receives pointer clicks on a UI element and fires either the onClick or the onDoubleClick event
 * lists, choosing by how soon the click follows the previous one. Clicks are ignored while the
 * component is disabled or its assigned CanvasGroup is not interactable. AddListener lets code
 * attach an action to the first onClick event.
 */
#pragma warning disable 0649

using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using EvviNex;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class ButtonEvent : UIBehaviour, IPointerClickHandler
{
    [ReadOnly]
    private float clickInterval = 0.5f;

    private bool isInteractable = true;
    [SerializeField]
    private CanvasGroup canvasGroup;
    private float lastClickTime;
    [SerializeField]
    private float cooldownTimeBetweenClicks;
    public List<UnityEvent> onClick;
    public List<UnityEvent> onDoubleClick;

    protected override void Awake()
    {
        base.Awake();
    }

    //for debug
    public void UE_ButtonTest()
    {
        Debug.LogError("1UE_ButtonTest");
    }
    //for debug
    public void UE_ButtonEventTest()
    {
        Debug.LogError("2UE_ButtonEventTest");
    }

    public void AddListener(Action action)
    {
        if(action == null)
        {
            return;
        }

        UnityAction act = new UnityAction(action);

        if(onClick.IsNullOrEmpty())
        {
            onClick = new List<UnityEvent>();
            onClick.Add(new UnityEvent());
        }

        // ToList copies the list, but element 0 is still the same UnityEvent, so the remove and
        // add reach the real event.
        onClick?.ToList()[0].RemoveListener(act);
        onClick?.ToList()[0].AddListener(act);
    }

    public void RemoveAllListeners()
    {
        onClick?.ForEach((UnityEvent e) =>
        {
            e.RemoveAllListeners();
        });
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if(canvasGroup != null)
        {
            // Without an assigned CanvasGroup, isInteractable keeps its initial true.
            isInteractable = canvasGroup.interactable;
        }

        if(enabled == false || isInteractable == false)
        {
            return;
        }

        // With cooldown 0 and a last click at 10.0, a click at 10.3 fires onDoubleClick and one at
        // 10.6 fires onClick; the first click of a pair has already fired onClick.
        if(lastClickTime + cooldownTimeBetweenClicks + clickInterval > Time.time)
        {
            onDoubleClick?.ForEach(ue =>
            {
                ue.SendEvent();
            });
        }
        else
        {
            onClick?.ForEach(ue =>
            {
                ue.SendEvent();
            });
        }

        lastClickTime = Time.time;
    }
}
