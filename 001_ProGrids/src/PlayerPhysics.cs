/*
 * Runs a player's physics on top of the shared entity physics. It lazily finds and caches the
 * Player, Actor, head (PlayerSausage) and body controller among its children, caches every child
 * rigidbody on enable, and registers nine physics states on Start before entering Grounded. Each
 * Update keeps the root upright when the state allows, records movement stats, and kills the
 * player once the root or head strays 300 units from the origin. Jump, vertical force,
 * set-velocity and zero-velocity calls all apply the same change to each body rigidbody and to the
 * root rigidbody, so the body moves as one. Start must run GetBody before any of these, because
 * they read _bodyController directly.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Contains the physical info of a player
/// </summary>
public class PlayerPhysics : EntityPhysics, IPlayerPart
{
	/// <summary>
	/// Each _has flag is set from Unity's object-to-bool test, so a lookup that finds nothing stays
	/// false and is retried on the next call.
	/// </summary>
	private bool _hasPlayer;
	protected Player _player;           // A player controller

	private bool _hasSausage;
	private PlayerSausage _sausage;     // The body of the player

	private bool _hasBodyController;
	private PlayerBodyController _bodyController;

	public LensManager<bool> canDashLens = new LensManager<bool>((List<bool> requests) => {
		return LensUtils.AllTrue(requests, true);
	});

    public LensManager<bool> canPoundLens = new LensManager<bool>((List<bool> requests) =>
    {
        return LensUtils.AllTrue(requests, true);
    });

    /// <summary>
    /// Stays null until the first OnEnable runs RefreshRBCache; ContainsRB and GetContainedRBs
    /// depend on it.
    /// </summary>
    private Rigidbody[] _containedRigidbodies;


	// Used for cutting down on re-initialized state parameters
	private PlayerHitReactStateParams _bodyHitReactParams;
	/// <summary>
	/// Set by DoJump. For example, with lateJumpTime 0.2 and a jump at time 5.0, OnJumpCooldown is
	/// true until 5.2.
	/// </summary>
	protected float _lastJumpTime = 0f;

    //track the player's movement vector for this frame
    private Vector3 _prevPos = Vector3.zero;

	public Player GetPlayer()
	{
		if (!_hasPlayer)
		{
			_player = GetComponentInChildren<Player>();
			_hasPlayer = _player;
		}

		return _player;
	}

	public override Actor GetActor()
	{
		if (!_hasActor)
		{
			_actor = GetComponentInChildren<Actor>();
			_hasActor = _actor;
		}

		return _actor;
	}

	public override bool IsNull()
	{
		// Destroyed, inactive and respawning players all count as null, so callers skip them
		// alike.
		return (this == null || !gameObject.activeInHierarchy || IsInState(PhysicsStateType.Respawn));
	}

	public PlayerSausage GetSausage()
	{
		if (!_hasSausage)
		{
			_sausage = GetComponentInChildren<PlayerSausage>(true);
			_hasSausage = _sausage;
		}

		return _sausage;
	}

	protected PlayerPhysicsState GetState()
	{
		return _currentState as PlayerPhysicsState;
	}

	public PlayerBodyController GetBody()
	{
		if (!_hasBodyController)
		{
			_bodyController = GetComponentInChildren<PlayerBodyController>(true);
			_hasBodyController = _bodyController;
		}

		return _bodyController;
	}

	public Rigidbody[] GetContainedRBs()
	{
		return _containedRigidbodies;
	}

	public bool ContainsRB(Rigidbody rigidbody)
	{
		for (int i = 0; i < _containedRigidbodies.Length; i++)
		{
			// This is a linear scan by instance ID over the cached child rigidbodies.
			if (_containedRigidbodies[i].GetInstanceID() == rigidbody.GetInstanceID())
			{
				return true;
			}
		}

		return false;
	}

    public bool CanPound()
    {
        // The lens must allow it and a fresh ground check must fail, so pounding is only possible
        // in the air.
        return canPoundLens && !CheckIsGrounded();
    }
	
	public bool OnJumpCooldown()
	{
		return Time.time < _lastJumpTime + Tweakables.Player.lateJumpTime;
	}

    public void Awake()
    {
        // The Animator is expected on the first child, so reordering children breaks this lookup.
        animator = transform.GetChild(0).GetComponent<Animator>();
    }

    private void OnEnable()
    {
        // Re-caching on every enable picks up rigidbodies added while the player was disabled.
        RefreshRBCache();
    }

    public override void Start()
	{
		base.Start();

        _prevPos = transform.position;

		// One params object is built once and reused for every body hit in ReactToBodyHit.
		_bodyHitReactParams = new PlayerHitReactStateParams(Tweakables.Player.dashHitReactTime);

		HistoryParticle prefab = GetComponentInChildren<HistoryParticle>(true);
		if (prefab)
		{
			// The history effect is spawned as a child of the head, at its local origin.
			var historyVFX = Instantiate(prefab, GetSausage().transform).transform;
			historyVFX.localPosition = Vector3.zero;
		}

		// set the physics material for this body part
		collider.material = Tweakables.Player.buttPhysicsMaterial;

		// Looks up the body now, as the movement and jump code reads _bodyController directly.
		GetBody();

		// register our physics states 
		RegisterState(PhysicsStateType.Grounded, GetState<PlayerGroundedState>());
		RegisterState(PhysicsStateType.Air, GetState<PlayerAirState>());
		RegisterState(PhysicsStateType.Pound, GetState<PlayerPoundState>());
		RegisterState(PhysicsStateType.Dash, GetState<PlayerDashState>());
		RegisterState(PhysicsStateType.HitReact, GetState<PlayerHitReactState>());
		RegisterState(PhysicsStateType.Respawn, GetState<PlayerRespawnState>());
		RegisterState(PhysicsStateType.Slide, GetState<PlayerSlideState>());
		RegisterState(PhysicsStateType.Vehicle, GetState<PlayerVehicleState>());
		// The state list ends here; Start then switches into Grounded, so the other states are
		// only entered through later ChangeState calls.
		RegisterState(PhysicsStateType.Dummy, GetState<PlayerDummyState>());

		// activate default states
		ChangeState(PhysicsStateType.Grounded);
	}

	public override bool CanBeMoved()
	{
		// A player can be moved by others only while grounded, on top of the base rules.
		return base.CanBeMoved() && IsGrounded();
	}

    public void RefreshRBCache()
    {
        // Passing true includes rigidbodies on inactive children.
        _containedRigidbodies = GetComponentsInChildren<Rigidbody>(true);
    }

	protected override void Update()
	{
		base.Update();

		// Align the butt the ground
		if (GetState().CanAlignToGround())
		{
			AlignToNormalAndDirection(Vector3.up);
		}

        HandleMoveStats();

        //Die if you go too far away.
        float MAX_DISTANCE_FROM_CENTER = 300f;
        // The check compares squared distances, 300 × 300 = 90000, to avoid a square root. Either
        // the root or the head crossing the limit is enough.
        if ((transform.position - Vector3.zero).sqrMagnitude >= MAX_DISTANCE_FROM_CENTER * MAX_DISTANCE_FROM_CENTER ||
            (GetSausage().transform.position - Vector3.zero).sqrMagnitude >= MAX_DISTANCE_FROM_CENTER * MAX_DISTANCE_FROM_CENTER)
        {
            GetPlayer().Kill(true);
        }
        
    }

	public void AlignToNormalAndDirection(Vector3 normal, float lerpSpeed = 7f)
	{
		// The up axis of _targetRotation is turned toward the normal, then blended by deltaTime ×
		// lerpSpeed (about 0.016 × 7 ≈ 0.11 of the way per frame at 60 fps). Yaw is then forced
		// back to _targetRotation's yaw, so only pitch and roll change. The transform is written
		// only when the change exceeds epsilon.
		Vector3 currentEulers = _targetRotation.eulerAngles;

		// align up to normal
		Quaternion targetRotation = Quaternion.FromToRotation(_targetRotation * Vector3.up, normal) * _targetRotation;
		Quaternion lazerRotation = Quaternion.Lerp(_targetRotation, targetRotation, Time.deltaTime * lerpSpeed);

		// lock y
		lazerRotation.eulerAngles = lazerRotation.eulerAngles.SetY(currentEulers.y);

		// Align toward normal
		if (Quaternion.Angle(transform.rotation, lazerRotation) > Mathf.Epsilon)
		{
			transform.rotation = lazerRotation;
		}
	}

	protected override void ApplyMovement(Vector3 totalVelocityDelta, Vector3 involuntaryVelocityDelta)
	{
		// Apply the base movement stuff
		base.ApplyMovement(totalVelocityDelta, involuntaryVelocityDelta);

		// Add involuntary movement to the body
		if (involuntaryVelocityDelta != Vector3.zero)
		{
			// Knockback is given to every body rigidbody as an instant velocity change, so the
			// body follows the root instead of lagging behind it.
			List<Rigidbody> bodyRBs = _bodyController.GetBodyRBs();
			for (int i = 0; i < bodyRBs.Count; i++)
			{
				bodyRBs[i].AddForce(involuntaryVelocityDelta, ForceMode.VelocityChange);
			}
		}
	}

    public virtual void HandleMoveStats()
    {
        // The frame's displacement is scaled by left-stick magnitude, and only its horizontal part
        // counts. Being shoved with the stick released therefore records idle time. For example,
        // 0.1 units moved at half stick gives 0.05 distance.
        Vector3 moveVec = (transform.position - _prevPos) * GetPlayer().GetInput().GetLeftStick().magnitude;
		float movement = moveVec.SetY(0f).magnitude;

		//record idle time
        if (movement < WadeUtils.EPSILON)
        {
            GetPlayer().GetInfo().UpdateStat(GameStats.TimeIdle, Time.deltaTime);
        }
        else
        {
            GetPlayer().GetInfo().UpdateStat(GameStats.DistanceTraveled, movement);
        }

        //record head swipe stats
        if (GetSausage().attemptingSmack)
        {
            // The head's attemptingSmack is set while its Move gets a non-zero vector and clears
            // 0.3 s after input stops, so this counts that fade time too.
            GetPlayer().GetInfo().UpdateStat(GameStats.TimeSwingingHead, Time.deltaTime);
        }

		// Updating the position last makes the next frame's delta cover exactly one frame.
		_prevPos = transform.position;
    }

	public bool CanJump()
	{
		// These states allow jumping directly. Otherwise the base late-jump window decides, and
		// the jump cooldown blocks both.
		bool inState = IsInState(PhysicsStateType.Grounded) || IsInState(PhysicsStateType.Respawn) || IsInState(PhysicsStateType.Slide) || IsInState(PhysicsStateType.Dash);
		return (inState || LateJumpAllowed()) && !OnJumpCooldown();
	}

	// Jump to a required force
	public override void DoJump(float jumpForce, bool relative = true)
	{
		GetPlayer().GetInfo().hasJumped = true;

		// Play jump fx
		GameSounds.PostEvent(GameSound.SFX_Player_Jump, gameObject);


		// Do jump mods
		jumpForce *= jumpForceModLens;

		// Push off ground layer
		PushOffGround(jumpForce);

		// Set our current velocity directly for a sexy jump
		List<Rigidbody> bodyRBs = _bodyController.GetBodyRBs();

		// For example, with a jump force of 10 after the lens and a root vertical speed of -2, a
		// relative jump gives 8 and an absolute jump gives 10. The result is taken from the root
		// alone and written to every body part and the root.
		float desiredVelocity = jumpForce;
		if (relative)
        {
			desiredVelocity += rigidbody.velocity.y;
		}

        Vector3 bodyVelocity;
        for (int i = 0; i < bodyRBs.Count;  i++)
        {
            bodyVelocity = bodyRBs[i].velocity;
            bodyRBs[i].velocity = bodyVelocity.SetY(desiredVelocity);
        }

        Vector3 butt_velocity = rigidbody.velocity;
        rigidbody.velocity = butt_velocity.SetY(desiredVelocity);

		// The jump time drives OnJumpCooldown, and refreshing the ground-check time holds off an
		// immediate re-check.
		_justJumped = true;
		_lastJumpTime = Time.time;
		_lastGroundCheckTime = Time.time;
		_startVariableJumpTime = Time.time;

		// Play our jump VFX
		var vfx = ObjectPoolExtensions.Spawn(Tweakables.VFX.jump, ObjectPool.instance.transform, transform.position + Vector3.up * 0.2f, Quaternion.Euler(-90f, 0f, 0f)).GetComponent<Transform>();

		GetPlayer().GetInfo().UpdateStat(GameStats.Jumps, 1);

		// The state changes last, after all velocities and timers are set.
		ChangeState(PhysicsStateType.Air);
	}

	// add us the variable jump force
	public override void AddVariableJumpForce()
	{
		Vector3 velocity = Vector3.zero;

		// Unlike DoJump, this adds to each part's current vertical speed instead of replacing it,
		// scaled by the same lens.
		float variableJump = Tweakables.Player.variableJumpForce;
		variableJump *= jumpForceModLens;

		List<Rigidbody> bodyRBs = _bodyController.GetBodyRBs();
		for (int i = 0; i < bodyRBs.Count; i++)
		{
			Rigidbody rb = bodyRBs[i];
			velocity = rb.velocity;
			velocity.y += variableJump;
			rb.velocity = velocity;
		}
		

		//jump the head
		velocity = rigidbody.velocity;
		velocity.y += variableJump;
		rigidbody.velocity = velocity;

	}

	// Check if we are grounded
	public override bool CheckIsGrounded(bool force = false)
	{
		// The player's own tweakables supply the ground-check settings.
		return base.CheckIsGrounded(Tweakables.Player, force);
	}

	// Check grounded with a custom set of settings
	public override bool CheckIsGrounded(ActorVars inSettings, bool force = false)
	{
		return base.CheckIsGrounded(inSettings, force);
	}

	public override void MoveVertically(float verticalSpeed)
	{
		List<Rigidbody> bodyRBs = _bodyController.GetBodyRBs();
		for (int i = 0; i < bodyRBs.Count; i++)
		{
			// This uses the default continuous force mode, so the effect scales with how many
			// physics steps it is applied for.
			bodyRBs[i].AddForce(Vector3.up * verticalSpeed);
		}

		rigidbody.AddForce(Vector3.up * verticalSpeed);
	}

	// Directly set our velocity
	public override void SetVelocity(VelocityType type, Vector3 inVelocity)
	{
		// The type is a bit set: Controlled and Involuntary each store the value independently,
		// and only the exact All value also writes the rigidbodies.
		if (((int)type).CheckBit((int)VelocityType.Controlled))
		{
			_controlledVelocity = inVelocity;
		}

		if (((int)type).CheckBit((int)VelocityType.Involuntary))
		{
			_involuntaryVelocity = inVelocity;
		}

		if (type == VelocityType.All)
		{
			List<Rigidbody> bodyRBs = _bodyController.GetBodyRBs();
			for (int i = 0; i < bodyRBs.Count; i++)
			{
				bodyRBs[i].velocity = inVelocity;
			}

			rigidbody.velocity = inVelocity;
		}
	}

	// Zero our velocity
	public override void ZeroVelocity(VelocityType type = VelocityType.All)
	{
		if (((int)type).CheckBit((int)VelocityType.Controlled))
		{
			_controlledVelocity = Vector3.zero;
		}

		if (((int)type).CheckBit((int)VelocityType.Involuntary))
		{
			_involuntaryVelocity = Vector3.zero;
		}

		// Whatever the type, every body rigidbody and the root always stop.
		List<Rigidbody> bodyRBs = _bodyController.GetBodyRBs();
		for (int i = 0; i < bodyRBs.Count; i++)
		{
			bodyRBs[i].velocity = Vector3.zero;
		}

		rigidbody.velocity = Vector3.zero;
	}

	public override float GetHitForceModifier()
	{
		// Damage is clamped to the range from 0 to maxDamage, then mapped through the hit-force
		// curve.
		return Tweakables.Player.headHitForceMap.Evaluate(Mathf.Clamp(GetPlayer().GetDamageRating(), 0f, GetPlayer().maxDamage));
	}

	public override void ReactToHeadHit(PlayerPhysics inPlayerPhysics, float inNormalizedSpeed, Vector3 inIntendedDirection, Vector3 inHitDirection)
	{
		// A head hit only stamps the hit time here, and skips even that while on cooldown or
		// inactive.
		if (OnHitCooldown() || !gameObject.activeInHierarchy)
		{
			return;
		}

		_lastHitTime = Time.time;
	}

	public override void ReactToBodyHit(PlayerPhysics inPlayerPhysics, int inHitForce, Vector3 inHitDirection, float inScaleMod = 1)
	{
		base.ReactToBodyHit(inPlayerPhysics, inHitForce, inHitDirection, inScaleMod);

		// Vibrate the player
		if (GetPlayer().GetInfo().HasInputDevice())
		{
			VibrationData vibrationData = new VibrationData(GetPlayer().GetInfo().inputDevice, Tweakables.Player.hitReactVibration);
			// The rumble strength scales with inScaleMod, so a scale of 0.5 halves both motors.
			vibrationData.leftStrength *= inScaleMod;
			vibrationData.rightStrength *= inScaleMod;
			Singleton<Vibrator>.instance.Vibrate(vibrationData);
		}
		
		// Force end of dash, etc...
		ChangeState(PhysicsStateType.HitReact, _bodyHitReactParams);
		_lastGroundCheckTime = Time.time;	// This is kinda cheesy.  But we don't want to air frame if we fire off a jump, etc...
		// Damage is applied after the switch to HitReact.
		DealDamage(inHitForce);
	}
}
