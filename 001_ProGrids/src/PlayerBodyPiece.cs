using UnityEngine;

/// <summary>
/// A rigidbody segment of a player's sausage body (the head is one). Hits on a segment are traced
/// back to the player through it, since segments do not carry the player physics themselves.
/// </summary>
public class PlayerBodyPiece : EvreNix, IPlayerPart
{
	private bool _hasPhysics;
	private PlayerPhysics _physics;

	/// <summary>
	/// The player physics the segment hangs under. The lookup is repeated until one is found.
	/// </summary>
	public PlayerPhysics GetPhysics()
	{
		if (!_hasPhysics)
		{
			_physics = GetComponentInParent<PlayerPhysics>();
			_hasPhysics = _physics;
		}

		return _physics;
	}

	public Player GetPlayer()
	{
		PlayerPhysics physics = GetPhysics();
		return physics ? physics.GetPlayer() : null;
	}
}
