/*
 * Tracks one mode button's visual state as reverted, selected or subselected, firing the matching
 * UnityEvent for each transition, and reports a click to PlayTerminal.Select with its title,
 * description and matchmaking type.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine.Events;

public class PlayTerminalItem : MonoBehaviour {
    #region helper classes

    [Serializable]
    private class Data {
        [SerializeField] internal MatchmakingType matchmakingType;
        [SerializeField] internal string title;
        [SerializeField] [Multiline(4)] internal string description;

        internal bool init;
        internal bool selected;
        internal bool subselected;
    }

    [Serializable]
    private class UnityEvents {
        [SerializeField] internal UnityEvent onInitToSelected;
        [SerializeField] internal UnityEvent onInitToSubSelected;
        [Space(15)]
        [SerializeField] internal UnityEvent onSubselectedToSelected;
        [SerializeField] internal UnityEvent onSelectedToSubselected;
        [Space(15)]
        [SerializeField] internal UnityEvent onRevert;
    }

    #endregion

    [SerializeField] private Data _data;
    [SerializeField] private UnityEvents _unityEvents;

    public void UE_Click() {
        Select();
    }

    internal void Select() {
        // From reverted or subselected a transition event fires; clicking an item that is already
        // selected fires none but still notifies the terminal, which ignores a repeat of the same
        // type.
        if (!_data.init) {
            _unityEvents.onInitToSelected.Invoke();
        } else if (_data.subselected) {
            _unityEvents.onSubselectedToSelected.Invoke();
        }
        _data.init = true;
        _data.selected = true;
        _data.subselected = false;

        SingleWindow<PlayTerminal>.instance.Select(this, _data.title, _data.description, _data.matchmakingType);
    }

    internal void Subselect() {
        // Subselecting twice does nothing, so repeated calls from the terminal fire no duplicate
        // events.
        if (_data.subselected) {
            return;
        }

        if (!_data.init) {
            _unityEvents.onInitToSubSelected.Invoke();
        } else if (_data.selected) {
            _unityEvents.onSelectedToSubselected.Invoke();
        }
        _data.init = true;
        _data.selected = false;
        _data.subselected = true;
    }

    internal void Revert() {
        // onRevert fires on every call, even when the item was already reverted.
        _data.init = false;
        _data.selected = false;
        _data.subselected = false;
        _unityEvents.onRevert.Invoke();
    }
}
