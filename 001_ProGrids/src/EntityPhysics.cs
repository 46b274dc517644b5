/*
 * Moves an entity's rigidbody through a state machine and a two-part velocity model. States are
 * registered per PhysicsStateType, and one of them is made current through ChangeState. Unity's
 * Update, FixedUpdate, collision and trigger callbacks are passed on to that state, which usually
 * calls HandleMovement each fixed step. HandleMovement combines player-controlled velocity with
 * involuntary velocity from hits, applies drag, wall checks, a terminal clamp and gravity, and
 * pushes the result into the rigidbody as a velocity change. A state must be current before the
 * first Update, FixedUpdate or collision callback, because those use _currentState without a null
 * check.
 */
using System;

using UnityEngine;

using System.Collections.Generic;

public class EntityPhysics : ActorPhysics
{
	// States and Transitions
	[SerializeField, ReadOnly]
	protected PhysicsStateBase _currentState;

	/// <summary>
	/// One state per type, keyed by the enum cast to int; RegisterState overwrites an existing
	/// slot.
	/// </summary>
	protected Dictionary<int, PhysicsStateBase> _stateMap = new Dictionary<int, PhysicsStateBase>();
	/// <summary>
	/// GetState fills the StateCache from the children on first use; while none is found, it
	/// searches again on each call.
	/// </summary>
	private bool _hasStateCache;
	protected StateCache _stateCache;

	// History of states we've been in 
	private List<string> _previousStates = new List<string>();

	// Movement
	private Vector3 _previousInvoluntaryVelocity = Vector3.zero;
	/// <summary>
	/// Last step's clamped total velocity; HandleMovement uses its y to work out only the change in
	/// vertical velocity.
	/// </summary>
	private Vector3 _previousTotalVelocity = Vector3.zero;
	/// <summary>
	/// Velocity driven by input, capped to the move speed on the horizontal plane.
	/// </summary>
	protected Vector3 _controlledVelocity = Vector3.zero;
	/// <summary>
	/// Velocity from hits and pushes; it is capped to maxInvoluntarySpeed and decays through its
	/// own drag.
	/// </summary>
	protected Vector3 _involuntaryVelocity = Vector3.zero;
	protected bool _useGravity;
	/// <summary>
	/// While true, IsGrounded reports false; HandleMovement clears it at the end of every call.
	/// </summary>
	protected bool _justJumped;
	/// <summary>
	/// Written by CalculateDesiredLook; this class does not apply it to the transform.
	/// </summary>
	protected Quaternion _targetRotation = Quaternion.identity;
	/// <summary>
	/// Buffer for the wall raycast. Only the first hit is read, and any hits past ten are dropped.
	/// </summary>
	private RaycastHit[] _wallCheckHits = new RaycastHit[10];

	// Combat
	public Action<int> OnDamagedCallback = a => { };
	/// <summary>
	/// Start sets this to negative infinity, so OnHitCooldown is false until the first hit.
	/// </summary>
	protected float _lastHitTime;
	/// <summary>
	/// ReactToHeadHit replaces this with a stun time that grows with hit speed.
	/// </summary>
	protected float _hitCooldownTime = 0.2f;

	// Other
	protected float _lateJumpStartTime;
	/// <summary>
	/// StopVariableJump sets this to 0, which closes the window once Time.time exceeds
	/// variableJumpTime.
	/// </summary>
	protected float _startVariableJumpTime;

	// Mods
	public LensManager<float> moveSpeedModLens = new LensManager<float>(requests => LensUtils.Average(requests, 1f));
	/// <summary>
	/// Each lens, like moveSpeedModLens, combines its requests with LensUtils.Average, passing 1 as
	/// the second argument. The result is cast to float and used as a multiplier.
	/// </summary>
	public LensManager<float> turnSpeedModLens = new LensManager<float>(requests => LensUtils.Average(requests, 1f));
	public LensManager<float> jumpForceModLens = new LensManager<float>(requests => LensUtils.Average(requests, 1f));
	public LensManager<float> gravityModLens = new LensManager<float>(requests => LensUtils.Average(requests, 1f));
	public LensManager<float> voluntaryDragModLens = new LensManager<float>(requests => LensUtils.Average(requests, 1f));
	public LensManager<float> involuntaryDragModLens = new LensManager<float>(requests => LensUtils.Average(requests, 1f));

