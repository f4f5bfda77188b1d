/*
 * Animator state behaviour that clears the configured trigger, "jump" by default, each time its
 * state is entered, so a trigger left pending is not consumed later.
 */
using UnityEngine;

public class ResetAnimTrigger : StateMachineBehaviour
{
    [Tooltip("The trigger you wish to reset")]
    [SerializeField]
    private string _trigger = "jump";

    public override void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
    {
        animator.ResetTrigger(_trigger);
    }
}
