/*
 * Physics state for ground ball critters that gets them back onto the NavMesh. Initialize caches
 * the critter, its BallCritterPhysics and its NavMeshAgent. EnsureOnNavMesh first checks whether
 * the agent is off the mesh. If it is, the routine raycasts down from the centre of mass, samples
 * the nearest NavMesh point within the attach distance and eases the critter upright onto it, then
 * re-enables the agent. If no point is found it kills the critter. Exit clears the handle and
 * stops all of this component's coroutines.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class GroundBallCritterPhysicsState : PhysicsStateBase
{
    #region Fields

    private GroundBallCritter _critter;

    private BallCritterPhysics _critterPhysics;

    private NavMeshAgent _navAgent;

    protected Coroutine _getOnNavMeshRoutine;

    protected WaitForFixedUpdate _waitForFixedUpdate;

    protected NavMeshHit _navHit = new NavMeshHit();

    protected RaycastHit[] _groundCheckHits = new RaycastHit[10];

    #endregion Fields

    protected GroundBallCritter GetCritter()
    {
        return _critter;
    }

    protected BallCritterPhysics GetCritterPhysics()
    {
        return _critterPhysics;
    }

    protected NavMeshAgent GetNavAgent()
    {
        return _navAgent;
    }

    public override void Initialize(EntityPhysics inPhysics)
    {
        _critter = inPhysics.GetComponent<GroundBallCritter>();
        // The as cast yields null if the physics is not a BallCritterPhysics.
        _critterPhysics = inPhysics as BallCritterPhysics;
        _navAgent = inPhysics.GetComponent<NavMeshAgent>();
        _waitForFixedUpdate = new WaitForFixedUpdate();
    }

    protected IEnumerator EnsureOnNavMesh()
    {
        if (!GetNavAgent().isOnNavMesh)
        {
            // Falls back to the current position when the downward ray misses.
            Vector3 samplePos = transform.position;
            int numHits = Physics.RaycastNonAlloc(GetCritter().GetGroundRayStartPos(), -Vector3.up, _groundCheckHits, GetCritter().GetGroundCheckDistance(), GetCritter().GetGroundCheckLayer(), QueryTriggerInteraction.Ignore);
            if (numHits > 0)
            {
                samplePos = _groundCheckHits[0].point;
            }
            if (NavMesh.SamplePosition(samplePos, out _navHit, GetCritter().GetMaxNavMeshAttachDist(), 1))
            {
                Vector3 startPos = GetCritter().transform.position;
                Quaternion startRot = GetCritter().transform.rotation;
                Vector3 lookDir = WadeUtils.SetY(GetCritter().transform.forward, 0).normalized;
                Quaternion endRot = lookDir == Vector3.zero ? GetCritter().transform.rotation : Quaternion.LookRotation(lookDir, Vector3.up);
                // Zeroes the roll so the critter ends upright.
                endRot.eulerAngles = WadeUtils.SetZ(endRot.eulerAngles, 0);
                float timer = 0f;
                while (timer < GetCritter().GetFromBallTime())
                {
                    timer += Time.fixedDeltaTime;
                    float alpha = timer / GetCritter().GetFromBallTime();
                    Vector3 newPos = Vector3.Lerp(startPos, _navHit.position + Vector3.up * GetNavAgent().baseOffset, alpha);
                    Quaternion newRot = Quaternion.Lerp(startRot, endRot, alpha);
                    // Moves the transform directly rather than through the rigidbody.
                    GetCritter().transform.SetPositionAndRotation(newPos, newRot);
                    yield return _waitForFixedUpdate;
                }
            }
            else
            {
                // Ends the routine without re-enabling the agent.
                GetCritter().Kill(true);
                yield break;
            }
        }
        // Reached both when the agent was already on the NavMesh and after the move.
        GetNavAgent().enabled = true;
        _getOnNavMeshRoutine = null;
    }

    public override void Exit()
    {
        _getOnNavMeshRoutine = null;
        // Stops EnsureOnNavMesh even mid-move, so its final step that enables the agent never
        // runs.
        StopAllCoroutines();
    }
}