	// Cache variable
	private bool _hasEntityVars;
	/// <summary>
	/// HandleMovement clamps the input magnitude to this 0.3 to 1 range. Zero input stays zero,
	/// because a normalized zero vector is zero.
	/// </summary>
	private FloatRange _inputMagnitudeRange = new FloatRange(0.3f, 1f);

	protected EntityVars _entityVars;
	
	/// <summary>
	/// Per-axis limit applied to the summed velocity in HandleMovement.
	/// </summary>
	protected Vector3 GetTerminalVelocity()
	{
		return GetEntityVars().physicalTerminalVelocity;
	}

	// Accessors
	public Vector3 involuntaryVelocity
	{
		get
		{
			return this._involuntaryVelocity;
		}
	}

	public bool GetUseGravity()
	{
		return _useGravity;
	}

	/// <summary>
	/// Turning gravity off also drops any stored vertical controlled speed, so the entity does not
	/// keep falling.
	/// </summary>
	public void SetUseGravity(bool setGravity)
	{
		if (!setGravity)
		{
			this._controlledVelocity.y = 0f;
		}
		this._useGravity = setGravity;
	}

	// Grounding
	public override bool IsGrounded()
	{
		// Reports not grounded on the step a jump happens, even if the ground check still touches
		// ground.
		return base.IsGrounded() && !this._justJumped;
	}

	public bool OnHitCooldown()
	{
		return Time.time < this._lastHitTime + this._hitCooldownTime;
	}

	public bool LateJumpAllowed()
	{
		// Reads lateJumpTime from Tweakables.Entity directly. For example, a timer started at t=10
		// with 0.17 allows a jump until t=10.17.
		return Time.time < this._lateJumpStartTime + Tweakables.Entity.lateJumpTime;
	}

	public void StartLateJumpTimer()
	{
		this._lateJumpStartTime = Time.time;
	}

	public bool IsVariableJumping()
	{
		// For example, a jump at t=5 with variableJumpTime 0.2 stays in the window until t=5.2.
		return Time.time < this._startVariableJumpTime + this.GetEntityVars().variableJumpTime;
	}

	public void StopVariableJump()
	{
		this._startVariableJumpTime = 0f;
	}

	public FloatRange GetInputMagnitudeRange()
	{
		return _inputMagnitudeRange;
	}

	public EntityVars GetEntityVars()
	{
		// If Tweakables.Entity is null, this returns null and tries again on the next call.
		if (!_hasEntityVars)
		{
			_entityVars = Tweakables.Entity;
			_hasEntityVars = (_entityVars != null);
		}
		return _entityVars;
	}

	/// <summary>
	/// Start is called before the first frame update.
	/// </summary>
	public virtual void Start()
	{
		this._lastHitTime = float.NegativeInfinity;
		this._targetRotation = transform.rotation;
	}

	/// <summary>
	/// Update is called every frame, if the MonoBehaviour is enabled.
	/// </summary>
	protected virtual void Update()
	{
		this._currentState.Tick();
	}

	/// <summary>
	/// This function is called every fixed framerate frame, if the MonoBehaviour is enabled.
	/// </summary>
	protected override void FixedUpdate()
	{
		// The state's fixed tick runs before the base class's fixed step.
		this._currentState.FixedTick();
		base.FixedUpdate();
	}

	public void ChangeState(PhysicsStateType toStateType, PhysicsStateParams newStateArguments = null)
	{
		// Does nothing if the target is already current. An unregistered type throws
		// KeyNotFoundException from the dictionary indexer.
		if (this._currentState == this._stateMap[(int)toStateType])
		{
			return;
		}
		if (this._currentState)
		{
			this._currentState.Exit();
		}
		this._currentState = this._stateMap[(int)toStateType];
		this._currentState.Enter(newStateArguments);
	}

	public void ForceChangeState(PhysicsStateType toStateType, PhysicsStateParams newStateArguments = null)
	{
		// Exits and re-enters even when the target is already current. It needs a current state,
		// since Exit is called without a check.
		this._currentState.Exit();
		this._currentState = this._stateMap[(int)toStateType];
		this._currentState.Enter(newStateArguments);
	}

