/*
 * On entering the state machine, sets the animator integer ProfilePoseID to a random value from 0
 * to 3.
 */
using UnityEngine;

public class ProfilePoseRandomizer : StateMachineBehaviour
{
    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        animator.SetInteger("ProfilePoseID", Random.Range(0, 4));
    }
}
