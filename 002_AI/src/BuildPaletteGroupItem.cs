/*
 * Hooks a palette entry to its Toggle. SetOnSelect stores a callback and rebinds the toggle's
 * listener. When the toggle turns on, the callback passes on this entry's BuildPaletteItem and the
 * index set by SetMemory.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle), typeof(BuildPaletteItem))]
public class BuildPaletteGroupItem : MonoBehaviour {
    
    Action onSelect;
    int groupItemIndex;

    public Toggle Toggle => GetComponent<Toggle>();
    public ToggleGroup ToggleGroup => Toggle.group;
    public BuildPaletteItem PaletteItem => GetComponent<BuildPaletteItem>();


    public void OnDisable() {
        Debug.LogError("dadg");
    }


    public void SetOnSelect(Action<BuildPaletteItem> _onSelect, Action<int> _setMemory) {
        onSelect = () => {
            _onSelect(PaletteItem);
            _setMemory(groupItemIndex);
        };

        // Listeners are cleared first, so repeated SetOnSelect calls don't stack handlers and each
        // selection fires the callbacks once.
        Toggle.onValueChanged.RemoveAllListeners();
        Toggle.onValueChanged.AddListener((a) => ToggleValueChanged(Toggle));
    }


    public void SetToggleGroup(ToggleGroup _toggleGroup) {
        Toggle.group = _toggleGroup;
    }

    public void SetMemory(int _index) {
        groupItemIndex = _index;
    }


    void ToggleValueChanged(Toggle change) {
        if(change.isOn) {
            onSelect();
            AnalyticsEvents();
        }
    }

    void AnalyticsEvents() {

    }
}
