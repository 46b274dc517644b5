/*
 * Makes a catapult whose bowl flings whatever is riding in it when the catapult is struck. An
 * ActorPhysicsSensor on the same object reports actors entering and leaving, and each sensed actor
 * gets this catapult's ignore-hit-react request, which is taken back when the actor is unsensed.
 * Both body and head hits go to HandleHit. At most once per cooldown, HandleHit pushes every
 * currently sensed actor along the bowl's forward axis and applies the same vector as an impulse
 * to the catapult's own rigidbody at the bowl.
 */
using UnityEngine;

public class CatapultPhysics : ActorPhysics {

  #region Fields
  [SerializeField] AnimationCurve _speedCurve = new AnimationCurve();

  [SerializeField] Collider[] _ignoreColliders = null;

  [SerializeField] Transform _bowlTransform = null;
  [SerializeField] float _launchForce = 15f;
  
  ActorPhysicsSensor _actorPhysicsSensor;
  float _hitCooldown = 0.3f;
  #endregion // Fields

  #region Handlers
  LensHandle<bool> _ignoreHitReactLens;
  float _lastHitTime;
  #endregion // Handlers

  #region Unity Lifecycle
  void Awake() {
    // Makes every distinct pair of colliders ignore each other. Some pairs are visited twice,
    // which does no harm because ignoring works both ways. With fewer than two colliders, nothing
    // happens.
    for (int a = 0, c = _ignoreColliders.Length; a < c; ++a) {
      for (int b = 1; b < c; ++b) {
        if (a != b) {
          Physics.IgnoreCollision(_ignoreColliders[a], _ignoreColliders[b]);
        }
      }
    }

    _actorPhysicsSensor = GetComponent<ActorPhysicsSensor>();
    _actorPhysicsSensor.SensedCallback += OnSensed;
    _actorPhysicsSensor.UnsensedCallback += OnUnsensed;

    _ignoreHitReactLens = new LensHandle<bool>(this, true);
    // Because the clock starts here, a hit within _hitCooldown of Awake is ignored.
    _lastHitTime = Time.time;
  }

  void OnSensed(ActorPhysics inActorPhysics) {
    inActorPhysics.ignoreHitReactLens.AddRequest(_ignoreHitReactLens);
  }

  void OnUnsensed(ActorPhysics inActorPhysics) {
    // The removal is keyed on this context, so only the requests this catapult added are dropped.
    inActorPhysics.ignoreHitReactLens.RemoveRequestsWithContext(this);
  }
  #endregion // Unity Lifecycle

  #region Inherited Methods
  public override void ReactToBodyHit(PlayerPhysics inPlayerPhysics, int inHitForce, Vector3 inHitDirection, float inScaleMod = 1f) {
    // The hit force and direction are not used; only the scale mod feeds the speed curve.
    HandleHit(inScaleMod);
  }

  public override void ReactToHeadHit(PlayerPhysics inPlayerPhysics, float inNormalizedSpeed, Vector3 inIntendedDirection, Vector3 inHitDirection) {
    HandleHit(inNormalizedSpeed);
  }
  #endregion // Inherited Methods

  /// <summary>
  /// speedMod is the curve's input. For example, if _speedCurve gives 0.8 at 1 and _launchForce is
  /// 15, the launch vector is the bowl's forward axis scaled to length 12.
  /// </summary>
  public void HandleHit(float speedMod) {
    if (Time.time - _lastHitTime > _hitCooldown) {
      Vector3 launchVectorToAdd = _bowlTransform.forward * _speedCurve.Evaluate(speedMod) * _launchForce;

      var actorPhysicics = _actorPhysicsSensor.GetSensed();
      for (int a = 0, iMax = actorPhysicics.Count; a < iMax; ++a) {
        actorPhysicics[a].AddInvoluntaryForce(launchVectorToAdd);
      }

      // The same vector is applied at the bowl position, so the catapult body is kicked as well as
      // its passengers.
      rigidbody.AddForceAtPosition(launchVectorToAdd, _bowlTransform.position, ForceMode.Impulse);

      _lastHitTime = Time.time;
    }
  }

  void OnDestroy() {
    // Mirrors the two subscriptions made in Awake.
    _actorPhysicsSensor.SensedCallback -= OnSensed;
    _actorPhysicsSensor.UnsensedCallback -= OnUnsensed;
  }
}
