/*
 * Walks a crab over the nav mesh to the end (alpha 1) of a chosen spline and holds the spline as
 * used on the way. If no nav mesh point lies near that end, the crab wanders. If the spline's path
 * is blocked once the crab is close, it frees the spline and picks another. On arrival the crab
 * walks the spline backwards, with up set to false.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class CrabGoToSplineState : CrabPhysicsState
{
    [SerializeField]
    float minCheckValidDistance = 2f;

    CrabWalkSpline _spline;

    public override void Enter(PhysicsStateParams inParams)
    {
        _spline = null;
        CrabGoToSplineStateParams walkSplineParams = inParams as CrabGoToSplineStateParams;
        if (walkSplineParams)
        {
            _spline = walkSplineParams.spline;
        }

        GetCrab().rigidbody.isKinematic = true;
        GetCrab().collider.isTrigger = true;

        StartCoroutine(GoToSplineRoutine());
    }

    private IEnumerator GoToSplineRoutine()
    {
        // Marked before the crab moves, so spawning and other crabs skip this spline; Exit clears
        // the flag.
        _spline.used = true;
        yield return StartCoroutine(EnsureOnNavMesh());
        GetNavAgent().enabled = true;

        Vector3 splinePos = _spline.GetPoint(1f);
        NavMeshHit navHit;
        if (!NavMesh.SamplePosition(splinePos, out navHit, minCheckValidDistance, NavMesh.AllAreas))
        {
            GetCrabPhysics().ChangeState(PhysicsStateType.CritterWander);
            yield break;
        }
        GetNavAgent().SetDestination(navHit.position);
        while (GetNavAgent().pathPending)
        {
            yield return null;
        }
        int walkToSplineFrames = 0;
        do
        {
            float splineDist = Vector3.Distance(GetCrab().transform.position, _spline.GetPoint(1f));
            bool closeEnoughToCheckValid = splineDist < minCheckValidDistance;
            if (closeEnoughToCheckValid && !_spline.IsPathClear())
            {
                _spline.used = false;
                // Passing the current spline keeps FindNewSplineRoutine from choosing it again.
                yield return StartCoroutine(FindNewSplineRoutine(_spline));
                yield break;
            }
            walkToSplineFrames++;

            yield return _waitForFixedUpdate;
        } while (GetNavAgent().isOnNavMesh && GetNavAgent().remainingDistance > GetNavAgent().stoppingDistance);

        if (_spline)
        {
            GetCrabPhysics().ChangeState(PhysicsStateType.CritterWalkSpline, new CrabWalkSplineStateParams(_spline, false));
        }
    }

    public override void Exit()
    {
        base.Exit();

        if (_spline)
        {
            _spline.used = false;
        }
    }
}
