/*
 * Box on ball physics that sends its uprightness to the animator and opens when head-hit while
 * upright and still.
 */
using UnityEngine;

public class LootBoxPhysics : BallPhysics
{
	float upDot;

	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		// 1 when upright, 0 on its side or upside down.
		upDot = Mathf.Clamp01(Vector3.Dot(transform.up, Vector3.up));
		animator.SetFloat("UpDot", upDot);
	}

    public override void ReactToHeadHit(PlayerPhysics inPlayerPhysics, float inNormalizedSpeed, Vector3 inIntendedDirection, Vector3 inHitDirection)
    {
        base.ReactToHeadHit(inPlayerPhysics, inNormalizedSpeed, inIntendedDirection, inHitDirection);

		bool canOpen = !rigidbody.isKinematic;
		bool inactive = rigidbody.velocity.magnitude < 0.5f;
		bool right = upDot > 0.8f;

		if (canOpen && inactive && right)
		{
			// Becoming kinematic stops any further opening, since canOpen requires a non-kinematic
			// body.
			rigidbody.isKinematic = true;
			animator.SetTrigger("Open");
		}
    }
}
