/*
 * Plays a collision sound whose volume grows with impact speed. A cooldown limits how often it
 * plays, and it can be set to play only once.
 */
using UnityEngine;

public class HitSound : EvreNix
{
    [SerializeField] GameSound _sound = GameSound.NONE;
    [SerializeField] bool _destroyOnPlay;
    [SerializeField] float _hitCooldownTime = 0.3f;
    [SerializeField] FloatRange _hitForceRange = new FloatRange(0.5f, 3f);
    float _lastHitTime;

    void Awake()
    {
        if (_sound == GameSound.NONE)
        {
            // Unity still sends collision callbacks to disabled components, so OnHit checks
            // enabled itself.
            enabled = false;
        }
    }

    public void OnHit(Vector3 relativeVelocity)
    {
        if (enabled && Time.time > _lastHitTime + _hitCooldownTime)
        {
            float speed = relativeVelocity.magnitude;
            // With the default 0.5 to 3 range, a hit at speed 0.4 plays nothing.
            if (speed > _hitForceRange.min)
            {
                float ratio = Tweakables.Common.easeInCurve.Evaluate(_hitForceRange.InverseLerp(speed));
                GameSounds.PostEvent(_sound, gameObject);
                // The volume is the speed's place within the range, passed through the ease-in
                // curve.
                GameSounds.PostEvent(_sound, Fabric.EventAction.SetVolume, ratio, gameObject);
                _lastHitTime = Time.time;

                if (_destroyOnPlay)
                {
                    enabled = false;
                }
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (Time.time > _lastHitTime + _hitCooldownTime)
        {
            OnHit(collision.relativeVelocity);
            // This restarts the cooldown even when OnHit played nothing.
            _lastHitTime = Time.time;
        }
    }
}
