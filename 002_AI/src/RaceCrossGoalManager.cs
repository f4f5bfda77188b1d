/*
 * Handles the goal-crossing display. Show invokes the inspector-wired finish event first and then
 * fills the place label with either the ordinal place or the elapsed time.
 */
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using EvviNex;

internal sealed class RaceCrossGoalManager : SingleMonoBehaviour<RaceCrossGoalManager>
{
    [SerializeField] private Components _components;
    [SerializeField] private Events _events;

    [System.Serializable]
    private class Components
    {
        [SerializeField] internal TextMeshProUGUI placeLabel;
    }

    [System.Serializable]
    private class Events
    {
        [SerializeField] internal UnityEvent onCrossFinish;
    }

    [Button]
    internal void Show(int place, float time)
    {
        _events.onCrossFinish.Invoke();

        // A place of zero or below shows the time to one decimal instead, e.g. 12.34 becomes
        // "12.3s".
        if (place > 0)
        {
            _components.placeLabel.text = $"{place.Ordinal()} PLACE!";
        }
        else
        {
            _components.placeLabel.text = $"{time:0.0}s";
        }
    }
}
