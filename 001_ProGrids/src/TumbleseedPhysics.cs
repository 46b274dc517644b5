/*
 * Adds to the ball physics so that a slow seed loses its motion and turns to face the camera's
 * focus point. After the base class handles a body or head hit, it plays a hit reaction on
 * animator layer 1.
 */
using UnityEngine;

public class TumbleseedPhysics : BallPhysics
{
    [SerializeField] private float _minCorrectUpSpeed = 0.5f;
    [SerializeField] private float _correctUpSpeed = 7f;

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        // The damping only runs below _minCorrectUpSpeed, so normal rolling is left to the base
        // physics.
        if (rigidbody.velocity.magnitude < _minCorrectUpSpeed)
        {
            rigidbody.velocity = Vector3.Lerp(rigidbody.velocity, Vector3.zero, Time.deltaTime * _correctUpSpeed);
            rigidbody.angularVelocity = Vector3.Lerp(rigidbody.angularVelocity, Vector3.zero, Time.deltaTime * _correctUpSpeed);
            // Flattening the direction to the focus point keeps the seed upright and turns it only
            // around the vertical axis as it settles.
            Vector3 componentToLookAt = (CameraManager.GetFocusPoint() - transform.position).SetY(0f);
            WadeUtils.LerpLookAt(transform, transform.position + componentToLookAt, Vector3.up, Time.deltaTime * _correctUpSpeed);
        }
    }

    public override void ReactToBodyHit(PlayerPhysics inPlayerPhysics, int inHitForce, Vector3 inHitDirection, float inScaleMod = 1f)
    {
        base.ReactToBodyHit(inPlayerPhysics, inHitForce, inHitDirection, inScaleMod);
        // The base reaction runs first, then the animation plays on layer 1.
        animator.Play("HitReact", 1);
    }

    public override void ReactToHeadHit(PlayerPhysics inPlayerPhysics, float inNormalizedSpeed, Vector3 inIntendedDirection, Vector3 inHitDirection)
    {
        base.ReactToHeadHit(inPlayerPhysics, inNormalizedSpeed, inIntendedDirection, inHitDirection);
        animator.Play("HitReact", 1);
    }
}
