/*
 * Asset that maps metric names to a display format and turns raw metric values into strings,
 * falling back to the plain number when a metric has no entry.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "MetricFormattingData", menuName = "BellaRenData/Other/MetricFormattingData", order = 1)]
internal class MetricFormattingData : ScriptableObject
{
    internal enum Formatting
    {
        MinutesToHours,
    }

    [SerializeField] private FormattingMap[] _formattingMap;

    internal string Format(string metric, int value)
    {
        // Array.Find takes the first entry with the same name, so a duplicated metric uses its
        // earliest entry.
        FormattingMap formattingMap = Array.Find(_formattingMap, p => p.metric == metric);
        if (formattingMap != null)
        {
            return FormatNumeric(formattingMap.format, value);
        }

        return value.ToString();
    }

    private string FormatNumeric(Formatting format, int value)
    {
        if (format == Formatting.MinutesToHours)
        {
            // Integer division truncates: 150 minutes gives 2, and 59 gives 0.
            return (value / 60).ToString();
        }
        else
        {
            return value.ToString();
        }
    }
    
    [Serializable]
    private class FormattingMap
    {
        [SerializeField] internal string metric;
        [SerializeField] internal Formatting format;
    }
}
