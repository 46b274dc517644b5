/*
 * A firework rocket that rests as an ordinary physics body until launched, then flies under its
 * own thrust and explodes when its tip hits something. It launches along the hit vector when its
 * Hittable reports a hit, or along its own up axis when something collides with it fast enough.
 * Either way, it launches only after _explodeTimeBeforeFlight has passed since Awake or since the
 * last explosion. _flyRoutine doubles as the in-flight flag: it is set in Fire and cleared by the
 * tip explosion, which also restores gravity and the low angular drag.
 */
using System.Collections;
using UnityEngine;

public class Firework : EvreNix {

  #region Fields
  [SerializeField] Collider _tipCollider = null;
  [SerializeField] ParticleSystem[] _flyVFXs = null;
  [SerializeField] Hittable _hittable = null;

  Transform _tipTransform;
  ParticleSystem _flyVFX;

  [SerializeField] float _flyForce = 25f;
  [SerializeField] float _explodeRadius = 5f;
  [SerializeField] float _explodeForce = 35f;
  [SerializeField] LayerMask _explodeLayer = 0;

  [SerializeField] float _minLaunchMagnitude = 4f;
  [SerializeField] FloatRange _idleFlightAngularDrag = new FloatRange(0.05f, 2f);

  [SerializeField] float _flyTimeBeforeExplode = 1.5f;
  [SerializeField] float _explodeTimeBeforeFlight = 4f;

  WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();

  float _startExplodeTime;
  float _startFlyTime;

  Collider[] _explodeColliders = new Collider[32];
  Coroutine _flyRoutine;
  #endregion // Fields

  #region Unity Lifecycle
  void Awake() {
    _startExplodeTime = Time.time;
    _tipTransform = _tipCollider.GetComponent<Transform>();

    for (int a = 0, iMax = _flyVFXs.Length; a < iMax; ++a) {
      _flyVFXs[a].gameObject.SetActive(false);
    }
  }

  void OnEnable() {
    // The subscription follows the enabled state, so a disabled firework ignores hits.
    if (_hittable != null) {
      _hittable.HitCallback += OnHit;
    }
  }

  void OnDisable() {
    if (_hittable != null) {
      _hittable.HitCallback -= OnHit;
    }
  }
  #endregion // Unity Lifecycle

  void OnHit(Hittable hittable, Vector3 hitVec) {
    if (_flyRoutine == null && Time.time > _startExplodeTime + _explodeTimeBeforeFlight) {
      Fire(hitVec);
    }
  }

  void Fire(Vector3 flyDirection) {
    if (_flyVFX) {
      _flyVFX.gameObject.SetActive(false);
    }

    // The previous flight effect is switched off and a new one is taken from _flyVFXs through
    // Random().
    _flyVFX = _flyVFXs.Random();
    _flyVFX.gameObject.SetActive(true);
    _flyVFX.Play();

    rigidbody.useGravity = false;
    rigidbody.angularDrag = _idleFlightAngularDrag.max;

    _startFlyTime = Time.time;
    _flyRoutine = StartCoroutine(FlyRoutine(flyDirection));
  }

  IEnumerator FlyRoutine(Vector3 flyDirection) {
    // The vertical part is halved and flipped upward so the rocket never dives. For example, (1,
    // -2, 0) becomes (1, 1, 0).
    flyDirection.y *= 0.5f;
    if (flyDirection.y < 0f) {
      flyDirection.y *= -1f;
    }

    Quaternion targetRotation = Quaternion.LookRotation(flyDirection, Vector3.up);
    // The extra 90° pitch turns the rocket's local up axis onto flyDirection, matching the
    // transform.up launch in OnCollisionEnter.
    targetRotation *= Quaternion.Euler(90f, 0f, 0f);

    while (true) {
      rigidbody.rotation = Quaternion.Lerp(rigidbody.rotation, targetRotation, Time.deltaTime * 10f);

      // The thrust is not normalized, so a longer flyDirection pushes harder. The loop runs until
      // OnCollisionEnter stops it.
      rigidbody.AddForce(flyDirection * _flyForce);
      yield return _waitForFixedUpdate;
    }
  }

  void OnCollisionEnter(Collision collision) {
    if (_flyRoutine != null) {
      // The rocket explodes only after _flyTimeBeforeExplode of flight and only on a tip contact,
      // so early bumps and body contacts leave it flying.
      if (Time.time > _startFlyTime + _flyTimeBeforeExplode) {
        if (collision.contacts[0].thisCollider == _tipCollider) {
          // Resetting this time starts the lockout before the rocket can launch again.
          _startExplodeTime = Time.time;

          int numHits = Physics.OverlapSphereNonAlloc(transform.position, _explodeRadius, _explodeColliders, _explodeLayer);
          for (int a = 0; a < numHits; a++) {
            var hitRigidbody = _explodeColliders[a].attachedRigidbody;
            if (!hitRigidbody) {
              continue;
            }

            Vector3 explodeVec = hitRigidbody.position - _tipTransform.position;
            float dist = explodeVec.magnitude;
            // The impulse falls off linearly with distance from the tip. With radius 5 and force
            // 35, a body 2 units away gets (5 - 2) × 35 = 105 along the direction away from the
            // tip.
            Vector3 posDiff = explodeVec.normalized * (_explodeRadius - dist);

            hitRigidbody.AddForceAtPosition(posDiff * _explodeForce, _tipTransform.position, ForceMode.Impulse);
          }

          Tweakables.VFX.fireworks.Random().Spawn(ObjectPool.instance.transform, _tipTransform.position, Quaternion.identity);

          _flyVFX.Stop();
          rigidbody.useGravity = true;
          rigidbody.angularDrag = _idleFlightAngularDrag.min;

          StopCoroutine(_flyRoutine);
          _flyRoutine = null;
        }
      }
    } else if (Time.time > _startExplodeTime + _explodeTimeBeforeFlight) {
      bool isKinematic = collision.rigidbody ? collision.rigidbody.isKinematic : false;
      float dot = Vector3.Dot(_tipTransform.up, -collision.contacts[0].normal);

      // bounceVec is the other body's velocity minus this one's, so its length is the closing
      // speed. A missing rigidbody counts as standing still.
      Vector3 bounceVec = collision.rigidbody ? collision.rigidbody.velocity : Vector3.zero;
      bounceVec -= rigidbody.velocity;

      // Against a kinematic body, the rocket launches only when the dot of the tip's up axis with
      // the reversed contact normal is below 0.3. A non-kinematic body only needs a fast enough
      // impact.
      if (!isKinematic || dot < 0.3f) {
        if (bounceVec.magnitude > _minLaunchMagnitude) {
          Fire(transform.up);
        }
      }
    }
  }
}