	public void RegisterState(PhysicsStateType stateType, PhysicsStateBase state)
	{
		// Initialize runs before the state is stored. Replacing a slot does not exit the old
		// object, even if it is current.
		state.Initialize(this);

		if (this._stateMap.ContainsKey((int)stateType))
		{
			// replace anything in the state slot
			this._stateMap[(int)stateType] = state;
		}
		else
		{
			this._stateMap.Add((int)stateType, state);
		}
	}

	public bool InAnyStates(params PhysicsStateType[] stateTypes)
	{
		// Returns at the first match; an empty list gives false.
		for (int i = 0; i < stateTypes.Length; i++)
		{
			if (IsInState(stateTypes[i]))
			{
				return true;
			}
		}
		return false;
	}

	public bool IsInState(PhysicsStateType stateType)
	{
		// Unregistered types count as not current instead of throwing.
		if (!_stateMap.ContainsKey((int)stateType))
		{
			return false;
		}

		return (this._currentState == this._stateMap[(int)stateType]);
	}

	protected void PushOffGround(float jumpForce)
	{
		// Pushes a non-kinematic rigidbody under the feet downward with twice the jump force as an
		// impulse.
		if (this._groundHit.HasValue)
		{
			if (this._groundHit.Value.rigidbody)
			{
				if (!this._groundHit.Value.rigidbody.isKinematic)
				{
					this._groundHit.Value.rigidbody.AddForce(new Vector3(0f, -jumpForce * 2f, 0f), ForceMode.Impulse);
				}
			}
		}
	}

	public virtual void DoJump(float jumpForce, bool relative = true)
	{
		// The lens scales the force first, so the ground push uses the scaled value as well.
		jumpForce *= (float)jumpForceModLens;
		this.PushOffGround(jumpForce);
		Vector3 currentVelocity = this.rigidbody.velocity;
		// With y at -2 and force 6, a relative jump gives 4 and an absolute jump gives 6.
		if (relative)
		{
			this.rigidbody.velocity = WadeUtils.SetY(currentVelocity, currentVelocity.y + jumpForce);
		}
		else
		{
			this.rigidbody.velocity = WadeUtils.SetY(currentVelocity, jumpForce);
		}
		// Resets the base class's ground-check timer and opens the variable-jump window. It spawns
		// the jump effect, then switches to Air.
		this._lastGroundCheckTime = Time.time;
		this._startVariableJumpTime = Time.time;
		ObjectPoolExtensions.Spawn(Tweakables.VFX.jump, ObjectPool.instance.transform, transform.position + Vector3.up * 0.2f, Quaternion.Euler(-90f, 0f, 0f));
		this.ChangeState(PhysicsStateType.Air, null);
	}

	public virtual void AddVariableJumpForce()
	{
		Vector3 rbVelocity = Vector3.zero;
		rbVelocity = this.rigidbody.velocity;
		// Each call adds the full scaled jumpForce to the vertical speed again.
		rbVelocity.y += GetEntityVars().jumpForce * (float)jumpForceModLens;
		this.rigidbody.velocity = rbVelocity;
	}

