/*
 * Two-button boolean option. SetState shows the "on" visual of the button that matches the value
 * and the "off" visual of the other one. The UE_ methods, called from UI events, report only real
 * changes through onValueChanged.
 */
using System;
using UnityEngine;

public class OptionsBool : MonoBehaviour {
    [Serializable] class Components {
        [SerializeField]   internal GameObject trueOn;
        [SerializeField]   internal GameObject trueOff;
        [SerializeField]   internal GameObject falseOn;
        [SerializeField]   internal GameObject falseOff;
    }

    bool _state = false;
    bool _default = false;

    [SerializeField] Components _components;

    /// <summary>
    /// Starts as a no-op delegate, so it can be invoked before anyone subscribes.
    /// </summary>
    internal Action<bool> onValueChanged = _ => { };

    public void UE_SetTrue() {
        if(_state) {
            return;
        }

        SetState(true);
        onValueChanged(true);
    }

    public void UE_SetFalse() {
        if(!_state){
            return;
        }

        SetState(false);
        onValueChanged(false);
    }

    /// <summary>
    /// Sets the visuals without raising onValueChanged.
    /// </summary>
    internal void Populate(bool value) {
        SetState(value);
    }

    void SetState(bool state) {
        _state = state;
        _components.trueOn .SetActive( state);
        _components.trueOff.SetActive(!state);
        _components.falseOn .SetActive(!state);
        _components.falseOff.SetActive( state);
    }

    internal void SetDefault(bool value) {
        _default = value;
    }

    internal void Restore(){
        Populate(_default);
        // Raised even when the restored value equals the current one.
        onValueChanged(_default);
    }
}
