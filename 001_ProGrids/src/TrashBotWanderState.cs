/*
 * Waits for the bot to reach the nav mesh, enables its legs, walks it to one random nav-mesh point
 * within _wanderPosRange horizontally, then changes to the eat-garbage state; Exit stops the
 * routine if it is still running.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class TrashBotWanderState : TrashBotPhysicsState
{
	[SerializeField]
	private float _wanderPosRange = 30f;

	private Coroutine _wanderRoutine = null;

	public override void Enter(PhysicsStateParams inParams)
	{
		_wanderRoutine = StartCoroutine(WanderRoutine());
	}

	private IEnumerator WanderRoutine()
	{
		_getOnNavMeshRoutine = StartCoroutine(EnsureOnNavMesh());
		yield return _getOnNavMeshRoutine;

		GetLegs().enabled = true;

		int numTries = 0;
		// After 100 failed samples the state switches to eating without moving.
		while (numTries++ < 100)
		{
			Vector3 wanderPos = GetCritter().transform.position + Random.insideUnitSphere.SetY(0f) * _wanderPosRange;

			NavMeshHit navHit;
			// Area mask 1 accepts only area 0.
			if (NavMesh.SamplePosition(wanderPos, out navHit, GetCritter().GetMaxNavMeshAttachDist(), 1))
			{
				GetNavAgent().SetDestination(navHit.position);
				while (GetNavAgent().pathPending || GetNavAgent().remainingDistance > GetNavAgent().stoppingDistance)
				{
					yield return _waitForFixedUpdate;
				}

				break;
			}
		}

		_wanderRoutine = null;

		GetCritterPhysics().ChangeState(PhysicsStateType.TrashBotEatGarbage, null);
	}

	public override void Exit()
	{
		if (_wanderRoutine != null)
		{
			StopCoroutine(_wanderRoutine);
			_wanderRoutine = null;
		}

		base.Exit();
	}
}
