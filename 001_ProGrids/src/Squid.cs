/*
 * Moves and turns a squid body toward sensed players or toward the hand of an angered sibling
 * tentacle. Update picks the state each frame: an angry tentacle takes priority, otherwise sensed
 * players start the look routine. Each running routine is tracked by its own Coroutine handle.
 * When a routine ends, it clears its handle and starts ReturnToIdleRoutine, which eases the
 * rotation back. GetSquidTargetTransform is shared by both chase routines. It adds a wobble and
 * limits x travel and yaw around the pose captured in Awake.
 */
using RootMotion.FinalIK;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class Squid : EvreNix
{
	#region Serialize Fields

	[SerializeField] private PlayerSensor _playerSensor = null;

	[SerializeField] private float _returnToIdleTime = 1.3f;

	[SerializeField] private float _rotationLerpSpeed = 7f;
	[SerializeField] private float _moveToTargetSpeed = 5f;
	[SerializeField] private float _xMaxMovement = 5f;
	[SerializeField] [Range(0f, 1f)] private float _xFollowTargetScale = 0.7f;
	[SerializeField] [Range(0f, 90f)] private float _yMaxRotation = 25f;

	/// <summary>
	/// Awake draws the wobble amplitudes from this range and the wobble speeds from the next, each
	/// with a random sign.
	/// </summary>
	[SerializeField] private FloatRange _lifeScaleRandomness = new FloatRange(0.3f, 0.8f);
	[SerializeField] [FormerlySerializedAs("_lifeOffsetRandomness")] private FloatRange _lifeOffsetSpeed = new FloatRange(1f, 3f);
	#endregion

	#region Private Fields
	/// <summary>
	/// Every Tentacle under this object's parent, including siblings, is collected in Awake.
	/// </summary>
	private Tentacle[] _tentacles = null;

	/// <summary>
	/// A non-null handle means that routine is running. Each routine sets its own handle back to
	/// null when it finishes.
	/// </summary>
	private Coroutine _returnToIdleRoutine = null;
	private Coroutine _lookAtPlayersRoutine = null;
	private Coroutine _getAngryRoutine = null;

	private WaitForFixedUpdate _waitForFixedUpdate = null;

	/// <summary>
	/// Captured once in Awake; the x travel and yaw limits are measured from this pose.
	/// </summary>
	private Vector3 _defaultPosition = Vector3.zero;
	private Quaternion _defaultRotation = Quaternion.identity;

	private Vector2 _lifeRandomScale = Vector2.zero;
	private Vector2 _lifeRandomSpeed = Vector2.zero;

	/// <summary>
	/// Holds the wobble offset while it is being computed, then the final look-at point, which
	/// OnDrawGizmos draws.
	/// </summary>
	private Vector3 _lifeOffsetPos = Vector3.zero;
	#endregion Private Fields

	#region Unity Functions

	private void Awake()
	{
		animator = GetComponentInChildren<Animator>();
		// This needs a parent transform, since the tentacles are searched from it.
		_tentacles = transform.parent.GetComponentsInChildren<Tentacle>();
		_defaultPosition = transform.position;
		_defaultRotation = transform.rotation;

		// Mathf.Sign(Random.value - 0.5f) is +1 or -1, giving a random direction. For example, a
		// draw of 0.5 with -1 becomes -0.5.
		_lifeRandomScale.x = _lifeScaleRandomness.Random * Mathf.Sign(Random.value - 0.5f);
		_lifeRandomScale.y = _lifeScaleRandomness.Random * Mathf.Sign(Random.value - 0.5f);
		_lifeRandomSpeed.x = _lifeOffsetSpeed.Random * Mathf.Sign(Random.value - 0.5f);
		_lifeRandomSpeed.y = _lifeOffsetSpeed.Random * Mathf.Sign(Random.value - 0.5f);

		// One yield instruction is cached and reused by every routine, so each loop step waits for
		// the next physics step.
		_waitForFixedUpdate = new WaitForFixedUpdate();
	}

	private void Update()
	{
		// While the angry routine runs, neither tentacles nor players are checked again. The
		// routine ends by itself when its tentacle calms.
		if (_getAngryRoutine == null)
		{
			//	If one of the tentacles are overridden, get angry.
			for (int i = 0; i < _tentacles.Length; i++)
			{
				// The first angry tentacle in array order wins; the others are ignored until that
				// routine ends.
				if (_tentacles[i].IsAngry())
				{
					if (_lookAtPlayersRoutine != null) 	StopCoroutine(_lookAtPlayersRoutine);
					if (_returnToIdleRoutine != null)	StopCoroutine(_returnToIdleRoutine);
					_lookAtPlayersRoutine = null;
					_returnToIdleRoutine = null;
					// Returning here keeps the look routine from also starting in the same frame.
					_getAngryRoutine = this.StartCoroutine(GetAngryRoutine(_tentacles[i]));
					return;
				}
			}

			//	If players are sensed, look at them.
			if (_lookAtPlayersRoutine == null && _playerSensor.GetSensed().Count > 0)
			{
				// Stopping the idle easing keeps it from fighting the look routine over rotation.
				if (_returnToIdleRoutine != null)
				{
					StopCoroutine(_returnToIdleRoutine);
					_returnToIdleRoutine = null;
				}

				_lookAtPlayersRoutine = this.StartCoroutine(LookAtPlayersRoutine());
			}
		}
	}
	#endregion Unity Functions

	#region Squid Functions

	private IEnumerator ReturnToIdleRoutine()
	{
		//	Set flags.
		animator.SetBool("IsCurious", false);
		animator.SetBool("IsAngry", false);

		// The start rotation is fixed, so the lerp is linear in time. With the 1.3 s default, 0.65
		// s in gives the halfway rotation.
		Quaternion startRotation = transform.rotation;
		float returnToIdleTimer = 0f;
		while (returnToIdleTimer < _returnToIdleTime)
		{
			returnToIdleTimer += Time.deltaTime;
			// Only rotation is eased back; the position stays wherever the chase routines left it.
			transform.rotation = Quaternion.Lerp(startRotation, _defaultRotation, returnToIdleTimer / _returnToIdleTime);
			yield return _waitForFixedUpdate;
		}

		_returnToIdleRoutine = null;
	}

	private IEnumerator LookAtPlayersRoutine()
	{
		animator.SetBool("IsAngry", false);
		animator.SetBool("IsCurious", true);

		Vector3 lookAtPosition = Vector3.zero;

		Vector3 targetPosition = Vector3.zero;
		Quaternion targetRotation = Quaternion.identity;
		// The loop ends once no player is sensed, and control then passes to the idle easing.
		while (_playerSensor.GetSensed().Count > 0)
		{
			lookAtPosition = Vector3.zero;
			var sensedPlayers = _playerSensor.GetSensed();
			for (int i = 0; i < sensedPlayers.Count; i++)
				lookAtPosition += sensedPlayers[i].transform.position;
			// Averages the sensed positions. For example, players at x = 2 and x = 6 give a look
			// point at x = 4.
			lookAtPosition *= (1f / sensedPlayers.Count);

			GetSquidTargetTransform(lookAtPosition, ref targetPosition, ref targetRotation);

			Vector3 toTarget = (targetPosition - transform.position).SetY(0f); //	only move in horizontal direction.
			Vector3 newPos = transform.position;
			// The step is capped at fixedDeltaTime times _moveToTargetSpeed, and Min stops it from
			// overshooting. For example, 0.02 × 5 moves at most 0.1 units per step.
			newPos += toTarget.normalized * Mathf.Min(toTarget.magnitude, (Time.fixedDeltaTime * _moveToTargetSpeed));
			// A fixed lerp factor each step (0.02 × 7 = 0.14) closes a constant share of the
			// remaining angle.
			Quaternion newRot = Quaternion.Lerp(transform.rotation, targetRotation, Time.fixedDeltaTime * _rotationLerpSpeed);
			transform.SetPositionAndRotation(newPos, newRot);

			yield return _waitForFixedUpdate;
		}

		// Clearing the handle lets Update start a new look routine the next time players are
		// sensed.
		_returnToIdleRoutine = this.StartCoroutine(ReturnToIdleRoutine());
		_lookAtPlayersRoutine = null;
	}

	private IEnumerator GetAngryRoutine(Tentacle angeredTentacle)
	{
		//	Set flags.
		animator.SetBool("IsCurious", false);
		animator.SetBool("IsAngry", true);

		Vector3 targetPosition = Vector3.zero;
		Quaternion targetRotation = Quaternion.identity;
		// Chases the tentacle's hand for as long as that tentacle reports IsAngry.
		while (angeredTentacle.IsAngry())
		{
			GetSquidTargetTransform(angeredTentacle.GetHandTransform().position, ref targetPosition, ref targetRotation);

			Vector3 toTarget = (targetPosition - transform.position).SetY(0f); //	only move in horizontal direction.
			transform.position += toTarget.normalized * Mathf.Min(toTarget.magnitude, (Time.fixedDeltaTime * _moveToTargetSpeed));
			transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, Time.fixedDeltaTime * _rotationLerpSpeed);

			yield return _waitForFixedUpdate;
		}

		// The idle easing starts before the handle is cleared, so Update sees a free state
		// afterwards.
		_returnToIdleRoutine = this.StartCoroutine(ReturnToIdleRoutine());
		_getAngryRoutine = null;
	}

	private void GetSquidTargetTransform(Vector3 lookAtPosition, ref Vector3 targetPosition, ref Quaternion targetRotation)
	{
		// Builds a cos/sin wobble from time. Scale takes the Vector2 amplitudes as a Vector3 with
		// z = 0, so the offset stays in the squid's local x-y plane before it is turned into world
		// space.
		_lifeOffsetPos.x = Mathf.Cos(Time.time * _lifeRandomSpeed.x);
		_lifeOffsetPos.y = Mathf.Sin(Time.time * _lifeRandomSpeed.y);
		_lifeOffsetPos.Scale(_lifeRandomScale);
		_lifeOffsetPos = transform.TransformDirection(_lifeOffsetPos);
	
		lookAtPosition += _lifeOffsetPos;
		// Stores the final look point for the gizmo. The next call overwrites x and y first, and
		// Scale zeroes z.
		_lifeOffsetPos = lookAtPosition;

		//	Rotate squid in direction of target.
		Vector3 fromDefaultToTarget = (lookAtPosition - _defaultPosition).SetY(0f);        //	only look at players in the horizontal direction.
		// Only world x is set; y and z stay where they are. For example, with dx = 10 and scale
		// 0.7 the result is 7, clamped to 5; with dx = 4 it is 2.8.
		targetPosition = transform.position;
		targetPosition.x = _defaultPosition.x + Mathf.Clamp(fromDefaultToTarget.x * _xFollowTargetScale, -_xMaxMovement, _xMaxMovement);
		targetRotation = Quaternion.LookRotation(fromDefaultToTarget, Vector3.up);

		//	Limit squid's h rotation so he doesn't turn around completely.
		FloatRange yRotRange = new FloatRange(1f, 1f) * _defaultRotation.eulerAngles.y;
		// The range is the default yaw ±_yMaxRotation, so a default of 90 with 25 gives 65 to 115.
		// InverseLerp followed by Lerp maps the target yaw onto that range.
		yRotRange.min -= _yMaxRotation;
		yRotRange.max += _yMaxRotation;
		float clampedYRot = yRotRange.Lerp(yRotRange.InverseLerp(targetRotation.eulerAngles.y));
		// Only the yaw is replaced. Pitch and roll are already zero because the look vector is
		// horizontal.
		targetRotation.eulerAngles = targetRotation.eulerAngles.SetY(clampedYRot);
	}
	#endregion Squid Functions

	#region Unity Debugging

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.gray;
		Gizmos.DrawSphere(_lifeOffsetPos, 0.3f);
	}	
	#endregion Unity Debugging
}
