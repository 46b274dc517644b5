/*
 * A bug that sits on a BugSpawn frame for a random wait, then flies along a four-point spline
 * through the arena to another free frame, aligns onto it and waits again. Update starts a flight
 * whenever no wait, flight or hit-recovery coroutine is running. A hit cancels waiting or flying,
 * frees the frame, lets physics take over and, once recovered, starts a new flight. Each frame's
 * used flag keeps two bugs from choosing the same frame.
 */
using System.Collections;
using UnityEngine;

public class RollyBug : BallCritter
{
	[SerializeField] private FloatRange _frameWaitTimeRange = new FloatRange(2f, 15f);
	[SerializeField] private float _flySpeed = 10f;
	[SerializeField] private float _turnSpeed = 10f;
	[SerializeField] [Tooltip("Range from origin where bug can fly into arena")] private float _arenaPosRange = 10f;
	[SerializeField] private float _frameAlignTime = 0.5f;
	private Vector3 _framePosOffset = new Vector3(0f, -0.232f, 0.211f);
	[SerializeField] private FloatRange _arenaFlyHeightRange = new FloatRange(2f, 5f);
	private Coroutine _frameWaitRoutine;
	private Coroutine _flyToFrameRoutine;
	private WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();
	/// <summary>
	/// Filled once in Awake; each wait picks one of these five durations at random.
	/// </summary>
	private WaitForSeconds[] _waitFrameTimeOptions = new WaitForSeconds[5];
	private BugSpawn _currentFrame;
	private BugSpawn[] _bugFrames;
	private GoSpline _flySpline;
	private System.Collections.Generic.List<Vector3> _splinePath = new System.Collections.Generic.List<Vector3>();
	protected Vector3 _prevPos = Vector3.zero;

