using LinqTools;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Applies control and physics to the player's head
/// </summary>
public class PlayerSausage : PlayerBodyPiece
{
    /// <summary>
    /// I'm sorry for writing this...
    /// </summary>
    public struct HeadHitTarget
    {
        public int hitID;
        public float hitTime;

        public HeadHitTarget(int inHitID, float inHitTime)
        {
            hitID = inHitID;
            hitTime = inHitTime;
        }
    }
    public LensManager<float> maxVelocityModLens = new LensManager<float>(
        requests => LensUtils.Average(requests, lensDefault: 1f)
        );

    // Cached stuff
    private bool _hasHeadCollider;
    private Collider _headCollider;

    private bool _attemptingSmack = false;
    private float _attemptingSmackTimer = 0f;
    private float _attemptingSmackFadeTime = 0.3f;

    private float _lastHitSoundTime = 0f;

    private bool _hasSmear;
    private PlayerSmear _smearEffect;

    /// <summary>
    /// Entries expire only when CheckOnCooldown walks the list, and each one blocks repeat hits on
    /// the same ID for headHitCooldownTime.
    /// </summary>
    List<HeadHitTarget> _headHitTargets = new List<HeadHitTarget>();

    //Stuff used for hit sounds. Preallocated here to save having to allocate every hit on the GC
    Fabric.InitialiseParameters _bodyHitSoundParams = new Fabric.InitialiseParameters();
    Fabric.InitialiseParameters _nonBodyHitSoundParams = new Fabric.InitialiseParameters();

    private bool _hasSausageVars;
    private SausageVars _sausageVars;

    public Collider GetHeadCollider()
    {
        if (!_hasHeadCollider)
        {
            _headCollider = GetComponentInChildren<Collider>(true);
            _hasHeadCollider = _headCollider;
        }

        return _headCollider;
    }

    public bool attemptingSmack
    {
        get { return _attemptingSmack; }
    }

    public void MarkLastHitSoundTime()
    {
        _lastHitSoundTime = Time.time;
    }

    public void AddHeadHitTarget(HeadHitTarget headHitTarget)
    {
        _headHitTargets.Add(headHitTarget);
    }

    /// <summary>
    /// Grabs all the cached GameObjects that this script has
    /// </summary>
    void Start()
    {
        GetHeadCollider().material = Tweakables.Player.bodyPhysicsMaterial;

        _smearEffect = GetComponentInChildren<PlayerSmear>(true);
        _hasSmear = _smearEffect;
    }

    private void OnEnable()
    {
        // Old targets are dropped on re-enable so hits from before a respawn cannot block new
        // ones.
        _headHitTargets.Clear();
    }

    SausageVars GetSausageVars()
    {
        if (!_hasSausageVars)
        {
            _sausageVars = Tweakables.Sausage; //re-sexed this up once to bang out a bug monster that doing this was causing
            // The null check lets a failed lookup be retried on the next call.
            _hasSausageVars = (_sausageVars != null);
        }

        return _sausageVars;
    }

    public float GetNormalizedHitSpeed()
    {
        // Speed as a fraction of maxHitVelocity, clamped to the range 0 to 1; for example 6
        // against a maximum of 12 gives 0.5.
        return Mathf.Clamp01(rigidbody.velocity.magnitude / GetSausageVars().maxHitVelocity);
    }

    /// <summary>
    /// Moves the sausage
    /// </summary>
    /// <param name="moveVec">X/Y to force us with</param>
    /// <param name="triggerVec">Up/Down to apply additional force to</param>
    /// <param name="forceScale">Scale applied to all base force values</param>
    public void Move(Vector2 moveVec, Vector2 triggerVec, float forceScale = 1f)
    {
        // This overload always drives the head rigidbody at a force scale of 1 and ignores the
        // forceScale passed in.
        Move(moveVec: moveVec, triggerVec: triggerVec, forceScale: 1f, targetRB: rigidbody);
    }

