/*
 * Keeps race goals in registration order and advances through them. Each newly registered goal
 * becomes FinalGoal, so the last one registered ends the lap. ResetForNextLap makes the first goal
 * current and activates up to three goals. CollectGoal moves to the next goal, or back to the
 * first after the final goal while laps remain, and keeps up to three goals active from the
 * current one. Race must be assigned from outside before goals are collected.
 */
using System.Collections.Generic;
using UnityEngine;

public class RaceGoalManager : SingleMonoBehaviour<RaceGoalManager>
{
    public List<RaceGoal> RaceGoals => _raceGoals;
    internal RaceGoal PreviousGoal;
    internal Quaternion PreviousGoalGizmoRotation;
    internal RaceGoal CurrentGoal;
    internal RaceGoal FinalGoal;

    public int TotalGoalCount => _raceGoals.Count;

    /// <summary>
    /// The current goal plus up to two goals ahead are kept active.
    /// </summary>
    private const int VisibleGoalCount = 3;

    private List<RaceGoal> _raceGoals = new List<RaceGoal>();

    internal MiniGame.RaceComposable Race;

    internal void Register(RaceGoal goal)
    {
        if (!_raceGoals.Contains(goal))
        {
            goal.UpdateVisuals();
            goal.ResetCollectCount();
            goal.gameObject.SetActive(false);
            // Every new registration takes over as final, so FinalGoal ends up being the last
            // registered goal.
            FinalGoal = goal;
            _raceGoals.Add(goal);
            if (!GameStateManager.isStateConstruction)
                goal.SetValue(_raceGoals.Count);
        }
    }

    internal void UnregisterGoals()
    {
        for(int i = 0; i < _raceGoals.Count; i++)
        {
           _raceGoals[i].gameObject.SetActive(false);
        }
        _raceGoals.Clear();
    }

    internal void Unregister(RaceGoal raceGoal)
    {
        raceGoal.gameObject.SetActive(false);
        _raceGoals.Remove(raceGoal);
        if (FinalGoal == raceGoal)
            FinalGoal = _raceGoals.Count > 0 ? _raceGoals[_raceGoals.Count - 1] : null;
    }

    internal void ResetForNextLap()
    {
        if (_raceGoals.Count > 0)
        {
            CurrentGoal = _raceGoals[0];

            for (int i = 0; i < _raceGoals.Count; i++)
            {
                var goal = _raceGoals[i];

                if (i < VisibleGoalCount)
                    goal.gameObject.SetActive(true);

                goal.UpdateVisuals();
            }
        }
    }

    /// <summary>
    /// Example with four goals: for the goal at index 3, wrapping returns index 0 and not wrapping
    /// returns null; a goal not in the list is treated the same way, since its search also runs
    /// past the end.
    /// </summary>
    internal RaceGoal GetNextGoal(RaceGoal goal, bool shouldWrap)
    {
        if (_raceGoals.Count > 0)
        {
            int index = 0;
            for (; index < _raceGoals.Count; index++)
            {
                if (_raceGoals[index] == goal)
                {
                    break;
                }
            }

            index++;

            if (index >= _raceGoals.Count)
            {
                if (!shouldWrap)
                    return null;

                index = 0;
            }

            return _raceGoals[index];
        }

        return null;
    }

    internal void CollectGoal(RaceGoal raceGoal)
    {
        // Acts only when the current goal reports itself collected.
        if (CurrentGoal.IsCollected)
        {
            PreviousGoalGizmoRotation = PlayerCharacter.localInstance.transform.rotation;
            PreviousGoal = CurrentGoal;
            Race.OnLocalGoalCollected();

            if (CurrentGoal == FinalGoal)
            {
                // After the final goal, laps that remain restart at the first goal; otherwise
                // CurrentGoal stays on the final goal.
                if (Race.CompletedLapCount < Race.TotalLapCount)
                {
                    ResetForNextLap();
                }
            }
            else
            {
                CurrentGoal = GetNextGoal(CurrentGoal, true);
                PreviousGoal.UpdateVisuals();
            }

            CurrentGoal.UpdateVisuals();

            var goal = GetNextGoal(CurrentGoal, false);
            // Without wrapping, this activates up to two goals after the current one; with five
            // goals and the current at index 3, only index 4 is activated.
            for (int i = 1; goal != null && i < VisibleGoalCount; goal = GetNextGoal(goal, false), i++)
            {
                goal.gameObject.SetActive(true);
            }


        }
    }
}
