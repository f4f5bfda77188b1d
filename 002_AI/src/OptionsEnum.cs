/*
 * Builds one selectable OptionsEnumValue for each name of an enum type, skips ignored names and
 * swaps in display overrides, and keeps the chosen entry highlighted. Each entry remembers its
 * position in Enum.GetNames. Clicks come back through SelectOption, which updates every entry and,
 * after the first selection, reports changes to onValueChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OptionsEnum : MonoBehaviour {
    [Serializable] class Components {
        [SerializeField] internal RectTransform valueContainer;

        [SerializeField] internal List<ValueOverride> valueOverrides = new List<ValueOverride>();
        [SerializeField] internal List<string> ignoredValues         = new List<string>();

        [Serializable] internal class ValueOverride {
            [SerializeField] internal string baseString;
            [SerializeField] internal string displayOverride;
        }

        internal List<OptionsEnumValue> optionsEnumValues = new List<OptionsEnumValue>();
        internal List<int>              optionsEnumIndexes = new List<int>();
    }

    [Serializable] class Prefabs {
        [SerializeField] internal OptionsEnumValue value;
    }

    int    _default;
    Type   _enumType;
    /// <summary>
    /// -1 means nothing has been selected yet, which also silences the event for the first
    /// selection.
    /// </summary>
    int    _value = -1;

    [SerializeField] Components _components;
    [SerializeField] Prefabs    _prefabs;

    internal Action<int> onValueChanged = _ => { };

    internal void Populate(Type enumType, int value) {
        // Only types deriving directly from Enum pass; for any other type the control stays empty.
        if (enumType.BaseType != typeof(Enum)) {
            return;
        }

        _enumType = enumType;

        var enums = Enum.GetNames(enumType);

        for (int i = 0; i < enums.Length; i++) {
            if (!_components.ignoredValues.Contains(enums[i])) {
                // The value handed on is the name's position in Enum.GetNames, not the member's
                // underlying value.
                CreateValue(enums[i], i);
            }
        }

        SelectOption(value);
    }

    /// <summary>
    /// Affects only entries created by a later Populate call.
    /// </summary>
    internal void Ignore(string value) {
        if(!_components.ignoredValues.Contains(value)){
            _components.ignoredValues.Add(value);
        }
    }

    void CreateValue(string name, int value) {
        name = TryGetOverrideString(name);

        var rite  = UnityEngine.Object.Instantiate(_prefabs.value.gameObject, _components.valueContainer, false);
        var lrite = rite.GetComponent<OptionsEnumValue>();
        lrite.Populate(name, value, this);

        _components.optionsEnumValues.Add(lrite);
        _components.optionsEnumIndexes.Add(value);
    }

    internal void SelectOption(int value) {
		if(value == _value){
			return;
		}

        for (int i = 0; i < _components.optionsEnumValues.Count; i++) {
            // This matches the enum index stored for each list entry, so ignored names do not
            // shift the selection.
            _components.optionsEnumValues[i].Selected(_components.optionsEnumIndexes[i] == value);
        }

        // Example: Populate with value 2 highlights entry 2 without an event, and a later click on
        // 4 raises onValueChanged(4).
        if(_value != -1){
            onValueChanged(value);
        }

		_value = value;
	}

	string TryGetOverrideString(string baseString) {
		if(_components.valueOverrides.Count == 0) {
			return baseString;
		}

		// The first override whose base string matches exactly wins; names without one keep their
		// enum name.
		var override_ = _components.valueOverrides.Find(v => v.baseString == baseString);
		if(override_ == null) {
			return baseString;
		}

		return override_.displayOverride;
	}

    internal void SetDefault(int value) {
        _default = value;
    }

    internal void Restore() {
        SelectOption(_default);
        // Raised after the selection even if the default was already selected.
        onValueChanged(_default);
    }
}