    public void Move(Vector2 moveVec, Vector2 triggerVec, float forceScale, Rigidbody targetRB = null)
    {
        //check if the player is actually trying to move Sammich's body
        if (moveVec.IsZero() == false)
        {
            _attemptingSmackTimer = 0f;
            _attemptingSmack = true;
        }
        else
        {
            _attemptingSmackTimer += Time.deltaTime;

            // The smack flag stays true for 0.3 seconds after input stops, so brief stick returns
            // to neutral still count as swinging.
            if (_attemptingSmackTimer > _attemptingSmackFadeTime)
            {
                _attemptingSmack = false;
            }
        }

        //don't show smear for neutral axis
        if (_hasSmear)
        {
            
            _smearEffect.enableSmear = (GetPlayer().GetInput().GetRightStick(true).IsZero() == false);
        }

        //determine x/z vector to move in
        Vector3 toHead = targetRB.position - GetPlayer().transform.position;
        toHead.y = toHead.z;
        Vector3 xzVec = Vector3.right * GetSausageVars().xWiggleForce * forceScale * moveVec.x;
        xzVec += Vector3.forward * GetSausageVars().zWiggleForce * forceScale * moveVec.y;

        //add some some vertical
        Vector3 yVec = GetPhysics().transform.up * GetSausageVars().positiveYForce * forceScale * triggerVec.y;
        yVec -= GetPhysics().transform.up * GetSausageVars().negativeYForce * forceScale * triggerVec.x;

        // Forward and sideways force are in world space while vertical force follows the body's up
        // direction.
        targetRB.AddForce(xzVec + yVec);

        //clamp velocity
        if (targetRB.velocity.magnitude > GetSausageVars().maxMoveVelocity * maxVelocityModLens)
        {
            // The cap is maxMoveVelocity times the averaged lens, which defaults to 1; only the
            // magnitude is clamped and the direction is kept.
            targetRB.velocity = Vector3.ClampMagnitude(targetRB.velocity, GetSausageVars().maxMoveVelocity * maxVelocityModLens);
        }

    }

    /// <summary>
    /// Bonks somebody else
    /// </summary>
    /// <param name="collision">Info about our hit</param>
    void OnCollisionEnter(Collision collision)
    {
        //check if anything other than the player is controlling the sammich
        if (GetPlayer().GetInput().GetRightStick().magnitude < WadeUtils.EPSILON)
        {
            // Contacts made while the right stick is neutral are ignored, so only deliberate
            // swings hit anything.
            return;
        }

        float VFXAlpha = 1.0f;

        //get the hitposition for VFX
        Vector3 hitPos = Vector3.zero;
        for (int i = 0; i < collision.contacts.Length; i++)
        {
            hitPos = hitPos + collision.contacts[i].point;
        }
        // Averaging all contact points gives one central point for the effect.
        hitPos = hitPos * (1.0f / collision.contacts.Length);

        //if we are hitting a rigidbody
        Rigidbody otherBounds = collision.rigidbody;
        if (otherBounds)
        {
            int instanceID = otherBounds.GetInstanceID();

            //if we are on cooldown with the hit or it is our own physics, ignore it
            if (CheckOnCooldown(instanceID) || GetPhysics().GetContainedRBs().Contains(collision.rigidbody))
            {
                return;
            }

            //sound/vibration is based on speed/velocity mag. of our hit
            float normalizedHitSpeed = Mathf.Clamp01((otherBounds.velocity - rigidbody.velocity).magnitude / Tweakables.Sausage.maxHitVelocity);
            VFXAlpha = GetSausageVars().hitSoundVolumeCurve.Evaluate(normalizedHitSpeed);

            if (otherBounds.isKinematic == false)
            {
                //get physics of what we collided with
                ActorPhysics otherPhysics = otherBounds.GetComponent<ActorPhysics>();
                if (otherPhysics == null)
                {
                    PlayerBodyPiece playerBody = otherBounds.GetComponent<PlayerBodyPiece>();
                    if (playerBody != null)
                    {
                        otherPhysics = playerBody.GetPhysics();
                    }
                }

                //get direction to hit target
                Vector3 dirToHitTarget = (collision.contacts[0].point - transform.position).normalized;

                //if we found physics on the other object
                if (otherPhysics)
                {
                    PlayerPhysics otherPlayerPhysics = otherPhysics as PlayerPhysics;
                    // A second check keyed by the other player's physics stops several of that
                    // player's rigidbodies from each counting as a separate hit.
                    if (otherPlayerPhysics != null && CheckOnCooldown(otherPlayerPhysics.GetInstanceID()))
                    {
                        return;
                    }

                    HitPhysicsActor(dirToHitTarget, otherPhysics);

                    if (otherPlayerPhysics != null)
                    {
                        //show hit VFX here
                        ShowHitVFX(hitPos, VFXAlpha);

                        HandleBodyHit(VFXAlpha);
                        HandleHitVibration(VFXAlpha);

                        //remember we hit this player
                        _headHitTargets.Add(new HeadHitTarget(otherPlayerPhysics.GetInstanceID(), Time.time));

                        //remember that they hit us, to prevent duplicate hits
                        if (instanceID == otherPlayerPhysics.GetSausage().rigidbody.GetInstanceID())
                        {
                            otherPlayerPhysics.GetSausage().AddHeadHitTarget(new HeadHitTarget(GetPhysics().GetInstanceID(), Time.time));
                        }

                        return;
                    }
                }
                else //Apply a simple force to all other items so Bullhorn starts to feel more impactful
                {
                    // Objects with no physics get a fixed impulse tilted upward, independent of
                    // how fast the head swung.
                    Vector3 newForce = (dirToHitTarget + Vector3.up * Tweakables.Player.headHitUpForce).normalized * Tweakables.Player.headHitRawForceMod;
                    otherBounds.AddForce(newForce, ForceMode.Impulse);

                    //rotational direction is perpendicular to the direction of impact
                    Vector3 rotDir = -Vector3.Cross(newForce.normalized, Vector3.up);
                    Vector3 newTorque = rotDir * Tweakables.Player.headHitRawTorqueMod;
                    otherBounds.AddTorque(newTorque, ForceMode.Impulse);
                }
            }

            //play proper object collide sound
            HitSound hitSound = otherBounds.GetComponent<HitSound>();
            if (hitSound != null)
            {
                hitSound.OnHit(collision.relativeVelocity);
                _lastHitSoundTime = Time.time;
            }

            //remember we hit this non-player RB
            _headHitTargets.Add(new HeadHitTarget(instanceID, Time.time));
        }
        else //colliding with some collider, which is probably the level
        {
            int instanceID = collision.collider.GetInstanceID();

            if (CheckOnCooldown(instanceID))
            {
                return;
            }

            //sound/vibration is based on speed/velocity mag. of our hit
            VFXAlpha = GetSausageVars().hitSoundVolumeCurve.Evaluate(GetNormalizedHitSpeed());

            //remember we hit this non-rb
            _headHitTargets.Add(new HeadHitTarget(instanceID, Time.time));
        }

        //show hit VFX here
        ShowHitVFX(hitPos, VFXAlpha);

        HandleNonBodyHit(collision, VFXAlpha);
        HandleHitVibration(VFXAlpha);

    }

