/*
 * Runs the quest window. Push records a start time under the current outpost's enter event, and
 * Pop logs exit events against those keys for every outpost type before refreshing navigation
 * alerts. Populate rebuilds the list from a quest array. It first compares incoming quests with
 * the existing items so changed goal progress raises popups. It then destroys the spawned items,
 * routes a started directed quest into the fixed masterQuest element, instantiates the rest and
 * reorders them by state. HasClaimable reports whether anything complete is still unclaimed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using TMPro;
using EvviNex.TRoutines;
using Unity.Mathematics;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Window listing the player's quests
/// </summary>
public class QuestView : SingleWindow<QuestView>
{
    [SerializeField] private Components _components;
    [SerializeField] private Prefabs    _prefabs;

    internal QuestClaimView questClaimView
    {
        get { return _components.questClaimView; }
    }

    public override void Pop()
    {
        base.Pop();
        // Each call pairs an exit event with an enter key; the three PvP outpost types all use the
        // Backyard names.
        UGen.GALogTimedEventByOutpostType("QuestsExitToyBox",
                                          "QuestsEnterToyBox",
                                          OvermapOutpostType.Toybox,
                                          false);
        UGen.GALogTimedEventByOutpostType("QuestsExitCommons",
                                          "QuestsEnterCommons",
                                          OvermapOutpostType.Commons,
                                          false);
        UGen.GALogTimedEventByOutpostType("QuestsExitFinders",
                                          "QuestsEnterFinders",
                                          OvermapOutpostType.Discovery,
                                          false);
        UGen.GALogTimedEventByOutpostType("QuestsExitSpeedway",
                                          "QuestsEnterSpeedway",
                                          OvermapOutpostType.Movement,
                                          false);

        UGen.GALogTimedEventByOutpostType("QuestsExitBackyard",
                                          "QuestsEnterBackyard",
                                          OvermapOutpostType.PVP_0,
                                          false);
        UGen.GALogTimedEventByOutpostType("QuestsExitBackyard",
                                          "QuestsEnterBackyard",
                                          OvermapOutpostType.PVP_1,
                                          false);
        UGen.GALogTimedEventByOutpostType("QuestsExitBackyard",
                                          "QuestsEnterBackyard",
                                          OvermapOutpostType.PVP_2,
                                          false);

        HUDBehaviour<NavigationPanel>.instance.RefreshAlerts();
    }

    public override void Push(bool isModal = false)
    {
        base.Push(isModal);
        // Only the first matching outpost type sets a start time, and PvP is checked before the
        // others. If none match, no enter time is set here, though EntryInQuests is still logged.
        if(GameStateManager.IsPvPOutpost)
        {
            UGen.SetEventTime("QuestsEnterBackyard");
        }
        else if(GameStateManager.IsToyboxOutpost)
        {
            UGen.SetEventTime("QuestsEnterToyBox");
        }
        else if(GameStateManager.IsCommonsOutpost)
        {
            UGen.SetEventTime("QuestsEnterCommons");
        }
        else if(GameStateManager.IsDiscoveryOutpost)
        {
            UGen.SetEventTime("QuestsEnterFinders");
        }
        else if(GameStateManager.IsMovementOutpost)
        {
            UGen.SetEventTime("QuestsEnterSpeedway");
        }
        UGen.GALogEvent("EntryInQuests");
    }

    /// <summary>
    /// Odin's Button attribute exposes this in the inspector so QuestsDefinitions can be called by
    /// hand.
    /// </summary>
    [Button]
    private void PullQuestsFromServer()
    {
        ProgressionDataManager.QuestsDefinitions();
    }

    internal void Populate(GetPlayerQuestsResponse.SimpleQuest[] simpleQuests)
    {
        // This pass runs before Clear so the old items can compare their stored progress with the
        // new data. QuestViewQuest.Compare copies changed progress in and raises a QuestPopup for
        // each changed goal.
        foreach(GetPlayerQuestsResponse.SimpleQuest simpleQuest in simpleQuests)
        {
            if(simpleQuest.isDirected && _components.masterQuest != null &&
               _components.masterQuest.simpleQuest != null && _components.masterQuest.Compare(simpleQuest) )
            {
                // A changed directed quest ends the whole scan, so quests after it in the array
                // are not compared.
                break;
            }

            foreach(QuestViewQuest quest in _components.quests)
            {
                if(quest.Compare(simpleQuest) )
                {
                    // Exits only the inner loop, so the next incoming quest is still compared.
                    break;
                }
            }
        }
        // Clear destroys only instantiated items; masterQuest is a fixed element and is
        // repopulated instead.
        Clear();
        
        var masterQuestActive = false;
        foreach(GetPlayerQuestsResponse.SimpleQuest simpleQuest in simpleQuests)
        {
            if(simpleQuest.isDirected)
            {
                // When several directed quests are present, the last one in the array decides
                // masterQuestActive.
                masterQuestActive = simpleQuest.isStarted;
            }
            // Non-directed quests are always created; a directed quest is created only when
            // started, and CreateQuest routes it to masterQuest.
            if(simpleQuest.isDirected == false || masterQuestActive)
            {
                CreateQuest(simpleQuest);
            }
        }

        // Exactly one of the inactive placeholder and masterQuest is active.
        _components.inactiveMasterQuestContainer.SetActive(masterQuestActive == false);
        _components.masterQuest.gameObject.SetActive(masterQuestActive);
        Sort();
    }
    private void CreateQuest(GetPlayerQuestsResponse.SimpleQuest simpleQuest)
    {
        // A started directed quest fills masterQuest rather than spawning a prefab instance, and
        // it is not added to the quests list.
        if(simpleQuest.isDirected
        && simpleQuest.isStarted)
        {
            _components.masterQuest.Populate(simpleQuest);
            return;
        }

        QuestViewQuest quest = Instantiate(_prefabs.questViewQuest
                                                   .gameObject,
                                           _components.questContainer)
              .GetComponent<QuestViewQuest>();
        quest.Populate(simpleQuest);
        // Claimed quests show the countdown timer in place of their goal and rewards.
        if(simpleQuest.isClaimed)
        {
            quest.ShowQuestTimer();
        }
        _components.quests.Add(quest);
    }

    internal void StartMasterQuest()
    {
        // Looks up the directed quest in ProgressionDataManager's stored response and asks to
        // start it; with no directed quest it does nothing.
        GetPlayerQuestsResponse.SimpleQuest directSimpleQuest = ProgressionDataManager
                                                               .getPlayerQuestsResponse
                                                               .GetDirectSimpleQuest();
        if(directSimpleQuest == null)
        {
            return;
        }

        ProgressionDataManager.QuestStartMaster(directSimpleQuest.id);
    }
    private void Clear()
    {
        foreach(QuestViewQuest quest in _components.quests)
        {
            Destroy(quest.gameObject);
        }
        _components.quests.Clear();
    }

    /// <summary>
    /// Orders items as claimable completed, then incomplete by descending completion ratio, then
    /// claimed. siblingIndex starts at 3 and is pre-incremented, so the first item lands at index
    /// 4. With two claimable, one incomplete and one claimed item, the claimable ones take 4 and 5,
    /// the incomplete one 6 and the claimed one 7.
    /// </summary>
    private void Sort()
    {
        List<QuestViewQuest> claimed = new List<QuestViewQuest>();
        List<QuestViewQuest> claimableCompleted = new List<QuestViewQuest>();
        List<QuestViewQuest> incompleted = new List<QuestViewQuest>();
        foreach(var quest in _components.quests)
        {
            // isClaimed includes a claim made locally through UE_Claim, so a just-claimed quest
            // already sorts last.
            if(quest.isClaimed)
            {
                claimed.Add(quest);
                continue;
            }

            if(quest.isComplete && quest.isClaimed == false)
            {
                claimableCompleted.Add(quest);
                continue;
            }

            // Everything neither claimed nor complete lands here. completionRatio is total
            // progress over total goal targets, so higher ratios come first.
            incompleted.Add(quest);
        }
        var siblingIndex = 3;
        incompleted = incompleted.OrderByDescending(p => p.completionRatio).ToList();
        foreach(QuestViewQuest claimableCompletedQuest in claimableCompleted)
        {
            var t = claimableCompletedQuest.gameObject.transform;
            t.SetSiblingIndex(++siblingIndex);
        }

        foreach(QuestViewQuest incompletedQuest in incompleted)
        {
            incompletedQuest.gameObject.transform.SetSiblingIndex(++siblingIndex);
        }

        foreach(QuestViewQuest claimedQuest in claimed)
        {
            var t = claimedQuest.gameObject.transform;
            t.SetSiblingIndex(++siblingIndex);
        }
    }

    internal bool HasClaimable()
    {
        // The master quest counts only once it holds quest data, which CreateQuest gives it.
        if(_components.masterQuest != null && _components.masterQuest.simpleQuest != null && _components.masterQuest.isComplete &&
           _components.masterQuest.isClaimed == false)
        {
            return true;
        }

        foreach(var quest in _components.quests)
        {
            if(quest.isComplete && quest.isClaimed == false)
            {
                return true;
            }
        }

        return false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Calls QuestsDefinitions each time the window is enabled.
        ProgressionDataManager.QuestsDefinitions();
    }

    [Serializable]
    private class Components
    {
        [SerializeField] internal QuestClaimView          questClaimView;
        [SerializeField] internal RectTransform           questContainer;
        /// <summary>
        /// Not serialised; it holds only the prefab instances that CreateQuest adds and Clear
        /// destroys.
        /// </summary>
        internal                  List<QuestViewQuest>    quests = new List<QuestViewQuest>();
        [SerializeField] internal QuestViewQuest          masterQuest;
        [SerializeField] internal GameObject              inactiveMasterQuestContainer;
    }

    [Serializable]
    private class Prefabs
    {
        [SerializeField] internal QuestViewQuest          questViewQuest;
    }
}
