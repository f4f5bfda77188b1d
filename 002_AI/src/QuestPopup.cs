/*
 * Shows a popup for one goal of a quest, switching between completed and in-progress layouts and
 * between directed and generic quest contents, and activates the container last. Nothing is shown
 * until the user is activated and the NUX has finished. QuestViewQuest.Compare calls it for each
 * goal whose progress changed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

internal sealed class QuestPopup : SingleMonoBehaviour<QuestPopup>
{
    [SerializeField] private Components _components;

    internal void Show(GetPlayerQuestsResponse.SimpleQuest   simpleQuest,
                       GetPlayerQuestsResponse.SimpleQuest.Goal goal)
    {
        if(LoginManager.user.isActivated == false
        || NUXManager.instance.isFinished == false)
            return;

        Debug.LogError("DEVV GetPlayerQuestsResponse");

        // Exactly one of the two containers is active: the complete one when progress equals the
        // goal, the goal layout otherwise.
        _components.completeContainer
                   .SetActive(goal.progress == goal.goal);
        _components.goalContainer
                   .SetActive(goal.progress != goal.goal);

        if(_components.progressLabel != null)
        {
            // Progress 3 of goal 5 shows "3/5".
            _components.progressLabel.text = string.Format("{0}/{1}",
                                                            goal.progress,
                                                            goal.goal);
        }

        if(_components.taperedRectangleProgressBar != null)
        {
            // The cast makes this a float division, so 3 of 5 gives 0.6; a goal of 0 gives NaN or
            // infinity.
            _components.taperedRectangleProgressBar.value = goal.progress / (float) goal.goal;
        }

        _components.directedQuestContents
                   .SetActive(simpleQuest.isDirected);

        _components.genericQuestContents
                   .SetActive(simpleQuest.isDirected == false);

        _components.taskLabel.text = goal.title;

        // The container is turned on only after every label and section has been set.
        _components.container.SetActive(true);
    }

    [System.Serializable]
    private class Components
    {
        [SerializeField] internal GameObject                           container;
        [SerializeField] internal TextMeshProUGUI                      taskLabel;
        [SerializeField] internal TextMeshProUGUI                      progressLabel;
        [SerializeField] internal TaperedRectangleProgressBar          taperedRectangleProgressBar;
        [SerializeField] internal GameObject                           directedQuestContents;
        [SerializeField] internal GameObject                           genericQuestContents;
        [SerializeField] internal GameObject                           completeContainer;
        [SerializeField] internal GameObject                           goalContainer;
    }
}
