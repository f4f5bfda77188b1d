/*
 * Runs an admin-only window whose tabs switch between tool panels, all set up from serialized
 * references when the window initializes. A single CanvasGroup drives the see-through and
 * interactable toggles for the whole window. A static hook lets other code run an action at
 * startup, but only for an admin and only when an active configured group lists that action's id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvviNex.TRoutines;
using UnityEngine;
using Trackmania.Admin;

public class AdminTool : SingleWindow<AdminTool>
{
    [SerializeField] StartUpAdminActions[] _startUpAdminActions;
    [SerializeField] Tab[] _tabs;
    [SerializeField] GadgetAdminTool _gadgetAdminTool;
    [SerializeField] GizmosAdminTool _gizmosAdminTool;
    [SerializeField] BanningAdminTool _banndingAdminTool;
    [SerializeField] SearchingAdminTool _searchingAdminTool;
    [SerializeField] public LogAdminTool _logAdminTool;
    [SerializeField] ValueDisplayAdminTool _valueDisplayAdminTool;
    
    [SerializeField] CanvasGroup _canvasGroup;

    TRoutine _logToolDelayInit = TRoutine.Null;

    public override void Push(bool isModal = false)
    {
        // Full opacity is restored before pushing, so a window left see-through reopens visible.
        SetSeeThrough(false);
        base.Push(isModal);
        
        // For a non-admin the window is popped right after the push, so it does not stay open.
        if (!LoginManager.isAdmin)
        {
            Pop();
            return;
        }
    }

    public override void Init()
    {
        base.Init();

        _logToolDelayInit = TRoutine.Start(InitLogTool());
        // _tabs needs at least one entry: the first is shown on init, and an empty array throws
        // here.
        SelectTab(_tabs[0]);
        
        _valueDisplayAdminTool.Initialize();
        _logAdminTool.Initialize();
        _gizmosAdminTool.Initialize();
        _gadgetAdminTool.Initialize();
        _banndingAdminTool.Initialize();
        _searchingAdminTool.Initialize();
    }

    public override void Pop()
    {
        base.Pop();
    }

    public void UE_SelectTab(string id)
    {
        // Array.Find returns the first tab with that id, so duplicate ids resolve to the earliest
        // one; an unknown id changes nothing.
        var tab = Array.Find(_tabs, t => t.id == id);
        if (tab != null)
            SelectTab(tab);
    }

    void SelectTab(Tab value)
    {
        foreach (var tab in _tabs)
        {
            if (tab.ignore)
                continue;
            
            // Only the chosen tab shows its content and selected button; every other non-ignored
            // tab shows its deselected button.
            tab.contentContainer.SetActive(tab == value);
            
            tab.selectedButton.SetActive(tab == value);
            tab.deselectedButton.SetActive(tab != value);
        }
    }

    internal void ShowTab(GameObject gameObject)
    {
        // Matches by reference to the content GameObject, so a caller holding only the panel can
        // open its tab.
        var tab = Array.Find(_tabs, t => t.contentContainer == gameObject);
        if (tab != null)
            SelectTab(tab);
    }

    IEnumerator InitLogTool()
    {
        yield return new WaitForSeconds(1);
        _logAdminTool.Initialize();
    }

    internal void SetSeeThrough(bool value)
    {
        // true sets alpha to 0.001, nearly but not fully transparent; false restores 1.
        _canvasGroup.alpha = value ? 0.001f : 1;
    }

    internal void SetInteractable(bool value)
    {
        _canvasGroup.interactable = value;
    }

    internal static void RegisterProspectStartupAction(StartupAdminAction id, Action action)
    {
        if (!LoginManager.isAdmin)
            return;

        // Every active group that lists id triggers the action once, so an id listed in two active
        // groups runs it twice; the AdminTool instance must already exist.
        foreach (var startupAdminAction in SingleWindow<AdminTool>.instance._startUpAdminActions)
        {
            if (!startupAdminAction.active)
                continue;

            if(startupAdminAction.actions.Contains(id))
                action.Invoke();
        }
    }

    [Serializable]
    private class StartUpAdminActions
    {
        [SerializeField] internal string label;
        [SerializeField] internal bool active;
        [SerializeField] internal List<StartupAdminAction> actions = new List<StartupAdminAction>();
    }

    [Serializable]
    private class Tab
    {
        /// <summary>
        /// When set, SelectTab leaves this tab's objects in whatever state they already have.
        /// </summary>
        [SerializeField] internal bool ignore;
        [SerializeField] internal string id;
        [SerializeField] internal GameObject selectedButton;
        [SerializeField] internal GameObject deselectedButton;
        [SerializeField] internal GameObject contentContainer;
    }
}
