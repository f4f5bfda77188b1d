/*
 * Debug overlay for admins that shows per-frame key/value text and scrolling graphs of tracked
 * numbers. Static Display and Track calls fill a shared static store. LateUpdate joins the text
 * values into one string and empties them, while each float Track call appends a sample and
 * redraws that key's graph. One track can be mirrored into a separate pinned display, and a
 * profiler toggle writes raw profiler data to disk.
 */
using UnityEngine;
using TMPro;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine.Profiling;
using System;
public class ValueDisplayAdminTool : MonoBehaviour
{
    /// <summary>
    /// Static so Display and Track can write to it from anywhere without holding an instance.
    /// </summary>
    private static Data _data = new Data();
    internal static ValueDisplayAdminTool instance;
    [SerializeField] private Components _components;
    [SerializeField] private Prefabs _prefabs;
    private static bool _pinFPS = false;
    /// <summary>
    /// Until this runs instance is null, so every Display and Track call returns without effect.
    /// </summary>
    internal void Initialize()
    {
        instance = this;
        AdminTool.RegisterProspectStartupAction(StartupAdminAction.pinFramesPerSecondTracker, () => PinFPS());
        AdminTool.RegisterProspectStartupAction(StartupAdminAction.profileToRaw, () => UE_ToggleProfiler());
    }
    void LateUpdate()
    {
        if (!LoginManager.isAdmin) { return; }
        string displayText = string.Empty;
        int i = 0;
        foreach (var item in _data.values)
        {
            string separator = (i == 0) ? string.Empty : "\n";
            // Each entry is wrapped in a colour tag built from titleColor as hex; every entry
            // after the first starts with a newline inside that tag. For example, fps with value
            // 60 becomes " fps:" in colour followed by " 60;".
            displayText += "<color=#" + ColorUtility.ToHtmlStringRGB(_components.titleColor) + ">" + separator + " " + item.Key + ":" + "</color> " + item.Value + ";";
            i++;
        }
        _components.output.text = displayText;
        // Values are cleared after each draw, so a key stays on screen only if Display is called
        // for it every frame.
        _data.values.Clear();
    }
    /// <summary>
    /// ConditionalAttribute removes calls to this method from builds that define neither
    /// DEVELOPMENT_BUILD nor UNITY_EDITOR; the toggleEnabled indicator switches it off at runtime.
    /// </summary>
    [Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
    static internal void Display(string key, object value)
    {
        if (!LoginManager.isAdmin) { return; }

        if (ValueDisplayAdminTool.instance == null) { return; }
        if (!ValueDisplayAdminTool.instance._components.toggleEnabled.activeSelf) { return; }
        // value.ToString() is stored at call time, and a key repeated within one frame keeps only
        // its last value.
        if (!_data.values.ContainsKey(key)) { _data.values.Add(key, value.ToString()); }
        else { _data.values[key] = value.ToString(); }
    }
    [Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
    internal static void Track(string key, int value, bool forceTop = false)
    {

    }
    [Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
    internal static void Track(string key, byte value, bool forceTop = false)
    {

    }
    [Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
    internal static void Track(string key, float value, bool forceTop = false)
    {
        if (!LoginManager.isAdmin) { return; }

        if (ValueDisplayAdminTool.instance == null) { return; }
        if (!ValueDisplayAdminTool.instance._components.toggleEnabled.activeSelf) { return; }
        // Tracks are found by key with a linear search; a new key creates its graph track under
        // trackContainer on first use.
        TrackedValueData trackedValueData = _data.trackedValues.Find(p => p.key == key);
        if (trackedValueData == null)
        {
            trackedValueData = new TrackedValueData();
            trackedValueData.valueDisplayAdminToolTrack = CreateTrack();
            ValueDisplayAdminTool.instance._components.tracks.Add(trackedValueData.valueDisplayAdminToolTrack);
            trackedValueData.key = key;
            _data.trackedValues.Add(trackedValueData);
        }
        if (forceTop)
        {
            trackedValueData.valueDisplayAdminToolTrack.transform.SetAsFirstSibling();
        }
        trackedValueData.values.Add(value);
        // History is capped at 600 samples: adding the 601st makes GetRange(1, 600) drop the
        // oldest.
        if (trackedValueData.values.Count > 600)
        {
            trackedValueData.values = trackedValueData.values.GetRange(1, 600);
        }
        trackedValueData.valueDisplayAdminToolTrack.Populate(trackedValueData);
        // A pending PinFPS request is used up by the first frames_per_second sample, which calls
        // UE_Pin on that track once.
        if (_pinFPS && key == "frames_per_second")
        {
            trackedValueData.valueDisplayAdminToolTrack.UE_Pin();
            _pinFPS = false;
        }
        // Keep the pinned copy in step when it is showing this key.
        if (ValueDisplayAdminTool.instance._components.pinnedTrack != null && trackedValueData == ValueDisplayAdminTool.instance._components.pinnedTrack.data.trackedValueData)
        {
            ValueDisplayAdminTool.instance._components.pinnedTrack.Populate(trackedValueData);
        }
    }
    private void PinFPS()
    {
        _pinFPS = true;
    }
    static ValueDisplayAdminToolTrack CreateTrack()
    {
        return Instantiate(ValueDisplayAdminTool.instance._prefabs.valueDisplayAdminToolTrack.gameObject, ValueDisplayAdminTool.instance._components.trackContainer, false).GetComponent<ValueDisplayAdminToolTrack>();
    }
    internal void Pin(ValueDisplayAdminToolTrack track)
    {
        // The pinned display is unpaused first, and every other track is unpinned so at most one
        // track is marked pinned.
        _components.pinnedTrack.ResetPin();
        foreach (var item in _components.tracks)
        {
            if (item != track)
            {
                item.UnPin();
            }
        }
        if (track != null)
        {
            _components.pinnedTrack.Populate(track.data.trackedValueData);
        }
        _components.pinnedTrack.gameObject.SetActive(track != null);
    }
    [System.Serializable]
    private class Components
    {
        [SerializeField] public Color titleColor;
        [SerializeField] public TextMeshProUGUI output;
        [SerializeField] public RectTransform trackContainer;
        [SerializeField] public ValueDisplayAdminToolTrack pinnedTrack;
        [SerializeField] public GameObject toggleProfile;
        [SerializeField] public GameObject toggleEnabled;
        public List<ValueDisplayAdminToolTrack> tracks = new List<ValueDisplayAdminToolTrack>();
    }
    private class Data
    {
        public Dictionary<string, string> values = new Dictionary<string, string>();
        public List<TrackedValueData> trackedValues = new List<TrackedValueData>();
    }
    [System.Serializable]
    private class Prefabs
    {
        [SerializeField] public ValueDisplayAdminToolTrack valueDisplayAdminToolTrack;
    }
    public void UE_ToggleProfiler()
    {
        bool isEnabled = !_components.toggleProfile.activeSelf;
        // The log goes to the persistent data path; enabling the profiler together with binary
        // logging writes samples there until toggled off.
        Profiler.logFile = Application.persistentDataPath + "/profiler_data.raw";
        Profiler.enableBinaryLog = isEnabled;
        Profiler.enabled = isEnabled;
        _components.toggleProfile.SetActive(isEnabled);
    }
    public void UE_ToggleEnabled()
    {
        bool isEnabled = !_components.toggleEnabled.activeSelf;
        _components.toggleEnabled.SetActive(isEnabled);
    }
}