	public void HandleMovement(Vector2 input, float overrideSpeed = -1f)
	{
		// Scales the input to a magnitude between 0.3 and 1. For example, a 0.1 push becomes 0.3
		// and 1.4 becomes 1.
		input = input.normalized * _inputMagnitudeRange.Clamp(input.magnitude);

		// GENERAL MOVEMENT - Accelerate to max speed
		float entityMoveSpeed = GetEntityVars().moveSpeed;
		// Only positive values override the speed; the default of -1 keeps moveSpeed.
		if (overrideSpeed > 0f)
		{
			entityMoveSpeed = overrideSpeed;
		}
		entityMoveSpeed *= (float)moveSpeedModLens;
		// The target speed follows input strength. moveSpeed 4.5 with input 0.5 gives 2.25.
		entityMoveSpeed *= input.magnitude;

		// Cap involuntary velocity
		if (this._involuntaryVelocity.magnitude > GetEntityVars().maxInvoluntarySpeed)
		{
			// For example, a magnitude of 10 with a cap of 8 gives a ratio of 0.8.
			float ratio = this.GetEntityVars().maxInvoluntarySpeed / this._involuntaryVelocity.magnitude;
			_involuntaryVelocity *= ratio;
		}

		// Check if involuntary speeds should affect voluntary movement
		input *= this.GetEntityVars().involuntaryVelocityControlCurve.Evaluate(_involuntaryVelocity.magnitude / this.GetEntityVars().maxInvoluntarySpeed);

		// Apply input from the controller
		float inputMagnitude = input.magnitude;
		// Maps the rigidbody's x and z velocity onto a 2D vector, matching the layout of the
		// input.
		Vector2 horizontalCtrlVelocity = WadeUtils.SetY(rigidbody.velocity, rigidbody.velocity.z);
		// Counts as speeding up when there is input and it does not point against the current
		// horizontal velocity.
		bool increasingSpeed = inputMagnitude > Mathf.Epsilon && Vector2.Dot(horizontalCtrlVelocity, input) >= 0f;
		// Near standstill, below a speed of about 0.32 including vertical, always uses
		// acceleration.
		bool moveSpeedBelowMaxSpeed = rigidbody.velocity.sqrMagnitude < 0.1f;

		// If we are increasing speed or our current velocity is less than our max we apply the full acceleration
		// If we are decreasing speed or decelerating we want to apply the deceleration
		float increaseSpeedRateModifier = increasingSpeed || moveSpeedBelowMaxSpeed
						 ? GetEntityVars().acceleration
						 : GetEntityVars().deceleration;

		// If we're in the air we want to apply the speed factor instead of acceleration and deceleration
		// This is what makes air move more slowly than ground
		increaseSpeedRateModifier *= !IsGrounded() ? GetEntityVars().airSpeedFactor : 1f;

		// When grounded, idle and not pushed, nothing is added, but friction below still slows the
		// entity.
		bool shouldSkipForce = (IsGrounded() && inputMagnitude < WadeUtils.EPSILON && _involuntaryVelocity.magnitude < WadeUtils.EPSILON);

		if (!shouldSkipForce)
		{
			// For example, acceleration 30, a 0.02 step and input (1,0) add 0.6 to x per step.
			Vector2 speedModifier = increaseSpeedRateModifier * Time.fixedDeltaTime * input;
			_controlledVelocity += new Vector3(speedModifier.x, 0f, speedModifier.y);
		}

		Vector2 flatVoluntaryVelocity = new Vector2(_controlledVelocity.x, _controlledVelocity.z);
		// sqrMag holds the plain magnitude. For example, (6,0) with a 4.5 limit is scaled to
		// (4.5,0).
		float sqrMag = flatVoluntaryVelocity.magnitude;
		if (sqrMag > entityMoveSpeed)
		{
			float ratio = entityMoveSpeed / sqrMag;
			flatVoluntaryVelocity *= ratio;
			_controlledVelocity.x = flatVoluntaryVelocity.x;
			_controlledVelocity.z = flatVoluntaryVelocity.y;
		}

		// FRICTION

		// Apply drag gradually so as to make this a one-time thing
		Vector3 involuntaryDragForce = GetDragInvoluntary(_involuntaryVelocity);

		// Per axis, the drag is made to point the same way as the velocity and is clamped so it
		// stops at zero instead of reversing it. For example, x at 0.3 with drag 0.4 ends at 0.
		if (Mathf.Sign(involuntaryDragForce.x) != Mathf.Sign(_involuntaryVelocity.x))
		{
			involuntaryDragForce.x *= -1;
		}

		if (Mathf.Abs(involuntaryDragForce.x) > Mathf.Abs(_involuntaryVelocity.x))
		{
			involuntaryDragForce.x = _involuntaryVelocity.x;
		}

		if (Mathf.Sign(involuntaryDragForce.y) != Mathf.Sign(_involuntaryVelocity.y))
		{
			involuntaryDragForce.y *= -1;
		}

		if (Mathf.Abs(involuntaryDragForce.y) > Mathf.Abs(_involuntaryVelocity.y))
		{
			involuntaryDragForce.y = _involuntaryVelocity.y;
		}

		if (Mathf.Sign(involuntaryDragForce.z) != Mathf.Sign(_involuntaryVelocity.z))
		{
			involuntaryDragForce.z *= -1;
		}

		if (Mathf.Abs(involuntaryDragForce.z) > Mathf.Abs(_involuntaryVelocity.z))
		{
			involuntaryDragForce.z = _involuntaryVelocity.z;
		}

		_involuntaryVelocity -= involuntaryDragForce;

		// Casts along the involuntary direction. On a hit, the whole vector is scaled by one minus
		// the cosine to the wall's inward normal: straight into the wall gives zero, and 60
		// degrees halves it.
		if (_involuntaryVelocity.magnitude > Mathf.Epsilon)
		{
			Vector3 involuntaryVelocityDir = _involuntaryVelocity.normalized;
			int numberOfWallHits = Physics.RaycastNonAlloc(transform.position, involuntaryVelocityDir, _wallCheckHits, GetEntityVars().hitReactWallCheckDistance, (int)GetEntityVars().hitReactWallCheckLayer);
			if (numberOfWallHits > 0)
			{
				float dot = Vector3.Dot(involuntaryVelocityDir, -_wallCheckHits[0].normal.normalized);
				Vector3 reflectedInvoluntary = (_involuntaryVelocity - _involuntaryVelocity * dot);
				if (Mathf.Sign(reflectedInvoluntary.x) != Mathf.Sign(_involuntaryVelocity.x))
				{
					reflectedInvoluntary.x = 0f;
				}

				if (Mathf.Sign(reflectedInvoluntary.y) != Mathf.Sign(_involuntaryVelocity.y))
				{
					reflectedInvoluntary.y = 0f;
				}

				if (Mathf.Sign(reflectedInvoluntary.z) != Mathf.Sign(_involuntaryVelocity.z))
				{
					reflectedInvoluntary.z = 0f;
				}
				_involuntaryVelocity = reflectedInvoluntary;
			}
		}

		// Drag over time
		Vector3 locomotionFrictionAmount = GetDragLocomotion(inputMagnitude, _controlledVelocity);

		// Same clamping as the involuntary drag, but only on x and z, so friction never touches
		// the vertical controlled speed.
		if (Mathf.Sign(locomotionFrictionAmount.x) != Mathf.Sign(_controlledVelocity.x))
		{
			locomotionFrictionAmount.x *= -1;
		}

		if (Mathf.Abs(locomotionFrictionAmount.x) > Mathf.Abs(_controlledVelocity.x))
		{
			locomotionFrictionAmount.x = _controlledVelocity.x;
		}

		if (Mathf.Sign(locomotionFrictionAmount.z) != Mathf.Sign(_controlledVelocity.z))
		{
			locomotionFrictionAmount.z *= -1;
		}

		if (Mathf.Abs(locomotionFrictionAmount.z) > Mathf.Abs(_controlledVelocity.z))
		{
			locomotionFrictionAmount.z = _controlledVelocity.z;
		}
		_controlledVelocity -= locomotionFrictionAmount;

		Vector3 totalVelocity = (_controlledVelocity + _involuntaryVelocity);
		Vector3 terminalVelocity = GetTerminalVelocity();
		// Each axis of the total velocity is held within the terminal velocity.
		totalVelocity = WadeUtils.Clamp(totalVelocity, -terminalVelocity, terminalVelocity);


		// On x and z, the difference from the rigidbody's actual velocity makes the change land
		// exactly on the target. On y, only the change in target since last step is used, so
		// vertical motion from jumps and gravity is not overwritten.
		Vector3 controlledVelocity = totalVelocity - rigidbody.velocity;
		controlledVelocity.y = totalVelocity.y - _previousTotalVelocity.y;
		// Passed to ApplyMovement, which ignores it here; overrides can use it.
		Vector3 involuntaryVelocity = _involuntaryVelocity - _previousInvoluntaryVelocity;

		// Stored for the next call's deltas.
		this._previousInvoluntaryVelocity = _involuntaryVelocity;
		this._previousTotalVelocity = totalVelocity;

		// Apply gravity last
		Vector3 gravityForce = new Vector3();
		if (this._useGravity)
		{
			// Inside FixedUpdate, Time.deltaTime equals the fixed step, so -20 with a 0.02 step
			// adds -0.4 per step.
			gravityForce += Vector3.up * GetEntityVars().gravityForce * (float)gravityModLens * Time.deltaTime;
			controlledVelocity += gravityForce;
		}

		// apply total velocity
		ApplyMovement(controlledVelocity, involuntaryVelocity);
		this._justJumped = false;

		// Update our desired look direction.
		this.CalculateDesiredLook(input, GetEntityVars().lookDirIntentionWeight);
	}

