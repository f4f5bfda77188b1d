/*
 * Drives one piece of new-user-experience UI from the manager's current target. Each element
 * registers itself in the manager's static list, and each Refresh picks one of onPassive,
 * onActive, onPassed or onAwaiting by comparing this element's target with the manager's position
 * in the sequence. Enabling an element does one of three things: it refreshes at once, it marks
 * itself passed, or it schedules a delayed refresh. Achieving the target fires onAchieved once and
 * then freezes the element.
 */
using System;
using EvviNex.TRoutines;
using UnityEngine;
using UnityEngine.Events;

sealed class NUXElement : MonoBehaviour {
    [Serializable]
    class Data {
        [SerializeField] internal bool refreshInstantlyOnEnabled;
        [SerializeField] internal bool mustBeActiveToEnable;
        [SerializeField] internal NUXTarget nUXTarget;
        /// <summary>
        /// Seconds waited after the end of the frame before a delayed refresh runs.
        /// </summary>
        [SerializeField] internal float delay;

        internal bool followTargetTransform;
        /// <summary>
        /// Once set, Refresh and TryAchieveStage return early, so the element keeps whatever state
        /// it last showed.
        /// </summary>
        internal bool achieved;
    }

    [Serializable]
    class UnityEvents {
        [SerializeField] internal UnityEvent onActive;
        [SerializeField] internal UnityEvent onPassed;
        [SerializeField] internal UnityEvent onAwaiting;
        [SerializeField] internal UnityEvent onAchieved;
        [SerializeField] internal UnityEvent onPassive;
    }

    [SerializeField] Data _data;
    [SerializeField] UnityEvents _unityEvents;

    TRoutine delayRoutine = TRoutine.Null;

    /// <summary>
    /// Registering in Awake and leaving in OnDestroy means the manager's list also holds disabled
    /// elements.
    /// </summary>
    void Awake() {
        NUXManager.nUXElements.Add(this);
    }

    void OnDestroy() {
        NUXManager.nUXElements.Remove(this);
    }

    void OnEnable() {
        if (!NUXManager.instance.isActive) {
            return;
        }

        if (_data.refreshInstantlyOnEnabled) {
            Refresh();
        } else if (NUXManager.instance.HasCompletedTarget(_data.nUXTarget)) {
            _unityEvents.onPassed.Invoke();
            delayRoutine.StopIfPlaying();
            delayRoutine = TRoutine.Null;
        } else if (!delayRoutine.IsPlaying) {
            delayRoutine = TRoutine.Start(this, RefreshDelayed(), true);
        }
    }

    void Update() {
        if (!_data.followTargetTransform) {
            return;
        }

        if (NUXManager.instance.target != _data.nUXTarget) {
            return;
        }

        if (!NUXManager.instance.isActive) {
            return;
        }

        if (!gameObject.activeSelf) {
            return;
        }

        // Unity's object-to-bool check also treats a destroyed transform as missing.
        if (!NUXManager.nuxVoxelTarget) {
            return;
        }

        transform.position = NUXManager.nuxVoxelTarget.position;
    }

    internal System.Collections.IEnumerator RefreshDelayed() {
        // Checked only at the start; Refresh checks again after the wait.
        if (_data.mustBeActiveToEnable && !gameObject.activeInHierarchy) {
            yield break;
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(_data.delay);

        Refresh();
    }

    /// <summary>
    /// Unlike TryAchieveStage, this raises no onAchieved event.
    /// </summary>
    internal void ForceSetAchieved() {
        _data.achieved = true;
    }

    internal void Refresh() {
        // Cancelling a pending delayed refresh keeps a later coroutine from replacing the result
        // set here.
        delayRoutine.StopIfPlaying();
        delayRoutine = TRoutine.Null;

        if (_data.mustBeActiveToEnable && !gameObject.activeInHierarchy) {
            return;
        }

        if (_data.achieved) {
            return;
        }

        if (!NUXManager.instance.IsValidTarget(_data.nUXTarget)) {
            return;
        }

        int managerTargetIndex = NUXManager.TargetIndex(NUXManager.instance.target);
        int thisTargetIndex = NUXManager.TargetIndex(_data.nUXTarget);

        if (NUXManager.instance.state == NUXState.Passive) {
            _unityEvents.onPassive.Invoke();
            return;
        }

        if (NUXManager.instance.target == _data.nUXTarget) {
            _unityEvents.onActive.Invoke();
            return;
        }

        // Example: with the sequence A, B, C and the manager on B, an element for A gets onPassed
        // and one for C gets onAwaiting.
        if (managerTargetIndex > thisTargetIndex) {
            _unityEvents.onPassed.Invoke();
            return;
        }

        if (managerTargetIndex < thisTargetIndex) {
            _unityEvents.onAwaiting.Invoke();
            return;
        }
    }

    internal void TryAchieveStage() {
        if (_data.achieved) {
            return;
        }

        if (NUXManager.instance.target == _data.nUXTarget) {
            _data.achieved = true;
            _unityEvents.onAchieved.Invoke();
        }
    }
}
