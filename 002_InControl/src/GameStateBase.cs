using System;
using System.Runtime.CompilerServices;
using System.Collections;
using UnityEngine;

public abstract class GameStateBase : EvreNix {
    /// <summary>
    /// No-op defaults let both callbacks be invoked without a null check, even when nobody
    /// subscribed.
    /// </summary>
    public System.Action<GameStateBase> OnEnterCallback = a => { };
    public System.Action<GameStateBase> OnExitCallback = a => { };

    public abstract GameStateType GetAssociatedGameStateType();

    // OnEnter will happen when the game state is switched to in the GameStateManager
    public virtual void OnEnterState(GameStateParams gameStateParams = null) { 
        OnEnterCallback(this);
        // Listeners are notified before the enter routine starts. StartCoroutine needs an active
        // GameObject.
        StartCoroutine(OnEnterStateRoutine());
    }

    public virtual IEnumerator OnEnterStateRoutine() {
        yield break;
    }

    // OnUpdateState is intended to be called in the GameStateManager Update() function
    public virtual void OnUpdateState() { }

    // OnExitState will happen when the game state is switched away from in the GameStateManager
    public virtual void OnExitState() {
        OnExitCallback(this);
        // This stops every coroutine on this behaviour, not only the enter routine.
        StopAllCoroutines();
    }

    // Useful for knowing which state we're switching to in the FSM
    public virtual void OnPauseState(GameStateType toStateType) { }

    // Useful for knowing which state we're returning from
    public virtual void OnUnpauseState(GameStateType fromStateType) { }

}