	protected override void Awake()
	{
		base.Awake();

		// Four placeholder control points are filled before every flight: start, two arena points,
		// and the target frame.
		for (var i = 0; i < 4; i++)
		{
			_splinePath.Add(Vector3.zero);
		}

		_flySpline = new GoSpline(_splinePath, false);

		for (var i = 0; i < _waitFrameTimeOptions.Length; i++)
		{
			_waitFrameTimeOptions[i] = new WaitForSeconds(_frameWaitTimeRange.Random);
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		if (transform.parent)
		{
			_currentFrame = transform.parent.GetComponent<BugSpawn>();

			if (_currentFrame)
			{
				// A bug spawned under a frame is moved onto the frame by the same offset used when
				// landing.
				transform.position += _currentFrame.transform.forward * _framePosOffset.z;
				transform.position += transform.forward * _framePosOffset.y;
			}
		}

		_frameWaitRoutine = StartCoroutine(FrameWaitRoutine());
		// Frames are gathered on every enable, so frames added later are seen only after the bug
		// is re-enabled.
		_bugFrames = FindObjectsOfType<BugSpawn>();
	}

	private void Update()
	{
		if (_frameWaitRoutine == null && _hitRecoveryRoutine == null && _flyToFrameRoutine == null)
		{
			_flyToFrameRoutine = StartCoroutine(FlyToFrameRoutine());
		}
	}
	
	protected virtual void LateUpdate()
	{
		// Recorded after movement each frame so the flight loop can derive its heading from the
		// position change.
		_prevPos = transform.position;
	}

	private IEnumerator FrameWaitRoutine()
	{
		rigidbody.isKinematic = true;
		yield return _waitFrameTimeOptions[Random.Range(0, _waitFrameTimeOptions.Length)];

		// If the bug has a frame, the wait also lasts until that frame is active and enabled.
		if (_currentFrame != null)
		{
			while (!_currentFrame.isActiveAndEnabled)
			{
				yield return null;
			}
		}

		_frameWaitRoutine = null;
	}

	private IEnumerator FlyToFrameRoutine()
	{
		// With fewer than two frames the handle is cleared and the routine ends, so Update retries
		// on the next frame.
		if (_bugFrames.Length < 2)
		{
			_flyToFrameRoutine = null;
			yield break;
		}

		if (_currentFrame)
		{
			_currentFrame.used = false;
		}

		BugSpawn targetFrame = null;

		// The search repeats once per frame until some frame other than the parent is free and
		// more than 8 units away. The first match in array order wins.
		while (!targetFrame)
		{
			for (var i = 0; i < _bugFrames.Length; i++)
			{
				var frame = _bugFrames[i];
				if (frame.transform != transform.parent && !frame.used && Vector3.Distance(transform.position, frame.transform.position) > 8f)
				{
					targetFrame = frame;
					break;
				}
			}

			yield return null;
		}

		if (targetFrame)
		{
			_currentFrame = targetFrame;
			_currentFrame.used = true;
			_splinePath[0] = transform.position;
			// The middle points are random positions within _arenaPosRange of the world origin, at
			// a height drawn from _arenaFlyHeightRange.
			_splinePath[1] = (Random.insideUnitSphere * _arenaPosRange).SetY(_arenaFlyHeightRange.Random);
			_splinePath[2] = (Random.insideUnitSphere * _arenaPosRange).SetY(_arenaFlyHeightRange.Random);
			_splinePath[3] = targetFrame.transform.position;

			if (_flySpline != null)
			{
				_flySpline.buildPath();
			}

			animator.SetBool("Flying", true);
			rigidbody.isKinematic = true;
			var prevRotation = Quaternion.identity;
			var targetRotation = Quaternion.identity;
			GameSounds.PostEvent(GameSound.SFX_Misc_LongyBugBuzz, gameObject);
			var travelTime = 0f;

			// With speed 10 and a 0.02 s step, travelTime rises by 0.2 per step and reaches 1
			// after five steps; the loop exits once it reaches 0.97.
			while (travelTime < 0.97f)
			{
				travelTime += Time.fixedDeltaTime * _flySpeed;
				travelTime = Mathf.Clamp01(travelTime);
				rigidbody.position = _flySpline.getPointOnPath(travelTime);
				prevRotation = transform.rotation;
				var moveDelta = transform.position - _prevPos;

				// When the bug has not moved, the previous target rotation is kept.
				if (moveDelta != Vector3.zero)
				{
					targetRotation = Quaternion.LookRotation(moveDelta.normalized, Vector3.up);
				}

				rigidbody.rotation = Quaternion.Lerp(prevRotation, targetRotation, Time.fixedDeltaTime * _turnSpeed);
				yield return _waitForFixedUpdate;
			}

			prevRotation = transform.rotation;
			// The bug's forward points along the frame's up, with the frame's forward as up, and a
			// random spin is then applied about that up axis.
			targetRotation = Quaternion.LookRotation(targetFrame.transform.up, targetFrame.transform.forward);
			targetRotation *= Quaternion.Euler(0f, (Random.value * 360f), 0f);
			rigidbody.rotation = targetRotation;
			var startPos = transform.position;
			var alignedPos = targetFrame.transform.position;
			alignedPos += targetFrame.transform.forward * _framePosOffset.z;
			alignedPos += transform.forward * _framePosOffset.y;
			var alignTimer = 0f;

			while (alignTimer < _frameAlignTime)
			{
				alignTimer += Time.fixedDeltaTime;
				var alignAlpha = Mathf.Clamp01(alignTimer / _frameAlignTime);
				rigidbody.position = Vector3.Lerp(startPos, alignedPos, alignAlpha);
				rigidbody.rotation = Quaternion.Lerp(prevRotation, targetRotation, alignAlpha);
				yield return _waitForFixedUpdate;
			}

			GameSounds.PostEvent(GameSound.SFX_Misc_LongyBugBuzz, Fabric.EventAction.StopSound, gameObject);
			animator.SetBool("Flying", false);
			_frameWaitRoutine = StartCoroutine(FrameWaitRoutine());
			_flyToFrameRoutine = null;
		}
	}

	protected override IEnumerator HitRecoverRoutine()
	{
		animator.SetBool("Flying", false);
		animator.SetBool("Ball", true);
		SetBallScale(true, false);

		if (_currentFrame)
		{
			_currentFrame.used = false;
			_currentFrame = null;
		}

		// OnHit resets _timeSinceHit, so a further hit during recovery extends it.
		while (_timeSinceHit < _hitRecoverTime)
		{
			_timeSinceHit += Time.deltaTime;
			yield return null;
		}

		animator.SetBool("Ball", false);
		SetBallScale(false, false);
		_flyToFrameRoutine = StartCoroutine(FlyToFrameRoutine());
		_hitRecoveryRoutine = null;
	}

	public override void OnHit()
	{
		base.OnHit();
		_timeSinceHit = 0f;

		// Only the first hit of a knockout records the stat and stops the running coroutines;
		// later hits just restart the recovery timer.
		if (_hitRecoveryRoutine == null)
		{
			if (Singleton<PlatformServices>.DoesExist())
			{
				PlatformServices.GetGameSave().UpdateStat(GameStats.LadybugKnockout, 1f);
			}

			rigidbody.isKinematic = false;

			if (_frameWaitRoutine != null)
			{
				StopCoroutine(_frameWaitRoutine);
			}

			if (_flyToFrameRoutine != null)
			{
				StopCoroutine(_flyToFrameRoutine);
				GameSounds.PostEvent(GameSound.SFX_Misc_LongyBugBuzz, Fabric.EventAction.StopSound, gameObject);
			}

			_frameWaitRoutine = null;
			_flyToFrameRoutine = null;
			_hitRecoveryRoutine = StartCoroutine(HitRecoverRoutine());
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		rigidbody.isKinematic = true;
		collider.enabled = true;

		_flyToFrameRoutine = null;
		_frameWaitRoutine = null;
	}
}
