/*
 * Drives one row of the achievement list, covering every tier of a single achievement.
 * PopulateDefinitions runs first with all tier definitions and sets colors and tier-1 texts.
 * PopulateStatuses then takes the player's per-tier records: it stacks the claimed earlier tiers
 * as small rows and shows the first unclaimed tier, or the last one, as the active tier. A claim
 * runs UE_Claim, then ClaimOnServer, then ShowReward once per reward through
 * UE_OnDisplayRewardComplete, and then UE_OnFadeClaimContainerComplete redraws from stored
 * records, with the claiming flag holding off redraws meanwhile. UE_Expand starts a height
 * animation that Update advances each frame.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal sealed class AchievementElement : MonoBehaviour
{
    #region Unity Lifecycle

    /// <summary>
    /// Runs every frame, but UpdateExpandCollapse returns at once unless an animation started by
    /// UE_Expand is in progress.
    /// </summary>
    private void Update()
    {
        UpdateExpandCollapse();
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Must run before PopulateStatuses and before id, kind or progressRatio are read, since they
    /// all index _data.achievementDefinitions; it draws the row from the tier-1 definition with
    /// zero progress.
    /// </summary>
    internal void PopulateDefinitions(List<GetPlayerAchievementDefinitionsResponse.Definition> definitions)
    {
        _data.achievementDefinitions = definitions;

        GetPlayerAchievementDefinitionsResponse.Definition achievementDefinition = ProgressionDataManager.GetDefinitionByTier(_data.achievementDefinitions, 1);
        
        _data.metricDefinition = ProgressionDataManager.GetMetricDefinitionByAchievementDefinition(achievementDefinition);
                
        // Sets the category and colors from the tier-1 kind; Enum.Parse throws if the converted
        // kind names no AchievementCategory member.
        Characterize(achievementDefinition.kind);

        GetPlayerMetricsDefinitionsResponse.Definition metricDefinition = ProgressionDataManager.GetMetricDefinitionByAchievementDefinition(achievementDefinition);

        // The goal is formatted for the metric's name and replaces each [GOAL] token in the
        // English description, e.g. "Win [GOAL] games" with goal 10 becomes "Win 10 games" if
        // Format returns "10".
        string goalString = _data.metricFormattingData.Format(metricDefinition.name, achievementDefinition.goal);
        string descriptionString = achievementDefinition.content.en.desc.Replace(GOAL_STRING_REPLACEMENT_KEY, goalString);

        _components.progressTitleLabel.text = achievementDefinition.content.en.title;
        _components.progressDescriptionLabel.text = descriptionString;
        _components.completeTitleLabel.text = achievementDefinition.content.en.title;
        _components.completeDescriptionLabel.text = descriptionString;

        // Admins see the metric name in brackets before both descriptions, e.g. "[wins] Win 10
        // games".
        if (LoginManager.isAdmin)
        {
            _components.progressDescriptionLabel.text = "[" + metricDefinition.name + "] " + _components.progressDescriptionLabel.text;
            _components.completeDescriptionLabel.text = "[" + metricDefinition.name + "] " + _components.completeDescriptionLabel.text;
        }
        
        // Starts at "0/goal" until PopulateStatuses supplies a record.
        _components.progressLabel.text = string.Format("{0}/{1}", 0, goalString);
        _components.progressFillImage.fillAmount = 0f;
        _components.completeContainer.SetActive(false);
        // A hidden achievement stays off here; PopulateActiveTier shows it only once its record is
        // complete.
        gameObject.SetActive(!achievementDefinition.meta.hidden);
        // The arrow is shown only when PopulateStatuses finds claimed earlier tiers.
        _components.arrowContainer.SetActive(false);
    }

    /// <summary>
    /// Reads records in array order, one per tier: leading complete-and-claimed tiers become
    /// complete-tier rows, and the first tier that is not both becomes the active tier and ends the
    /// loop. If every tier is claimed, the last one is shown as active.
    /// </summary>
    internal void PopulateStatuses(GetPlayerAchievementRecordResponse.Achievement[] achievements)
    {
        // Stored even during a claim, so UE_OnFadeClaimContainerComplete can apply the newest
        // records afterwards.
        _data.achievements = achievements;

        // While a claim is shown, a redraw from refreshed records would hide claimContainer once
        // the tier reads claimed, so drawing waits for the fade to finish.
        if (_data.claiming)
        {
            return;
        }

        // Removes rows from the previous call so repeated refreshes do not stack duplicates.
        ClearCompleteTiers();

        // A single-tier achievement is always shown as the active tier, whatever its state.
        if (achievements.Length == 1)
        {
            PopulateActiveTier(achievements[0]);
            return;
        }
        
        // E.g. records [T1 claimed, T2 claimed, T3 complete but unclaimed] give two complete-tier
        // rows and T3 active with its claim area; records [T1 claimed, T2 claimed] give one
        // complete row and T2 active as claimed.
        for (int i = 0; i < achievements.Length; i++)
        {
            GetPlayerAchievementRecordResponse.Achievement achievement = achievements[i];

            if (achievement.isComplete && achievement.isClaimed)
            {
                if (i == achievements.Length - 1)
                {
                    PopulateActiveTier(achievement);
                }
                else
                {
                    PopulateCompleteTier(achievement);

                    // This flag lets UE_Expand run; without claimed earlier tiers there is nothing
                    // to expand into.
                    _data.hasCompleteDefinitions = true;
                    _components.arrowContainer.SetActive(true);
                }
            }
            else
            {
                PopulateActiveTier(achievement);

                // Later tiers are not drawn at all until this one is claimed.
                break;
            }
        }
    }

    #endregion
    
    #region Serialized Fields

    [SerializeField] private Components _components;
    [SerializeField] private Data _data;
    [SerializeField] private Prefabs _prefabs;
    [SerializeField] private Events _events;

    #endregion

    [System.Serializable]
    private class Components
    {
        #region Serialized Fields

        [Space(15)]
        [SerializeField]
        internal TextMeshProUGUI progressTitleLabel;
        [SerializeField]
        internal TextMeshProUGUI progressDescriptionLabel;
        [SerializeField]
        internal TextMeshProUGUI progressLabel;
        [SerializeField]
        internal Image progressFillImage;
        [SerializeField]
        internal Image fillBackgroundColor;
        [SerializeField]
        internal Image leftSideImage;
        [Space(15)]
        [SerializeField]
        internal GameObject completeContainer;
        [SerializeField]
        internal TextMeshProUGUI completeTitleLabel;
        [SerializeField]
        internal TextMeshProUGUI completeDescriptionLabel;
        [SerializeField]
        internal Image completeBackgroundImage;
        [Space(15)]
        [SerializeField]
        internal GameObject claimContainer;
        [SerializeField]
        internal GameObject claimButton;
        [SerializeField]
        internal Image rewardImage;
        [SerializeField]
        internal TextMeshProUGUI rewardCountLabel;
        [SerializeField]
        internal GameObject rewardContainer;
        [SerializeField]
        internal RectTransform container;
        [SerializeField]
        internal RectTransform activeAchievementContainer;
        [SerializeField]
        internal RectTransform completeTierContainer;
        [SerializeField]
        internal GameObject arrowContainer;
        
        #endregion

        #region Fields
        
        /// <summary>
        /// Holds the instances created by PopulateCompleteTier; ClearCompleteTiers destroys them
        /// and empties the list.
        /// </summary>
        internal List<AchievementElementCompleteTier> achievementElementCompleteTiers = new List<AchievementElementCompleteTier>();
        
        #endregion
    }

    #region Fields

    /// <summary>
    /// id and kind come from the first definition, so they fail if PopulateDefinitions has not run
    /// or received an empty list.
    /// </summary>
    internal int id => _data.achievementDefinitions[0].id;
    internal string kind => _data.achievementDefinitions[0].kind;

    #endregion

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so while claiming is set both report true before the
    /// refreshed records arrive, and before that they follow the active record.
    /// </summary>
    internal bool isClaimed => _data.activeAchievement != null && _data.activeAchievement.isClaimed || _data.claiming;
    internal bool isComplete => _data.activeAchievement != null && _data.activeAchievement.isComplete || _data.claiming;
    internal int progress => _data.activeAchievement != null ? _data.activeAchievement.progress : 0;
    /// <summary>
    /// Divides progress by the goal of the active record's own tier, e.g. progress 30 against goal
    /// 120 gives 0.25; it returns 0 with no active record and is not clamped, so progress past the
    /// goal gives more than 1.
    /// </summary>
    internal float progressRatio
    {
        get
        {
            if (_data.activeAchievement == null)
            {
                return 0;
            }

            GetPlayerAchievementDefinitionsResponse.Definition achievementDefinition = ProgressionDataManager.GetDefinitionByTier(_data.achievementDefinitions, _data.activeAchievement.tier);

            return (float)_data.activeAchievement.progress / achievementDefinition.goal;
        }
    }
    
    [System.Serializable]
    private class Data
    {
        #region Serialized Fields

        /// <summary>
        /// Set at runtime by Characterize; it has no SerializeField, so Unity does not save it.
        /// </summary>
        internal AchievementCategory achievementCategory;
        /// <summary>
        /// Index into the current claim response's rewards for the reward now on screen.
        /// </summary>
        internal int rewardIndex;
        [SerializeField]
        internal AchievementColorData achievementColorData;
        [SerializeField]
        internal MetricFormattingData metricFormattingData;
        
        #endregion

        #region Fields

        internal List<GetPlayerAchievementDefinitionsResponse.Definition> achievementDefinitions;
        internal ClaimPlayerAchievementRewardsResponse claimPlayerAchievementRewardsResponse;
        internal GetPlayerMetricsDefinitionsResponse.Definition metricDefinition;
        internal GetPlayerAchievementRecordResponse.Achievement[] achievements;
        internal GetPlayerAchievementRecordResponse.Achievement activeAchievement;
        internal float expandCollapseTargetSize;
        /// <summary>
        /// Seconds; UpdateExpandCollapse divides by it, so it must be above zero.
        /// </summary>
        [SerializeField]
        internal float expandCollapseAnimationDuration;
        internal float expandCollapseAnimationProgress;
        /// <summary>
        /// Maps normalized time from 0 to 1 to the blend factor between the starting and target
        /// heights.
        /// </summary>
        [SerializeField]
        internal AnimationCurve expandCollapseScaleOverDuration;
        internal float expandCollapseStartingSize;
        internal bool animatingExpandCollapse;
        internal bool expanding;
        internal bool hasCompleteDefinitions;
        /// <summary>
        /// Set by ClaimOnServer and cleared by a failed request or by the end of the fade; while it
        /// is set, PopulateStatuses only stores records.
        /// </summary>
        internal bool claiming;

        #endregion
    }

    [System.Serializable]
    private class Prefabs
    {
        #region Serialized Fields

        [SerializeField] internal AchievementElementCompleteTier achievementElementCompleteTier;

        #endregion
    }

    [System.Serializable]
    private class Events
    {
        #region Serialized Fields

        [SerializeField] internal UnityEngine.Events.UnityEvent onShowReward;
        [SerializeField] internal UnityEngine.Events.UnityEvent onFadeClaimContainer;
        [SerializeField] internal UnityEngine.Events.UnityEvent onExpand;
        [SerializeField] internal UnityEngine.Events.UnityEvent onCollapse;
        
        #endregion
    }

    /// <summary>
    /// Placeholder in definition descriptions that is replaced by the formatted goal;
    /// AchievementPopup uses it too.
    /// </summary>
    internal const string GOAL_STRING_REPLACEMENT_KEY = "[GOAL]";

    #region Methods: Auxiliary

    /// <summary>
    /// Destroy takes effect at the end of the frame, but the list is emptied now, so rows created
    /// afterwards are tracked on their own.
    /// </summary>
    private void ClearCompleteTiers()
    {
        foreach (AchievementElementCompleteTier achievementElementCompleteTier in _components.achievementElementCompleteTiers)
        {
            Destroy(achievementElementCompleteTier.gameObject);
        }

        _components.achievementElementCompleteTiers.Clear();
    }

    /// <summary>
    /// Sets the record that isClaimed, isComplete, progress and progressRatio read, then redraws
    /// the texts, fill and claim area from that tier's definition.
    /// </summary>
    private void PopulateActiveTier(GetPlayerAchievementRecordResponse.Achievement achievement)
    {
        _data.activeAchievement = achievement;

        GetPlayerAchievementDefinitionsResponse.Definition achievementDefinition = ProgressionDataManager.GetDefinitionByTier(_data.achievementDefinitions, achievement.tier);
        GetPlayerMetricsDefinitionsResponse.Definition metricDefinition = ProgressionDataManager.GetMetricDefinitionByAchievementDefinition(achievementDefinition);

        string goalString = _data.metricFormattingData.Format(metricDefinition.name, achievementDefinition.goal);
        string progressString = _data.metricFormattingData.Format(metricDefinition.name, achievement.progress);
        string descriptionString = achievementDefinition.content.en.desc.Replace(GOAL_STRING_REPLACEMENT_KEY, goalString);

        _components.progressTitleLabel.text = achievementDefinition.content.en.title;
        _components.progressDescriptionLabel.text = descriptionString;
        _components.completeTitleLabel.text = achievementDefinition.content.en.title;
        _components.completeDescriptionLabel.text = descriptionString;

        if (LoginManager.isAdmin)
        {
            _components.progressDescriptionLabel.text = "[" + metricDefinition.name + "] " + _components.progressDescriptionLabel.text;
            _components.completeDescriptionLabel.text = "[" + metricDefinition.name + "] " + _components.completeDescriptionLabel.text;
        }

        _components.progressLabel.text = progressString + "/" + goalString;
        // E.g. progress 30 against goal 120 fills a quarter of the bar.
        _components.progressFillImage.fillAmount = (float)achievement.progress / achievementDefinition.goal;
        _components.completeContainer.SetActive(achievement.isComplete);

        // A hidden achievement appears only when complete; a visible one keeps the visibility it
        // already has.
        if (achievementDefinition.meta.hidden)
        {
            gameObject.SetActive(achievement.isComplete);
        }

        // The claim area appears only for a tier that is complete and not yet claimed; the button
        // is re-enabled because UE_Claim hides it.
        _components.claimContainer.SetActive(achievement.isComplete && !achievement.isClaimed);
        _components.claimButton.SetActive(true);
    }

    /// <summary>
    /// Adds one row under completeTierContainer for a claimed earlier tier, showing its description
    /// with the goal filled in and tinted by this row's category, which Characterize must already
    /// have set.
    /// </summary>
    private void PopulateCompleteTier(GetPlayerAchievementRecordResponse.Achievement achievement)
    {
        GetPlayerAchievementDefinitionsResponse.Definition achievementDefinition = ProgressionDataManager.GetDefinitionByTier(_data.achievementDefinitions, achievement.tier);
        GetPlayerMetricsDefinitionsResponse.Definition metricDefinition = ProgressionDataManager.GetMetricDefinitionByAchievementDefinition(achievementDefinition);

        string goalString = _data.metricFormattingData.Format(metricDefinition.name, achievementDefinition.goal);
        string descriptionString = achievementDefinition.content.en.desc.Replace(GOAL_STRING_REPLACEMENT_KEY, goalString);
        
        AchievementElementCompleteTier achievementElementCompleteTier = Instantiate(_prefabs.achievementElementCompleteTier.gameObject, _components.completeTierContainer, false).GetComponent<AchievementElementCompleteTier>();

        achievementElementCompleteTier.Populate(descriptionString, _data.achievementCategory);

        _components.achievementElementCompleteTiers.Add(achievementElementCompleteTier);
    }

    private void Characterize(string kind)
    {
        // kind is run through UGen.ToUppercaseFirst before parsing, so it must match an enum
        // member name after that conversion.
        _data.achievementCategory = (AchievementCategory) System.Enum.Parse(typeof(AchievementCategory), (UGen.ToUppercaseFirst(kind)));

        // The color asset needs an entry for this category, because its colors are read right
        // away.
        AchievementColorData.ColorData colorData = _data.achievementColorData.GetColorDataByCategory(_data.achievementCategory);

        _components.progressFillImage.color = colorData.solidColor;
        _components.completeBackgroundImage.color = colorData.solidColor;
        _components.leftSideImage.color = colorData.solidColor;
        _components.fillBackgroundColor.color = colorData.paleColor;
    }

    /// <summary>
    /// Adds the frame time and clamps it to the duration, maps the normalized time through the
    /// curve, and lerps the container height from start to target. E.g. with a 0.25 s duration, 0.1
    /// s gives 0.4; with a linear curve from 100 to 300 the height is 180.
    /// </summary>
    private void UpdateExpandCollapse()
    {
        if (!_data.animatingExpandCollapse)
        {
            return;
        }

        _data.expandCollapseAnimationProgress += Time.deltaTime;
        _data.expandCollapseAnimationProgress = Mathf.Clamp(_data.expandCollapseAnimationProgress, 0f, _data.expandCollapseAnimationDuration);

        float evaluate = _data.expandCollapseAnimationProgress / _data.expandCollapseAnimationDuration;
        evaluate = _data.expandCollapseScaleOverDuration.Evaluate(evaluate);

        Vector2 size = _components.container.sizeDelta;
        size.y = Mathf.Lerp(_data.expandCollapseStartingSize, _data.expandCollapseTargetSize, evaluate);
        _components.container.sizeDelta = size;

        // Rebuilds the profile view's layout on every step so the rows below follow the changing
        // height.
        SingleWindow<PersonalProfileView>.instance.achievementView.RebuildLayout();

        // Stops when progress equals the duration exactly, which the clamp above brings about on
        // the last frame.
        _data.animatingExpandCollapse = !_data.expandCollapseAnimationDuration.Equals(_data.expandCollapseAnimationProgress);
    }

    #endregion

    #region Methods: Public

    /// <summary>
    /// Shows the row whatever its category or hidden flag.
    /// </summary>
    internal void SetActive()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the row only when its category, set by Characterize, matches the filter.
    /// </summary>
    internal void SetActiveByCategory(AchievementCategory achievementCategory)
    {
        gameObject.SetActive(_data.achievementCategory == achievementCategory);
    }

    #endregion

    #region Methods: Private

    private void ShowReward()
    {
        // rewardIndex starts at 0 for each claim's response and is stepped by
        // UE_OnDisplayRewardComplete.
        PackageYield packageYield = _data.claimPlayerAchievementRewardsResponse.rewards[_data.rewardIndex];

        _components.rewardImage.sprite = MarketplaceController.instance.marketplaceItemData.GetItemIcon(packageYield.kind);
        _components.rewardCountLabel.text = packageYield.quantity.ToString();

        _events.onShowReward.Invoke();

        _components.rewardContainer.SetActive(true);
    }

    private void ClaimOnServer()
    {
        // Set before the request so that refreshes arriving meanwhile are only stored.
        _data.claiming = true;

        // The claim path is built from the login ugid and the active record's achievement and
        // tier.
        u.Server.Send<ClaimPlayerAchievementRewardsResponse>(string.Format(
                "player/{0}/achievement/{1}/tier/{2}/claim", LoginManager.ugid, _data.activeAchievement.achievement, _data.activeAchievement.tier),
                (ClaimPlayerAchievementRewardsResponse data) =>
                {
                    // Stored for UE_OnDisplayRewardComplete, which steps through its rewards.
                    _data.claimPlayerAchievementRewardsResponse = data;
                    _data.rewardIndex = 0;
                    
                    ShowReward();

                    // This refresh arrives while claiming is still set, so PopulateStatuses stores
                    // it until the fade ends.
                    SingleWindow<PersonalProfileView>.instance.achievementView.RefreshFromServer();
                    MarketplaceController.instance.RefreshAfterClaim();
                }, (ErrorMap errorMap) =>
                {
                    // A failed claim lets refreshes in again and gives the button back for a retry.
                    _data.claiming = false;
                    _components.claimButton.SetActive(true);
                }, false);
    }

    #endregion

    #region Unity Editor Callable: UE_

    /// <summary>
    /// The button is hidden first so a second press cannot send another claim while the request is
    /// open; the analytics event is logged without waiting for the result.
    /// </summary>
    public void UE_Claim()
    {
        _components.claimButton.SetActive(false);

        ClaimOnServer();

        UGen.GALogEvent("AchievementClaimed", AnalyticsEventFlags.None);
    }

    /// <summary>
    /// Called after each reward display ends. It steps to the next reward, or after the last one
    /// hides the reward area and starts the fade, e.g. with 3 rewards the third call reaches index
    /// 3 and fades.
    /// </summary>
    public void UE_OnDisplayRewardComplete()
    {
        _data.rewardIndex++;

        if (_data.rewardIndex >= _data.claimPlayerAchievementRewardsResponse.rewards.Length)
        {
            _components.rewardContainer.SetActive(false);
            _events.onFadeClaimContainer.Invoke();
        }
        else
        {
            ShowReward();
        }
    }

    public void UE_OnFadeClaimContainerComplete()
    {
        // Applies the records stored during the claim, then re-sorts; claiming is cleared first
        // so the redraw is not skipped.
        _data.claiming = false;
        PopulateStatuses(_data.achievements);

        SingleWindow<PersonalProfileView>.instance.achievementView.SortAchievements();

        _components.claimContainer.SetActive(false);
    }

    /// <summary>
    /// Switches between collapsed, where the container height equals the active part's, and
    /// expanded, which adds the complete-tier height. E.g. with active 120 and tiers 200, a
    /// container at 120 grows to 320, and one at any other height shrinks to 120. It does nothing
    /// without claimed tiers or during an animation.
    /// </summary>
    public void UE_Expand()
    {
        if (!_data.hasCompleteDefinitions)
        {
            return;
        }

        if (_data.animatingExpandCollapse)
        {
            return;
        }

        _data.animatingExpandCollapse = true;

        _data.expandCollapseAnimationProgress = 0f;
        _data.expandCollapseStartingSize = _components.container.sizeDelta.y;

        // Exact float equality picks the direction, so any height other than the active part's
        // counts as expanded.
        _data.expanding = _components.activeAchievementContainer.sizeDelta.y.Equals(_components.container.sizeDelta.y);
        _data.expandCollapseTargetSize = _data.expanding ? _components.completeTierContainer.sizeDelta.y + _components.activeAchievementContainer.sizeDelta.y : _components.activeAchievementContainer.sizeDelta.y;

        if (_data.expanding)
        {
            _events.onExpand.Invoke();
        }
        else
        {
            _events.onCollapse.Invoke();
        }
    }

    #endregion
}
