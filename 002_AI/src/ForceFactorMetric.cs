/*
 * Displays one metric row: a label and a count for one period. Populate stores the server metric,
 * period, display type and denominator, sets the label, then draws the count. ShowValueAs picks
 * the daily, weekly or lifetime field, and ShowValue formats it as a number, hours and minutes, or
 * count/denominator. IncreaseData adds the same amount to all three periods, then redraws using
 * the period last given to Populate, not the one last passed to ShowValueAs.
 */
using System;
using TMPro;
using UnityEngine;

/// <summary>
/// Represents a single Force Factor progress bar.
/// </summary>
public class ForceFactorMetric : MonoBehaviour
{
    [System.Serializable]
    private class Components
    {
        [SerializeField] internal TextMeshProUGUI descriptionText;
        [SerializeField] internal TextMeshProUGUI countText;
    }
    private class Data
    {
        internal PlayerMetricsResponse.Metric metric;
        internal ForceFactorCategoryViewType factorCategoryViewType;
        internal ForceFactorMetricDisplayType forceFactorMetricDisplayType;
        internal string nameOverride;
        internal int denominator;
    }
    
    [SerializeField] private Components _components;
    
    private Data _data = new Data();

    internal string metric => string.Empty;

    internal void Populate(PlayerMetricsResponse.Metric metric, ForceFactorCategoryViewType forceFactorCategoryViewType, ForceFactorMetricDisplayType forceFactorMetricDisplayType, string nameOverride, int denominator)
    {
        _data.denominator = denominator;
        _data.forceFactorMetricDisplayType = forceFactorMetricDisplayType;
        _data.metric = metric;
        _data.factorCategoryViewType = forceFactorCategoryViewType;
        _components.descriptionText.text = nameOverride;
        ShowValueAs(forceFactorCategoryViewType);
    }

    internal void IncreaseData(int addition)
    {
        // All three fields are raised, so switching views after an increase shows it in every
        // period.
        _data.metric.daily += addition;
        _data.metric.weekly += addition;
        _data.metric.lifetime += addition;
        ShowValueAs(_data.factorCategoryViewType);
    }

    internal void ShowValueAs(ForceFactorCategoryViewType forceFactorCategoryViewType)
    {
        // A view type outside the three cases leaves the text unchanged.
        switch (forceFactorCategoryViewType)
        {
            case ForceFactorCategoryViewType.Day:
                ShowValue(_data.metric.daily);
                break;
            case ForceFactorCategoryViewType.Week:
                ShowValue(_data.metric.weekly);
                break;
            case ForceFactorCategoryViewType.Lifetime:
                ShowValue(_data.metric.lifetime);
                break;
        }
    }

    private void ShowValue(int count)
    {
        // A display type outside the three cases leaves countText unchanged.
        switch (_data.forceFactorMetricDisplayType)
        {
            case ForceFactorMetricDisplayType.Value:
                _components.countText.text = count.ToString();
                break;
            case ForceFactorMetricDisplayType.Time:
                // Treats count as minutes. Total hours include whole days, so 1500 minutes shows
                // as "25h 0m".
                TimeSpan timeSpan = TimeSpan.FromMinutes(count);
                _components.countText.text = string.Format("{0}h {1}m", (int)timeSpan.TotalHours, timeSpan.Minutes);
                break;
            case ForceFactorMetricDisplayType.Fraction:
                // For example, a count of 12 with a denominator of 40 shows 12/40.
                _components.countText.text = string.Format("{0}/{1}", count, _data.denominator);
                break;
        }
    }
}
