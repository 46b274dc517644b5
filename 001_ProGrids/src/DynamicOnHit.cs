/*
 * Turns its listed rigidbodies from kinematic to dynamic on its first hit and raises HitCallback
 * once. Disabling resets it and makes the bodies kinematic again, so a recycled object can be hit
 * anew.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class DynamicOnHit : Hittable
{
    private bool _beenHit;

    [SerializeField]
    private Rigidbody[] _rbsToSetDynamic;

    [SerializeField]
    protected float _minHitForce = 0.5f;

    private void OnDisable()
    {
        _beenHit = false;
        for (int i = 0; i < _rbsToSetDynamic.Length; i++)
        {
            _rbsToSetDynamic[i].isKinematic = true;
        }
    }

    public override bool Hit(Vector3 hitVec)
    {
        if (!_beenHit)
        {
            for (int i = 0; i < _rbsToSetDynamic.Length; i++)
            {
                _rbsToSetDynamic[i].isKinematic = false;
            }
            HitCallback(this, hitVec);
            _beenHit = true;
        }
        // Always returns true, whether or not this call was the first hit.
        return true;
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Uses _minHitForce instead of the base threshold. It ignores collisions within the
        // cooldown window and collisions from objects without a rigidbody.
        if (!_beenHit && !(Time.time <= _lastHitTime + _hitCooldownTime) && (bool)collision.rigidbody && collision.relativeVelocity.magnitude > _minHitForce)
        {
            _lastHitTime = Time.time;
            Hit(collision.relativeVelocity);
        }
    }
}
