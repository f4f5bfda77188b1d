/*
 * Runs the rotating leaderboard stand and its slots. Populate gives each slot the entry whose
 * position matches its 1-based index. Update bobs the stand and spins it when idle. It also drives
 * the camera move and the turn toward a chosen slot while SetInspecting has inspect mode on.
 * GetClosestToScore and Replace let a new score take over a slot through a separate replacement
 * element.
 */
using System;
using System.Collections.Generic;
using Firebase.Analytics;
using Newtonsoft.Json;
using NewtonVR;
using u;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Events;
using Random = UnityEngine.Random;

internal sealed class LeaderboardLegends : SingleMonoBehaviour<LeaderboardLegends>, IHandInteractable, ISightInteractable
{
    [SerializeField]
    private Components _components;
    [SerializeField]
    private Data _data;
    [SerializeField]
    private Events _events;

    internal bool playingRotation
    {
        get { return _data.playingLegendRotation; }
    }
   

    /// <summary>
    /// The stand starts hidden. RefreshForContext is what shows it, and the recorded start position
    /// is the base for every later placement offset.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        gameObject.SetActive(false);
        _data.startPosition = transform.position;
    }

    /// <summary>
    /// The bob runs first, so the camera's look-at point in UpdateInspectionCamera uses this
    /// frame's bobbed height.
    /// </summary>
    private void Update()
    {
        UpdateIdleBob();
        UpdateIdleRotation();
        UpdateInspectionCamera();
        UpdateInspectionRotation();
    }

    public bool CanInteract(bool hasWeapon, IHandInteractable currentlyHolding)
    {
        return true;
    }

    /// <summary>
    /// Grabbing the stand does not pick it up. It opens the inspector window, and that window turns
    /// on inspect mode.
    /// </summary>
    public GameObject Grabbed()
    {
        LeaderboardLegendInspector.instance.Push();

        return gameObject;
    }

    public void Dropped(bool thrown)
    {
        
    }

    internal void Populate(LeaderboardLegendRepsonse legendData)
    {
        for(var i = 0; i < _components.legends.Count; i++)
        {
            // Slot i shows the entry with position i + 1. Array.Find returns null when no entry
            // has that position, and the slot then shows as open.
            var leaderboard = Array.Find(legendData.leaderboards, (p) => { return p.position == i + 1; });

            if(leaderboard != null)
            {
                // The analytics events fire only when the local player holds one of the shown
                // places.
                if(leaderboard.ugid == LoginManager.ugid)
                {
                    UGen.GALogEvent("BackyardArenaRanked");
                    UGen.GALogEventWithCondition("D0BackyardArenaRanked", LoginManager.IsD0);
                }
            }

            _components.legends[i].Populate(leaderboard);
        }
    }

    internal void RefreshForContext()
    {
        // The stand is visible only in PvP or movement outposts. Movement outposts shift it by the
        // configured speedway offset. The y of this placement is overwritten every frame by the
        // idle bob.
        gameObject.SetActive(GameStateManager.IsPvPOutpost
                             || GameStateManager.IsMovementOutpost);

        if(GameStateManager.IsMovementOutpost)
        {
            _data.offset = _data.gizmoSpeedwayOffset;

            var position = _data.offset + _data.startPosition;
            
            transform.position = position;
        }
        else
        {
            _data.offset = Vector3.zero;
            
            var position = _data.offset + _data.startPosition;
            
            transform.position = position;
        }
    }

    private void UpdateIdleBob()
    {
        var objectPosition = gameObject.transform.position;

        // The height is a Lerp between heightRange.x and heightRange.y, weighted by the curve at
        // progress / duration. Progress wraps to 0 once it passes the duration, so the bob loops.
        // It keeps running during inspection.
        objectPosition.y = Mathf.Lerp(_data.heightRange.x, _data.heightRange.y, _data.heightRangeOverDuration.Evaluate(_data.heightBobProgress / _data.heightBobDuration));

        gameObject.transform.position = objectPosition;
        
        _data.heightBobProgress += Time.deltaTime;

        if(_data.heightBobProgress > _data.heightBobDuration)
        {
            _data.heightBobProgress = 0;
        }
    }

    private void UpdateIdleRotation()
    {
        if(_data.inspecting)
        {
            return;
        }
		
        transform.Rotate(Vector3.up, Time.deltaTime * _data.rotationRate);
    }

    private void UpdateInspectionRotation()
    {
        if(!_data.playingLegendRotation)
        {
            return;
        }
        
        // Alpha is linear in elapsed time. It is forced to exactly 1 on the last frame, so the
        // turn ends precisely on the target yaw before the flag clears.
        var alpha = _data.legendRotationProgress / _data.legendRotationDuration;
        
        if(_data.legendRotationProgress >= _data.legendRotationDuration)
        {
            _data.playingLegendRotation = false;
            
            alpha = 1;
        }
        
        // Eulers are interpolated from the captured start rotation to a pure yaw of targetYaw,
        // with pitch and roll going to 0.
        var objectLocalEulers = Vector3.Lerp(_data.legendStartRotation, Vector3.up * _data.targetYaw, alpha);
        
        LeaderboardLegends.instance.SetRotation(objectLocalEulers);
        
        _data.legendRotationProgress += Time.deltaTime;
    }

	private void UpdateInspectionCamera()
    {
        if(!_data.playingCameraTransition)
        {
            return;
        }
		
        var alpha = _data.camereTransitionProgress / _data.cameraTransitionDuration;
		
        if(_data.camereTransitionProgress >= _data.cameraTransitionDuration)
        {
            _data.playingCameraTransition = false;
            alpha = 1;
        }
        
        // The camera's end point is a fixed offset of -70 along z and -17 along y from the stand's
        // placed position. The move is eased by cameraMovementOverDuration.
        var cameraTransitionPosition = _data.offset + _data.startPosition + Vector3.forward * -70 + Vector3.up * -17;

        var cameraPositionalAlpha = _data.cameraMovementOverDuration.Evaluate(alpha);

        var cameraTargetPosition = Vector3.Lerp(_data.cameraStartingPosition, cameraTransitionPosition, cameraPositionalAlpha);

        CameraManager.instance.SetPosition(cameraTargetPosition);
        // The look-at target is recomputed every frame from the stand's current, bobbing position,
        // 20 units below it.
        CameraManager.instance.Lookat(LeaderboardLegends.instance.gameObject.transform.position + Vector3.up * -20);

        _data.camereTransitionProgress += Time.deltaTime;
    }

    /// <summary>
    /// Turning inspection on takes manual control of the camera and captures its position and the
    /// stand's rotation as start points. Both transitions restart from 0. The NVRHand on the camera
    /// is stopped and disabled so it cannot interact during inspection. Turning it off returns
    /// camera control, re-enables the hand and restores the outline.
    /// </summary>
    internal void SetInspecting(bool value)
    {
        _data.inspecting = value;
        
        if(value)
        {
            CameraManager.IsManualCameraUpdate = true;
            _data.cameraStartingPosition = CameraManager.instance.gameObject.transform.position;
            _data.legendStartRotation = LeaderboardLegends.instance.gameObject.transform.eulerAngles;

            _data.playingCameraTransition = true;
            _data.camereTransitionProgress = 0;

            _data.playingLegendRotation = true;
            _data.legendRotationProgress = 0;

            // The target index is 0-based, from the player's current position. Anything outside
            // 0..5, including a position of 0 when no profile data exists, falls back to index 0.
            var targetidx = LeaderboardManager.instance.GetCurrentPosition(LeaderboardManager.activeLevelSafeName,
                                                                           LeaderboardManager.activeMetricKey) - 1;

            if(targetidx > 5
               || targetidx < 0)
            {
                targetidx = 0;
            }
            
            // An active replacement element with a legend overrides the target, so the stand turns
            // to the slot being taken over.
            if(_components.replacement.gameObject.activeSelf
               && _components.replacement.legend != null)
            {
                targetidx = _components.replacement.legend.position - 1;
            }

            // Each index step is 60 degrees. For example, position 3 gives index 2 and a target
            // yaw of 360 − 120 = 240.
            _data.targetYaw = 360f - targetidx * 60;

            var hand = CameraManager.instance.gameObject.GetComponent<NVRHand>();
            
            hand.EndInteraction();
            hand.enabled = false;
            
            UGen.ClearOutline(LeaderboardLegends.instance.gameObject);
        }
        else
        {
            CameraManager.IsManualCameraUpdate = false;

            var hand = CameraManager.instance.gameObject.GetComponent<NVRHand>();
            
            hand.EndInteraction();
            hand.enabled = true;
            
            var outlineColor = new Color();
            
            outlineColor.r = 0;
            outlineColor.g = 1;
            outlineColor.b = 1;
            outlineColor.a = 1;
            UGen.SetOutline(LeaderboardLegends.instance.gameObject, 1, outlineColor);
        }
    }

    internal void ManualRotate(float input)
    {
        // Drag speed is scaled by screen width relative to 1920. On a 960-pixel-wide screen the
        // same drag turns the stand at half the configured rate.
        transform.Rotate(Vector3.up, input * Time.deltaTime * (_data.manualRotationRate * (Screen.width / 1920f)));
    }
    
    internal void SetRotation(Vector3 value)
    {
        transform.eulerAngles = value;
    }

    /// <summary>
    /// Only the first slot holding the local player is updated.
    /// </summary>
    internal void SetImageForLocal(Sprite sprite)
    {
        foreach(var leaderboardLegendElement in _components.legends)
        {
            if(leaderboardLegendElement.legend != null
               && leaderboardLegendElement.legend.ugid == LoginManager.ugid)
            {
                leaderboardLegendElement.SetAvatarSprite(sprite);

                break;
            }
        }
    }
    
    /// <summary>
    /// Returns the slot a new score would take over, or null. Higher values win unless lowestIsBest
    /// is set, and ties count as beating an entry. For example, with higher-is-better, values 100,
    /// 80 and 60 in places 1 to 3, and the player not shown, a score of 85 skips place 1 and
    /// returns the place-2 slot.
    /// </summary>
    internal LeaderboardLegendElement GetClosestToScore(float score, bool lowestIsBest)
    {
        LeaderboardLegendElement replacementTarget = null;
        
        // With the player not on the stand, this stays Count + 1. Every slot then passes the rank
        // filter below, and the early-out check is skipped.
        int activeUgID = _components.legends.Count + 1;

        for(var i = 0; i < _components.legends.Count; i++)
        {
            var leaderboardLegendElement = _components.legends[i];
            if(leaderboardLegendElement.legend != null
               && leaderboardLegendElement.legend.ugid == LoginManager.ugid)
            {
                activeUgID = leaderboardLegendElement.legend.position;
            }
        }

        // This works as an index only because Populate puts position p into slot p − 1.
        var currentLowest = activeUgID - 1;

        // A score that does not beat the player's own shown entry returns null at once.
        if(currentLowest < _components.legends.Count)
        {
            if((!lowestIsBest
                && score < _components.legends[currentLowest].legend.value)
               || (lowestIsBest
                   && score > _components.legends[currentLowest].legend.value))
            {
                return null;
            }
        }

        LeaderboardLegendElement nonReplaceable = null;
        
        for(var i = 0; i < _components.legends.Count; i++)
        {
            var leaderboardLegendElement = _components.legends[i];

            // Slots ranked below the player's own place are never candidates.
            if(_components.legends[i].legend != null && activeUgID < _components.legends[i].legend.position)
                continue;

            // An empty slot reached after a beaten entry means the beaten entry is returned.
            if(leaderboardLegendElement.legend == null
               && nonReplaceable != null)
            {
                return nonReplaceable;
            }

            // An empty slot reached first is claimed directly. It gets a new legend for the local
            // player at that place with the given score, but its labels are not refreshed.
            if(leaderboardLegendElement.legend == null
               && nonReplaceable == null)
            {
                leaderboardLegendElement.legend = new LeaderboardLegendRepsonse.Legend
                {
                    metric = "",
                    position = i + 1,
                    ugid = LoginManager.ugid,
                    value = score,
                };

                return leaderboardLegendElement;
            }
            
            // Only the first beaten entry is recorded. The nonReplaceable check stops later, lower
            // entries from overwriting it.
            if(((!lowestIsBest
                 && score >= leaderboardLegendElement.legend.value)
                || (lowestIsBest
                    && score <= leaderboardLegendElement.legend.value))
               && nonReplaceable == null)
            {
                nonReplaceable = leaderboardLegendElement;

                if(replacementTarget == null
                    || replacementTarget.legend.position > leaderboardLegendElement.legend.position)
                {
                    replacementTarget = leaderboardLegendElement;
                }
            }
        }

        // A target is dropped if the local player already holds that place or a better one.
        if(replacementTarget != null)
        {
            for(var i = 0; i < _components.legends.Count; i++)
            {
                var leaderboardLegendElement = _components.legends[i];

                if(leaderboardLegendElement.legend.ugid == LoginManager.ugid
                   && leaderboardLegendElement.legend.position <= replacementTarget.legend.position)
                {
                    replacementTarget = null;
                }
            }
        }

        return replacementTarget;
    }

    /// <summary>
    /// Returns a 1-based place found by reference in the slot list, or -1 when the element is not
    /// one of the slots.
    /// </summary>
    internal int GetPositionByLeaderboardLegendElement(LeaderboardLegendElement leaderboardLegendElement)
    {
        for(var i = 0; i < _components.legends.Count; i++)
        {
            if(leaderboardLegendElement == _components.legends[i])
            {
                return i + 1;
            }
        }

        return -1;
    }

    /// <summary>
    /// The replacement element is filled with the new legend and moved onto the target slot's
    /// parent pose. The target's onReplaced event fires before the replacement's onReplacing event.
    /// </summary>
    internal void Replace(LeaderboardLegendElement leaderboardLegendElement,
                          LeaderboardLegendRepsonse.Legend legend)
    {
        _components.replacement.Populate(legend);

        _components.replacement.transform.parent.position = leaderboardLegendElement.transform.parent.position;
        _components.replacement.transform.parent.rotation = leaderboardLegendElement.transform.parent.rotation;
        
        leaderboardLegendElement.Replace();
        _components.replacement.Replacing();
    }

    /// <summary>
    /// Resets the replacement and every slot. Each one raises its event only when it holds a
    /// legend.
    /// </summary>
    internal void ResetReplacement()
    {
        _components.replacement.ResetReplacement();
        
        foreach(var leaderboardLegendElement in _components.legends)
        {
            leaderboardLegendElement.ResetReplacement();
        }
    }
    
    [Serializable]
    private class Components
    {
        [SerializeField]
        internal List<LeaderboardLegendElement> legends;
        [SerializeField]
        internal LeaderboardLegendElement replacement;
    }
    
    [Serializable]
    private class Data
    {
        [SerializeField]
        internal float heightBobDuration;
        internal float heightBobProgress;
        [SerializeField]
        internal Vector2 heightRange;
        [SerializeField]
        internal AnimationCurve heightRangeOverDuration;
        [SerializeField]
        internal float rotationRate;
        [SerializeField]
        internal float manualRotationRate;

        [SerializeField]
        internal bool inspecting;
        internal bool playingCameraTransition;
        [SerializeField]
        internal float cameraTransitionDuration;
        internal float camereTransitionProgress;

        internal bool playingLegendRotation;
        [SerializeField]
        internal float legendRotationDuration;
        internal float legendRotationProgress;
        internal float targetYaw;
        
        [SerializeField]
        internal AnimationCurve cameraMovementOverDuration;
        internal Vector3 cameraStartingPosition;
        internal Vector3 legendStartRotation;

        [SerializeField]
        internal Vector3 gizmoSpeedwayOffset;
        internal Vector3 startPosition;
        internal Vector3 offset;

    }
    
    [Serializable]
    private class Events
    {
        [SerializeField]
        internal UnityEvent onReplace;
        [SerializeField]
        internal UnityEvent onResetReplacement;
    }
}
