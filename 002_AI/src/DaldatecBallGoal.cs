/*
 * Keeps a static list of the goal blocks enabled during play (destruction state), removing each
 * one when it is disabled.
 */
using System.Collections.Generic;

public class DaldatecBallGoal : VoxelData
{
    public static List<DaldatecBallGoal> goals = new List<DaldatecBallGoal>();

    void OnEnable()
    {
        if (GameStateManager.isStateDestruction)
        {
            goals.Add(this);
        }
    }

    void OnDisable()
    {
        goals.Remove(this);
    }
}
