/*
 * Crab actor built on the ground ball critter. It registers with CrabManager while enabled and
 * switches to the ball physics state when hit.
 */
using UnityEngine;

public class Crab : GroundBallCritter 
{
    protected override void Awake()
    {
        base.Awake();
        animator = GetComponentInChildren<Animator>();
        // The agent no longer moves the transform; CrabPhysicsState.FixedTick copies nextPosition
        // to it each fixed step instead.
        GetNavAgent().updatePosition = false;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (CrabManager.DoesExist())
        {
            CrabManager.RegisterCrab(this);
        }
    }

    public override void OnHit() 
    {
        if (GetEntityPhysics() && !GetEntityPhysics().IsInState(PhysicsStateType.CritterBall))
        {
            GetEntityPhysics().ForceChangeState(PhysicsStateType.CritterBall);
        }

        OnHitCallback.Invoke();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Restores the default scale, so a pooled crab recycled while scaled as a ball comes back
        // at its normal size.
        this.transform.localScale = Vector3.one * _defaultScale;

        if (CrabManager.DoesExist())
        {
            CrabManager.DeregisterCrab(this);
        }
    }
}
