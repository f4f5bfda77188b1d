/*
 * Keeps the new-user-experience progress as an ordered list of targets, with the current position
 * and the active or passive state stored in SettingsManager, and pushes every change to all
 * registered NUXElement objects. Enter decides at startup whether the sequence runs.
 * TryAdvanceTarget and SetTarget move the position and then call DistributeStage, which refreshes
 * each element, shows the matching tutorial dialogue and refreshes the joystick. Setting the
 * target to None ends the run through Exit, and stepping past the sequence's end also records the
 * completed state for the player.
 */
using System.Collections.Generic;
using UnityEngine;

sealed class NUXManager : PersistantSingletonMonobehaviour<NUXManager> {
    [SerializeField] List<NUXTarget> nUXSequence;

    [SerializeField] MaterialAnimator _testDriveMaterialAnimator;

    [SerializeField] NUXTarget startingTarget = NUXTarget.WelcomeAssociation;

    internal static bool isReturningUser = false;

    internal static List<NUXElement> nUXElements = new List<NUXElement>();

    internal static Transform nuxVoxelTarget = null;

    public Material TestDriveMaterial => _testDriveMaterialAnimator?.GetAnimatedMaterial();
    internal bool isActive => state != NUXState.Passive;

    /// <summary>
    /// Counts as finished when the stored target for the gizmo test-drive key is at or past Count,
    /// or when the player already has the completed state.
    /// </summary>
    internal bool isFinished =>
        SettingsManager.GetNuxTarget(NUXTarget.GizmoTestDriveAssociation) >= NUXTarget.Count ||
        LoginManager.HasPlayerState(PlayerState.CompletedNUX);

    internal NUXState state {
        get => SettingsManager.nUXState;
        private set => SettingsManager.nUXState = value;
    }

    /// <summary>
    /// Reads as None whenever the state is passive, so element targets never match it while the
    /// flow is off.
    /// </summary>
    internal NUXTarget target {
        get {
            if (state == NUXState.Passive) {
                return NUXTarget.None;
            }

            return SettingsManager.nUXTarget;
        }
        private set {
            SettingsManager.nUXTarget = value;

            // Assigning None, as TryAdvanceTarget does after the last entry, switches to passive
            // and refreshes every element through Exit.
            if (value == NUXTarget.None) {
                Exit();
            }
        }
    }

    protected override void Awake() {
        base.Awake();
    }

    internal void Enter() {
        // Players who have finished before, or who are at level 3 or above, skip the flow. The
        // target is parked at Count, which does not trigger Exit, and the state goes passive.
        if (LoginManager.HasPlayerState(PlayerState.CompletedNUX) || ProgressionDataManager.PlayerLevel >= 3) {
            if (isReturningUser) {
                ReturningUserBehavior();
            }

            target = NUXTarget.Count;
            state = NUXState.Passive;
            return;
        }

        if (target == NUXTarget.None) {
            _testDriveMaterialAnimator.Play();
        }

        // Already running, so the stored position is kept.
        if (state == NUXState.Active) {
            return;
        }

        target = SettingsManager.GetNuxTarget(startingTarget);

        if (isFinished) {
            return;
        }

        state = NUXState.Active;
        _testDriveMaterialAnimator.Play();
        SingleMonoBehaviour<OvermapView>.instance?.ToyboxNode.EnableOvermapNewOutpostBanner(false);
        HUDBehaviour<HUDBase>.instance?.RefreshJoystickManual();
    }

    public void DoTutDialogue() {
        if (GameStateManager.IsToyboxOutpost == false && GameStateManager.IsCommonsOutpost == false) {
            return;
        }

        if (isFinished) {
            bool explore = SingleMonoBehaviour<HUDTutorial>.instance.HasFinishedDialogue(NUXTarget.ExploreAssociation);

            if (GameStateManager.IsCommonsOutpost && !explore) {
                SingleMonoBehaviour<HUDTutorial>.instance.ShowDialogue(NUXTarget.ExploreAssociation, true);
            } else if (GameStateManager.IsCommonsOutpost && explore && TokenRecord.CountAll() > 0) {
                SingleMonoBehaviour<HUDTutorial>.instance.ShowDialogue(NUXTarget.TokenAssociation, false);
            }

            return;
        }

        // && binds tighter than ||, so the dialogue opens as a popup only on the gizmo build or
        // play target, and only while that target's dialogue is unfinished.
        bool popup = target == NUXTarget.GizmoBuildAssociation && !SingleMonoBehaviour<HUDTutorial>.instance.HasFinishedDialogue(target) || target == NUXTarget.PlayAssociation && !SingleMonoBehaviour<HUDTutorial>.instance.HasFinishedDialogue(target);

        SingleMonoBehaviour<HUDTutorial>.instance.ShowDialogue(target, popup);
    }

