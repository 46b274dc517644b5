/*
 * Cycles a geyser tube forever between a lowered resting position and its initial raised position,
 * with collider and particles on while it rises, stays up and lowers. Each enable puts it back
 * lowered and inactive and restarts the cycle after a random per-instance delay. Movement is
 * stepped by the fixed timestep and waits for fixed updates, so the collider moves in step with
 * physics.
 */
using System.Collections;
using UnityEngine;

public class Geyser : EvreNix
{
	private ActorPhysicsSensor _actorPhysicsSensor	= null;

	[SerializeField]
	private ParticleSystem _geyserVFX				= null;
	[SerializeField]
	private Transform _geyserTube					= null;
	private Collider _geyserCollider				= null;

	[SerializeField]
	private float _desyncOffsetRange				= 5f;
	private float _desyncOffset						= 0f;
	[SerializeField]
	private float _moveTime							= 1f;
	[SerializeField]
	private float _heightOffset						= 2f;
	[SerializeField]
	private float _showTime							= 2f;
	[SerializeField]
	private float _hideTime							= 2f;

	private bool _geyserShown						= false;
	private Coroutine _showGeyserRoutine			= null;

	private Vector3 _initPosition = Vector3.zero;

	private void Awake()
	{
		_actorPhysicsSensor = GetComponentInChildren<ActorPhysicsSensor>();
		// Raised position; the lowered one is this minus transform.up * _heightOffset, 2 units
		// below with the default.
		_initPosition = transform.position;
		_desyncOffset = Random.value * _desyncOffsetRange;
		_geyserCollider = GetComponentInChildren<Collider>();
	}

	private void OnEnable()
	{
		_geyserShown = false;
		SetActive(false);
		_geyserTube.position = _initPosition - transform.up * _heightOffset;

		if (_showGeyserRoutine != null)
		{
			StopCoroutine(_showGeyserRoutine);
			_showGeyserRoutine = null;
		}

		_showGeyserRoutine = StartCoroutine(GeyserRoutine());
	}

	private void SetActive(bool setActive)
	{
		_geyserCollider.enabled = setActive;

		if (setActive)
		{
			_geyserVFX.Play();
		}
		else
		{
			_geyserVFX.Stop();
		}

		// Make sure to clear out any player physics that might have collided with the geyser collider when it was active!
		_actorPhysicsSensor.Clear();
	}

	// This keeps all geysers desynced.
	private IEnumerator GeyserRoutine()
	{
		yield return new WaitForSeconds(_desyncOffset);

		while (true)
		{
			// Waits _showTime while lowered before rising, and _hideTime while raised before
			// lowering.
			float waitTime = _geyserShown == true ? _hideTime : _showTime;
			yield return new WaitForSeconds(waitTime);

			if (_geyserShown == false)
			{
				SetActive(true);
			}

			Vector3 startPos = _geyserTube.position;
			Vector3 endPos = _initPosition;

			// Always start movement going up so we can turn on the collider.
			if (_geyserShown)
			{
				endPos -= transform.up * _heightOffset;
			}

			float moveTimer = 0f;
			// With _moveTime 1 and a 0.02 s fixed step this runs 50 steps; Lerp clamps, so a
			// factor past 1 stays at endPos.
			while (moveTimer < _moveTime)
			{
				moveTimer += Time.fixedDeltaTime;
				_geyserTube.position = Vector3.Lerp(startPos, endPos, moveTimer / _moveTime);

				yield return new WaitForFixedUpdate();
			}

			_geyserShown = !_geyserShown;

			// Collider and particles turn off only after lowering finishes.
			if (_geyserShown == false)
			{
				SetActive(false);
			}
		}
	}
}
