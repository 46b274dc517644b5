using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A stack of game states. One state object exists per GameStateType; pushing a type puts its
/// state on top of the stack and popping takes it off again. Only the top state is updated.
/// A state's GameObject is active while the state is on the stack, so its coroutines run even
/// while another state covers it, and inactive once the state has been left.
/// </summary>
public abstract class GameStateManager<T> : EvreNix where T : GameStateBase
{
	/// <summary>
	/// The states on the stack, top first.
	/// </summary>
	protected Stack<T> _activeGameStates = new Stack<T>();
	/// <summary>
	/// The state object of each GameStateType, keyed by the type's int value.
	/// </summary>
	protected Dictionary<int, T> _stateTypeToStateMap = new Dictionary<int, T>();
	/// <summary>
	/// Parent of the spawned state GameObjects.
	/// </summary>
	protected Transform _gameModeParent;

	protected virtual void Awake()
	{
		_gameModeParent = new GameObject("GameModes").transform;
		_gameModeParent.SetParent(transform);
		InitializeGameStateTypes();
	}

	/// <summary>
	/// Fills _stateTypeToStateMap, one state per GameStateType.
	/// </summary>
	protected abstract void InitializeGameStateTypes();

	/// <summary>
	/// Drives the top state only; covered states wait until they are on top again.
	/// </summary>
	protected virtual void Update()
	{
		T activeState = GetActiveState();
		if (activeState)
		{
			activeState.OnUpdateState();
		}
	}

	/// <summary>
	/// Creates the state object for TState on its own GameObject under _gameModeParent. The state
	/// wakes now and its GameObject is then switched off until the state is pushed. Public because
	/// it is found by name and made generic through reflection.
	/// </summary>
	public TState SpawnGameModeGO<TState>() where TState : T
	{
		GameObject stateGO = new GameObject(typeof(TState).Name);
		stateGO.transform.SetParent(_gameModeParent, false);
		TState state = stateGO.AddComponent<TState>();
		stateGO.SetActive(false);
		return state;
	}

	#region Stack Changes

	/// <summary>
	/// Pushes the state of the given type: the current top is paused with the new type, then the
	/// new state is activated and entered with the given parameters. Returns null, and changes
	/// nothing, when no state exists for the type.
	/// </summary>
	public T PushGameState(GameStateType gameStateType, GameStateParams gameStateParams = null)
	{
		T state;
		if (!_stateTypeToStateMap.TryGetValue((int)gameStateType, out state) || !state)
		{
			Debug.LogError($"No game state exists for {gameStateType}.", this);
			return null;
		}

		PushState(state, gameStateParams);
		return state;
	}

	/// <summary>
	/// Pushes the state whose class is exactly TState (a subclass state does not count).
	/// </summary>
	public TState PushGameState<TState>(GameStateParams gameStateParams = null) where TState : T
	{
		TState state = FindState<TState>();
		if (!state)
		{
			Debug.LogError($"No game state of class {typeof(TState).Name} exists.", this);
			return null;
		}

		PushState(state, gameStateParams);
		return state;
	}

	/// <summary>
	/// Takes count states off the top, exiting each in turn. Afterwards the state left on top is
	/// unpaused with the type of the last state popped, unless skipUnpause is set because another
	/// state is about to be pushed on it.
	/// </summary>
	public void PopGameState(int count = 1, bool skipUnpause = false)
	{
		GameStateType lastPoppedType = GameStateType.NONE;
		int popped = 0;
		for (int i = 0; i < count && _activeGameStates.Count > 0; i++)
		{
			T state = _activeGameStates.Pop();
			lastPoppedType = state.GetAssociatedGameStateType();
			ExitState(state);
			popped++;
		}

		if (popped < count)
		{
			Debug.LogWarning($"Asked to pop {count} game states but only {popped} were on the stack.", this);
		}

		T uncoveredState = GetActiveState();
		if (popped > 0 && uncoveredState && !skipUnpause)
		{
			uncoveredState.OnUnpauseState(lastPoppedType);
		}
	}

	/// <summary>
	/// Exits every state on the stack, top first, and leaves the stack empty. Nothing is unpaused.
	/// </summary>
	public void ClearGameStates()
	{
		while (_activeGameStates.Count > 0)
		{
			ExitState(_activeGameStates.Pop());
		}
	}

	#endregion

	#region Queries

	/// <summary>
	/// The top state, or null when the stack is empty.
	/// </summary>
	public T GetActiveState()
	{
		return _activeGameStates.Count > 0 ? _activeGameStates.Peek() : null;
	}

	/// <summary>
	/// The top state when it is a TState, otherwise null.
	/// </summary>
	public TState GetActiveState<TState>() where TState : T
	{
		return GetActiveState() as TState;
	}

	/// <summary>
	/// The highest state on the stack that is a TState (subclasses count), or null.
	/// </summary>
	public TState GetStackedState<TState>() where TState : T
	{
		foreach (T state in _activeGameStates)
		{
			TState stackedState = state as TState;
			if (stackedState)
			{
				return stackedState;
			}
		}

		return null;
	}

	/// <summary>
	/// True when the top state is of the given type.
	/// </summary>
	public bool IsInState(GameStateType gameStateType)
	{
		T activeState = GetActiveState();
		return activeState && activeState.GetAssociatedGameStateType() == gameStateType;
	}

	/// <summary>
	/// True when a state of the given type is anywhere on the stack.
	/// </summary>
	public bool IsStateActive(GameStateType gameStateType)
	{
		foreach (T state in _activeGameStates)
		{
			if (state.GetAssociatedGameStateType() == gameStateType)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// True when a state of any of the given types is anywhere on the stack. Null or empty gives
	/// false.
	/// </summary>
	public bool AnyStateActive(params GameStateType[] gameStateTypes)
	{
		if (gameStateTypes == null)
		{
			return false;
		}

		for (int i = 0; i < gameStateTypes.Length; i++)
		{
			if (IsStateActive(gameStateTypes[i]))
			{
				return true;
			}
		}

		return false;
	}

	#endregion

	private TState FindState<TState>() where TState : T
	{
		foreach (T state in _stateTypeToStateMap.Values)
		{
			if (state && state.GetType() == typeof(TState))
			{
				return (TState)state;
			}
		}

		return null;
	}

	/// <summary>
	/// The new state is on the stack and active before it is entered, so a push made while it
	/// enters lands on top of it.
	/// </summary>
	private void PushState(T state, GameStateParams gameStateParams)
	{
		T coveredState = GetActiveState();
		if (coveredState)
		{
			coveredState.OnPauseState(state.GetAssociatedGameStateType());
		}

		_activeGameStates.Push(state);
		state.gameObject.SetActive(true);
		state.OnEnterState(gameStateParams);
	}

	/// <summary>
	/// The GameObject stays active when the same state is still further down the stack.
	/// </summary>
	private void ExitState(T state)
	{
		state.OnExitState();
		if (state && !_activeGameStates.Contains(state))
		{
			state.gameObject.SetActive(false);
		}
	}
}