    internal void Exit() {
        if (state != NUXState.Passive) {
            state = NUXState.Passive;
        }

        DistributeStage();
    }

    internal void ReturningUserBehavior() {
        SingleMonoBehaviour<OvermapView>.instance.PvPNode.EnableOvermapBeaconObject(true);
        isReturningUser = false;
    }

    internal void StopTestDrivePrompt() {
        _testDriveMaterialAnimator.Stop();
        int targetIndex = nUXSequence.IndexOf(target);
        int movementIndex = nUXSequence.IndexOf(NUXTarget.MovementAssociation);
        // The joystick is refreshed only once the flow has reached the movement step or a later
        // one.
        if (targetIndex >= movementIndex) {
            HUDBehaviour<HUDBase>.instance.RefreshJoystickManual();
        }
    }

    internal bool HasCompletedTarget(NUXTarget nUXTarget) {
        if (isFinished) {
            return true;
        }

        // Targets outside the sequence have no position, so they count as completed only while the
        // flow is passive.
        if (!nUXSequence.Contains(nUXTarget)) {
            return state == NUXState.Passive;
        }

        int managerTarget = nUXSequence.IndexOf(target);
        int qeuriedTarget = nUXSequence.IndexOf(nUXTarget);
        // Example: a current target at index 3 with a queried target at 2 gives true, and a
        // queried target at 3 gives false.
        return managerTarget > qeuriedTarget;
    }

    public static int TargetIndex(NUXTarget target) {
        if (NUXManager.instance == null) {
            return -1;
        }

        if (!NUXManager.instance.nUXSequence.Contains(target)) {
            return -1;
        }

        return NUXManager.instance.nUXSequence.IndexOf(target);
    }

    internal bool IsValidTarget(NUXTarget nUXTarget) {
        return nUXSequence.Contains(nUXTarget);
    }

    /// <summary>
    /// Only the current target can advance the flow, so calls from other steps return false.
    /// </summary>
    internal bool TryAdvanceTarget(NUXTarget nUXTarget) {
        if (state == NUXState.Passive) {
            return false;
        }

        if (nUXTarget != target) {
            return false;
        }

        target = GetNextTarget();

        if (target >= NUXTarget.Count) {
            state = NUXState.Passive;
            LoginManager.AddPlayerState(PlayerState.CompletedNUX);
            return true;
        }

        DistributeStage();

        return true;
    }

    internal void SetTarget(NUXTarget nUXTarget) {
        if (state == NUXState.Passive) {
            return;
        }

        target = nUXTarget;
        DistributeStage();
    }

    internal void TryAchieveTarget(NUXTarget nUXTarget) {
        if (state == NUXState.Passive) {
            return;
        }

        if (nUXTarget != target) {
            return;
        }

        // Every element gets the call, and each one fires onAchieved only if it belongs to the
        // current target.
        for (int i = 0; i < nUXElements.Count; i++) {
            nUXElements[i].TryAchieveStage();
        }
    }

    void DistributeStage() {
        for (int i = 0; i < nUXElements.Count; i++) {
            nUXElements[i].Refresh();
        }

        DoTutDialogue();

        HUDBehaviour<HUDBase>.instance?.RefreshJoystickManual();
    }

    /// <summary>
    /// Offers the quick-match prompt while the flow is on the play target.
    /// </summary>
    void RefreshNotifications() {
        if (target == NUXTarget.PlayAssociation) {
            SingleWindow<GenericRewardManager>.instance.TryShow(
                "Play",
                "Let's Get Into A Battle Match",
                SingleWindow<PlayTerminal>.instance.DelayStartQuickMatch,
                true,
                false,
                "PLAY!");
        }
    }

    NUXTarget GetNextTarget() {
        if (!nUXSequence.Contains(target)) {
            return NUXTarget.None;
        }

        // Example: with the sequence A, B, C and target C, the next index is 3, which equals
        // Count, so None is returned.
        int nextIndex = nUXSequence.IndexOf(target) + 1;

        if (nextIndex >= nUXSequence.Count) {
            return NUXTarget.None;
        }

        return nUXSequence[nextIndex];
    }
}
