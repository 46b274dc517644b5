/*
 * Base for every crab state. Initialize caches the crab and its CrabPhysics. FixedTick copies the
 * nav agent's position to the transform and drives the moveSpeed animator value.
 * FindNewSplineRoutine, which the other states run, hands the crab to a free spline or falls back
 * to wandering.
 */
using UnityEngine;
using System.Collections;

public class CrabPhysicsState : GroundBallCritterPhysicsState
{
    Crab _crab;
    CrabPhysics _crabPhysics;

    [SerializeField]
    float _timeBeforeWander = .5f;

    protected Crab GetCrab()
    {
        return _crab;
    }

    protected CrabPhysics GetCrabPhysics()
    {
        return _crabPhysics;
    }

    public override void Initialize(EntityPhysics inPhysics)
    {
        base.Initialize(inPhysics);
        _crab = inPhysics.GetComponent<Crab>();
        _crabPhysics = inPhysics as CrabPhysics;
        // Shared WaitForFixedUpdate that the subclasses' coroutines yield each step.
        _waitForFixedUpdate = new WaitForFixedUpdate();
    }

    public override void FixedTick()
    {
        if (GetNavAgent().enabled)
        {
            GetCrab().transform.position = GetNavAgent().nextPosition;
        }
        Vector3 crabVelocity = GetCrabPhysics().velocity.SetY(0f);
        // Horizontal speed divided by agent speed. For example, velocity (3, 5, 4) with agent
        // speed 2.5 gives 5 / 2.5 = 2.
        GetCrabPhysics().animator.SetFloat("moveSpeed", crabVelocity.magnitude / GetCrab().GetNavAgent().speed);
    }

    protected IEnumerator FindNewSplineRoutine(CrabWalkSpline oldSpline = null)
    {
        float startTime = Time.time;
        // Retries every frame for _timeBeforeWander seconds, 0.5 by default, before switching to
        // wandering.
        while (Time.time < startTime + _timeBeforeWander)
        {
            if (CrabManager.DoesExist())
            {
                foreach (CrabWalkSpline spline in CrabManager.GetActiveSplines())
                {
                    if (!spline.used && spline != oldSpline && spline.IsPathClear())
                    {
                        GetCrabPhysics().ForceChangeState(PhysicsStateType.CritterGoToSpline, new CrabGoToSplineStateParams(spline));
                        yield break;
                    }
                }
            }
            yield return null;
        }
        GetCrabPhysics().ChangeState(PhysicsStateType.CritterWander);
    }
}
