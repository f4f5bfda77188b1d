/*
 * One pip in a reward tile's progress row. Populate sets its color, whether it counts as reached,
 * and its owning tile. Show plays its onShow event only if the pip is reached. UE_ShowComplete
 * then tells the tile, so the tile can show the next pip or finish.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EndOfMatchRewardProgressElement : MonoBehaviour
{
    [SerializeField] private Components _components;

    [SerializeField] private Events _events;

    private EndOfMatchReward _endOfMatchReward;
    private bool _reached;

    // EVENTS

    public void UE_ShowComplete()
    {
        // The owner is set by Populate. This handler reports this pip's completion to that tile.
        _endOfMatchReward.ProgressElementShown();
    }

    internal void Populate(bool reached, EndOfMatchReward endOfMatchReward, Color color)
    {
        _components.rarityColoredGraphic.color = color;
        _reached = reached;
        _endOfMatchReward  = endOfMatchReward;
    }

    internal void Show()
    {
        // A pip that was not reached stays empty and never reports back, so the tile's show chain
        // stops before it.
        if (_reached)
        {
            _events.onShow.Invoke ();
        }
    }

    [System.Serializable]
    private class Components
    {
        [SerializeField] internal Graphic rarityColoredGraphic;
    }

    [System.Serializable]
    private class Events
    {
        [SerializeField] internal UnityEvent onShow;
    }
}