    bool CheckOnCooldown(int inHitID)
    {
        bool onCooldown = false;

        for (int i = 0; i < _headHitTargets.Count; i++)
        {
            // Expired entries are removed while scanning; i-- keeps the next entry from being
            // skipped after a removal.
            if (Time.time - _headHitTargets[i].hitTime > Tweakables.Player.headHitCooldownTime)
            {
                _headHitTargets.RemoveAt(i--);
            }
            else if (_headHitTargets[i].hitID == inHitID)
            {
                onCooldown = true;
                break;
            }
        }

        return onCooldown;
    }

    void ShowHitVFX(Vector3 hitPos, float inAlpha)
    {
        ParticleSystem vfx = ObjectPoolExtensions.Spawn(Tweakables.VFX.bodyCollision, ObjectPool.instance.transform, hitPos);
        var main = vfx.main;
        var gradient = main.startColor;
        gradient.color = main.startColor.color.SetA(inAlpha);
        main.startColor = gradient;
    }

    void HandleBodyHit(float inVolume)
    {
        // Playing this sound when this function is called would cause it to be triggered constantly
        if (Time.time > _lastHitSoundTime + GetSausageVars().hitSoundCooldownTime)
        {
            _bodyHitSoundParams._volume.Value = inVolume;
            GameSounds.PostEvent(GameSound.SFX_Collision_Body, gameObject, _bodyHitSoundParams);
            GetPlayer().GetInfo().UpdateStat(GameStats.BodySmacks, 1f);

            _lastHitSoundTime = Time.time;
        }

        GetPlayer().GetInfo().UpdateStat(GameStats.TimeTouchingOthers, Time.deltaTime);
    }
    
