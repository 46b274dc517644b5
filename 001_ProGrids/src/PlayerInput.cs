/*
 * Base input component for a player. Awake finds the Player among its children and registers
 * itself with it. Lens fields merge requests from other code into the flip-sticks and top/bottom
 * control flags. The Any* helpers combine the primary and secondary bindings with OR, and
 * ResetInputs is an empty hook for subclasses to override.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Assertions;


public class PlayerInput : ActorInput
{
	public enum InputType
	{
		NONE,
		MoveX,
		MoveX2,
		MoveY,
		MoveY2,
		SwingX,
		SwingX2,
		SwingY,
		SwingY2,
		Jump,
		Jump2,
		Dash,
		Dash2,
		Lift,
		Lift2,
		Drop,
		Drop2,
		Pause,
		Pause2
	}

	public     LensManager<bool>    flipSticksLens           = new LensManager<bool>( requests => LensUtils.AnyTrue( requests, false ) );
	/// <summary>
	/// Built with AllTrue, so a single false request revokes that half of control.
	/// </summary>
	public     LensManager<bool>    topControlLens           = new LensManager<bool>(requests => LensUtils.AllTrue( requests, true ) );
	public     LensManager<bool>    bottomControlLens        = new LensManager<bool>(requests => LensUtils.AllTrue( requests, true ) );

	private            Player       _player           = null;


	public Player GetPlayer()
	{
		return _player;
	}

	public virtual bool HasTopControl()
	{
		// Also requires fullControlLens from the base class.
		return fullControlLens && topControlLens;
	}

	public virtual bool HasBottomControl()
	{
		return fullControlLens && bottomControlLens;
	}

	protected virtual void Awake()
	{
		// Throws a NullReferenceException at SetInput if no Player exists among the children.
		_player = GetComponentInChildren<Player>();
		_player.SetInput( this );
		rigidbody.isKinematic = false;
	}

	public bool AnyJumpPressed()
	{
		return JumpPressed() || Jump2Pressed();
	}

	public bool AnyDashPressed()
	{
		return DashPressed() || Dash2Pressed();
	}

	public bool AnyDashHeld()
	{
		return DashHeld() || Dash2Held();
	}

	public bool AnyPausePressed()
	{
		return PausePressed() || Pause2Pressed();
	}

	public virtual void ResetInputs() {}

}
