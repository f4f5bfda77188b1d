/*
 * Draws one tracked value as a row of bars whose heights are scaled across the visible samples.
 * Populate shows the newest samples of the live history. Pausing copies that history, and
 * UE_Offset then scrolls a window through the copy. The same class also serves as the single
 * pinned display that ValueDisplayAdminTool fills.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using UnityEngine.UI;
public class ValueDisplayAdminToolTrack : MonoBehaviour
{
    [SerializeField] private Components _components;
    [System.Serializable] internal class Data
    {
        /// <summary>
        /// Set in the inspector on the pinned display; it decides whether pausing shows the
        /// scrolling slider.
        /// </summary>
        [SerializeField] public bool isPin;
        public bool paused;
        public TrackedValueData trackedValueData;
        public TrackedValueData pausedTrackedValueData;
        public bool pinned;
    }
    [SerializeField] internal Data data = new Data();
    void Awake()
    {
        // Bars are collected once here, in child order, and each child must carry a
        // ValueDisplayAdminToolTrackValue.
        GetValues();
    }
    private void GetValues()
    {
        for (int i = 0; i < _components.valueContainer.childCount; i++)
        {
            _components.valueRects.Add((RectTransform)_components.valueContainer.GetChild(i));
        }
        foreach (var valueRect in _components.valueRects)
        {
            ValueDisplayAdminToolTrackValue value = valueRect.GetComponent<ValueDisplayAdminToolTrackValue>();
            value.SetParent(this);
            _components.values.Add(value);
        }
    }
    internal void Populate(TrackedValueData trackedValueData)
    {
        // While paused, live data is ignored, so both the bars and the stored trackedValueData
        // stay frozen.
        if (data.paused)
        {
            return;
        }
        data.trackedValueData = trackedValueData;
        if (trackedValueData.values.Count == 0)
        {
            return;
        }
        // An inactive track keeps the latest data reference but skips drawing.
        if (this.gameObject.activeSelf == false)
        {
            return;
        }

        List<float> values = new List<float>(trackedValueData.values);
        _components.valueTitleText.text = trackedValueData.key;
        if (values.Count > _components.valueRects.Count)
        {
            // Example: 600 samples and 50 bars give downOffset 599 and a window of indices 549 to
            // 598.
            int downOffset = trackedValueData.values.Count - 1;
            values = values.GetRange(downOffset - _components.valueRects.Count, _components.valueRects.Count);
        }
        ShowScale(values);
    }
    public void UE_Offset(float value)
    {
        // Relies on the snapshot that UE_TogglePause makes when pausing.
        if (data.pausedTrackedValueData.values.Count == 0)
        {
            return;
        }
        List<float> values = data.pausedTrackedValueData.values;
        _components.valueTitleText.text = data.pausedTrackedValueData.key;
        if (values.Count > _components.valueRects.Count)
        {
            // The slider value picks the first sample shown, clamped so a full window fits: 600
            // samples, 50 bars and value 580 give start 550.
            int downOffset = Mathf.Min(Mathf.RoundToInt(value), values.Count);
            if (_components.valueRects.Count + downOffset > values.Count)
            {
                downOffset = values.Count - _components.valueRects.Count;
            }
            values = values.GetRange(downOffset, _components.valueRects.Count);
        }
        ShowScale(values);
    }
    private void ShowScale(List<float> values)
    {
        if (values.Count == 0)
        {
            return;
        }
        // With fewer samples than bars, every bar is zeroed first so bars past the data stay
        // empty.
        if (values.Count < _components.valueRects.Count)
        {
            for (int i = 0; i < _components.valueRects.Count; i++)
            {
                _components.values[i].SetHeight(0);
                _components.values[i].SetValue(0);
            }
        }
        // minValue ends as the largest sample but never below 0, and maxValue as the smallest, so
        // the ratio runs from 0 at the smallest sample to 1 at that top value.
        float minValue = 0;
        float maxValue = values[0];
        foreach (float value in values)
        {
            if (value > minValue)
            {
                minValue = value;
            }
            if (value < maxValue)
            {
                maxValue = value;
            }
        }
        for (int i = 0; i < values.Count; i++)
        {
            float value = values[i];
            // Example: for samples 2, 5 and 8, the 5 gets (5-2)/(8-2) = 0.5; equal nonzero samples
            // give 0/0, which the NaN check turns into 0.
            float ratio = (minValue == 0 && value == 0) ? 0 : (value - maxValue) / (minValue - maxValue);
            if (float.IsNaN(ratio))
            {
                ratio = 0;
            }
            _components.values[i].SetHeight(ratio);
            _components.values[i].SetValue(value);
        }

        // The text shows the last sample in the window.
        _components.valueText.text = values[values.Count - 1].ToString();
    }
    public void UE_TogglePause()
    {
        data.paused = !data.paused;
        _components.pauseContainer.SetActive(!data.paused);
        if (data.isPin)
        {
            _components.pinScope.SetActive(data.paused);
        }
        if (data.paused)
        {
            // The copy has its own list, so later Track samples leave the paused view unchanged;
            // the slider starts at its maximum.
            data.pausedTrackedValueData = new TrackedValueData();
            data.pausedTrackedValueData.key = data.trackedValueData.key;
            data.pausedTrackedValueData.values = new List<float>(data.trackedValueData.values);
            data.pausedTrackedValueData.valueDisplayAdminToolTrack = this;
            _components.pinScopeSlider.value = _components.pinScopeSlider.maxValue;
        }

    }
    public void UE_Pin()
    {
        data.pinned = !data.pinned;
        // Pinning hands this track to the pinned display; unpinning passes null, which hides that
        // display.
        ValueDisplayAdminTool.instance.Pin(data.pinned ? this : null);
        _components.pinnedContainer.SetActive(data.pinned);
        if (data.pinned)
        {
            SingleWindow<AdminTool>.instance.Pop();
        }
    }

    public void UE_UnpinAll()
    {
        ResetPin();
        ValueDisplayAdminTool.instance.Pin(null);
    }
    internal void ResetPin()
    {
        data.paused = false;
        _components.pauseContainer.SetActive(true);
        _components.pinScope.SetActive(false);
    }
    internal void UnPin()
    {
        data.pinned = false;
        _components.pinnedContainer.SetActive(data.pinned);
    }
    internal void ShowValue(float value)
    {
        _components.valueText.text = value.ToString();
    }
    [System.Serializable]
    private class Components
    {
        [SerializeField] public TextMeshProUGUI valueTitleText;
        [SerializeField] public TextMeshProUGUI valueText;
        [SerializeField] public RectTransform valueContainer;
        [SerializeField] public GameObject pauseContainer;
        [SerializeField] public GameObject pinnedContainer;
        [SerializeField] public GameObject pinScope;
        [SerializeField] public Slider pinScopeSlider;
        public List<RectTransform> valueRects = new List<RectTransform>();
        public List<ValueDisplayAdminToolTrackValue> values = new List<ValueDisplayAdminToolTrackValue>();
    }
}
