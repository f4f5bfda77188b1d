/*
 * Window shown while the player inspects the legends stand. Push subscribes to touch-pad drags and
 * starts inspect mode on LeaderboardLegends, and Pop undoes both in the same way.
 */
using System;
using u;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

internal sealed class LeaderboardLegendInspector : SingleWindow<LeaderboardLegendInspector>
{
    [SerializeField]
    private Components _components;

    public override void Push(bool isModal = false)
    {
        base.Push(isModal);
        _components.touchPad.onDrag += OnDrag;
        
        LeaderboardLegends.instance.SetInspecting(true);
    }

    public override void Pop()
    {
        base.Pop();
        _components.touchPad.onDrag -= OnDrag;
        
        LeaderboardLegends.instance.SetInspecting(false);
    }
    
    /// <summary>
    /// Drags are ignored while the scripted turn to the player's slot is still playing. Only the
    /// horizontal component is used.
    /// </summary>
    private void OnDrag(Vector2 value)
    {
        if(LeaderboardLegends.instance.playingRotation)
        {
            return;
        }
        LeaderboardLegends.instance.ManualRotate(value.x);
    }
    
    public void UE_Exit()
    {
        Pop();
    }

    [Serializable]
    private class Components
    {
        [SerializeField]
        internal TouchPad touchPad;
    }
}
