/*
 * Fills one goal element with the goal title, a progress label, a progress bar ratio and a
 * completion marker, skipping any part the prefab leaves unassigned.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Displays a single quest goal
/// </summary>
internal sealed class QuestViewQuestGoal : MonoBehaviour
{
    [SerializeField] private Components _components;

    internal void Populate(GetPlayerQuestsResponse.SimpleQuest.Goal goal)
    {
        if(_components.taskLabel != null)
        {
            _components.taskLabel.text = goal.title;
        }

        if(_components.progressLabel != null)
        {
            // Progress 3 of 5 shows "3/5"; once progress reaches or passes the goal, the label
            // shows "COMPLETE".
            _components.progressLabel.text = goal.progress < goal.goal
                                                 ? string.Format("{0}/{1}",
                                                                 goal.progress,
                                                                 goal.goal)
                                                 : "COMPLETE";
        }

        if(_components.taperedRectangleProgressBar != null)
        {
            // Float division, so 3 of 5 gives 0.6.
            _components.taperedRectangleProgressBar.value = goal.progress / (float) goal.goal;
        }

        if(_components.completeMarker != null)
        {
            // The marker needs exact equality, unlike the label, which switches at progress equal
            // to or above the goal.
            _components.completeMarker.SetActive(goal.progress == goal.goal);
        }
    }

    [Serializable]
    private class Components
    {
        [SerializeField] internal TextMeshProUGUI                  taskLabel;
        [SerializeField] internal TextMeshProUGUI                  progressLabel;
        [SerializeField] internal TaperedRectangleProgressBar      taperedRectangleProgressBar;
        [SerializeField] internal GameObject                       completeMarker;
    }
}
