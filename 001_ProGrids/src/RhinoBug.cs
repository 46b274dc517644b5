/*
 * Catches a Ball that enters its trigger, makes it kinematic with its collider off, and carries it
 * at its hands every physics step until ThrowBall releases it with a randomised force. The
 * coroutine handles double as state: a catch is taken only when neither the follow routine nor the
 * post-throw cooldown is running.
 */
using System.Collections;
using LinqTools;
using UnityEngine;

public class RhinoBug : EvreNix
{
	[SerializeField] private float _lerpToHandsSpeed = 10f;
	[SerializeField] private Vector3 _throwVec = Vector3.zero;
	[SerializeField] private float _forwardOffset = 0.3f;
	[SerializeField] private float _throwXRandomness = 8f;
	[SerializeField] private float _throwZRandomness = 3f;
	[SerializeField] private float _throwCooldownTime = 5f;
	private Ball _caughtBall;
	private Transform[] _hands;

	private Coroutine _followHandsRoutine;
	private Coroutine _throwCooldownRoutine;
	private WaitForSeconds _waitForThrowCooldown;
	private WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();

	private void Awake()
	{
		_waitForThrowCooldown = new WaitForSeconds(_throwCooldownTime);
		// Hands are the child transforms tagged as hand bones. GetTargetHandPos averages them, so
		// at least one is needed.
		_hands = GetComponentsInChildren<BoneLocationTag>().Where(t => t.boneLocation == BoneLocation.Hand).Select(t => t.transform).ToArray();
	}

	public void ThrowBall()
	{
		// Requires a held ball. The collider is re-enabled and the body made dynamic before the
		// force is applied.
		_caughtBall.collider.enabled = true;
		_caughtBall.rigidbody.velocity = Vector3.zero;
		_caughtBall.rigidbody.isKinematic = false;
		Vector3 throwVec = _throwVec;
		// z is offset from _throwVec.z by up to ±_throwZRandomness, while x is drawn fresh in
		// ±_throwXRandomness regardless of _throwVec.x. The result is rotated into the bug's
		// facing.
		throwVec.z += Random.Range(-_throwZRandomness, _throwZRandomness);
		throwVec.x = Random.Range(-_throwXRandomness, _throwXRandomness);
		_caughtBall.GetActor().GetActorPhysics().AddInvoluntaryForce(transform.rotation * throwVec);

		if (Singleton<TrailerBugShot>.DoesExist())
		{
			TrailerBugShot.ThrowBall();
		}
		
		_caughtBall = null;
		if (_followHandsRoutine != null)
		{
			StopCoroutine(_followHandsRoutine);
			_followHandsRoutine = null;
		}

		_throwCooldownRoutine = StartCoroutine(ThrowCooldownRoutine());
	}

	private Vector3 GetTargetHandPos()
	{
		var targetPos = Vector3.zero;

		for (var i = 0; i < _hands.Length; i++)
		{
			targetPos += _hands[i].position;
		}

		// For example, hands at (0,1,0) and (2,1,0) average to (1,1,0), which is then pushed
		// _forwardOffset along the bug's forward.
		targetPos *= 1f / _hands.Length;
		targetPos += transform.forward * _forwardOffset;

		return targetPos;
	}

	private IEnumerator FollowHandsRoutine()
	{
		var tooFar = true;

		while (_caughtBall && tooFar)
		{
			// Each step covers fixedDeltaTime·_lerpToHandsSpeed of the remaining gap, for example
			// 0.2 with a 0.02 s step. Once the ball is within that distance, the second loop snaps
			// it to the hands every step.
			_caughtBall.rigidbody.position = Vector3.Lerp(_caughtBall.transform.position, GetTargetHandPos(), Time.fixedDeltaTime * _lerpToHandsSpeed);
			tooFar = Vector3.Distance(_caughtBall.transform.position, GetTargetHandPos()) > Time.fixedDeltaTime * _lerpToHandsSpeed;
			yield return _waitForFixedUpdate;
		}

		// This loop ends when ThrowBall clears _caughtBall, if the follow routine has not already
		// been stopped.
		while (_caughtBall)
		{
			_caughtBall.rigidbody.position = GetTargetHandPos();
			yield return _waitForFixedUpdate;
		}

		_followHandsRoutine = null;
	}

	private IEnumerator ThrowCooldownRoutine()
	{
		yield return _waitForThrowCooldown;
		_throwCooldownRoutine = null;
	}

	private void OnTriggerEnter(Collider collider)
	{
		if (_followHandsRoutine == null && _throwCooldownRoutine == null)
		{
			_caughtBall = collider.transform.GetComponent<Ball>();

			if (_caughtBall)
			{
				_caughtBall.rigidbody.isKinematic = true;
				_caughtBall.collider.enabled = false;
				animator.SetTrigger("CaughtBall");
				
				if (Singleton<TrailerBugShot>.DoesExist())
				{
					TrailerBugShot.GrabBall();
				}
				
				_followHandsRoutine = StartCoroutine(FollowHandsRoutine());
			}
		}
	}

	public void PlayThrowSound()
	{
		GameSounds.PostEvent(GameSound.SFX_Misc_RhinoBugThrow, gameObject);
	}
}
