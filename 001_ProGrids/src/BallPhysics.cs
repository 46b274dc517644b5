/*
 * Physics for a ball entity. It empties the base frame update and the collision and trigger
 * handlers. It applies its own gravity only when the rigidbody's built-in gravity is off, and
 * reacts to impulses and head hits. The inspector gravity modifier reaches the shared
 * gravityModLens through a handle. Awake registers that handle, OnValidate pushes edits to it, and
 * OnDestroy removes it. Landing plays a ground sound at most once per cooldown. That callback is
 * attached in OnEnable and detached in OnDisable, which also zeroes velocity and clears the
 * kinematic flag.
 */
using UnityEngine;

public class BallPhysics : EntityPhysics
{
    /// <summary>
    /// Request in gravityModLens with this component as context, so OnDestroy can remove it by
    /// context.
    /// </summary>
    private LensHandle<float> _gravityLensHandle;
    private float _lastHitSoundTime;
    private float _lastHeadHitTime;

    /// <summary>
    /// Lerp weight in ReactToHeadHit: 0 uses only the hit direction, 1 only the player's intended
    /// direction.
    /// </summary>
    [SerializeField]
    [Range(0f, 1f)]
    private float _intentionWeight = 0.7f;
    [SerializeField]
    private float _upForceScale = 1.0f;
    [SerializeField]
    [Range(0f, 5.0f)]
    private float _gravityMod = 1.0f;

    private float _prevGravityMod = 1f;

    [SerializeField]
    private GameSound _groundHitSound = GameSound.NONE;
    private float _hitSoundCooldownTime = 0.2f;
    private float _headHitCooldownTime = 0.1f;

    protected virtual void Awake()
    {
        _gravityLensHandle = new LensHandle<float>(this, _gravityMod);
        gravityModLens.AddRequest(_gravityLensHandle);
        _prevGravityMod = _gravityMod;
    }

    private void OnEnable()
    {
        OnGroundedCallback += OnGrounded;
    }

    private void OnGrounded(ActorPhysics actorPhysics)
    {
        // With the 0.2 second cooldown, landings at 1.00 and 1.15 seconds play one sound, and a
        // third landing at 1.25 plays again.
        bool readyForHitSound = Time.time - _lastHitSoundTime > _hitSoundCooldownTime;
        if (readyForHitSound && _groundHitSound != GameSound.NONE)
        {
            GameSounds.PostEvent(_groundHitSound, gameObject);
            _lastHitSoundTime = Time.time;
        }
    }

    void OnValidate()
    {
        // The handle is null until Awake runs, so inspector edits made earlier are skipped; the
        // epsilon test avoids re-evaluating the lens when the value did not change.
        if (_gravityLensHandle != null && Mathf.Abs(_prevGravityMod - _gravityMod) > Mathf.Epsilon)
        {
            _gravityLensHandle.value = _gravityMod;
            gravityModLens.EvaluateRequests();
            _prevGravityMod = _gravityMod;
        }
    }

    protected override void Update()
    {
    }

    protected override void FixedUpdate()
    {
        if (!rigidbody.useGravity)
        {
            // Manual gravity: each physics step adds gravityForce times the lens value times the
            // step length along world up.
            rigidbody.velocity += Vector3.up * Tweakables.Entity.gravityForce * gravityModLens * Time.deltaTime;
        }

        _movedThisFrame = false;
    }

    public override void AddInvoluntaryForce(Vector3 involuntaryForce)
    {
        involuntaryForce.y *= _upForceScale;
        rigidbody.AddForce(involuntaryForce, ForceMode.Impulse);
        // Also restarts the head-hit cooldown, so a head hit within 0.1 seconds of any involuntary
        // force is ignored.
        _lastHeadHitTime = Time.time;
    }

    public override void ReactToHeadHit(PlayerPhysics inPlayerPhysics, float inNormalizedSpeed, Vector3 inIntendedDirection, Vector3 inHitDirection)
    {
        if (Time.time - _lastHeadHitTime > _headHitCooldownTime)
        {
            _lastHeadHitTime = Time.time;
            // With weight 0.7 the direction is 30% hit direction plus 70% intended direction.
            Vector3 appliedDirection = Vector3.Lerp(inHitDirection, inIntendedDirection, _intentionWeight);

            // make it a bit more launchy to look better (the ball doesn't have a squash effect so it looks weird
            appliedDirection.y *= _upForceScale * 2.0f;

            rigidbody.AddForce(appliedDirection * Time.fixedDeltaTime, ForceMode.Impulse);

            // BallGoal reads this player to credit a goal or own goal.
            lastDashHitter = inPlayerPhysics.GetPlayer();
        }
    }

    protected override void OnCollisionEnter(Collision collision)
    {
    }

    protected override void OnCollisionExit(Collision collision)
    {
    }

    protected override void OnTriggerEnter(Collider collider)
    {
    }

    protected override void OnTriggerExit(Collider collider)
    {
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // reset when disabled
        if (collider)
        {
            collider.enabled = true;
        }

        rigidbody.velocity = Vector3.zero;
        rigidbody.isKinematic = false;

        OnGroundedCallback -= OnGrounded;
    }

    void OnDestroy()
    {
        gravityModLens.RemoveRequestsWithContext(this);
    }
}
