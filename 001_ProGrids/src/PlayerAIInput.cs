/*
 * Produces controller input for an AI-controlled player, so the same player code can read it like
 * a human's input. Subclasses steer by calling MoveToTarget. That method recomputes a nav-mesh
 * path at most once per _repathCooldownTime, points leftStickVec at a near path corner, and starts
 * a hop when a wall is ahead. Jump, forward-jump, pound and dash are coroutines that raise and
 * lower the shared press flags that JumpPressed, JumpHeld, DashPressed and DashHeld report. Each
 * coroutine keeps its handle in a field so it won't start twice, and ResetInputs stops them all
 * and clears the flags. Update drives the right stick as a sine-wave head swing every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Assertions;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;


public class PlayerAIInput : PlayerInput
{
	/// <summary>
	/// Result of MoveToTarget: whether the current nav path is not PathInvalid, and the point the
	/// left stick was aimed at.
	/// </summary>
	public struct MoveStatus
	{
		public bool	   validPath;
		public Vector3 targetPos;


		public MoveStatus(bool inValidPath, Vector3 inTargetPos)
		{
			validPath = inValidPath;
			targetPos = inTargetPos;
		}
	}

	protected NavMeshPath           _navMeshPath;
	/// <summary>
	/// GetCornersNonAlloc fills at most these 30 slots and returns how many it wrote, so no array
	/// is allocated per call.
	/// </summary>
	protected Vector3[]             _navMeshCorners                  = new Vector3[30];
	protected float                 _jumpTime                        = 1.3f;
	protected float                 _dashTime                        = 0.5f;
	protected float                 _poundAirTime                    = 0.3f;
	protected Vector3?              _lastValidTargetPos              = null;
	protected Vector2               _prevMoveVec                     = Vector2.zero;
	/// <summary>
	/// The kill-volume and ground raycasts use separate buffers, so both hit sets survive until
	/// they are compared in TryAndRecoverIfOverPit.
	/// </summary>
	private   RaycastHit[]          _pitCheckKillVolumeRayHits       = new RaycastHit[3];
	private   RaycastHit[]          _pitCheckDefaultRayHits          = new RaycastHit[3];
	protected float                 _maxKillVolumeCheckDistance      = 15f;
	protected bool                  _prevJumpPressed                 = false;
	protected bool                  _jumpPressed                     = false;
	protected bool                  _prevDashPressed                 = false;
	protected bool                  _dashPressed                     = false;
	protected Coroutine             _jumpRoutine                     = null;
	protected Coroutine             _dashRoutine                     = null;
	protected Coroutine             _poundRoutine                    = null;
	private   WaitUntil             _waitUntilInPound                = null;
	private   WaitUntil             _waitUntilInAir                  = null;
	private   float                 _timeOffset                      = 0f;
	private   Vector2               _headSwingDir                    = Vector2.zero;
	/// <summary>
	/// Averages all requests with 1 as the fallback, and the result scales both the amplitude and
	/// the speed of the head swing in Update.
	/// </summary>
	public    LensManager< float >  headSwingScaleLens               = new LensManager< float >( ( requests ) => LensUtils.Average( requests, 1f ) );
	private   FloatRange            _swingForceRange                 = new FloatRange( .03f, .09f );
	private   float                 _swingForce                      = .15f;
	private   float                 _swingSpeed                      = 5f;
	/// <summary>
	/// JumpForward adds a request with this as the context, and the request is removed when the
	/// forward jump ends or ResetInputs stops it.
	/// </summary>
	public    LensManager< bool >   leftStickOverridenLens           = new LensManager< bool >( requests => LensUtils.AnyTrue( requests, false ) );
	private   Vector2               _leftStickVec                    = Vector2.zero;

	protected Vector2 leftStickVec
	{
		get { return _leftStickVec; }
		// Clamping keeps the stick inside the unit circle like a physical stick, so (3, 4) becomes
		// (0.6, 0.8).
		set { _leftStickVec = Vector2.ClampMagnitude( value, 1f ); }
	}

	private   Vector2               _rightStickVec                   = Vector2.zero;

	protected Vector2 rightStickVec
	{
		get { return _rightStickVec; }
		set { _rightStickVec = Vector2.ClampMagnitude( value, 1f ); }
	}

	public override Vector2 GetLeftStick(bool cameraRelative)
	{
		// When flipSticksLens is true, both axes are negated.
		return leftStickVec * ( flipSticksLens ? -1 : 1 );
	}

	public override Vector2 GetRightStick(bool cameraRelative)
	{
		return rightStickVec * ( flipSticksLens ? -1 : 1 );
	}

	public override bool JumpPressed()
	{
		// Edge-triggered: a coroutine sets _jumpPressed with _prevJumpPressed false, so this stays
		// true until the coroutine marks the press as consumed once the player is airborne.
		return _jumpPressed && !_prevJumpPressed;
	}

	public override bool JumpHeld()
	{
		return _jumpPressed;
	}

	public override bool DashPressed()
	{
		return _dashPressed && !_prevDashPressed;
	}

	public override bool DashHeld()
	{
		return _dashPressed;
	}

	public float GetSwingSpeed()
	{
		return _swingSpeed;
	}

	/// <summary>
	/// Time of the last wall sphere cast in MoveToTarget; OnWallCheckCooldown blocks another cast
	/// for _wallCheckCooldownTime (0.3 s).
	/// </summary>
	float _lastWallCheckTime;

	private bool OnWallCheckCooldown()
	{
		return Time.time < _lastWallCheckTime + _wallCheckCooldownTime;
	}

	protected override void Awake()
	{
		base.Awake();
		_navMeshPath = new NavMeshPath();
	}

	protected virtual void Start()
	{
		// Built once and reused by every jump and pound coroutine, so those coroutines need Start
		// to have run first; GetPlayer is already set by base Awake.
		_waitUntilInAir = new WaitUntil( () => GetPlayer().GetPhysics().IsInState( PhysicsStateType.Air ) );
		_waitUntilInPound = new WaitUntil( () => GetPlayer().GetPhysics().IsInState( PhysicsStateType.Pound ) );
	}

	protected virtual void OnEnable()
	{
		// Randomised on each enable so several AI players don't swing their heads in step.
		_swingForce = _swingForceRange.Random;
		_headSwingDir = Random.insideUnitCircle.normalized;
		_timeOffset = Random.value * 3f;
		// Negative infinity makes the first MoveToTarget after enabling recompute the path at
		// once.
		_lastRepathTime = Mathf.NegativeInfinity;
	}

	protected virtual void Update()
	{
		float scale = headSwingScaleLens;
		// Example: with scale 1, _swingSpeed 5 and _swingForce 0.06, the stick oscillates along
		// _headSwingDir with amplitude 0.06; a scale of 0 stops the swing.
		rightStickVec = _headSwingDir * scale * Mathf.Sin( Time.time * _swingSpeed * scale + _timeOffset ) * _swingForce;
	}

	public override void ResetInputs()
	{
		// Both current and previous flags are cleared so no false press edge fires on the next
		// frame.
		_prevDashPressed = false;
		_dashPressed = false;
		_prevJumpPressed = false;
		_jumpPressed = false;

		if ( _dashRoutine != null )
		{
			this.StopCoroutine( _dashRoutine );
		}

		if ( _jumpRoutine != null )
		{
			this.StopCoroutine( _jumpRoutine );
			// A forward jump that is stopped early never reaches its own
			// RemoveRequestsWithContext, so the lens request is removed here.
			leftStickOverridenLens.RemoveRequestsWithContext( this );
		}

		if ( _poundRoutine != null )
		{
			this.StopCoroutine( _poundRoutine );
		}

		_dashRoutine = null;
		_jumpRoutine = null;
		_poundRoutine = null;
		leftStickVec = Vector2.zero;
		rightStickVec = Vector2.zero;
	}

	protected bool MoveToTarget( Vector3 targetPos )
	{
		MoveStatus mt = new MoveStatus();

		// Convenience overload that keeps only the path validity.
		MoveToTarget( targetPos, out mt );

		return mt.validPath;
	}

	protected NavMeshHit _navMeshHit        = new NavMeshHit();
	protected float      _lastRepathTime    = 0f;
	protected float      _pathSampleDist    = 2f;
	[SerializeField] protected float      _repathCooldownTime = .2f;
	protected void MoveToTarget( Vector3 targetPos, out MoveStatus moveStatus )
    {
		#region DoRepath

		// Between repaths the cached _navMeshPath is reused, but its corners are still re-read on
		// every call.
		if ( Time.time > _lastRepathTime + _repathCooldownTime )
		{
			Vector3 castPos = transform.position;

			// Start and target are snapped to the nav mesh within _pathSampleDist (2 units); a
			// position with no nav mesh nearby is used as it is.
			if ( NavMesh.SamplePosition( castPos, out _navMeshHit, _pathSampleDist, NavMesh.AllAreas ) )
			{
				castPos = _navMeshHit.position;
			}

			if ( NavMesh.SamplePosition( targetPos, out _navMeshHit, _pathSampleDist, NavMesh.AllAreas ) )
			{
				targetPos = _navMeshHit.position;
			}

			NavMesh.CalculatePath( castPos, targetPos, NavMesh.AllAreas, _navMeshPath );
			_lastRepathTime = Time.time;
		}

		#endregion

		#region GetTarget

        if (_navMeshPath.status != NavMeshPathStatus.PathInvalid) // if path is valid
        {
			// Corner 0 is the path start. The loop aims at the first later corner farther than
			// navMinDistanceToNode from it, so the player doesn't aim at a corner it already
			// stands on. If none qualifies, targetPos keeps the value passed in, or the snapped
			// value on a repath call.
			int cornerCount = _navMeshPath.GetCornersNonAlloc( _navMeshCorners );

			if (cornerCount >= 2)
			{
				for (int i = 1; i < cornerCount; ++i)
				{
					if ( ( _navMeshCorners[ 0 ] - _navMeshCorners[ i ] ).magnitude > Tweakables.Player.navMinDistanceToNode )
					{
						targetPos = _navMeshCorners[i];
						break;
					}
				}
			}
		}

		#endregion

		moveStatus.targetPos = targetPos;
		// Both PathComplete and PathPartial count as valid.
		moveStatus.validPath = !(_navMeshPath.status == NavMeshPathStatus.PathInvalid);

		#region SetVecs

		Vector3 toTarget = targetPos - transform.position;

		// Only the horizontal XZ offset drives the stick.
		leftStickVec = new Vector2(toTarget.x, toTarget.z);
		// The resulting magnitude is min(2 × distance, 1), so the stick is at full tilt beyond 0.5
		// units and eases in closer; for example, a target 0.25 units away gives a stick length of
		// 0.5.
		leftStickVec = leftStickVec.normalized * Mathf.Min( leftStickVec.magnitude * 2f, 1f );

		#endregion

		#region WallHopAround

		// The check runs only while grounded and not already jumping. The cooldown restarts
		// whether or not the cast hits.
		if ( !OnWallCheckCooldown() && GetPlayer().GetPhysics().IsGrounded() && _jumpRoutine == null )
        {
	        const float radius = .2f;
	        Vector3 offsetCenter = transform.position + Vector3.up * radius;
			// Casts a sphere of radius 0.19 from 0.2 units above the feet along the facing
			// direction, not toTarget, for _wallCheckDistance (0.5 units); any hit on
			// wallCheckLayer starts a hop.
			bool hitObs = Physics.SphereCastNonAlloc( offsetCenter, radius * .95f, transform.forward, _rayHits, _wallCheckDistance, Tweakables.AI.wallCheckLayer ) > 0;

			if ( hitObs )
			{
				_jumpRoutine = StartCoroutine( JumpRoutine() );
			}

			_lastWallCheckTime = Time.time;
        }

        #endregion

        _prevMoveVec = toTarget;
    }

	/// <summary>
	/// Scans the list linearly and skips inactive objects; the strict &lt; keeps the earlier of two
	/// equal distances. It returns false with a null result when the list is empty or every entry
	/// is inactive.
	/// </summary>
	protected bool GetClosestInGroup < T >( List < T > inGroup, out T closestT ) where T : EvreNix
	{
		float closestDist = Mathf.Infinity;
		closestT = null;
		bool foundAny = false;
		
		for (int i = 0; i < inGroup.Count; ++i)
		{
			if ( !inGroup[ i ].gameObject.activeInHierarchy )
			{
                continue;
            }

			float dist = Vector3.Distance( inGroup[ i ].transform.position, transform.position );

			if ( dist < closestDist )
			{
				closestDist = dist;
				foundAny = true;
				closestT = inGroup[ i ];
			}
		}

		return foundAny;
	}

	protected virtual IEnumerator DashRoutine()
	{
		// Dash is held for _dashTime (0.5 s); since _prevDashPressed stays false here, DashPressed
		// reports true for that whole time.
		_dashPressed = true;

		float startDashTime = Time.time;

		while ( Time.time - startDashTime < _dashTime )
		{
			yield return null;
		}

		_dashPressed = false;
		_dashRoutine = null;
	}

	public void JumpForward( Vector3 forwardDir )
	{
		if ( _jumpRoutine == null )
		{
			// Moves the world Z component into Y, so the implicit Vector2 conversion gives the
			// stick (x, z).
			forwardDir.y = forwardDir.z;

			leftStickOverridenLens.AddRequest( new LensHandle<bool>(this, true) );
			leftStickVec = forwardDir;
			_jumpRoutine = StartCoroutine( JumpForwardRoutine() );
		}
	}

	private IEnumerator JumpForwardRoutine()
	{
		// Steps JumpRoutine by hand inside this coroutine, so the lens request is removed right
		// after the jump finishes.
		IEnumerator jump = JumpRoutine();
		while ( jump.MoveNext() )
		{
			yield return jump.Current;
		}
		leftStickOverridenLens.RemoveRequestsWithContext( this );
	}

	protected float _wallCheckDistance     = 0.5f;
	protected RaycastHit[] _rayHits = new RaycastHit[10];
	private float      _wallCheckCooldownTime = .3f;

    protected IEnumerator JumpRoutine()
	{
		_prevJumpPressed = false;
		_jumpPressed = true; // press jump

		// The press edge holds until the physics enters the Air state.
		yield return _waitUntilInAir;

		// Once airborne the press is consumed, but jump stays held for _jumpTime (1.3 s).
		_prevJumpPressed = true;

		float startJumpTime = Time.time;

		while ( Time.time - startJumpTime < _jumpTime )
		{
			yield return null;
		}

		_jumpPressed = false; // release jump
		_jumpRoutine = null;
	}

	public void Pound()
	{
		if ( _poundRoutine == null )
		{
			// Cancels any jump or dash in progress so their flags can't interleave with the
			// pound's press sequence.
			ResetInputs();
			_poundRoutine = StartCoroutine( PoundRoutine() );
		}
	}

	protected IEnumerator PoundRoutine()
	{
		_prevJumpPressed = false;
		_jumpPressed = true; // press jump

		yield return _waitUntilInAir;

		_prevJumpPressed = true;
		_jumpPressed = true;

		float startPoundTime = Time.time;

		while ( Time.time - startPoundTime < _poundAirTime )
		{
			yield return null; // hold jump midair and wait
		}

		// Resetting only the previous flag while jump is still held creates a new press edge
		// mid-air with no release frame in between.
		_prevJumpPressed = false;
		_jumpPressed = true; // press jump

		// Jump stays held until the physics reports the Pound state.
		yield return _waitUntilInPound; // start pounding

		_prevJumpPressed = false;
		_jumpPressed = false; // release jump
		_poundRoutine = null;
	}

	protected void TryAndRecoverIfOverPit()
	{
		// Spreads the load: even-numbered players raycast only on even frames, and odd-numbered
		// players raycast every frame; for example, player 2 skips frame 7.
		bool beThisFrame = Time.frameCount % 2 == 0;
		bool beThisPlayer = GetPlayer().GetInfo().playerNumber % 2 == 0;

		if ( !GetPlayer().GetPhysics().IsGrounded() ) //if not grounded
        {
        	if (beThisFrame || !beThisPlayer) // even players only check every other frame
	        {
				int hitCount = Physics.RaycastNonAlloc( transform.position, Vector3.down, _pitCheckKillVolumeRayHits, _maxKillVolumeCheckDistance, Tweakables.Common.killVolumeLayer, QueryTriggerInteraction.Collide );

				if ( hitCount > 0 ) // see if we're over the kill volume or default ground first
				{
					bool beOverKillVolume = true;
					int hitCount2 = Physics.RaycastNonAlloc( transform.position, Vector3.down, _pitCheckDefaultRayHits, _maxKillVolumeCheckDistance, Tweakables.Common.commonGroundLayer );

					if ( hitCount2 > 0 ) // if raycast for killvolume hit anything, check if the defaultcaycast hit anything
					{
						// The player counts as over a pit only if some kill-volume hit is nearer
						// than the nearest ground hit; for example, ground at 4 units with a kill
						// volume at 2 counts as a pit, and ground at 1 does not.
						beOverKillVolume = false;
						float minDistCommon = Vector3.Distance( _pitCheckDefaultRayHits[ 0 ].point, transform.position );

						for ( int i = 1; i < hitCount2; ++i )
						{
							float newDist = Vector3.Distance( transform.position, _pitCheckDefaultRayHits[ i ].point );

							if ( newDist < minDistCommon )
							{
								minDistCommon = newDist;
							}
						}

						for ( int i = 0; i < hitCount; ++i )
						{
							float newDist = Vector3.Distance( transform.position, _pitCheckKillVolumeRayHits[ i ].point );

							if ( newDist < minDistCommon )
							{
								beOverKillVolume = true;
								break;
							}
						}
					}

					if ( beOverKillVolume )
					{
						if ( GetPlayer().GetPhysics().IsInState( PhysicsStateType.HitReact )
							&& GetPlayer().GetPhysics().involuntaryVelocity.magnitude > 0f )
						{
							Vector2 mystery = leftStickVec;
							mystery.Set( GetPlayer().GetPhysics().involuntaryVelocity.x, GetPlayer().GetPhysics().involuntaryVelocity.z );
						}

						if ( _poundRoutine != null )
						{
							this.StopCoroutine( _poundRoutine );
							_poundRoutine = null;
						}

						// Recovery drops any jump and holds dash; this method never clears
						// _dashPressed, so ResetInputs or a finishing DashRoutine must.
						_prevJumpPressed = false;
						_jumpPressed = false;
						_dashPressed = true;
					}
				}
			}
		}
	}

	private void OnDisable()
	{
		// Clears the press flags and lens request so nothing stays held while the component is
		// disabled.
		ResetInputs();
	}

	private void OnDrawGizmos()
	{
		if ( _navMeshPath != null )
		{
			for ( int i = 0; i < _navMeshPath.corners.Length; ++i )
			{
				// Corner spheres fade from green at the path start toward red at its end, at 35%
				// alpha.
				Gizmos.color = WadeUtils.SetA( Color.Lerp( Color.green, Color.red, i / ( float )_navMeshPath.corners.Length ), .35f );
				Gizmos.DrawSphere( _navMeshPath.corners[ i ], .5f );
				Gizmos.color = Color.white;

				if ( i > 0 )
				{
					Gizmos.DrawLine( _navMeshPath.corners[ i ], _navMeshPath.corners[ i - 1 ] );
				}
			}
		}
	}


}
