/*
 * Ground-pound physics state. Enter zeroes velocity, notes the start time and stats, and takes a
 * fall-speed multiplier from PlayerPoundStateParams. FixedTick drives the body down until the
 * pound ground check finds a hit or _poundMaxTime passes. HandlePoundLanding then runs once to
 * push nearby rigidbodies away with force that falls off by distance, and it fires
 * OnPoundCallback. After that, FixedTick holds the body still until the recovery time passes and
 * then changes to the Grounded state.
 */
using Fabric;
using LinqTools;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayerPoundState : PlayerPhysicsState
{
    public System.Action                           OnPoundCallback = delegate { };
    private RaycastHit[]                           _groundHits     = new RaycastHit[20];
    /// <summary>
    /// Overlap results beyond 300 colliders are dropped by OverlapSphereNonAlloc.
    /// </summary>
    private Collider[]                             _poundOverlapColliders = new Collider[300];
    private List<Collider>                         _sortedPoundColliders  = new List<Collider>();
    /// <summary>
    /// Rigidbody instance IDs already pushed during the current landing, so a body with several
    /// colliders, or a player with several contained rigidbodies, is pushed at most once.
    /// </summary>
    private HashSet<int>                           _alreadyHitRBIDs       = new HashSet<int>();
    private float                                  _defaultPoundSpeedMod = 1;
    private float                                  _poundSpeedMod        = 1;
    /// <summary>
    /// Seconds after Enter at which the pound lands even if no ground was found.
    /// </summary>
    private float                                  _poundMaxTime         = 2;
    private float                                  _poundLandedRecoverTimer;
    private RaycastHit[]                           _poundRayHits = new RaycastHit[10];
    private Transform                              _landingVFX;
    private bool                                   _landedPound;
    private float                                  _poundStartTime;

    public PlayerPoundState()
    {
        
    }

    public override void Enter(PhysicsStateParams inParams)
    {
        _landingVFX  = null;
        _landedPound = false;
        GetPhysics().ZeroVelocity(VelocityType.All);
        _poundStartTime = Time.time;

        GetPlayer().GetInfo().hasPounded = true;
        GetPlayer().GetInfo().UpdateStat(GameStats.Pounds);

        PlayerPoundStateParams stateParams = inParams as PlayerPoundStateParams;
        // Without PlayerPoundStateParams, the speed multiplier resets to 1 rather than keeping the
        // last pound's value.
        if (stateParams)
        {
            _poundSpeedMod = stateParams.poundSpeedMod;
        }
        else
        {
            _poundSpeedMod = _defaultPoundSpeedMod;
        }

        GameSounds.PostEvent(GameSound.SFX_Player_StartGroundPound, GetPhysics().gameObject);
    }

    /// <summary>
    /// Ascending distance from this body, so the nearest colliders are handled first in
    /// HandlePoundLanding.
    /// </summary>
    private int DistanceSort(Collider a, Collider b)
    {
        float objectADist = Vector3.Distance(a.transform.position, GetPhysics().transform.position);
        float objectBDist = Vector3.Distance(b.transform.position, GetPhysics().transform.position);
        return objectADist.CompareTo(objectBDist);
    }

    public override void FixedTick()
    {
        if (GetInput().HasTopControl())
        {
            GetPhysics().GetSausage().Move(Vector2.zero, GetInput().GetRightStick(true) * 0.5f, 1);
        }

        // With the default 2-second limit, a pound that starts at time 10.0 is forced to land
        // after time 12.0.
        bool  poundRunsOutOfTime = Time.time > _poundStartTime + _poundMaxTime;
        if (_landedPound)
        {
            // After landing, the body stays still until the timer exceeds poundLandedRecoverTime,
            // and the timer is reset before leaving so the next landing starts at zero.
            if (_poundLandedRecoverTimer > Tweakables.Player.poundLandedRecoverTime)
            {
                _poundLandedRecoverTimer = 0;
                _landingVFX              = null;
                GetPhysics().ChangeState(PhysicsStateType.Grounded);
            }
            else
            {
                GetPhysics().HandleMovement(Vector2.zero);
                _poundLandedRecoverTimer += Time.deltaTime;
            }
        }
        else if (poundRunsOutOfTime || GetPhysics().CheckIsGrounded(Tweakables.Player.poundPhysicsSettings, false))
        {
            // A timeout lands the pound even when there is no ground hit. A grounded check without
            // a hit value resets the timer, recycles any landing effect and does not land.
            if (poundRunsOutOfTime || GetPhysics().GetGroundHit().HasValue)
            {
                HandlePoundLanding();
                return;
            }
            else
            {
                _poundLandedRecoverTimer = 0;
                if (_landingVFX)
                {
                    _landingVFX.Recycle();
                    _landingVFX = null;
                }
            }
        }
        else
        {
            GetPhysics().HandleMovement(Vector2.zero);

            // Downward speed is added only while the fall is slower than the cap; with a
            // multiplier of 1, the cap is maxPoundFallSpeed.
            if (GetPhysics().rigidbody.velocity.y > -Tweakables.Player.maxPoundFallSpeed * _poundSpeedMod)
            {
                GetPhysics().MoveVertically(-Tweakables.Player.poundFallSpeed * _poundSpeedMod);
            }

            if (Mathf.Abs(GetPhysics().rigidbody.velocity.y) > Tweakables.Player.poundPhysicsSettings.groundCheckDistance)
            {
                // The ray reaches as far as the body would fall in one physics step, so ground
                // that would be overshot this step is caught in time.
                int count = Physics.RaycastNonAlloc(
                    transform.position,
                    Vector3.down,
                    _poundRayHits,
                    Mathf.Abs(GetPhysics().rigidbody.velocity.y) * Time.fixedDeltaTime,
                    (int)Tweakables.Player.poundHitLayer,
                    QueryTriggerInteraction.Ignore
                );
                if (count > 0)
                {
                    float closestHitDist = float.PositiveInfinity;
                    for (int i = 0; i < count; i++)
                    {
                        float hitDist   = (_poundRayHits[i].point - transform.position).magnitude;
                        if (hitDist < closestHitDist)
                        {
                            closestHitDist = hitDist;
                        }
                    }
                    Vector3 velocity = GetPhysics().rigidbody.velocity;
                    // Clamping to the nearest hit means the next step ends at the ground: a hit
                    // 0.1 units away at a fixedDeltaTime of 0.02 limits the fall to -5, so a fall
                    // at -20 becomes -5; the upper bound of 0 also removes any upward speed.
                    velocity.y = Mathf.Clamp(velocity.y, -closestHitDist * (1 / Time.fixedDeltaTime), 0);
                    GetPhysics().rigidbody.velocity = velocity;
                }
            }
        }

        GetPlayer().animator.SetFloat("moveSpeed", 0);
        GetPlayer().animator.SetBool("isGrounded", false);
        // Animation is frozen at speed 0 for each pound tick.
        GetPlayer().animator.speed = 0;
        _prevPos         = transform.position;
    }

    private void HandlePoundLanding()
    {
        // The effect is spawned only once per landing, since _landingVFX is cleared only when the
        // pound recovers or the landing is abandoned.
        if (!_landingVFX)
        {
            _landingVFX = Tweakables.VFX.poundLand.Spawn<ParticleSystem>(ObjectPool.instance.transform).GetComponent<Transform>();
            _landingVFX.position = GetPhysics().transform.position + Vector3.up * 0.2f;
            // Pitching by -90 degrees turns the effect's local forward to point straight up.
            _landingVFX.rotation = Quaternion.Euler(-90, 0, 0);
        }

        if (GameManager.GSM.IsInState(GameStateType.PaintBall))
        {
            // In paint-ball mode, every surface below the body, up to 20 hits, gets a ring in the
            // team colour, lifted 0.2 units along its normal and facing along that normal.
            int hitCount = Physics.RaycastNonAlloc(
                               GetPhysics().transform.position + Vector3.up * 0.1f,
                               Vector3.down,
                               _groundHits,
                               Mathf.Infinity,
                               (int)Tweakables.Player.poundPhysicsSettings.groundCheckRayLayer
                           );
            for (int i = 0; i < hitCount; i++)
            {
                ParticleSystem fxPaintRing1 = Tweakables.GameModes.paintStompVFX.Spawn<ParticleSystem>(ObjectPool.instance.transform, _groundHits[i].point + _groundHits[i].normal * 0.2f);
                fxPaintRing1.transform.LookAt(_groundHits[i].point + _groundHits[i].normal);
                ParticleSystem.MainModule m1 = fxPaintRing1.main;
                m1.startColor = Tweakables.Common.GetTeamColor(GetPlayer().GetInfo().teamID);
            }
            GameSounds.PostEvent(GameSound.SFX_Mode_PaintPound, GetPhysics().gameObject);
        }

        PlayerInfo info = GetPlayer().GetInfo();
        if (info.HasInputDevice())
        {
            // The shared vibration settings are pointed at this player's device before use, so
            // each pound vibrates the right controller.
            Tweakables.Player.poundLandVibration.inputDevice = info.inputDevice;
            Singleton<Vibrator>.instance.Vibrate(Tweakables.Player.poundLandVibration);
        }
        _sortedPoundColliders.Clear();
        int      count = Physics.OverlapSphereNonAlloc(GetPhysics().transform.position, Tweakables.Player.poundPushRadius, _poundOverlapColliders, (int)Tweakables.Player.poundHitLayer);
        Collider collider;
        for (int i = 0; i < count; i++)
        {
            collider = _poundOverlapColliders[i];
            // Colliders without a rigidbody, and those on this player's own contained rigidbodies,
            // are left out so the pounder never pushes itself.
            if ((bool)collider.attachedRigidbody && !GetPhysics().GetContainedRBs().Contains(collider.attachedRigidbody))
            {
                _sortedPoundColliders.Add(collider);
            }
        }

        _sortedPoundColliders.Sort(DistanceSort);

        Collider poundCollider;
        Vector3  hitPos;
        Vector3  dir;
        _alreadyHitRBIDs.Clear();
        for (int i = 0; i < _sortedPoundColliders.Count; i++)
        {
            poundCollider = _sortedPoundColliders[i];
            if (poundCollider.gameObject.activeInHierarchy && !_alreadyHitRBIDs.Contains(poundCollider.attachedRigidbody.GetInstanceID()))
            {
                hitPos = poundCollider.attachedRigidbody.position - GetPhysics().transform.position;
                dir    = hitPos;
                // The distance is capped at the push radius, so the curve input stays in 0 to 1:
                // with a radius of 4 and a body 2 units away, the falloff curve is read at 0.5.
                float dirMagnitude = Mathf.Min(dir.magnitude, Tweakables.Player.poundPushRadius);
                dir.y = 0;
                dir.Normalize();
                // The direction is flattened to a unit vector on the ground plane, and its y is
                // replaced by poundUpForce before normalizing again, so pushed bodies always also
                // go up; a body straight above gets a zero flat part and is pushed straight up.
                dir.y = Tweakables.Player.poundUpForce;
                float falloffMod = Tweakables.Player.poundFalloffCurve.Evaluate(dirMagnitude / Tweakables.Player.poundPushRadius);
                dir = dir.normalized * falloffMod;
                Rigidbody       rb            = poundCollider.attachedRigidbody;
                ActorPhysics    ap            = rb.GetComponent<ActorPhysics>();
                PlayerPhysics   phy           = ap as PlayerPhysics;
                if (ap != null)
                {
                    // This continue, like the respawn one below, skips the ID bookkeeping at the
                    // end, so no ID is recorded for that body.
                    if (ap.ignoreHitReactLens)
                    {
                        continue;
                    }
                    if (phy != null)
                    {
                        if (phy.IsInState(PhysicsStateType.Respawn))
                        {
                            continue;
                        }
                        // Every contained rigidbody of a hit player is marked, so its other
                        // colliders later in the sorted list are skipped.
                        if (!_alreadyHitRBIDs.Contains(phy.rigidbody.GetInstanceID()))
                        {
                            for (int iRb = 0; iRb < phy.GetContainedRBs().Length; iRb++)
                            {
                                _alreadyHitRBIDs.Add(phy.GetContainedRBs()[iRb].GetInstanceID());
                            }
                        }
                        phy.GetPlayer().GetInfo().UpdateStat(GameStats.HitByPounds);
                        GetPlayer().GetInfo().UpdateStat(GameStats.PoundHits);
                    }
                    ap.lastPoundHitter = GetPlayer();
                    ap.lastDashHitter  = null;
                    dir               *= Tweakables.Player.poundPushForce;
                    // The int argument is half the final push magnitude, truncated: a magnitude of
                    // 9 gives 4.
                    ap.ReactToBodyHit(GetPhysics(), (int)(dir.magnitude / 2.0f), dir, falloffMod);
                    ap.AddInvoluntaryForce(dir);
                }
                else
                {
                    // Bodies without ActorPhysics count as hit unless a Hittable component refuses
                    // the hit; kinematic bodies are never pushed.
                    bool hitSucceeded = true;

                    Hittable hittable = rb.GetComponent<Hittable>();
                    if (hittable)
                    {
                        hitSucceeded = hittable.Hit(hitPos);
                    }

                    if (hitSucceeded && !rb.isKinematic)
                    {
                        PaintBall poundableBall = rb.GetComponent<PaintBall>();
                        if (poundableBall != null)
                        {
                            // If the ball is being hit by a player, assume that the person responsible is the owner of this state
                            poundableBall.HandleCollision(GetPhysics().rigidbody);
                        }

                        // Here the push uses only the falloff-scaled direction times
                        // poundPushRawForceMod, without poundPushForce; the torque axis is
                        // horizontal and at right angles to the push.
                        Vector3 posOffset = dir * Tweakables.Player.poundPushRawForceMod;
                        rb.AddForce(posOffset, ForceMode.Impulse);
                        Vector3 torgForward = posOffset.normalized;
                        Vector3 torgUp      = Vector3.up;
                        Vector3 torg        = -Vector3.Cross(torgForward, torgUp) * Tweakables.Player.poundPushRawTorqueMod;
                        rb.AddTorque(torg, ForceMode.Impulse);
                    }
                }
                _alreadyHitRBIDs.Add(rb.GetInstanceID());
            }
        }

        GameSounds.PostEvent(GameSound.SFX_Player_StartGroundPound, EventAction.StopEvent, GetPhysics().gameObject);
        GameSounds.PostEvent(GameSound.SFX_Player_EndGroundPound, GetPhysics().gameObject);

        // Velocity is zeroed and gravity restored before the callback, and _landedPound sends
        // later ticks into the recovery branch, whose timer already includes this step.
        GetPhysics().ZeroVelocity(VelocityType.All);
        GetPhysics().SetUseGravity(true);
        OnPoundCallback();
        _landedPound              = true;
        _poundLandedRecoverTimer += Time.deltaTime;
    }

    public override void Exit()
    {
        base.Exit();
        // Gravity is switched back on even when the state is left before landing.
        GetPhysics().SetUseGravity(true);
    }

    private void OnDrawGizmos()
    {
        if (GetPhysics() && GetPhysics().IsInState(PhysicsStateType.Pound))
        {
            // Subtracting 0.7 alpha leaves a green sphere at 0.3 opacity, drawn only while this
            // body is in the Pound state.
            Gizmos.color = Color.green - new Color(0, 0, 0, 0.7f);
            Gizmos.DrawSphere(GetPhysics().transform.position, Tweakables.Player.poundPushRadius);
        }
    }
}
