/*
 * Once on the nav mesh, the crab picks a random walkable point within _wanderPosRange on the
 * horizontal plane and walks there, then looks for a free spline.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class CrabWanderState : CrabPhysicsState
{
    [SerializeField]
    float _wanderPosRange = 30f;

    public override void Enter(PhysicsStateParams inParams)
    {
        GetCrab().rigidbody.isKinematic = true;
        GetCrab().collider.isTrigger = true;
        StartCoroutine(WanderRoutine());
    }

    IEnumerator WanderRoutine()
    {
        _getOnNavMeshRoutine = StartCoroutine(EnsureOnNavMesh());
        yield return _getOnNavMeshRoutine;
        GetNavAgent().enabled = true;

        int numTries = 0;
        // Up to 100 random points are tried; if none lands on the nav mesh, the crab goes straight
        // to the spline search.
        while (numTries++ < 100)
        {
            Vector3 wanderPos = GetCritter().transform.position + (UnityEngine.Random.insideUnitSphere.SetY(0f) * _wanderPosRange);
            if (NavMesh.SamplePosition(wanderPos, out _navHit, GetCritter().GetMaxNavMeshAttachDist(), (int)NavMeshArea.Walkable))
            {
                // Stops if this state component was disabled while the nav mesh wait ran.
                if (!enabled)
                {
                    yield break;
                }
                GetNavAgent().SetDestination(_navHit.position);

                while (GetNavAgent().pathPending || GetNavAgent().remainingDistance > GetNavAgent().stoppingDistance)
                {
                    yield return _waitForFixedUpdate;
                }
                break;
            }
        }
        yield return StartCoroutine(FindNewSplineRoutine());
    }
}
