/*
 * Tracks an actor's ground contact, movement per fixed step and hit reactions. CheckIsGrounded
 * casts a short ray down from just above the pivot, and if that finds nothing it falls back to an
 * overlap sphere at the pivot, ignoring the object's own colliders. It caches the grounded state,
 * the hit and the ground transform, and a cooldown from ActorVars throttles how often it queries.
 * Landing fires OnGroundedCallback once and clears the last dash and pound hitters. FixedUpdate
 * resets the moved flag and records the position that velocity and CanBeMoved depend on, so Move
 * succeeds at most once per fixed step through the IMovable checks.
 */
using System;
using UnityEngine;

public class ActorPhysics : EvreNix, IActorPart, IMovable, IEquatable<ActorPhysics>
{
    #region Fields

    /// <summary>
    /// Caches whether GetActor found an Actor, so a successful lookup is never repeated; a failed
    /// lookup is retried on the next call.
    /// </summary>
    protected bool _hasActor;

    protected Actor _actor;

    private Vector3 _lastPos = Vector3.zero;

    protected float _lastGroundCheckTime;

    protected bool _isGrounded;

    /// <summary>
    /// Null when not grounded; when only the sphere fallback found ground it holds
    /// _groundHitDefault, an empty hit with no point or normal.
    /// </summary>
    protected RaycastHit? _groundHit;

    protected Transform _groundTransform;

    protected Ray _groundCheckRay = new Ray();

    /// <summary>
    /// Shared buffers for the non-allocating queries; hits beyond ten are dropped.
    /// </summary>
    protected RaycastHit[] _rayHitResults = new RaycastHit[10];

    protected Collider[] _sphereHitColliders = new Collider[10];

    [HideInInspector]
    public Player lastDashHitter;

    [HideInInspector]
    public Player lastPoundHitter;

    [HideInInspector]
    public Player lastHeadHitter;

    /// <summary>
    /// Set by Move and cleared at the start of each FixedUpdate.
    /// </summary>
    protected bool _movedThisFrame;

    protected RaycastHit _groundHitDefault = new RaycastHit();

    #endregion Fields

    #region Events

    /// <summary>
    /// Starts as a no-op, so Invoke never meets null; listeners add themselves with +=.
    /// </summary>
    public Action<ActorPhysics> OnGroundedCallback = new Action<ActorPhysics> ((a) => {});

    #endregion Events

    #region Lenses

    public LensManager<bool> ignoreHitReactLens = new LensManager<bool> (requests => LensUtils.AnyTrue(requests, false));

    #endregion Lenses

    public virtual Actor GetActor()
    {
        if (!_hasActor)
        {
            _actor = GetComponent<Actor>();
            _hasActor = _actor;
        }
        return _actor;
    }

    public Transform GetTransform()
    {
        return transform;
    }

    /// <summary>
    /// Overrides rigidbody.velocity because it's often too quick to be accurate
    /// </summary>
    public Vector3 velocity
    {
        get
        {
            // Displacement since _lastPos, in units per frame rather than per second. _lastPos
            // is updated each FixedUpdate.
            return transform.position - _lastPos;
        }
    }

    /// <summary>
    /// True while fewer than groundCheckDelayTime seconds have passed since the last real query;
    /// with the default 0.15, a check at 2.00 s makes calls before 2.15 s return the cached state.
    /// </summary>
    protected bool OnGroundCheckCooldown(ActorVars inSettings)
    {
        return Time.time < _lastGroundCheckTime + inSettings.groundCheckDelayTime;
    }

    public virtual bool IsGrounded()
    {
        return _isGrounded;
    }

    public RaycastHit? GetGroundHit()
    {
        return _groundHit;
    }

    public Transform GetGroundTransform()
    {
        return _groundTransform;
    }

    public virtual void AddInvoluntaryForce(Vector3 involuntaryForce)
    {
        // Impulse mode applies the change in momentum at once, so heavier bodies move less.
        rigidbody.AddForce(involuntaryForce, ForceMode.Impulse);
    }

    /// <summary>
    /// React to a hit from another player's body
    /// </summary>
    public virtual void ReactToBodyHit(PlayerPhysics inPlayerPhysics, int inHitForce, Vector3 inHitDirection, float inScaleMod = 1f)
    {
        GameSounds.PostEvent(GameSound.SFX_Collision_Hard, gameObject);
        // The effect spawns above the pivot by the tweakable height, then one unit further along
        // the hit direction.
        Vector3 spawnPos = transform.position + Vector3.up * Tweakables.Player.hitReactVFXHeightOffset;
        spawnPos += inHitDirection.normalized * 1f;
        ParticleReferencer hitReactVFX = Tweakables.VFX.hitReact.Spawn(ObjectPool.instance.transform, spawnPos);
        // Reparents to the pool root while keeping the world position.
        hitReactVFX.transform.SetParent(ObjectPool.instance.transform, true);
        // Scale the VFX to match the character
        for (int i = 0; i < hitReactVFX.particleSystemRenderers.Length; i++)
        {
            if (hitReactVFX.particleSystemRenderers[i])
            {
                // Stretch is floored at 0.3 so small characters still get a visible effect. This
                // multiplies the prefab's value, so a reused pooled instance does not keep earlier
                // scaling.
                hitReactVFX.particleSystemRenderers[i].lengthScale = Tweakables.VFX.hitReact.particleSystemRenderers[i].lengthScale * Mathf.Max(0.3f, inScaleMod);
            }
        }
        // Looking at a point behind it along the hit direction turns the effect's forward against
        // the hit.
        hitReactVFX.transform.LookAt(hitReactVFX.transform.position - inHitDirection);
    }

