/*
 * Builds and keeps the achievements list in a profile screen. PopulateDefinitions instantiates one
 * element per definition group into the container and records it in a shared runtime list.
 * PopulateStatuses later hands each element the server records that match its id, then sorts the
 * list. PopulateKindProgress fills the three per-kind percentage labels and bars. Sorting,
 * category filtering and layout rebuilds all walk that same list, so statuses and filters act on
 * nothing until definitions have been populated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using Daldatec;
using Sirenix.OdinInspector;
using TMPro;
using EvviNex.TRoutines;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

internal sealed class AchievementView : MonoBehaviour
{
    [SerializeField] private Components _components;

    [SerializeField] private Data _data;

    [SerializeField] private Prefabs _prefabs;

    void OnEnable()
    {
        // Layout is rebuilt first, then the scroll position is reset. A vertical normalized
        // position of 1 is the top of a ScrollRect, so the view opens scrolled to the top each
        // time it is enabled.
        SingleMonoBehaviour<UIManager>.instance.RebuildLayoutRecursive(transform as RectTransform);
        _components.scrollRect.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Odin inspector button that sends one aggregate metric value to the server with no completion
    /// callback, so metric progress can be sent by hand.
    /// </summary>
    [Button]
    private void TestLogMetric(ProgressionMetric progressionMetric, int value)
    {
        ProgressionDataManager.SyncAggregateMetricWithServer(progressionMetric, value, null);
    }

    internal void RefreshFromServer()
    {
        // With no elements created yet, no record is requested.
        if (_components.achievementElements.Count > 0)
        {
            ProgressionDataManager.GetPlayerAchievementRecordFromServer();
        }
    }

    /// <summary>
    /// Appends one element per definition group to the container and the element list, so a repeat
    /// call adds a further set rather than replacing the existing ones. The three percentage labels
    /// start at 0%, and the fill images are left unchanged.
    /// </summary>
    internal void PopulateDefinitions(List<List<GetPlayerAchievementDefinitionsResponse.Definition>> definitionGroups)
    {
        foreach (List<GetPlayerAchievementDefinitionsResponse.Definition> definitionGroup in definitionGroups)
        {
            CreateAchievement(definitionGroup);
        }

        _components.playProgressLabel.text = "0%";
        _components.buildProgressLabel.text = "0%";
        _components.citizenPogressLabel.text = "0%";
    }

    /// <summary>
    /// Null input leaves every element untouched. Otherwise each element receives exactly the
    /// records whose achievement field equals its id. With records for ids A, A and B, element A
    /// gets two, element B gets one and any other element gets an empty array. The container is
    /// hidden during the pass and shown again before the re-sort and layout rebuild.
    /// </summary>
    internal void PopulateStatuses(GetPlayerAchievementRecordResponse.Achievement[] achievements)
    {
        if (achievements == null)
        {
            return;
        }

        _components.achievementContainer.gameObject.SetActive(false);
        foreach (AchievementElement achievementElement in _components.achievementElements)
        {
            List<GetPlayerAchievementRecordResponse.Achievement> itemAchievements = new List<GetPlayerAchievementRecordResponse.Achievement>();
            foreach (var achievement in achievements)
            {
                if (achievement.achievement == achievementElement.id)
                {
                    itemAchievements.Add(achievement);
                }
            }
            achievementElement.PopulateStatuses(itemAchievements.ToArray());
        }
        _components.achievementContainer.gameObject.SetActive(true);
        
        SortAchievements();
        
        SingleMonoBehaviour<UIManager>.instance.RebuildLayoutRecursive(transform as RectTransform);
    }
    
    internal void PopulateKindProgress(GetPlayerAchievementRecordResponse getPlayerAchievementRecordResponse)
    {
        // The denominator is the count of definitions of the same kind. With 10 play definitions
        // and 6 play completions the play bar reads 60%.
        var (playCompletions, buildCompletions, citizenCompletions) = ProgressionDataManager.GetKindCompletions(getPlayerAchievementRecordResponse.achievements);
        var playRatio = playCompletions / GetKindDefinitionCount("play");
        var buildRatio = buildCompletions / GetKindDefinitionCount("build");
        var citizenRatio = citizenCompletions / GetKindDefinitionCount("citizen");
        
        // The scaled ratio is rounded to the nearest integer: 2 of 3 gives 66.67, which is shown
        // as 67%.
        _components.playProgressLabel.text = $"{Mathf.RoundToInt(100 * playRatio)}%";
        _components.buildProgressLabel.text = $"{Mathf.RoundToInt(100 * buildRatio)}%";
        _components.citizenPogressLabel.text = $"{Mathf.RoundToInt(100 * citizenRatio)}%";
        
        _components.playFillImage.fillAmount = playRatio;
        _components.buildFillImage.fillAmount = buildRatio;
        _components.citizenFillImage.fillAmount = citizenRatio;
    }

    private float GetKindDefinitionCount(string kind)
    {
        // Hidden definitions count too, as their completions do.
        var count = ProgressionDataManager.getPlayerAchievementDefinitionsResponse?.definitions?.Count(d => d.kind == kind) ?? 0;
        // A missing response, a missing definition list or a kind with no definitions gives 0.
        // That is raised to 1 so the division in PopulateKindProgress never divides by zero, and
        // the ratio then equals the raw completion count.
        return Mathf.Max(1, count);
    }

    /// <summary>
    /// Each pass moves that kind's elements to the end of the container. The final order is all
    /// play elements, then build, then citizen, and any sibling of another kind stays in front.
    /// </summary>
    internal void SortAchievements()
    {
        SortAchievements("play");
        SortAchievements("build");
        SortAchievements("citizen");
        SingleMonoBehaviour<UIManager>.instance.RebuildLayoutRecursive(transform as RectTransform);
    }
    
    /// <summary>
    /// Moving each bucket to the end in turn gives this order: ongoing, then completed but
    /// unclaimed, then not started, then claimed. An incomplete element counts as ongoing only when
    /// its progress is above zero, and the claim flag is read only for complete elements.
    /// </summary>
    private void SortAchievements(string kind)
    {
        List<AchievementElement> ongoingAchievementElements = new List<AchievementElement>();
        List<AchievementElement> completedAchievementElements = new List<AchievementElement>();
        List<AchievementElement> claimedAchievementElements = new List<AchievementElement>();
        List<AchievementElement> notStartedAchievementElements = new List<AchievementElement>();
        
        foreach (AchievementElement achievementElement in _components.achievementElements)
        {
            if (achievementElement.kind == kind)
            {
                if (achievementElement.isComplete && !achievementElement.isClaimed)
                {
                    completedAchievementElements.Add(achievementElement);
                }
                else if (achievementElement.isComplete && achievementElement.isClaimed)
                {
                    claimedAchievementElements.Add(achievementElement);
                }
                else if (achievementElement.progress > 0)
                {
                    ongoingAchievementElements.Add(achievementElement);
                }
                else
                {
                    notStartedAchievementElements.Add(achievementElement);
                }
            }
        }


        // Highest progress ratio first; ties keep their current relative order because
        // OrderByDescending is stable.
        ongoingAchievementElements = ongoingAchievementElements.OrderByDescending(p => p.progressRatio).ToList();
        foreach (AchievementElement achievementElement in ongoingAchievementElements)
        {
            achievementElement.gameObject.transform.SetAsLastSibling();
        }
        
        foreach (AchievementElement achievementElement in completedAchievementElements)
        {
            achievementElement.gameObject.transform.SetAsLastSibling();
        }
        
        foreach (AchievementElement achievementElement in notStartedAchievementElements)
        {
            achievementElement.gameObject.transform.SetAsLastSibling();
        }
        
        foreach (AchievementElement achievementElement in claimedAchievementElements)
        {
            achievementElement.gameObject.transform.SetAsLastSibling();
        }
    }
    
    private void CreateAchievement(List<GetPlayerAchievementDefinitionsResponse.Definition> definitions)
    {
        // With worldPositionStays false, the prefab keeps its local layout values under the
        // container. The element is added to the list before it is populated.
        AchievementElement achievementElement = Instantiate(_prefabs.achievementElement.gameObject, _components.achievementContainer, false).GetComponent<AchievementElement>();
        _components.achievementElements.Add(achievementElement);
        achievementElement.PopulateDefinitions(definitions);
    }

    /// <summary>
    /// Works as a toggle. Choosing the selected category again clears the filter and shows every
    /// element, while any other choice filters to that category. For example, with Play selected,
    /// pressing Play leaves no header highlighted, but pressing Build highlights only Build. All
    /// three headers are then recoloured from the new selection.
    /// </summary>
    private void SelectCategory(AchievementCategory achievementCategory)
    {
        if (_data.selectedAchievementCategory == achievementCategory)
        {
            ShowAllAchievements();
            _data.selectedAchievementCategory = null;
        }
        else
        {
            ShowAchievementsOfCategory(achievementCategory);
            _data.selectedAchievementCategory = achievementCategory;
        }
        
        var playSelected = _data.selectedAchievementCategory == AchievementCategory.Play;
        var playColor = playSelected ? _data.selectedColor : _data.unselectedColor;
        _components.playSelectedBackground.SetActive(playSelected);
        _components.playProgressLabel.color = playColor;
        _components.playTitleLabel.color = playColor;
        
        var buildSelected = _data.selectedAchievementCategory == AchievementCategory.Build;
        var buildColor = buildSelected ? _data.selectedColor : _data.unselectedColor;
        _components.buildSelectedBackground.SetActive(buildSelected);
        _components.buildProgressLabel.color = buildColor;
        _components.buildTitleLabel.color = buildColor;
        
        var citizenSelected = _data.selectedAchievementCategory == AchievementCategory.Citizen;
        var citizenColor = citizenSelected ? _data.selectedColor : _data.unselectedColor;
        _components.citizenSelectedBackground.SetActive(citizenSelected);
        _components.citizenPogressLabel.color = citizenColor;
        _components.citizenTitleLabel.color = citizenColor;
        
        SingleMonoBehaviour<UIManager>.instance.RebuildLayoutRecursive(transform as RectTransform);
    }

    private void ShowAchievementsOfCategory(AchievementCategory achievementCategory)
    {
        // Each element decides its own visibility from the given category.
        foreach (AchievementElement achievementElement in _components.achievementElements)
        {
            achievementElement.SetActiveByCategory(achievementCategory); 
        }
    }
    
       private void ShowAllAchievements()
    {
        foreach (AchievementElement achievementElement in _components.achievementElements)
        {
            achievementElement.SetActive(); 
        }
    }
    
    internal void RebuildLayout()
    {
        SingleMonoBehaviour<UIManager>.instance.RebuildLayoutRecursive(transform as RectTransform);
    }
    
    //UE
    public void UE_ShowCatergoryPlay()
    {
        SelectCategory(AchievementCategory.Play);
    }

    public void UE_ShowCategoryBuild()
    {
        SelectCategory(AchievementCategory.Build);
    }
    
    public void UE_ShowCategoryCitizen()
    {
        SelectCategory(AchievementCategory.Citizen);
    }
    
    //Subclasses
    [Serializable]
    private class Components
    {
        /// <summary>
        /// Parent of the instantiated elements; SortAchievements reorders its children.
        /// </summary>
        [SerializeField] internal RectTransform achievementContainer;
        [SerializeField] internal Image playFillImage;
        [SerializeField] internal TextMeshProUGUI playProgressLabel;
        [SerializeField] internal TextMeshProUGUI playTitleLabel;
        [SerializeField] internal GameObject playSelectedBackground;
        [SerializeField] internal Image buildFillImage;
        [SerializeField] internal TextMeshProUGUI buildProgressLabel;
        [SerializeField] internal TextMeshProUGUI buildTitleLabel;
        [SerializeField] internal GameObject buildSelectedBackground;
        [SerializeField] internal Image citizenFillImage;
        [SerializeField] internal TextMeshProUGUI citizenPogressLabel;
        [SerializeField] internal TextMeshProUGUI citizenTitleLabel;
        [SerializeField] internal GameObject citizenSelectedBackground;
        [SerializeField] internal ScrollRect scrollRect;

        /// <summary>
        /// Not serialized. It is filled only by CreateAchievement at runtime and walked by every
        /// status, sort and filter pass.
        /// </summary>
        internal List<AchievementElement> achievementElements = new List<AchievementElement>();
    }

    [Serializable]
    private class Data
    {
        [SerializeField] internal Color selectedColor;
        [SerializeField] internal Color unselectedColor;
        
        internal GetPlayerAchievementRecordResponse getPlayerAchievementRecordResponse;
        /// <summary>
        /// Null means no category filter is active; only SelectCategory sets or clears it.
        /// </summary>
        internal AchievementCategory? selectedAchievementCategory;

    }

    [Serializable]
    private class Prefabs
    {
        /// <summary>
        /// Instantiated once per definition group.
        /// </summary>
        [SerializeField] internal AchievementElement achievementElement;
    }
}
