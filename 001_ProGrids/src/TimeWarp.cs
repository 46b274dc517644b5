/*
 * Three custom coroutine yield instructions; Unity polls keepWaiting each frame until it returns
 * false. Two of them end on game state manager changes, and one ends after a span of unscaled real
 * time.
 */
using UnityEngine;

public class WaitForGameStateEnd : CustomYieldInstruction
{
    GameStateBase _currentGameState;

    public WaitForGameStateEnd()
    {
        // Captures the game-mode state that is active at construction, so the wait ends once any
        // other state becomes the active one.
        _currentGameState = GameManager.GSM.GetActiveState<GameStateGameMode>();
    }

    public override bool keepWaiting
    {
        get
        {
            return _currentGameState == GameManager.GSM.GetActiveState();
        }
    }
}

public class WaitForGameState : CustomYieldInstruction
{
    GameStateType _targetState = GameStateType.NONE;

    public WaitForGameState(GameStateType targetState)
    {
        _targetState = targetState;
    }

    public override bool keepWaiting
    {
        get
        {
            return !GameManager.GSM.IsInState(_targetState);
        }
    }
}

public class WaitForSecondsRealtime : CustomYieldInstruction
{
    float _startTime;
    float _waitTime;

    public WaitForSecondsRealtime(float realtimeSeconds)
    {
        _startTime = Time.realtimeSinceStartup;
        _waitTime = realtimeSeconds;
    }

    public override bool keepWaiting
    {
        get
        {
            // Uses realtimeSinceStartup, so Time.timeScale has no effect; a 2-second wait begun at
            // 10.0 ends once the clock reaches 12.0.
            return Time.realtimeSinceStartup - _startTime < _waitTime;
        }
    }
}
