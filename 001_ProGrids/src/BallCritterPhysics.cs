/*
 * Tells the attached BallCritter it was hit, then runs the normal ball reaction for body and head
 * hits. Contact with any rigidbody that carries PlayerPhysics also counts as a hit.
 */
using UnityEngine;

public class BallCritterPhysics : BallPhysics
{
	private BallCritter _ballCritter = null;

	protected BallCritter GetBallCritter() { return _ballCritter; }

	protected override void Awake()
	{
		base.Awake();
		_ballCritter = GetComponent<BallCritter>();
	}

	public override void ReactToBodyHit(PlayerPhysics inPlayerPhysics, int inHitForce, Vector3 inHitDirection, float inScaleMod = 1)
	{
		GetBallCritter().OnHit();
		base.ReactToBodyHit(inPlayerPhysics, inHitForce, inHitDirection, inScaleMod);
	}

	public override void ReactToHeadHit(PlayerPhysics inPlayerPhysics, float inNormalizedSpeed, Vector3 inIntendedDirection, Vector3 inHitDirection)
	{
		GetBallCritter().OnHit();
		base.ReactToHeadHit(inPlayerPhysics, inNormalizedSpeed, inIntendedDirection, inHitDirection);
	}

	protected override void OnCollisionEnter(Collision collision)
	{
		if (collision.collider.attachedRigidbody)
		{
			PlayerPhysics player = collision.collider.attachedRigidbody.GetComponent<PlayerPhysics>();
			if (player)
			{
				GetBallCritter().OnHit();
			}
		}
	}
}
