/*
 * Builds one category panel of a player's metrics. Populate walks the configured MetricDefinitions
 * in order and keeps, for each one, the first incoming metric with the same name. It then destroys
 * the previous rows and spawns one ForceFactorMetric prefab per kept metric, split across a left
 * and a right column. The UE_ handlers store the chosen view type (Day, Week or Lifetime), push it
 * to every spawned row, recolor the three filter graphics and close the filter list. The view type
 * lives in _data, so rows created by a later Populate start in the last chosen view.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles functionality for a single category in the Force Factor.
/// </summary>
public class ForceFactorCategory : MonoBehaviour
{
    /// <summary>
    /// Defines a specific type of metric attached to a category. 
    /// </summary>
    [System.Serializable]
    internal class MetricDefinition
    {
        /// <summary>
        /// It allows overriding the metric with a different data.
        /// </summary>
        internal enum MetricOverride
        {
            None, UnlockedGadgets, UnlockedBlocks
        }
        /// <summary>
        /// Allows calculating the denominator of metric fractions.
        /// </summary>
        internal enum FractionComparison
        {
          /// <summary>
          /// Chooses the total shown after the slash on Fraction rows; GetDenominator maps each
          /// value to a count.
          /// </summary>
          TotalGadgets, TotalUnlockableBlocks
        }

        /// <summary>
        /// Matched against metric.definition.name from the server data. Populate and AddMetric both
        /// look definitions up by this name, so if two definitions share a name, Populate adds the
        /// same metric twice and AddMetric uses the first definition for both rows.
        /// </summary>
        [SerializeField] internal string name;
        /// <summary>
        /// Picks how ForceFactorMetric.ShowValue formats the count: plain value, hours and minutes,
        /// or a fraction.
        /// </summary>
        [SerializeField] internal ForceFactorMetricDisplayType type;
        /// <summary>
        /// When null or empty, the row label falls back to the metric's English title from the
        /// server content.
        /// </summary>
        [SerializeField] internal string nameOverride;
        [SerializeField] internal MetricOverride metricOverride;
        /// <summary>
        /// AddMetric computes the total for every row, but ForceFactorMetric only displays it on
        /// Fraction rows.
        /// </summary>
        [SerializeField] internal FractionComparison denominator;
        
        public MetricDefinition(string name) 
        {
            this.name = name;
        }
    }
    
    [System.Serializable]
    private class Dynamics
    {
        /// <summary>
        /// Applied to whichever filter graphic matches the chosen view; the other two get
        /// unselectedColor.
        /// </summary>
        [SerializeField] internal Color selectedColor;
        [SerializeField] internal Color unselectedColor;
    }
    [System.Serializable]
    private class Components
    {
        [SerializeField] internal RectTransform leftColumnContainer;
        [SerializeField] internal RectTransform rightColumnContainer;
        /// <summary>
        /// Dropdown of view filters. UE_ShowFilterList toggles it, and it is hidden after any
        /// filter is picked or when HideFilterList runs.
        /// </summary>
        [SerializeField] internal RectTransform filterList;
        [SerializeField] internal Graphic filterLifetimeImage;
        [SerializeField] internal Graphic filterWeekImage;
        [SerializeField] internal Graphic filterDaytimeImage;
        [SerializeField] internal TextMeshProUGUI filterText;
            
        /// <summary>
        /// Rows spawned by the most recent Populate. Clear destroys them and empties the list, and
        /// both view switches and TryIncreaseMetric walk it.
        /// </summary>
        internal List<ForceFactorMetric> forceFactorMetrics = new ();
    }
    [System.Serializable]
    private class Prefabs
    {
        [SerializeField] internal ForceFactorMetric forceFactorMetric;
    } 
    private class Data
    {
        /// <summary>
        /// Starts at Lifetime; AddMetric populates new rows with whatever value this holds at that
        /// moment.
        /// </summary>
        internal ForceFactorCategoryViewType forceFactorCategoryViewType = ForceFactorCategoryViewType.Lifetime;
    }
    
    [SerializeField] private Dynamics _dynamics;
    [SerializeField] private Components _components;
    [SerializeField] private Prefabs _prefabs;

    [SerializeField] private List<MetricDefinition> _metricDefinitions = new ();
    private Data _data = new ();
    
    /// <summary>
    /// The three view handlers run the same four steps and differ only in view type, highlighted
    /// graphic and label.
    /// </summary>
    public void UE_SwitchViewTypeDaily()
    {
        _data.forceFactorCategoryViewType = ForceFactorCategoryViewType.Day;
        SwitchAllMetricsView(_data.forceFactorCategoryViewType);
        HighlightSelectedFilter(_components.filterDaytimeImage);
        _components.filterList.gameObject.SetActive(false);
        _components.filterText.text = "TODAY";
    }
    public void UE_SwitchViewTypeWeek()
    {
        _data.forceFactorCategoryViewType = ForceFactorCategoryViewType.Week;
        SwitchAllMetricsView(_data.forceFactorCategoryViewType);
        HighlightSelectedFilter(_components.filterWeekImage);
        _components.filterList.gameObject.SetActive(false);
        _components.filterText.text = "THIS WEEK";
    }
    public void UE_SwitchViewTypeLifetime()
    {
        _data.forceFactorCategoryViewType = ForceFactorCategoryViewType.Lifetime;
        SwitchAllMetricsView(_data.forceFactorCategoryViewType);
        HighlightSelectedFilter(_components.filterLifetimeImage);
        _components.filterList.gameObject.SetActive(false);
        _components.filterText.text = "LIFETIME";
    }
    public void UE_ShowFilterList()
    {
        // Toggles rather than opens, so a second press closes the list.
        _components.filterList.gameObject.SetActive(!_components.filterList.gameObject.activeSelf);
    }

    internal void Populate(PlayerMetricsResponse.Metric[] metrics)
    {
        List<PlayerMetricsResponse.Metric> filteredMetrics = new List<PlayerMetricsResponse.Metric>();
        // The outer loop follows _metricDefinitions, so rows appear in definition order rather
        // than server order. A definition with no matching metric produces no row.
        foreach (MetricDefinition metricDefinition in _metricDefinitions)
        {
            foreach (PlayerMetricsResponse.Metric metric in metrics)
            {
                // A definition shows the player's metric of the same name; one row per definition.
                if (metric.definition?.name == metricDefinition.name)
                {
                    // The break keeps only the first metric with that name.
                    filteredMetrics.Add(metric);
                    break;
                }
            }
        }
        
        // Clear runs after filtering, so the old rows are destroyed before any new ones are
        // created. DestroyImmediate removes them from the containers at once.
        Clear();
        // The left column gets the larger half. With 5 rows, 5 - 5/2 = 5 - 2 = 3 go left and 2 go
        // right; with 4 rows the split is 2 and 2.
        int leftColumnMax = filteredMetrics.Count - filteredMetrics.Count / 2;
        for (int i = 0; i < filteredMetrics.Count; i++)
        {
            AddMetric(filteredMetrics[i], i < leftColumnMax ? _components.leftColumnContainer : _components.rightColumnContainer);
        }
    }
    
    internal void TryIncreaseMetric(string name, int addition)
    {
        // Every row whose metric equals name is increased, not just the first.
        foreach (ForceFactorMetric metric in _components.forceFactorMetrics)
        {
            if (name == metric.metric)
            {
                metric.IncreaseData(addition);
            }
        }
    }
    
    private void AddMetric(PlayerMetricsResponse.Metric metric, RectTransform container)
    {
        ForceFactorMetric forceFactorMetric = Instantiate(_prefabs.forceFactorMetric.gameObject, container, false).GetComponent<ForceFactorMetric>();
        _components.forceFactorMetrics.Add(forceFactorMetric);
        // The definition is looked up again by name; Populate only passes metrics whose name
        // matched a definition.
        MetricDefinition definition = _metricDefinitions.Find(d => d.name == metric.definition.name);
        // The label is nameOverride when set; otherwise it is the server's English title, which is
        // null if content or en is missing.
        forceFactorMetric.Populate(metric, _data.forceFactorCategoryViewType, definition.type,
            string.IsNullOrEmpty(definition.nameOverride) ? metric.definition.content?.en?.title : definition.nameOverride, GetDenominator(definition.denominator));
    }
    
    private int GetDenominator(MetricDefinition.FractionComparison fractionComparison)
    {
        switch (fractionComparison)
        {
            case MetricDefinition.FractionComparison.TotalGadgets:
                return InventoryManager.TotalGadgetRecordCount;
            case MetricDefinition.FractionComparison.TotalUnlockableBlocks:
                return Daldatec.Catalog.Voxels.Collection.GetUnlockableBlockCount();
        }
        // Any other enum value yields 0, which a Fraction row shows as count/0.
        return 0;
    }

    private void Clear()
    {
        foreach (ForceFactorMetric forceFactorMetric in _components.forceFactorMetrics)
        {
            DestroyImmediate(forceFactorMetric.gameObject);
        }
        _components.forceFactorMetrics.Clear();
    }

    private void SwitchAllMetricsView(ForceFactorCategoryViewType forceFactorCategoryViewType)
    {
        foreach (ForceFactorMetric forceFactorMetric in _components.forceFactorMetrics)
        {
            forceFactorMetric.ShowValueAs(forceFactorCategoryViewType);
        }
    }

    private void HighlightSelectedFilter(Graphic graphic)
    {
        // Compares by reference, so only the graphic passed in gets selectedColor and the other
        // two are reset to unselectedColor.
        _components.filterDaytimeImage.color = graphic == _components.filterDaytimeImage ? _dynamics.selectedColor : _dynamics.unselectedColor;
        _components.filterWeekImage.color = graphic == _components.filterWeekImage ? _dynamics.selectedColor : _dynamics.unselectedColor;
        _components.filterLifetimeImage.color = graphic == _components.filterLifetimeImage ? _dynamics.selectedColor : _dynamics.unselectedColor;
    }

    internal void HideFilterList()
    {
        // Used by ForceFactorPeerView to close this category's dropdown without changing the view.
        _components.filterList.gameObject.SetActive(false);
    }
}
