/*
 * Turns a slider and a label into one numeric setting. Populate sets the slider and hooks its
 * change event, each change rewrites the label and forwards the value through onValueChanged, and
 * Restore reapplies the value stored by SetDefault.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EvviNex;

public class OptionsValue : MonoBehaviour
{
    /// <summary>
    /// Starts as an empty lambda, so it can be invoked before any handler is added.
    /// </summary>
    internal Action<float> onValueChanged = (value) => {};
    float _default;
    [SerializeField]
    Components _components;

    /// <summary>
    /// Replaces any earlier listener on every call, so Restore can call this repeatedly and
    /// later changes fire the callback once.
    /// </summary>
    internal void Populate(float value)
    {
        // The value is set before the listener is attached, so the first Populate does not fire
        // onValueChanged.
        _components.slider.value = value;
        _components.slider.onValueChanged.RemoveListener(OnSliderValueChanged);
        _components.slider.onValueChanged.AddListener(OnSliderValueChanged);
        _components.text.text = GetText(value);
    }

    void OnSliderValueChanged(float value)
    {
        _components.text.text = GetText(value);
        onValueChanged(value);
    }

    string GetText(float value)
    {
        // The value is scaled for display, and if it matches the slider's min or max at the same
        // scale, the custom label replaces the number. Example: multiplier 100 and value 1 on a
        // 0–1 slider gives 100, which matches the max, so maxValueText is shown.
        float newValue = (value * _components.valueDisplayMultiplier).Round();
        if (newValue == _components.slider.minValue * _components.valueDisplayMultiplier)
        {
            return _components.minValueText;
        }
        else if (newValue == _components.slider.maxValue * _components.valueDisplayMultiplier)
        {
            return _components.maxValueText;
        }
        else
        {
            return _components.textPrefix + newValue + _components.textSuffix;
        }
    }

    internal void SetDefault(float value)
    {
        _default = value;
    }

    internal void Restore()
    {
        Populate(_default);
        // Invoked explicitly because a Unity slider raises no change event when it already holds
        // the default value.
        onValueChanged(_default);
    }

    [Serializable]
    class Components
    {
        [SerializeField]
        internal string maxValueText;
        [SerializeField]
        internal string minValueText;
        [SerializeField]
        internal string textPrefix;
        [SerializeField]
        internal string textSuffix;
        [SerializeField]
        internal Slider slider;
        [SerializeField]
        internal TextMeshProUGUI text;
        [SerializeField]
        internal float valueDisplayMultiplier = 1.0f;
    }
}
