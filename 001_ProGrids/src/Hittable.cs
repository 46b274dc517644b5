/*
 * Base for objects that react to being hit. Hit raises HitCallback, and collisions with
 * rigidbodies faster than the threshold call Hit, at most once per cooldown window.
 */
using System;
using UnityEngine;

public class Hittable : EvreNix
{
    protected float _lastHitTime;

    /// <summary>
    /// Starts as an empty delegate, so it can be invoked without subscribers.
    /// </summary>
    public Action<Hittable, Vector3> HitCallback = delegate {
    };

    [SerializeField]
    private bool _hitOnCollision = true;

    [SerializeField]
    private float _minCollisionHitForce = 0.3f;

    [SerializeField]
    private bool _allowRawForces = true;

    protected float _hitCooldownTime = 0.2f;

    private void OnEnable()
    {
        // Starting the cooldown on enable means collisions in the first 0.2 seconds after enabling
        // are ignored.
        _lastHitTime = Time.time;
    }

    public virtual bool Hit(Vector3 hitVec)
    {
        HitCallback(this, hitVec);
        // Returns the inspector setting _allowRawForces, not whether anything reacted.
        return _allowRawForces;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (_hitOnCollision && !(Time.time <= _lastHitTime + _hitCooldownTime) && (bool)collision.rigidbody && collision.relativeVelocity.magnitude > _minCollisionHitForce)
        {
            _lastHitTime = Time.time;
            Hit(collision.relativeVelocity);
        }
    }
}
