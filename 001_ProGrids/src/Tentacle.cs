/*
 * Moves one tentacle's IK arm goal every physics step, and sinks or raises the whole tentacle.
 * FixedUpdate chooses a target in priority order. A running hide routine lifts the arm. Sensed
 * players get either a shake around the default point or the nearest player's sausage. Otherwise
 * the nearest sensed ball gets a windup and then a kick. Otherwise, after a delay, the arm returns
 * to the default point. A wobble is added, and the IK goal eases toward the result. HideRoutine
 * lowers and deactivates _tentacleRoot when the path mover comes near and restores it when it
 * moves away. Platform colliders are on only while players are sensed.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using RootMotion.FinalIK;
using LinqTools;

public class Tentacle : Actor
{
	#region Editor
	#region Public Fields
	[SerializeField] private MoveOnPath _pathMover = null;
	[SerializeField] private GameObject _tentacleRoot = null;
	/// <summary>
	/// This is a horizontal distance between the path mover and this transform. The tentacle hides
	/// inside it and reappears outside it.
	/// </summary>
	[SerializeField] private float _pathMoverHideDist = 4f;

	[SerializeField] private float _defaultArmMoveSpeed = 5f;
	[SerializeField] private float _timeBeforeReturnToDefault = 0.7f;
	[SerializeField] private Vector3 _defaultTargetOffset = Vector3.zero;
	/// <summary>
	/// The arm's resting target in world space, computed once in Awake. Because of that, it does
	/// not follow the transform when HideRoutine moves it.
	/// </summary>
	private Vector3 _defaultTargetPos = Vector3.zero;
	private Vector3 _targetArmPos = Vector3.zero;

	[SerializeField] private FloatRange _lifeScaleRandomness = new FloatRange(0.3f, 0.8f);
	[SerializeField] [FormerlySerializedAs("_lifeOffsetRandomness")] private FloatRange _lifeOffsetSpeed = new FloatRange(1f, 3f);
	private Vector3 _lifeRandomScale = Vector3.zero;
	private Vector3 _lifeRandomSpeed = Vector3.zero;
	private Vector3 _lifeOffsetPos = Vector3.zero;

	/// <summary>
	/// While hiding, the arm is lifted by _hideArmHeightOffset, and the body is lowered by
	/// _hideHeightOffset below _defaultYPos.
	/// </summary>
	[SerializeField] private float _hideArmHeightOffset = 3f;
	[SerializeField] private float _hideHeightOffset = -4f;
	[SerializeField] private float _hideTime = 1f;
	[SerializeField] private AnimationCurve _hideCurve = new AnimationCurve();

	[SerializeField] private float _ballWindupTime = 2f;
	[SerializeField] private float _ballKickArmSpeed = 6f;
	[SerializeField] private float _windupPullBackDist = 2f;

	[SerializeField] private float _carryShakeSpeed = 0.3f;
	[SerializeField] private float _carryShakeRange = 2f;

	/// <summary>
	/// _timeBeforeShake must exceed this value before a shake starts and before IsAngry can be
	/// true.
	/// </summary>
	[SerializeField] private float _minTimeBeforeShake = 5f;
	[SerializeField] private float _minTimeSinceCarriedToFree = 0.7f; //	The minimum time to be free from catching players before allowing a target again.
	#endregion Public Fields
	#region Private Fields
	private bool _hasPathMover = false;

	private CCDIK _armIK = null;

	private PlayerPhysicsSensor _playerPhysicsSensor = null;
	private BallPhysicsOverlapSensor _ballPhysicsOverlapSensor = null;

	/// <summary>
	/// Seconds with neither a player nor a ball targeted. Once this passes
	/// _timeBeforeReturnToDefault, the arm heads back to the default point.
	/// </summary>
	private float _timeSinceTarget = 0f;
	private float _timeSincePlayerFollow = 0f;
	private float _timeTargetingBall = 0f;
	private float _timeBeforeShake = 0f;
	private float _defaultYPos = 0f;
	private float _timeSinceCarried = 0f;

	private CarryPlatform[] _platformChildren = null;
	private TentacleBallPoker _ballPoker = null;

	private Coroutine _hideRoutine = null;

	private WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();

	/// <summary>
	/// Colliders under _tentacleRoot, minus the poker's collider. The sensor callbacks switch them
	/// on and off.
	/// </summary>
	private List<Collider> _movePlatformCols = new List<Collider>();
	#endregion Private Fields
	#endregion Editor

	#region Unity Functions

	public Transform GetHandTransform() { return _ballPoker.transform; }

	/// <summary>
	/// Uses the same carry test as FixedUpdate. _timeBeforeShake is reset whenever players are
	/// sensed and nothing is or was just carried. So with the 5 s default, this becomes true after
	/// more than 5 s of carrying.
	/// </summary>
	public bool IsAngry()
	{
		bool anyHaveCarryTargets = false;
		for (int i = 0; i < _platformChildren.Length; i++)
			if (_platformChildren[i].carriedMovables.Count > 0) anyHaveCarryTargets = true;

		return anyHaveCarryTargets && _timeBeforeShake > _minTimeBeforeShake;
	}

	#region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();
		// Captured before any hide routine moves the body; hide heights are measured from it.
		_defaultYPos = transform.position.y;
		_armIK = GetComponentInChildren<CCDIK>();
		_ballPhysicsOverlapSensor = GetComponentInChildren<BallPhysicsOverlapSensor>();
		_playerPhysicsSensor = GetComponentInChildren<PlayerPhysicsSensor>();
		_ballPoker = GetComponentInChildren<TentacleBallPoker>();
		_platformChildren = GetComponentsInChildren<CarryPlatform>();

		// Each axis gets a random sign. The z amplitude is also scaled by 1.5, so forward wobble
		// is larger.
		_lifeRandomScale.x = _lifeScaleRandomness.Random * Mathf.Sign(Random.value - 0.5f);
		_lifeRandomScale.y = _lifeScaleRandomness.Random * Mathf.Sign(Random.value - 0.5f);
		_lifeRandomScale.z = _lifeScaleRandomness.Random * Mathf.Sign(Random.value - 0.5f) * 1.5f;
		_lifeRandomSpeed.x = _lifeOffsetSpeed.Random * Mathf.Sign(Random.value - 0.5f);
		_lifeRandomSpeed.y = _lifeOffsetSpeed.Random * Mathf.Sign(Random.value - 0.5f);
		_lifeRandomSpeed.z = _lifeOffsetSpeed.Random * Mathf.Sign(Random.value - 0.5f);

		_defaultTargetPos = transform.position + (transform.rotation * _defaultTargetOffset);

		_movePlatformCols = _tentacleRoot.GetComponentsInChildren<Collider>(includeInactive: true).ToList();
		for (int i = 0; i < _movePlatformCols.Count; i++)
		{
			// IgnoreCollision keeps the sensors and the tentacle's own colliders from colliding
			// with one another.
			Physics.IgnoreCollision(_movePlatformCols[i], _ballPhysicsOverlapSensor.collider);
			Physics.IgnoreCollision(_movePlatformCols[i], _playerPhysicsSensor.collider);
			for (int j = 1; j < _movePlatformCols.Count; j++)
				if (i != j)
					Physics.IgnoreCollision(_movePlatformCols[i], _movePlatformCols[j]);
		}

		var ballPokerCol = GetComponentInChildren<TentacleBallPoker>(includeInactive: true).collider;
		// The poker collider stays in the ignore pairs but is dropped from the toggle list, so the
		// sensor callbacks never disable it.
		_movePlatformCols.Remove(ballPokerCol);
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// These subscriptions are undone in OnDisable, so enabling twice does not stack handlers.
		_playerPhysicsSensor.SensedCallback += OnSensedPlayer;
		_playerPhysicsSensor.UnsensedCallback += OnUnsensedPlayer;

		// The implicit Unity bool is false for a missing or destroyed object.
		_hasPathMover = _pathMover;
		if (_hasPathMover)
		{
			// The `is var` pattern always matches and only names the offset. If the path mover is
			// already near, the tentacle hides at once.
			if (_tentacleRoot.activeSelf
				&& _pathMover.transform.position.SetY(0f) - transform.position.SetY(0f) is var old
				&& old.magnitude < _pathMoverHideDist)
				_hideRoutine = this.StartCoroutine(HideRoutine(setHidden: true, instant: true));
		}
	}

	private void FixedUpdate()
	{
		// While hidden, the only job is to watch for the path mover to leave; the IK goal is not
		// moved.
		if (!_tentacleRoot.activeInHierarchy)
		{
			if (_hasPathMover)
				if (_hideRoutine is null)
					if (_pathMover.transform.position.SetY(0f) - transform.position.SetY(0f) is var hcurrent
						&& hcurrent.magnitude > _pathMoverHideDist)
						_hideRoutine = this.StartCoroutine(HideRoutine(setHidden: false));
			return;
		}


		// Only the ball kick below raises this to _ballKickArmSpeed.
		float angryMoveSpeed = _defaultArmMoveSpeed;
		if (_hideRoutine != null)
		{
			// During a hide or show, the arm points straight up over the base.
			_targetArmPos = transform.position + Vector3.up * _hideArmHeightOffset;
		}
		else
		{
			bool playersInRange = _playerPhysicsSensor.GetSensed().Count > 0;

			// Despite its name, highestBall ends up as the sensed ball nearest _defaultTargetPos.
			// Crabs walking a spline and destroyed entries are skipped.
			float lowestDistance = float.PositiveInfinity;
			BallPhysics highestBall = null;
			var ballList = _ballPhysicsOverlapSensor.GetSensed();
			for (int i = 0; i < ballList.Count; i++)
			{
				BallPhysics ball = ballList[i];
				if (ball is CrabPhysics crab && crab.IsInState(PhysicsStateType.CritterWalkSpline))
					continue;

				float dist;
				if (ball && lowestDistance > (dist = Vector3.Distance(_defaultTargetPos, ball.transform.position)))
				{
					highestBall = ball;
					lowestDistance = dist;
				}
			}

			// These are snapshots taken before the branches, so the timer updates below only take
			// effect on the next step.
			bool longEnoughForShake = _timeBeforeShake > _minTimeBeforeShake;
			bool recentlyCarried = _timeSinceCarried < _minTimeSinceCarriedToFree;
			if (playersInRange)
			{
				bool anyHaveCarryTargets = false;
				for (int i = 0; i < _platformChildren.Length; i++)
					if (_platformChildren[i].carriedMovables.Count > 0)
						anyHaveCarryTargets = true;

				// Carrying, a grace period after carrying, or an overdue shake all keep the arm on
				// the shake path instead of following a player.
				if (longEnoughForShake || anyHaveCarryTargets || recentlyCarried)
				{
					if (longEnoughForShake)
					{
						_targetArmPos = _defaultTargetPos;
						// The arm sways along the tentacle's right axis. With the defaults, sin(t
						// × 0.3) × 2 gives ±2 units over a period of about 21 s.
						float randomOffset = Mathf.Sin(Time.time * _carryShakeSpeed) * _carryShakeRange;
						_targetArmPos += transform.TransformDirection(Vector3.right * randomOffset);

						// The shake and its counter restart once nothing is carried and the grace
						// time has passed.
						if (!anyHaveCarryTargets && !recentlyCarried)
							_timeBeforeShake = 0f;
					}
					if (anyHaveCarryTargets)
						_timeSinceCarried = 0f;
					else
						_timeSinceCarried += Time.deltaTime;

					// The counter keeps growing during carrying; crossing _minTimeBeforeShake
					// makes IsAngry true.
					_timeBeforeShake += Time.deltaTime;
				}
				else
				{
					// No carrying and no shake: the arm follows the sausage of the player nearest
					// the default point, and the shake counter resets.
					float lowestPhysicsDistance = float.PositiveInfinity;
					PlayerPhysics lowestPhysics = null;
					var playersList = _playerPhysicsSensor.GetSensed();
					for (int i = 0; i < playersList.Count; i++)
					{
						PlayerPhysics phys = playersList[i];
						float dist;
						if (phys.transform && lowestPhysicsDistance > (dist = Vector3.Distance(_defaultTargetPos, phys.transform.position)))
						{
							lowestPhysics = phys;
							lowestPhysicsDistance = dist;
						}
					}

					// If no sensed player has a transform, the previous target is kept.
					if (lowestPhysics)
					{
						_targetArmPos = lowestPhysics.GetSausage().transform.position;
					}
					_timeBeforeShake = 0f;
				}
				
				_timeSincePlayerFollow = 0f;
				_timeSinceTarget = 0f;
			}
			else if (highestBall)
			{
				// This points horizontally from the tentacle base to the ball.
				Vector3 fromBallToTentacle = (highestBall.transform.position - transform.position).SetY(0f);
				// The windup lasts at least _ballWindupTime, and also while the ball is
				// horizontally outside the sensor radius.
				if (_timeTargetingBall < _ballWindupTime || fromBallToTentacle.magnitude > _ballPhysicsOverlapSensor.sphereCollider.radius)
				{
					// Pulls back behind the base at the ball's height. For a ball 3 units east,
					// the target is 2 units west.
					_targetArmPos = transform.position.SetY(highestBall.transform.position.y) - fromBallToTentacle.normalized * _windupPullBackDist;
				}
				else
				{
					angryMoveSpeed = _ballKickArmSpeed;
					// The kick aims past the ball by the same offset. A ball 3 units east gives a
					// target 6 units east.
					_targetArmPos = highestBall.transform.position + fromBallToTentacle;
				}

				_timeSinceTarget = 0f;
				_timeTargetingBall += Time.deltaTime;
			}
			else
			{
				_timeSinceTarget += Time.deltaTime;
				if (_timeSinceTarget > _timeBeforeReturnToDefault)
					_targetArmPos = _defaultTargetPos;
			}

			// Uses the snapshots. The grace time keeps counting while it lasts, even after players
			// leave; otherwise a due shake is cancelled.
			if (recentlyCarried)
				_timeSinceCarried += Time.deltaTime;
			else if (longEnoughForShake)
				_timeBeforeShake = 0f;
			
			if (!highestBall)
				_timeTargetingBall = 0f;

			if (_hasPathMover)
			{
				var curr = _pathMover.transform.position.SetY(0f) - transform.position.SetY(0f);
				// This is only reached when no hide routine is running, so a second one is never
				// started.
				if (curr.magnitude < _pathMoverHideDist)
					if(_hasPathMover)
						_hideRoutine = this.StartCoroutine(HideRoutine(setHidden: true));
			}
		}

		// A three-axis sine wobble in local space, turned to world space and added to the target.
		_lifeOffsetPos.x = Mathf.Cos(Time.time * _lifeRandomSpeed.x);
		_lifeOffsetPos.y = Mathf.Sin(Time.time * _lifeRandomSpeed.y);
		_lifeOffsetPos.z = Mathf.Sin(Time.time * _lifeRandomSpeed.z);
		_lifeOffsetPos.Scale(_lifeRandomScale);
		_lifeOffsetPos = transform.TransformDirection(_lifeOffsetPos);

		Vector3 targetPos = _targetArmPos + _lifeOffsetPos;
		Vector3 fromIKToTarget = targetPos - _armIK.solver.IKPosition;
		// Each step covers deltaTime × speed of the remaining distance. Inside FixedUpdate,
		// deltaTime is the fixed step, so 0.02 × 5 gives 10% per step. Min caps the step at the
		// full distance.
		float moveSpeed = Mathf.Min(fromIKToTarget.magnitude, Time.deltaTime * angryMoveSpeed * fromIKToTarget.magnitude);
		_armIK.solver.IKPosition += fromIKToTarget.normalized * moveSpeed;

		_timeSincePlayerFollow += Time.deltaTime;
	}

	#endregion MonoBehaviour

	#region Tentacle Functions

	private void OnSensedPlayer(PlayerPhysics inPlayerPhysics)
	{
		// A count of 1 means this is the only sensed player, so the platform colliders are
		// switched on.
		if (_playerPhysicsSensor.GetSensed().Count == 1)
		{
			for (int i = 0; i < _movePlatformCols.Count; i++)
				_movePlatformCols[i].enabled = true;
		}
	}

	private void OnUnsensedPlayer(PlayerPhysics inPlayerPhysics)
	{
		// The platform colliders go off once the last player leaves.
		if (_playerPhysicsSensor.GetSensed().Count == 0)
		{
			for (int i = 0; i < _movePlatformCols.Count; i++)
				_movePlatformCols[i].enabled = false;
		}
	}

	private IEnumerator HideRoutine(bool setHidden, bool instant = false)
	{
		// A hide runs only when the root is active, and a show only when it is inactive. Otherwise
		// the routine just clears its handle.
		if (setHidden == _tentacleRoot.gameObject.activeSelf)
		{
			//	Show instantly when going back, so we don't fight pathMover target.
			_tentacleRoot.gameObject.SetActive(true);

			float startHeight = transform.position.y;
			float endHeight = _defaultYPos;
			if (setHidden)
				endHeight += _hideHeightOffset;

			//	Lower/raise tentacle. Hide.
			float hideTimer = instant ? _hideTime : 0f;
			while (hideTimer <= _hideTime)
			{
				hideTimer += Time.fixedDeltaTime;
				// The curve value is clamped, so a curve that overshoots cannot push the height
				// beyond the start or end height.
				float hideAlpha = Mathf.Clamp01(_hideCurve.Evaluate(hideTimer / _hideTime));
				float currentHeight = Mathf.Lerp(startHeight, endHeight, hideAlpha);
				transform.position = transform.position.SetY(currentHeight);

				yield return _waitForFixedUpdate;
			}

			//  Close.
			if (setHidden)
				_tentacleRoot.gameObject.SetActive(false);
		}

		// Clearing the handle lets FixedUpdate and OnEnable start the next hide or show.
		_hideRoutine = null;
	}
	#endregion Tentacle Functions

	#region Unity Debugging

	/// <summary>
	/// Red marks the IK goal, white the hide radius and the path mover at this height, and green
	/// the default target.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		if (_armIK)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(_armIK.solver.IKPosition, 0.3f);
		}

		if (_pathMover)
		{
			Gizmos.color = Color.white * 2f;
			Gizmos.DrawWireSphere(transform.position, _pathMoverHideDist);
			Gizmos.DrawWireSphere(_pathMover.transform.position.SetY(transform.position.y), 0.1f);
			Gizmos.DrawLine(transform.position, _pathMover.transform.position.SetY(transform.position.y));
		}

		Gizmos.color = Color.green;
		Gizmos.DrawSphere(transform.position + (transform.rotation * _defaultTargetOffset), 0.2f);
	}

	#endregion Unity Debugging
	#endregion Unity Functions

	private void OnDisable()
	{
		_playerPhysicsSensor.SensedCallback -= OnSensedPlayer;
		_playerPhysicsSensor.UnsensedCallback -= OnUnsensedPlayer;
		// Clearing the handle lets OnEnable and FixedUpdate start hide routines again after
		// re-enabling.
		_hideRoutine = null;
	}
}
