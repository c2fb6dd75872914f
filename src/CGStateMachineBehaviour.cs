/*
 * Forwards every Animator state-machine callback to static delegates so other code can react to
 * animation states without subclassing. Each override runs the base method first, then invokes the
 * matching delegate if anything is subscribed. Because the delegates are static, one subscriber
 * receives callbacks from every state and animator using this behaviour, and must tell them apart
 * by the animator, state info, layer index or path hash passed in.
 */
using System;
using UnityEngine;

/// <summary>
/// Defines the <see cref="CGStateMachineBehaviour" />.
/// </summary>
public class CGStateMachineBehaviour : StateMachineBehaviour
{
    /// <summary>
    /// These are public static fields, so assigning with = replaces all earlier subscribers; use +=
    /// and -= to share them.
    /// </summary>
    public static Action<Animator, AnimatorStateInfo, int> OnStateEnterEvent;
    public static Action<Animator, AnimatorStateInfo, int> OnStateExitEvent;

    public static Action<Animator, int> OnStateMachineEnterEvent;
    public static Action<Animator, int> OnStateMachineExitEvent;

    public static Action<Animator, AnimatorStateInfo, int> OnStateMoveEvent;
    public static Action<Animator, AnimatorStateInfo, int> OnStateUpdateEvent;
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        // The delegate is null when no one has subscribed, and invoking it then would throw, hence
        // the check repeated in every override.
        if (OnStateEnterEvent != null)
        {
            OnStateEnterEvent(animator, stateInfo, layerIndex);
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateExit(animator, stateInfo, layerIndex);
        if (OnStateExitEvent != null)
        {
            OnStateExitEvent(animator, stateInfo, layerIndex);
        }
    }

    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        base.OnStateMachineEnter(animator, stateMachinePathHash);
        if (OnStateMachineEnterEvent != null)
        {
            OnStateMachineEnterEvent(animator, stateMachinePathHash);
        }
    }

    public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
    {
        base.OnStateMachineExit(animator, stateMachinePathHash);
        if (OnStateMachineExitEvent != null)
        {
            OnStateMachineExitEvent(animator, stateMachinePathHash);
        }
    }

    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateMove(animator, stateInfo, layerIndex);
        if (OnStateMoveEvent != null)
        {
            OnStateMoveEvent(animator, stateInfo, layerIndex);
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateUpdate(animator, stateInfo, layerIndex);
        if (OnStateUpdateEvent != null)
        {
            OnStateUpdateEvent(animator, stateInfo, layerIndex);
        }
    }
}
