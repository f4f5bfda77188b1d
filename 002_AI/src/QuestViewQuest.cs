/*
 * Binds one quest's data to a list item and handles its buttons. Populate destroys earlier goal
 * and reward children, sets button visibility and the goal display, and spawns reward elements
 * through a coroutine that waits for reward definitions and the marketplace. Compare lets
 * QuestView push fresh progress into the stored quest and raise popups. UE_Claim and UE_BonusClaim
 * send claim requests and open QuestView's claim ceremony with reward icons and counts. Update
 * keeps a countdown to the next UTC midnight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using EvviNex.TRoutines;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Applies quest data to the element prefab
/// </summary>
internal sealed class QuestViewQuest : MonoBehaviour
{
    internal GetPlayerQuestsResponse.SimpleQuest simpleQuest
    {
        get { return _data.simpleQuest; }
    }
    
    internal float completionRatio
    {
        get { return GetCompletionRatio(); }
    }
    
    /// <summary>
    /// Combines the quest data's flag with the local claimed flag that UE_Claim sets, so a claim
    /// made here counts before the quest data says so.
    /// </summary>
    internal bool isClaimed
    {
        get { return _data.simpleQuest.isClaimed || _data.claimed; }
    }
    
    internal bool isComplete
    {
        get { return _data.simpleQuest.isComplete; }
    }

    [SerializeField] private Components _components;
    [SerializeField] private Prefabs    _prefabs;
    [SerializeField] private Data       _data;

    /// <summary>
    /// Returns false when the ids differ. Goals are matched by index, so the stored quest needs at
    /// least as many goals as the incoming one.
    /// </summary>
    internal bool Compare(GetPlayerQuestsResponse.SimpleQuest simpleQuest)
    {
        if(simpleQuest.id != _data.simpleQuest.id)
            return false;

        bool hasProgressChanges = false;
        for(int i = 0; i < simpleQuest.goals.Count; i++)
        {
            if(simpleQuest.goals[i].progress != _data.simpleQuest.goals[i].progress)
            {
                hasProgressChanges = true;
                // The stored quest is updated in place, so the same change is not reported again
                // on a later comparison.
                _data.simpleQuest.goals[i].progress = simpleQuest.goals[i].progress;
                QuestPopup.instance.Show(simpleQuest, simpleQuest.goals[i]);
            }
        }

        return hasProgressChanges;
    }

    internal void Populate(GetPlayerQuestsResponse.SimpleQuest simpleQuest)
    {
        _components.dismissContainer.SetActive(false);
        // The dismiss option is offered only for non-directed quests while dailyQuestDismissals is
        // above zero.
        _components.dismissContainer.SetActive(simpleQuest.isDirected == false && SettingsManager.dailyQuestDismissals > 0);

        // Removes goal and reward children from an earlier Populate so repeated calls do not stack
        // them.
        Clear();

        // Claim needs an unclaimed, complete quest with at least one reward; the bonus button
        // checks ad_rewards instead.
        _components.claimButton.SetActive(simpleQuest.isClaimed == false
                                          && simpleQuest.isComplete
                                          && simpleQuest.rewards.Length > 0);
        if(_components.bonusClaimButton != null)
        {
            _components.bonusClaimButton
                       .SetActive(simpleQuest.isClaimed == false
                                  && simpleQuest.isComplete
                                  && simpleQuest.ad_rewards.Length > 0);
        }

        // Resets to the reward view; QuestView calls ShowQuestTimer afterwards for claimed quests
        // to switch to the timer.
        if(_components.rewardParent != null)
        {
            _components.rewardParent.SetActive(true);
        }
        if(_components.timerParent != null)
        {
            _components.timerParent.SetActive(false);
        }

        _data.simpleQuest = simpleQuest;

        // Two or more goals get one spawned element each and the single-goal element is hidden.
        // One goal uses the single element, and zero goals hide it.
        if(simpleQuest.goals.Count > 1)
        {
            foreach(GetPlayerQuestsResponse.SimpleQuest.Goal goal in simpleQuest.goals)
            {
                CreateGoal(goal);
            }
            _components.singleGoal.gameObject.SetActive(false);
        }
        else
        {
            _components.singleGoal.gameObject
                       .SetActive(simpleQuest.goals.Count > 0);
            if(simpleQuest.goals.Count > 0)
            {
                _components.singleGoal.Populate(simpleQuest.goals[0]);
            }
        }

        foreach(int reward in simpleQuest.rewards)
        {
            CreateReward(reward);
        }
    }

    internal void ShowQuestTimer()
    {
        _components.singleGoal.gameObject.SetActive(false);
        _components.rewardParent.SetActive(false);
        _components.timerParent.SetActive(true);
    }


    private void CreateReward(int id)
    {
        TRoutine.Start(CreateRewardRoutine(id), true);
    }
    /// <summary>
    /// Polls once per frame until reward definitions and the MarketplaceController instance both
    /// exist, then spawns the element.
    /// </summary>
    private IEnumerator CreateRewardRoutine(int id)
    {
        while(ProgressionDataManager.IsRewardDefinitionsResponseNull || MarketplaceController.IsInstanceNull)
            yield return null;

        QuestViewQuestReward questViewQuestReward = Instantiate(_prefabs.questViewQuestReward
                                                                        .gameObject,
                                                                _components.rewardContainer)
                          .GetComponent<QuestViewQuestReward>();
        // The element is tracked before the definition lookup, so an id with no definition still
        // leaves an empty element that the next Clear destroys.
        _components.questViewQuestRewards.Add(questViewQuestReward);
        RewardDefinition rewarddef = ProgressionDataManager.GetRewardDefinitionById(id);
        if (rewarddef == null)
        {
            Debug.LogError($"QuestViewQuest::CreateRewardRoutine -- Missing Reward Definition! Reward id: {id}, Quest id: {_data.simpleQuest.id}");
            yield break;
        }

        // The icon is looked up by the reward's kind and count in the marketplace item data, and
        // the same count becomes the label.
        Sprite icon = MarketplaceController.instance.marketplaceItemData.GetKindIcon(rewarddef.kind, rewarddef.count);
        questViewQuestReward.Populate(icon, rewarddef.count.ToString());
    }
    /// <summary>
    /// Builds parallel sprite and count arrays, one entry per reward id in order, which
    /// QuestClaimView then steps through.
    /// </summary>
    private void ShowCeremonyScreen(int[] rewards)
    {
        List<Sprite> spritesToShow = new List<Sprite>();
        List<int>    countsToShow = new List<int>();
        foreach(var reward in rewards)
        {
            RewardDefinition rewardDefinition = ProgressionDataManager.GetRewardDefinitionById(reward);
            var icon = MarketplaceController.instance
                                            .marketplaceItemData
                                            .GetKindIcon(rewardDefinition.kind,
                                                         rewardDefinition.count);
            spritesToShow.Add(icon);
            countsToShow.Add(rewardDefinition.count);
        }
        QuestView.instance.questClaimView.Show(spritesToShow.ToArray(),
                                               countsToShow.ToArray());
    }

    private void Clear()
    {
        foreach(QuestViewQuestReward reward in _components.questViewQuestRewards)
        {
            Destroy(reward.gameObject);
        }
        _components.questViewQuestRewards.Clear();

        foreach(QuestViewQuestGoal questQuestGoal in _components.questViewQuestGoals)
        {
            Destroy(questQuestGoal.gameObject);
        }
        _components.questViewQuestGoals.Clear();
    }
    private void CreateGoal(GetPlayerQuestsResponse.SimpleQuest.Goal goal)
    {
        // Passing false keeps the prefab's local position, rotation and scale under goalContainer
        // instead of preserving its world placement.
        QuestViewQuestGoal questViewQuestGoal =
            Instantiate(_prefabs.questViewQuestGoal.gameObject,
                        _components.goalContainer,
                        false)
               .GetComponent<QuestViewQuestGoal>();
        questViewQuestGoal.Populate(goal);

        _components.questViewQuestGoals.Add(questViewQuestGoal);
    }

    /// <summary>
    /// Subscribed in UE_BonusClaim; once AdManager reports the ad complete, it opens the ceremony
    /// with the ad rewards.
    /// </summary>
    private void BonusClaimOnCallback()
    {
        ShowCeremonyScreen(_data.simpleQuest.ad_rewards);
    }

    public void UE_Dismiss()
    {
        // Hides the dismiss option before sending the dismissal for this quest id.
        _components.dismissContainer.SetActive(false);
        ProgressionDataManager.QuestDismiss(_data.simpleQuest.id);
    }
    public void UE_Claim()
    {
        // The button is hidden first so it cannot be pressed again for this quest.
        _components.claimButton.SetActive(false);
        ProgressionDataManager.QuestClaim(_data.simpleQuest.id);
        ShowCeremonyScreen(_data.simpleQuest.rewards);
        if(_data.simpleQuest.isDirected)
        {
            UGen.GALogEvent("MasterQuestClaimed");
        }
        else
        {
            UGen.GALogEvent("QuestClaimed");
        }
        // Sets the local claimed flag so isClaimed is true from now on, whatever the stored quest
        // data says.
        _data.claimed = true;
    }
    public void UE_BonusClaim()
    {
        _components.bonusClaimButton.SetActive(false);
        ProgressionDataManager.QuestClaim(_data.simpleQuest.id, true);
        // The completion callback is subscribed before the ad is shown, and the claim request has
        // already been sent before the ad plays.
        AdManager.instance.SubscribeOnAdComplete(BonusClaimOnCallback);
        AdManager.instance.ShowDynamicRewardedAd(AdManager.AdKind.quest);
        // For a bonus claim, only directed quests log an analytics event.
        if(_data.simpleQuest.isDirected)
        {
            UGen.GALogEvent("MasterQuestClaimed");
        }
    }

    void Update()
    {
        if (_components.timerText == null)
        {
            return;
        }
        DateTime currTime = DateTime.UtcNow;
        int hour = 0;
        int minutes = 0;
        int seconds = 0;
        // Computes the time left until the next UTC midnight each frame. At 22:15:30 UTC this
        // gives 1 hour, 44 minutes and 29 seconds, shown as "01:44:29"; at 00:00:00 it shows
        // "23:59:59".
        hour = 24 - currTime.Hour - 1;
        minutes = 60 - currTime.Minute - 1;
        seconds = 60 - currTime.Second - 1;

        // The total stays under a day, so the Hours component alone is enough for the label.
        timeUntilMidnight = TimeSpan.FromSeconds(seconds + minutes * 60 + hour * 3600);

        string timerLabel = string.Format("{0:D2}:{1:D2}:{2:D2}",
                                    timeUntilMidnight.Hours,
                                    timeUntilMidnight.Minutes,
                                    timeUntilMidnight.Seconds);

        _components.timerText.SetText(timerLabel);
    }

    /// <summary>
    /// Sums goal targets and progress across every goal, so goals at 2 of 4 and 1 of 6 give 3 / 10
    /// = 0.3. With no goals this is 0 / 0, which is NaN.
    /// </summary>
    private float GetCompletionRatio()
    {
        float max = 0;
        float current = 0;
        foreach(GetPlayerQuestsResponse.SimpleQuest.Goal goal in _data.simpleQuest.goals)
        {
            max += goal.goal;
            current += goal.progress;
        }
        return current / max;
    }

    [Serializable]
    private class Components
    {
        [SerializeField] internal GameObject                       claimButton;
        [SerializeField] internal GameObject                       bonusClaimButton;
        [SerializeField] internal RectTransform                    rewardContainer;
        [SerializeField] internal GameObject                       rewardParent;
        [SerializeField] internal RectTransform                    goalContainer;
        [SerializeField] internal GameObject                       dismissContainer;
        [SerializeField] internal GameObject                       timerParent;
        [SerializeField] internal TextMeshProUGUI                  timerText;
        [SerializeField] internal QuestViewQuestGoal               singleGoal;
        /// <summary>
        /// Runtime-only lists of spawned children, emptied by Clear.
        /// </summary>
        internal List<QuestViewQuestReward>                        questViewQuestRewards = new List<QuestViewQuestReward>();
        internal List<QuestViewQuestGoal>                          questViewQuestGoals = new List<QuestViewQuestGoal>();
    }

    [Serializable]
    private class Prefabs
    {
        [SerializeField] internal QuestViewQuestGoal               questViewQuestGoal;
        [SerializeField] internal QuestViewQuestReward             questViewQuestReward;
    }

    [Serializable]
    private class Data
    {
        internal GetPlayerQuestsResponse.SimpleQuest simpleQuest;
        internal bool claimed;
    }

    /// <summary>
    /// Holds the last countdown computed by Update.
    /// </summary>
    TimeSpan timeUntilMidnight;
}
