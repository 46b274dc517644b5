/*
 * Ball state, entered when a crab is hit: the crab becomes a solid, non-kinematic physics body
 * with its nav agent off. Once the hit recover time has passed and a downward ray finds ground, it
 * restores the walking look and puts the crab back on the nav mesh. It then looks for a free
 * spline and falls back to wandering if none is found.
 */
using System.Collections;
using UnityEngine;

public class CrabBallState : CrabPhysicsState
{
    float _hitTime;
    Coroutine _recoverRoutine;

    public override void Enter(PhysicsStateParams inParams)
    {
        base.Enter(inParams);
        _hitTime = Time.time;
        _recoverRoutine = null;

        GetCrab().rigidbody.isKinematic = false;
        GetCrab().collider.isTrigger = false;
        GetNavAgent().enabled = false;
        // SetBallScale runs only on an active object; the animator flags below are set either way.
        if (GetCrab().gameObject.activeInHierarchy)
        {
            GetCrab().SetBallScale(true);
        }
        GetCrab().animator.SetBool("ball", true);
        // Weight 0 mutes animator layer 1 while in ball form; RecoverRoutine and Exit set it back
        // to 1.
        GetCrab().animator.SetLayerWeight(1, 0f);
    }

    public override void Tick()
    {
        base.Tick();
        // _recoverRoutine stays non-null once started, so recovery begins at most once per entry;
        // Enter resets it.
        if (Time.time > _hitTime + GetCritter().GetHitRecoverTime() && _recoverRoutine == null)
        {
            int numFound = Physics.RaycastNonAlloc(GetCritter().GetGroundRayStartPos(), -Vector3.up, _groundCheckHits, GetCrab().GetGroundCheckDistance(), (int)GetCrab().GetGroundCheckLayer(), QueryTriggerInteraction.Ignore);
            if (numFound > 0)
            {
                _recoverRoutine = StartCoroutine(RecoverRoutine());
            }
        }
    }

    private IEnumerator RecoverRoutine()
    {
        GetCrab().animator.SetBool("ball", false);
        GetCrab().animator.SetLayerWeight(1, 1f);
        GetCrab().SetBallScale(false);
        yield return StartCoroutine(EnsureOnNavMesh());
        yield return StartCoroutine(FindNewSplineRoutine());
    }

    public override void Exit()
    {
        if (GetCrab().animator)
        {
            GetCrab().animator.SetBool("ball", false);
            GetCrab().animator.SetLayerWeight(1, 1f);
        }
        base.Exit();
    }
}
