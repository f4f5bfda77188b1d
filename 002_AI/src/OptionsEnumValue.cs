/*
 * One entry of an OptionsEnum list. It shows the same name in its selected and unselected labels
 * and switches between those labels and the two backgrounds on selection. It reports clicks to its
 * parent, which then updates every entry.
 */
using System;
using TMPro;
using UnityEngine;

public class OptionsEnumValue : MonoBehaviour {
    [Serializable] class Components {
        [SerializeField] internal TextMeshProUGUI enabledText;
        [SerializeField] internal TextMeshProUGUI disabledText;
        [SerializeField] internal RectTransform backgroundContainer;
        [SerializeField] internal RectTransform enabledBackground;
        [SerializeField] internal RectTransform diabledBackground;
    }

    int _value;

    OptionsEnum _parent;

    [SerializeField] Components _components;

    internal void Populate(string name, int value, OptionsEnum parent) {
        _value = value;
        _parent = parent;
        _components.disabledText.text = name;
        _components.enabledText.text = name;

        var scale = _components.backgroundContainer.localScale;
        // Odd values flip the background vertically so rows alternate: 2 gives 1 and 3 gives -1. A
        // negative odd value also gives -1, because C# keeps the sign in %.
        scale.y = value % 2 == 0 ? 1 : -1;
        _components.backgroundContainer.localScale = scale;
    }

    internal void Selected(bool state) {
        _components.enabledText.gameObject.SetActive(state);
        _components.disabledText.gameObject.SetActive(!state);
        _components.enabledBackground.gameObject.SetActive(state);
        _components.diabledBackground.gameObject.SetActive(!state);
    }

    public void UE_Click() {
        // The parent ignores a click on the entry that is already selected.
        _parent.SelectOption(_value);
    }
}
