/*
 * Shows one player metric in the UI as a name label and a value label. Populate stores the metric,
 * looks up its display settings in a ProfileStatData asset, sets the name, then shows the lifetime
 * value. ChangeScope can later switch the value to the daily or weekly figure, so Populate must
 * run first because ChangeScope reads the stored metric. FormatValue prints a plain number unless
 * the metric's settings mark it as time, in which case the value is treated as minutes.
 */
using System;
using UnityEngine;
using TMPro;

internal sealed class ProfileStat : MonoBehaviour
{
    [Serializable]
    private class Components
    {
        [SerializeField]
        internal TextMeshProUGUI nameLabel;

        [SerializeField]
        internal TextMeshProUGUI valueLabel;
    }

    [Serializable]
    private class Data
    {
        internal PlayerMetricsResponse.Metric metric;

        internal ProfileStatData.MetricDataAssociation metricDataAssociation;
    }

    [SerializeField]
    private Components _components;

    [SerializeField]
    private Data _data;





    //----------------------------------------------------------------------------
    //                                  INITIALISATION
    //----------------------------------------------------------------------------

    internal void Populate(PlayerMetricsResponse.Metric metric, ProfileStatData profileStatData)
    {
        _data.metric = metric;
        // This is null when no association matches the metric name, and FormatValue then falls
        // back to the plain integer.
        _data.metricDataAssociation = profileStatData.GetDataByMetric(metric.definition.name);

        // Populate the components
        _components.nameLabel.text = metric.definition.content.en != null ? metric.definition.content.en.title : "[" + metric.definition.name + "]";

        // Admins also see the internal name, but only when a title was used, so the name never
        // appears twice.
        if (LoginManager.isAdmin && metric.definition.content.en != null)
        {
            _components.nameLabel.text = "[" + metric.definition.name + "] " + _components.nameLabel.text;
        }

        ChangeScope(ProfileViewStatScope.Lifetime);
    }

    internal void ChangeScope(ProfileViewStatScope profileViewStatScope)
    {
        switch (profileViewStatScope)
        {
            case ProfileViewStatScope.Day:
                _components.valueLabel.text = FormatValue(_data.metric.daily);
                break;

            case ProfileViewStatScope.Week:
                _components.valueLabel.text = FormatValue(_data.metric.weekly);
                break;

            // Lifetime and any other scope value show the lifetime total.
            default:
                _components.valueLabel.text = FormatValue(_data.metric.lifetime);
                break;
        }
    }

    private string FormatValue(int value)
    {
        if (_data.metricDataAssociation == null)
        {
            return value.ToString();
        }

        switch (_data.metricDataAssociation.profileStatDisplayType)
        {
            case ProfileStatDisplayType.Time:
                var timeSpan = TimeSpan.FromMinutes(value);

                // For example, 45 gives "45m", 90 gives "1h 30m", and 1500 gives "1d 1h 0m", since
                // 1440 minutes make one day.
                return timeSpan.Days == 0 && timeSpan.Hours == 0 ? $"{timeSpan.Minutes}m" : timeSpan.Days == 0 ? $"{timeSpan.Hours}h {timeSpan.Minutes}m" : $"{timeSpan.Days}d {timeSpan.Hours}h {timeSpan.Minutes}m";

            default:
                return value.ToString();
        }
    }
}