	protected virtual void ApplyMovement(Vector3 totalVelocityDelta, Vector3 involuntaryVelocityDelta)
	{
		// VelocityChange ignores mass. A zero change is skipped.
		if(totalVelocityDelta != Vector3.zero)
			this.rigidbody.AddForce(totalVelocityDelta, ForceMode.VelocityChange);	
	}


	/// <summary>
	/// On the ground, friction only applies with no input; in the air it always applies. For
	/// example, airFriction 10 over a 0.02 step removes 0.2 along the velocity. Zero velocity gives
	/// zero drag.
	/// </summary>
	public Vector3 GetDragLocomotion(float inputMagnitude, Vector3 inLocomotionVelocity)
	{
		float amount = 0f;
		if (this.IsGrounded())
		{
			// Only apply friction on the ground when the player isn't currently accelerating
			if (inputMagnitude < WadeUtils.EPSILON)
			{
				amount = GetEntityVars().groundFriction;
			}
		}
		else
		{
			amount = GetEntityVars().airFriction;
		}
		amount *= (float)this.voluntaryDragModLens;
		Vector3 result = amount * Time.deltaTime * inLocomotionVelocity.normalized;
		return result;
	}

	/// <summary>
	/// Same form as locomotion drag, but it applies whatever the input.
	/// </summary>
	public Vector3 GetDragInvoluntary(Vector3 inInvoluntaryVelocity)
	{
		float amount = 0f;
		if (this.IsGrounded())
		{
			amount = GetEntityVars().groundInvoluntaryFriction;
		}
		else
		{
			amount = GetEntityVars().airInvoluntaryFriction;
		}
		amount *= (float)this.involuntaryDragModLens;
		Vector3 result = amount * Time.deltaTime * inInvoluntaryVelocity.normalized;
		return result;
	}

