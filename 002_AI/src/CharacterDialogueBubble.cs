/*
 * Reveals a TextMeshPro label one character at a time by editing per-vertex alpha, leaving the
 * text itself unchanged. OnEnable records when the readout may begin and zeroes every character's
 * alpha. Show resets the index and the next-character time. Each Update then advances one
 * character per delay step and fades in the characters just ahead. When the index passes the
 * character count, the readout stops, onComplete runs unless external completion is set, and the
 * advance indicator appears.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Contains and manages text readout animation for a single dialogue bubble.
/// </summary>
sealed class CharacterDialogueBubble : MonoBehaviour
{
    /// <summary>
    /// Serializable subclass so the inspector can wire onShow listeners that take an int argument.
    /// </summary>
    [Serializable]
    public class IntEvent : UnityEvent<int> { }

    [SerializeField]
    Data _data = null;

    [SerializeField]
    Components _components = null;

    /// <summary>
    /// Both default to empty lambdas so they can be invoked without null checks. onComplete runs at
    /// the end of the readout unless useExternalCompletion is set. forcedAdvance runs only from
    /// UE_CompleteExternally.
    /// </summary>
    internal Action onComplete = () => {},
                    forcedAdvance = () => { };


    /// <summary>
    /// Invoked from Show with _data.portraitIndex as its argument.
    /// </summary>
    [SerializeField]
    IntEvent onShow;

    // Implementations

    void OnEnable()
    {
        SetStartDelay();
        ClearColors();
    }

    void Update()
    {
        UpdateTextReadout();
    }

    // Components

    void UpdateTextReadout()
    {
        // Both gates compare against Time.time. startTime delays the first reveal after enable,
        // and nextCharTime spaces reveals by nextCharDelay, so at most one character advances per
        // frame.
        if (Time.time < _data.startTime) return;
        if (Time.time < _data.nextCharTime) return;
        
        TMP_TextInfo textInfo = _components.textLabel.textInfo;

        int cnt = textInfo.characterCount;
        // Once the index is past the count the readout is done; this keeps completion from firing
        // again. With 5 characters the index runs 1..6, completion fires at 6, and later frames
        // return here.
        if (_data.currentIndex > cnt) return;

        ++_data.currentIndex;

        // Set colors for all visible characters 
        // Unshowed final character has decreasing visibility.
        for (int i = cnt - 1; i >= 0; --i)
        {
            int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
            Color32[] colors = textInfo.meshInfo[materialIndex].colors32;
            int v = textInfo.characterInfo[i].vertexIndex;

            // Characters at or before the index are opaque; later ones fade by a tenth per step.
            // With the index at 3, character 5 gets 1 - 2/10 = 0.8, so alpha 204; character 13 and
            // beyond get 0.
            float visibility = i > _data.currentIndex
                ? Mathf.Clamp(1 - (float)(i - _data.currentIndex) / 10, 0f, 1f)
                : 1f;
            byte alpha = (byte)(visibility * 255);
            
            // Each character is a quad of four vertices starting at vertexIndex, so all four take
            // the same alpha.
            colors[v + 0].a = alpha;
            colors[v + 1].a = alpha;
            colors[v + 2].a = alpha;
            colors[v + 3].a = alpha;
        }

        // Pushes only the edited vertex colours to the mesh rather than rebuilding the text.
        _components.textLabel.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

        _data.nextCharTime = Time.time + _data.nextCharDelay;
        
        if (_data.currentIndex > cnt)
        {
            _data.readingDialogue = false;
            if (!_data.useExternalCompletion) onComplete();
            _components.advanceIndicatorContainer.SetActive(true);
        }
    }

    // API
    
    internal void Show(bool value)
    {
        // Hiding only deactivates the object; index and timing state are left as they are.
        if (!value)
        {
            gameObject.SetActive(false);
            return;
        }

        // If the object was inactive, activation runs OnEnable first, refreshing startTime and
        // zeroing alphas before the index is reset below.
        gameObject.SetActive(true);

        _data.currentIndex = 0;
        _data.readingDialogue = true;
        // Lets the first character appear as soon as startTime has passed.
        _data.nextCharTime = Time.time;
        _components.advanceIndicatorContainer.SetActive(false);

        onShow?.Invoke(_data.portraitIndex);
    }
    
    // Helpers

    void SetStartDelay()
    {
        _data.startTime = Time.time + _data.startDelay;
    }

    void ClearColors()
    {
        // Regenerates textInfo so characterCount and vertex indices match the current text before
        // the alphas are cleared.
        _components.textLabel.ForceMeshUpdate(true);
        TMP_TextInfo textInfo = _components.textLabel.textInfo;
        int cnt = textInfo.characterCount;

        for (int i = 0; i < cnt; ++i)
        {
            int materialIndex = textInfo.characterInfo[i].materialReferenceIndex;
            Color32[] colors = textInfo.meshInfo[materialIndex].colors32;
            int v = textInfo.characterInfo[i].vertexIndex;

            colors[v].a = 0;
            colors[v + 1].a = 0;
            colors[v + 2].a = 0;
            colors[v + 3].a = 0;
        }

        _components.textLabel.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
    }

    internal void Replace(string oldValue, string newValue)
    {
        // The label text is cached on the first call, so every replacement starts from that base
        // text and earlier replacements do not compound. For example, base "A {0}" with
        // Replace("{0}", "B") and then Replace("{0}", "C") yields "A C", not "A B".
        if (_data.baseText == null) _data.baseText = _components.textLabel.text;
        _components.textLabel.text = _data.baseText.Replace(oldValue, newValue);
    }

    public void UE_CompleteExternally()
    {
        // Public, so inspector-wired UnityEvents can call it; it only runs forcedAdvance and
        // leaves the readout state alone.
        forcedAdvance();
    }

    [Serializable]
    class Components
    {
        [SerializeField]
        internal TextMeshProUGUI textLabel;

        [SerializeField]
        internal GameObject advanceIndicatorContainer;
    }

    [Serializable]
    class Data
    {
        internal List<string> textSections = new List<string>();

        [SerializeField]
        internal float nextCharDelay = 0.1f;

        [SerializeField]
        internal float startDelay;

        internal float startTime;

        [SerializeField]
        internal bool useExternalCompletion;

        [SerializeField]
        internal int portraitIndex;

        // Readout state
        internal float nextCharTime;
        /// <summary>
        /// True from Show until the index passes the character count.
        /// </summary>
        internal bool readingDialogue;
        /// <summary>
        /// Compared against characterCount and ends one above it when the readout finishes.
        /// </summary>
        internal int currentIndex;

        /// <summary>
        /// Null until the first Replace call stores the label's text.
        /// </summary>
        internal string baseText;
    }
}
