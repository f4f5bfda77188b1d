/*
 * Describes dialogue data as indicators and as sequences of ordered slides, where each sequence
 * points to an indicator by integer id. GetIndicatorById resolves that link by scanning the
 * indicators array from the start.
 */
using System;
using Daldatec;
using UnityEngine;

[Serializable]
public class DialogueMeta
{
    [SerializeField] public Indicator[] indicators;
    [SerializeField] public Sequence[] sequences;
    
    [Serializable]
    public class Indicator
    {
        [SerializeField] public int id;
        [SerializeField] public string type;
        [SerializeField] public string icon;
    }
    
    [Serializable]
    public class Sequence
    {
        [SerializeField] public int? completes;
        [SerializeField] public string id;
        [SerializeField] public string indicator_text;
        [SerializeField] public int indicator;
        [SerializeField] public Slide[] slides;

        [Serializable]
        public class Slide
        {
            [SerializeField] public int order;
            [SerializeField] public string slide;
            [SerializeField] public string icon;
            [SerializeField] public string action;
            [SerializeField] public string trigger;
            
            public int bubble_offset_vertical;
        }
    }

    /// <summary>
    /// Returns the first indicator whose id equals the sequence's indicator field, or null when
    /// indicators is null or nothing matches; metaSequence itself must not be null, because its
    /// field is read inside the loop.
    /// </summary>
    public Indicator GetIndicatorById(Sequence metaSequence)
    {
        if (indicators == null)
        {
            return null;
        }
        foreach (var indicator in indicators)
        {
            if (indicator.id == metaSequence.indicator)
            {
                return indicator;
            }
        }

        return null;
    }
}