    public virtual bool CheckIsGrounded(bool force = false)
    {
        // Uses the global actor settings.
        return CheckIsGrounded(Tweakables.Actor, force);
    }

    public virtual bool CheckIsGrounded(ActorVars inSettings, bool force = false)
    {
        // Unless forced, calls inside the cooldown return the cached state without any physics
        // query.
        if (!force && OnGroundCheckCooldown(inSettings))
        {
            return _isGrounded;
        }
        float originOffset = inSettings.groundCheckOriginHeightOffset;
        float rayDist = inSettings.groundCheckDistance;
        float checkRadius = inSettings.groundCheckRadius;
        LayerMask rayMask = inSettings.groundCheckRayLayer;
        LayerMask sphereMask = inSettings.groundCheckSphereLayer;
        _groundCheckRay.origin = transform.position + Vector3.up * originOffset;
        _groundCheckRay.direction = Vector3.down;
        // Stamped before the queries, so a check that finds no ground also starts the cooldown.
        _lastGroundCheckTime = Time.time;
        int hitCount = Physics.RaycastNonAlloc(_groundCheckRay, _rayHitResults, rayDist, rayMask, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < hitCount; i++)
        {
            // Skips hits on this object or its children. The first remaining hit in buffer order
            // wins, and RaycastNonAlloc does not sort its hits by distance.
            if (!_rayHitResults[i].transform.IsChildOf(transform) && transform != _rayHitResults[i].transform)
            {
                _groundHit = _rayHitResults[i];
                _groundTransform = _groundHit.Value.transform;
                // Fires only on the airborne-to-grounded transition, and before _isGrounded is
                // set, so a listener still reads IsGrounded as false.
                if (!_isGrounded)
                {
                    OnGroundedCallback.Invoke(this);
                }
                _isGrounded = true;
                // Touching ground clears credit for earlier dash and pound hits; the head hitter
                // is kept.
                lastDashHitter = null;
                lastPoundHitter = null;
                return true;
            }
        }

        // Cleared before the sphere fallback, so a ray miss leaves no stale hit data.
        _groundHit = null;
        _groundTransform = null;
        // The sphere, centred on the pivot with groundCheckRadius, catches ground that the thin
        // downward ray missed.
        int overlapCount = Physics.OverlapSphereNonAlloc(transform.position, checkRadius, _sphereHitColliders, sphereMask, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < overlapCount; i++)
        {
            if (_sphereHitColliders[i].transform != transform && !_sphereHitColliders[i].transform.IsChildOf(transform))
            {
                // The overlap gives no contact point, so _groundHit gets the empty default and
                // only _groundTransform names the ground.
                _groundHit = _groundHitDefault;
                _groundTransform = _sphereHitColliders[i].transform;
                if (!_isGrounded)
                {
                    OnGroundedCallback.Invoke(this);
                }
                _isGrounded = true;
                lastDashHitter = null;
                lastPoundHitter = null;
                return true;
            }
        }
        // Neither query found ground; no callback fires on leaving the ground.
        _isGrounded = false;
        _groundHit = null;
        _groundTransform = null;
        return false;
    }

    public bool GetMovedThisFrame()
    {
        return _movedThisFrame;
    }

    #region Interface implementations

    public virtual bool CanBeMoved()
    {
        // A second Move request in the same fixed step is refused through this check.
        return !_movedThisFrame;
    }

    public virtual bool IsNull()
    {
        // Unity's overloaded equality makes this true for a destroyed component, and an inactive
        // object also counts as null.
        return this == null || !gameObject.activeInHierarchy;
    }

    public void Move(Vector3 offset)
    {
        // Moves the transform directly, bypassing the rigidbody.
        transform.position += offset;
        _movedThisFrame = true;
    }

    #endregion Interface impelmentations

    protected virtual void FixedUpdate()
    {
        // Recording the position here makes velocity measure displacement since the start of the
        // current fixed step.
        _movedThisFrame = false;
        _lastPos = transform.position;
    }

    #region IEquitable implmentation

    public bool Equals(ActorPhysics other)
    {
        if (other == null)
            return false;
        // Identity is the Unity instance ID, and GetHashCode matches, so instances work as
        // dictionary or set keys.
        return GetInstanceID() == other.GetInstanceID();
    }

    public override int GetHashCode()
    {
        return GetInstanceID().GetHashCode();
    }

    #endregion IEquitable implmentation

    /// <summary>
    /// For actors that are ground critters facing players
    /// </summary>
    public virtual float GetHitForceModifier()
    {
        // The base value of 1 leaves hit force unchanged.
        return 1;
    }

    /// <summary>
    /// React to a hit from another player's head
    /// </summary>
    public virtual void ReactToHeadHit(PlayerPhysics inPlayerPhysics, float inNormalizedSpeed, Vector3 inIntendedDirection, Vector3 inHitDirection)
    {

    }

    protected virtual void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        // Always draws the global radius, even if CheckIsGrounded ran with other settings.
        Gizmos.DrawSphere(transform.position, Tweakables.Actor.groundCheckRadius);
    }
}
