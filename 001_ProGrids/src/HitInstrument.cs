/*
 * Plays this instrument's sound on a player sausage that collides with it above a minimum speed,
 * with volume eased from the impact speed and pitch set from _pitchMod. A collision counts only
 * when the contact's own collider is in _onlyHitColliders (or that list is empty), the other body
 * has a PlayerSausage, and _hitCooldownTime has passed since the last counted hit. A coroutine
 * records the position each fixed step so that GetVelocity can return a per-step displacement.
 * PlayHitSound is virtual so derived classes can replace the sound behaviour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Hit instruments play either a melodic note sound or a percussion sound when collided into by player sausages.
/// </summary>
public class HitInstrument : EvreNix {

  [SerializeField] protected FloatRange _hitForceRange = new FloatRange(0.5f, 3f);

  #region AbstractMembers
  [SerializeField] protected float _pitchMod = 1f;
  [SerializeField] protected GameSound _hitEvent = GameSound.NONE;
  #endregion // AbstractMembers

  [SerializeField, FormerlySerializedAs("_hitColliders")] protected List<Collider> _onlyHitColliders = new List<Collider>();

  // Velocity
  Vector3 _prevPos = Vector3.zero;

  // Optional cooldown so it doesn't spam hit SFXs (Ex. wind chimes)
  [SerializeField] float _hitCooldownTime = 0.2f;
  float _lastHitTime;

  WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();

  protected Vector3 GetVelocity() {
    // Returns the displacement since the last recorded fixed step, not a per-second speed.
    return transform.position - _prevPos;
  }

  #region Unity Lifecycle
  protected virtual void Awake() {
    var rb = rigidbody;
    if (!rb) {
      rb = GetComponent<Collider>().attachedRigidbody;
    }

    if (!rb) {
      enabled = false;
    }

    StartCoroutine(MaintainPrevPos());
  }

  IEnumerator MaintainPrevPos() {
    while (true) {
      _prevPos = transform.position;
      yield return _waitForFixedUpdate;
    }
  }

  void OnCollisionEnter(Collision collision) {
    var rb = collision.rigidbody;
    
    // The comparison is strict. With the default 0.2, a hit at time 1.0 blocks further hits until
    // just after 1.2.
    if (Time.time > _lastHitTime + _hitCooldownTime && rb) {
      if (_onlyHitColliders.Count == 0 || _onlyHitColliders.Contains(collision.contacts[0].thisCollider)) {
        var ps = rb.GetComponent<PlayerSausage>();
        if (ps != null) {
          float relativeVelocityMagnitude = collision.relativeVelocity.magnitude;
          if (relativeVelocityMagnitude > _hitForceRange.min) {
            // The sausage is marked before the sound is posted.
            ps.MarkLastHitSoundTime();
            PlayHitSound(relativeVelocityMagnitude, ps);

            _lastHitTime = Time.time;
          }
        }
      }
    }
  }
  #endregion // Unity Lifecycle

  #region AbstractMethods
  protected virtual void PlayHitSound(float relativeVelocityMagnitude, PlayerSausage sausage) {
    // The impact speed is mapped against _hitForceRange and then shaped by the ease-in curve
    // before being used as volume.
    float lerpedRelativeVelocityMagnitude = _hitForceRange.InverseLerp(relativeVelocityMagnitude);
    float elasticCurve = Tweakables.Common.easeInCurve.Evaluate(lerpedRelativeVelocityMagnitude);

    // The play event is posted first, and the volume and pitch changes follow on the same object.
    GameSounds.PostEvent(_hitEvent, sausage.gameObject);
    // Play, volume and pitch all use the sausage object.
    GameSounds.PostEvent(_hitEvent, Fabric.EventAction.SetVolume, elasticCurve, sausage.gameObject);
    GameSounds.PostEvent(_hitEvent, Fabric.EventAction.SetPitch, _pitchMod, sausage.gameObject);
  }
  #endregion // AbstractMethods
}
