/*
 * Idle crab: kinematic trigger with moveSpeed 0, whose nav agent is turned on once it reaches the
 * nav mesh. Nothing moves it after that.
 */
using System.Collections;
using UnityEngine;

public class CrabIdleState : CrabPhysicsState
{
    public override void Enter(PhysicsStateParams inParams)
    {
        GetCrab().rigidbody.isKinematic = true;
        GetCrab().collider.isTrigger = true;
        GetCrabPhysics().animator.SetFloat("moveSpeed", 0f);

        StartCoroutine(GoIdleRoutine());
    }

    /// <summary>
    /// Empty override skips the base position copy and moveSpeed update, so moveSpeed stays at 0.
    /// </summary>
    public override void FixedTick()
    {
    }

    IEnumerator GoIdleRoutine()
    {
        _getOnNavMeshRoutine = StartCoroutine(EnsureOnNavMesh());
        yield return _getOnNavMeshRoutine;
        GetNavAgent().enabled = true;
    }
}
