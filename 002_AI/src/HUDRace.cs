/*
 * Runs the race HUD. While a race is active, Update refreshes the speed, elapsed time and start
 * countdown every frame. RefreshForContext picks the containers that suit the race type, then
 * Refresh redraws laps, checkpoints and the restart or revert button. ShowCountDown hides the HUD
 * and stores a callback that UpdateCountDown calls when the countdown finishes. The UE_ handlers
 * reset, rewind or end the race by moving the local gizmo and zeroing its rigidbody motion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniGame;
using TMPro;
using static LoadoutManager;

internal sealed class HUDRace : HUDBehaviour<HUDRace>
{
    [Serializable]
    class Components
    {
        [SerializeField]
        internal GameObject container;
        [SerializeField]
        internal GameObject hudContainer;
        [SerializeField]
        internal GameObject endRaceContainer;
        [Space(15f)]
        [SerializeField]
        internal TextMeshProUGUI timeElapsedLabel;
        [SerializeField]
        internal TextMeshProUGUI speedLabel;
        [SerializeField]
        internal TextMeshProUGUI checkpointLabel;
        [SerializeField]
        internal GameObject checkpointContainer;
        [Space(15f)]
        [SerializeField]
        internal GameObject restartRaceButton;
        [SerializeField]
        internal GameObject revertToLastCheckpointButton;
        [SerializeField]
        internal GameObject replaceButtonContainer;
        [SerializeField]
        internal GameObject racePlaceGrid;
        [Space(15f)]
        [SerializeField]
        internal List<GameObject> countDownElements;
        [SerializeField]
        internal GameObject lapContainer;
        [SerializeField]
        internal List<GameObject> activeLapIndicators;
    }

    [Serializable]
    class Data
    {
        /// <summary>
        /// Length of the countdown in whole seconds. UpdateCountDown finishes when the floored
        /// progress equals this value.
        /// </summary>
        internal float countdownDuration = 6f;
        internal float countdownProgress;
        /// <summary>
        /// The last whole-second step shown, so the countdown elements are switched only when the
        /// step changes.
        /// </summary>
        internal int countdown;
        internal bool countingDown;
        internal Action countdownCompletionAction;
    }

    [SerializeField]
    Components _components;
    [SerializeField]
    Data _data;

    protected override GameObject container { get { return _components.container; } }

    protected override void Awake()
    {
        base.Awake();
        // Turns this object and its HUD container on at startup; ShowCountDown is what hides the
        // HUD later.
        gameObject.SetActive(true);
        _components.hudContainer.SetActive(true);
    }

    void Update()
    {
        if (!RaceComposable.HasActiveGame) return;
        UpdateSpeed();
        UpdateTimeElapsed();
        UpdateCountDown();
    }

    internal override void RefreshForContext()
    {
        container.SetActive(RaceComposable.HasActiveGame);
        // Quick match races show the placing grid and hide the restart, revert and end-race
        // controls.
        _components.racePlaceGrid.SetActive(MiniGameS<QuickMatchRace>.instance.enabled);
        _components.replaceButtonContainer.SetActive(!MiniGameS<QuickMatchRace>.instance.enabled);
        _components.endRaceContainer.SetActive(!MiniGameS<QuickMatchRace>.instance.enabled);
        // Races with more than one lap show lap indicators; single-lap races show the checkpoint
        // counter instead.
        _components.lapContainer.SetActive(RaceComposable.HasActiveGame && RaceComposable.activeInstance.TotalLapCount > 1);
        _components.checkpointContainer.SetActive(RaceComposable.HasActiveGame && RaceComposable.activeInstance.TotalLapCount <= 1);
        
        SetLap(0);
        Refresh();
    }

    internal override void Refresh()
    {
        if (RaceComposable.activeInstance != null)
        {
            SetLap(RaceComposable.activeInstance.CompletedLapCount);
            SetCheckpoint(RaceComposable.activeInstance.CheckpointCount, RaceGoalManager.instance.TotalGoalCount);

            // Restart is offered until the first checkpoint is reached; after that only revert to
            // the last checkpoint is offered.
            bool anyCheckpointsComplete = RaceComposable.activeInstance.CheckpointCount > 0;

            if (RaceComposable.activeInstance != null)
            {
                _components.restartRaceButton.SetActive(!anyCheckpointsComplete);
                _components.revertToLastCheckpointButton.SetActive(anyCheckpointsComplete);
            }
        }
    }

    void SetLap(int completedQuantity)
    {
        for (int i = 0; i < _components.activeLapIndicators.Count; i++)
        {
            // Indicator i is lit when i + 1 is at most the completed count, so 2 completed laps
            // light indicators 0 and 1.
            _components.activeLapIndicators[i].SetActive(i + 1 <= completedQuantity);
        }
    }

    void SetCheckpoint(int complete, int goal)
    {
        _components.checkpointLabel.text = string.Format("{0}/{1}", complete, goal);
    }

    void UpdateSpeed()
    {
        // Shows the local gizmo's rigidbody speed converted to mph and rounded, or 0 when there is
        // no local gizmo.
        _components.speedLabel.text = u.Gizmo.localInstance != null ? Mathf.RoundToInt(EvviNex.MathEx.ConvertMagnitudeToMPH(u.Gizmo.localInstance.rb.velocity.magnitude)).ToString() : "0";
    }

    void UpdateTimeElapsed()
    {
        _components.timeElapsedLabel.text = LeaderboardManager.scoreFormatterHHMMSS(RaceComposable.activeInstance.ElapsedTime);
    }

    void UpdateCountDown()
    {
        if (!_data.countingDown) return;

        _data.countdownProgress += Time.deltaTime;

        // Example: 2.4 seconds of progress gives step 2, so only countDownElements[2] is active.
        int _newCountdown = Mathf.FloorToInt(_data.countdownProgress);

        if (_newCountdown != _data.countdown)
        {
            _data.countdown = _newCountdown;

            for (int i = 0; i < _components.countDownElements.Count; i++) _components.countDownElements[i].SetActive(i == _newCountdown);
        }

        // At step 6 the HUD comes back and the stored completion action runs. countingDown is
        // cleared first, so later frames return early and the action runs once.
        if (_newCountdown == _data.countdownDuration)
        {
            _data.countingDown = false;
            _components.hudContainer.SetActive(true);
            _data.countdownCompletionAction();
        }
    }

    /// <summary>
    /// countdownProgress restarts at 0, and the HUD stays hidden until UpdateCountDown completes.
    /// </summary>
    internal void ShowCountDown(Action completionCallback)
    {
        _data.countdownCompletionAction = completionCallback;
        _data.countingDown = true;
        _data.countdownProgress = 0f;
        _components.hudContainer.SetActive(false);
    }

    public void UE_ResetRace()
    {
        GameStateManager.PlacePlayerInMinigameStartArea();
        // Zeroing both velocities stops the gizmo from carrying momentum into the restart.
        u.Gizmo.localInstance.rb.velocity = Vector3.zero;
        u.Gizmo.localInstance.rb.angularVelocity = Vector3.zero;
        // In a movement outpost the race itself restarts; elsewhere the player is placed near the
        // flag.
        if (GameStateManager.IsMovementOutpost) MiniGameS<OutpostRace>.instance.RestartRace();
        else GameStateManager.PlacePlayerNearFlag();
    }

    public void UE_RevertCheckpoint()
    {
        // Moves to the previous goal's position with its stored gizmo rotation, then clears all
        // momentum.
        u.Gizmo.localInstance.transform.position = RaceGoalManager.instance.PreviousGoal.transform.position;
        u.Gizmo.localInstance.transform.rotation = RaceGoalManager.instance.PreviousGoalGizmoRotation;
        u.Gizmo.localInstance.rb.velocity = Vector3.zero;
        u.Gizmo.localInstance.rb.angularVelocity = Vector3.zero;
    }

    public void UE_EndRace()
    {
        // The two checks are independent, so a race challenge in a movement outpost both exits to
        // pre-lobby and ends the outpost race.
        if (ScoreManager.isRaceChallenge)
        {
            GameStateManager.instance.ExitToPreLobby();
        }

        if (GameStateManager.IsMovementOutpost)
        {
            MiniGameS<OutpostRace>.instance.EndOutpostRace(false);
        }
    }
}