	public virtual void MoveVertically(float verticalSpeed)
	{
		// Uses the default force mode, so mass and step length matter. It bypasses the controlled
		// and involuntary bookkeeping.
		this.rigidbody.AddForce(Vector3.up * verticalSpeed);
	}

	public virtual void SetVelocity(VelocityType type, Vector3 inVelocity)
	{
		// Flags are tested bit by bit; the rigidbody itself is only set when the type is exactly
		// All.
		if (WadeUtils.CheckBit((int)type, (int)VelocityType.Controlled))
		{
			this._controlledVelocity = inVelocity;
		}
		if (WadeUtils.CheckBit((int)type, (int)VelocityType.Involuntary))
		{
			this._involuntaryVelocity = inVelocity;
		}
		if (type == VelocityType.All)
		{
			this.rigidbody.velocity = inVelocity;
		}
	}

	public virtual void ZeroVelocity(VelocityType type = VelocityType.All)
	{
		if (WadeUtils.CheckBit((int)type, (int)VelocityType.Controlled))
		{
			this._controlledVelocity = Vector3.zero;
		}
		if (WadeUtils.CheckBit((int)type, (int)VelocityType.Involuntary))
		{
			this._involuntaryVelocity = Vector3.zero;
		}
		// The rigidbody is zeroed whatever flags are passed.
		this.rigidbody.velocity = Vector3.zero;
	}

	public override void AddInvoluntaryForce(Vector3 involuntaryForce)
	{
		// Added straight to the velocity; the next HandleMovement caps it.
		this._involuntaryVelocity += involuntaryForce;
	}