    void HandleNonBodyHit(Collision collision, float inVolume)
    {
        //Playing this sound when this function is called would cause it to be triggered constantly
        if (Time.time > _lastHitSoundTime + GetSausageVars().hitSoundCooldownTime)
        {
            _nonBodyHitSoundParams._volume.Value = inVolume;

            PhysicMaterial inMaterial = collision.collider.sharedMaterial;
            // Surfaces with no physics material sound hard; a material that is not in any list
            // plays no sound but still restarts the cooldown.
            if (inMaterial == null)
            {
                GameSounds.PostEvent(GameSound.SFX_Collision_Hard, gameObject, _nonBodyHitSoundParams);
            }
            else if (IsSoftMaterial(inMaterial))
            {
                GameSounds.PostEvent(GameSound.SFX_Collision_Soft, gameObject, _nonBodyHitSoundParams);
            }
            else if (IsHardMaterial(inMaterial))
            {
                GameSounds.PostEvent(GameSound.SFX_Collision_Hard, gameObject, _nonBodyHitSoundParams);
            }
            else if (IsWaterMaterial(inMaterial))
            {
                GameSounds.PostEvent(GameSound.SFX_Collision_Water, gameObject, _nonBodyHitSoundParams);
            }

            _lastHitSoundTime = Time.time;
        }

        //if we colliding with a floor or wall, record stats
        float upDot = Vector3.Dot(Vector3.up, collision.contacts[0].normal);
        // An up-dot above 0.7 (within about 45 degrees of up) counts as a floor, and below 0.3 in
        // magnitude counts as a wall; contacts in between or facing down are not recorded.
        if (upDot > .7f)
        {
            GetPlayer().GetInfo().UpdateStat(GameStats.FloorSmacks, 1);
        }
        else if (Mathf.Abs(upDot) < .3f)
        {
            GetPlayer().GetInfo().UpdateStat(GameStats.WallSmacks, 1);
        }
    }

    void HandleHitVibration(float hitVolume)
    {
        // Apply a light rumble to our hit target
        if (GetPlayer().GetInfo().HasInputDevice())
        {
            VibrationData vibrationData = new VibrationData(GetPlayer().GetInfo().inputDevice, GetSausageVars().bodyCollisionVibration);
            // Rumble length and strength both scale with hit volume, so a hit at volume 0.5
            // rumbles half as long and half as hard.
            vibrationData.time *= hitVolume;
            vibrationData.leftStrength *= hitVolume;
            vibrationData.rightStrength *= hitVolume;
            Vibrator.instance.Vibrate(vibrationData);
        }
    }

    public bool IsSoftMaterial(PhysicMaterial inMaterial)
    {
        foreach (var material in GetSausageVars().softHitMaterials)
        {
            if (material == inMaterial)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsHardMaterial(PhysicMaterial inMaterial)
    {
        foreach (var material in GetSausageVars().hardHitMaterials)
        {
            if (material == inMaterial)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsWaterMaterial(PhysicMaterial inMaterial)
    {
        return inMaterial == GetSausageVars().waterHitMaterial;
    }

    /// <summary>
    /// Hits a physics actor
    /// </summary>
    void HitPhysicsActor(Vector3 dirToHitTarget, ActorPhysics otherPhysics)
    {
        float normalizedHitSpeed = GetNormalizedHitSpeed();
        float upHitForce = GetSausageVars().upHitForceScaleCurve.Evaluate(normalizedHitSpeed) * GetSausageVars().upHitForceMax;

        //add forward/up components that are speed dependant
        Vector3 hitDirection = dirToHitTarget * GetSausageVars().forwardHitForceScaleCurve.Evaluate(normalizedHitSpeed) * GetSausageVars().forwardHitForceMax;
        hitDirection.y += upHitForce;

        //cache off the stick dir and hit dir
        Vector3 intendedDirection = GetPlayer().GetInput().GetRightStick(true);
        // The stick's y becomes world z so the intended direction lies on the ground plane, and
        // the up component reuses the up hit force.
        intendedDirection.z = intendedDirection.y; //roate xy to xz
        intendedDirection.y = upHitForce;
        intendedDirection = GetPhysics().transform.InverseTransformDirection(intendedDirection); //put it in our local space

        //do the sexy hit
        otherPhysics.lastHeadHitter = GetPlayer();
        otherPhysics.ReactToHeadHit(GetPhysics(), normalizedHitSpeed, intendedDirection, hitDirection);
    }
}
