/*
 * Each time this animator state is entered, sets IdleIndex to a random integer from 0 to 4.
 */
using UnityEngine;

public class EllyIdleAnimation : StateMachineBehaviour
{
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.SetInteger("IdleIndex", Random.Range(0, 5));
    }
}