	public void CalculateDesiredLook(Vector2 input, float intentionWeight = 1f)
	{
		// Blends the current travel direction toward the input by intentionWeight. Atan2 of x over
		// z, times the radians-to-degrees factor, gives a yaw that matches Unity's y rotation.
		if (input.magnitude > Mathf.Epsilon)
		{
			Vector2 horizontalVelocity = WadeUtils.SetY(rigidbody.velocity, rigidbody.velocity.z);
			Vector2 combined = Vector2.Lerp(horizontalVelocity.normalized, input.normalized, intentionWeight);

			float targetRotation = Mathf.Atan2(combined.x, combined.y) * 57.29578f;
			float currentRotation = transform.eulerAngles.y;

			float targetAngleRelativeToCurrent = targetRotation - currentRotation;
			// Keeps the lerp on the short arc. For example, current 350 and target 10 differ by
			// -340, so the target becomes 370.
			if (targetAngleRelativeToCurrent > 180)
			{
				targetRotation -= 360f;
			}
			else if (targetAngleRelativeToCurrent < -180)
			{
				targetRotation += 360f;
			}

			float turnSpeed = GetEntityVars().modelTurnSpeed;
			turnSpeed *= (float)turnSpeedModLens;
			currentRotation = Mathf.Lerp(currentRotation, targetRotation, Time.deltaTime * turnSpeed);
			// Only the y angle of _targetRotation is written; with no input, it resets to the
			// current rotation.
			this._targetRotation.eulerAngles = WadeUtils.SetY(_targetRotation.eulerAngles, currentRotation);
		}
		else
		{
			this._targetRotation = transform.rotation;
		}
	}

	
	public void DealDamage(int inDamage)
	{
		// The callback defaults to an empty lambda, so it can be invoked without a null check.
		this.OnDamagedCallback(inDamage);
	}
	
    public override void ReactToHeadHit(PlayerPhysics inPlayerPhysics, float inNormalizedSpeed, Vector3 inIntendedDirection, Vector3 inHitDirection)
    {
		// Hits during the stun window are ignored.
		if (OnHitCooldown())
		{
			return;
		}
		float modifier = GetHitForceModifier();
		// A sideways hit keeps the full force, a straight-up hit gives none, and a straight-down
		// hit gives double.
		modifier *= 1f - Vector3.Dot(inHitDirection.normalized, Vector3.up);
		this.rigidbody.AddForce(inHitDirection * modifier);
		// For example, min 0.1 plus speed 0.5 times 0.8 gives a 0.5 second stun.
		this._hitCooldownTime = GetEntityVars().minHitStunTime + inNormalizedSpeed * GetEntityVars().hitStunTimeMod;
		this._isGrounded = false;
		this._lastHitTime = Time.time;
    }

	/// <summary>
	/// Gets state data
	/// </summary>
	public T GetState<T>() where T : PhysicsStateBase
	{
		// Returns null while no StateCache exists among the children.
		if(!_hasStateCache)
		{
			_stateCache = GetComponentInChildren<StateCache>();
			_hasStateCache = (_stateCache != null);
			if (!_hasStateCache)
			{
				return null;
			}
		}
		return _stateCache.GetState<T>();
	}

	protected virtual void OnCollisionEnter(Collision collision)
	{
		// Collision and trigger events go to the current state, which must be set.
		this._currentState.CollisionEnter(collision);
	}

	protected virtual void OnCollisionExit(Collision collision)
	{
		this._currentState.CollisionExit(collision);
	}

	protected virtual void OnTriggerEnter(Collider collider)
	{
		this._currentState.TriggerEnter(collider);
	}

	protected virtual void OnTriggerExit(Collider collider)
	{
		this._currentState.TriggerExit(collider);
	}

	/// <summary>
	/// This function is called when the behaviour becomes disabled or inactive.
	/// </summary>
	protected virtual void OnDisable()
	{
		this._previousStates.Clear();
	}

	protected override void OnDrawGizmosSelected()
	{
		base.OnDrawGizmosSelected();
		// Labels the selected entity with its current state's name, or "None".
		string titleString = _currentState ? _currentState.name : "None";
		GizmosImmediate.DrawLabel(transform.position + Vector3.up, titleString);
	}
}
