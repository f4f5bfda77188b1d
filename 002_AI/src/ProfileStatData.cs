/*
 * A ScriptableObject asset that holds inspector-configured settings for each metric name: a
 * position in a sort list and display settings. GetChildIndexForMetric returns a metric's position
 * in that list. GetDataByMetric returns its display association, which ProfileStat uses to choose
 * how values are formatted.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "ProfileStatData", menuName = "BellaRenData/Other/ProfileStatData", order = 1)]
internal sealed class ProfileStatData : ScriptableObject
{
    [Serializable]
    private class SortOrder
    {
        [SerializeField]
        internal string metric;
    }

    //---------------------------------------------------------------------------

    [SerializeField]
    private SortOrder[] _sortOrder;

    [Serializable]
    internal class MetricDataAssociation
    {
        [SerializeField]
        internal string metric;

        [SerializeField]
        internal string displayName;

        [SerializeField]
        internal ProfileStatDisplayType profileStatDisplayType;
    }

    //---------------------------------------------------------------------------

    [SerializeField]
    private MetricDataAssociation[] _metricDataAssociation;

    //---------------------------------------------------------------------------

    internal int GetChildIndexForMetric(string metric)
    {
        // The scan returns the first match, so a duplicate name resolves to its earliest entry.
        for (int i = 0; i < _sortOrder.Length; i++)
        {
            if (_sortOrder[i].metric == metric)
            {
                return i;
            }
        }

        // Unlisted metrics get index 0, the same index as the first listed metric.
        return 0;
    }

    //---------------------------------------------------------------------------

    internal MetricDataAssociation GetDataByMetric(string metric)
    {
        // This returns null when no entry matches, and the first match when names repeat.
        return Array.Find(_metricDataAssociation, p => p.metric == metric);
    }
}
