/*
 * Runs a pooled coin's lifetime and pickup. Each time the coin is enabled, it resets its physics,
 * blocks pickup for a cooldown and starts a countdown that makes it flicker and then recycles it.
 * Once pickup is allowed, Update checks every spawned player's body and sausage against the pickup
 * radius. The first player in range stops the fade and pulls the coin to that player's
 * CoinCollector, which scores it. The coin also implements IMovable, which allows one Move per
 * physics step.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class Coin : Actor, IMovable {

  [SerializeField] private Transform _pickupVFXPrefab;
  [SerializeField] private float _pickupCooldownTime = 1.3f;
	private bool _canPickup;

  private CoinDefinition _coinDefinition = new CoinDefinition();

  [SerializeField] private Renderer _modelRenderer;
  private Coroutine _disappearRoutine;
  private Coroutine _hitCooldownRoutine;

	private WaitForSeconds _waitHitCooldownTime;
	private WaitForSeconds _waitLifeBeforeWarningTime;
	private WaitForSeconds _waitPickupCooldownTime;


  [SerializeField] private float _moveToPlayerSpeed = 1f;

  /// <summary>
  /// The coin counts as captured once it is within this distance of the collector.
  /// </summary>
  [SerializeField, Range(0.31f, 0.99f)] private float _minCaptureDistance = 0.40f;
  [SerializeField] private float _lifetime = 8f;
  [SerializeField] private float _pickupRadius = 1.2f;
  [SerializeField] private float _warningTime = 4f;
  [SerializeField] private float _sineRampSpeed = 20f;
  private float _hitCooldownTime = 0.2f;

  /// <summary>
  /// Only Y rotation is free, which matches the Y-only spin torque applied when coins are launched.
  /// OnEnable restores this set because capture adds FreezePosition.
  /// </summary>
  private RigidbodyConstraints _initRigidbodyConstraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;

  private Color _initColor = Color.black;
  private MaterialPropertyBlock _propertyBlock;
	private bool _movedThisFrame = false;

  public override bool GetAllowKillVFX() {
    return false;
  }

  public CoinDefinition coinDefinition {
    get { return _coinDefinition; }
    // Copies each field into the coin's own definition, then applies the new scale and material
    // and resets the tint to fully opaque.
    set {
      _coinDefinition.scoreValue = value.scoreValue;
      _coinDefinition.scale = value.scale;
      _coinDefinition.material = value.material;

      transform.localScale = Vector3.one * _coinDefinition.scale;

      _modelRenderer.sharedMaterial = _coinDefinition.material;
      // The base color comes from the new shared material, and fades apply to it through the
      // property block without changing the shared material.
      _initColor = _modelRenderer.sharedMaterial.color;

      if(_propertyBlock == null) {
        _propertyBlock = new MaterialPropertyBlock();
        _modelRenderer.GetPropertyBlock(_propertyBlock);
      }

      _propertyBlock.SetColor("_Color", _initColor.SetA(1f));
      _modelRenderer.SetPropertyBlock(_propertyBlock);
    }
  }

  protected override void Awake() {
    base.Awake();

		_waitHitCooldownTime = new WaitForSeconds(_hitCooldownTime);
		// With the defaults, the coin waits 8 − 4 = 4 s and then flickers for 4 s before it is
		// recycled.
		_waitLifeBeforeWarningTime = new WaitForSeconds(_lifetime - _warningTime);
		_waitPickupCooldownTime = new WaitForSeconds(_pickupCooldownTime);
		
    _propertyBlock = new MaterialPropertyBlock();
    _modelRenderer.GetPropertyBlock(_propertyBlock);
  }

  protected override void OnEnable() {
    base.OnEnable();

    rigidbody.velocity = Vector3.zero;
    collider.enabled = true;
    // Resets what an earlier capture changed, because pooled coins are enabled again.
    rigidbody.constraints = _initRigidbodyConstraints;

    if(_propertyBlock == null) { 
      _propertyBlock = new MaterialPropertyBlock();
      _modelRenderer.GetPropertyBlock(_propertyBlock);
    }

    // The coin cannot be collected for 1.3 s after it is enabled.
    StartCoroutine(PickupCooldownRoutine());
    _disappearRoutine = StartCoroutine(DisappearRoutine());
    GameManager.RegisterObjectiveActor(this);
  }

  private void Update() {
    if(_canPickup) {
      List<Player> spawnedPlayers = PlayerManager.GetSpawnedPlayers();
      for(int i = 0; i < spawnedPlayers.Count; ++i) {
        PlayerPhysics playerPhysics = spawnedPlayers[i].GetPhysics();
        // A player gets the coin when either the player's physics body or the player's sausage is
        // within 1.2 units of it.
        if(Vector3.Distance(playerPhysics.transform.position, transform.position) < _pickupRadius ||
          Vector3.Distance(playerPhysics.GetSausage().transform.position, transform.position) < _pickupRadius) {

          if(_disappearRoutine != null) {
            StopCoroutine(_disappearRoutine);
            // The alpha is restored in case the flicker had already started.
            _propertyBlock.SetColor("_Color", _initColor.SetA(1f));
            _modelRenderer.SetPropertyBlock(_propertyBlock);
          }

          // StartCoroutine runs the routine up to its first yield, so _canPickup is already false
          // before Update returns, and the coin cannot be claimed twice.
          StartCoroutine(MoveToPlayerRoutine(spawnedPlayers[i].GetCoinCollector()));
          break;
        }
      }
    }
  }

	private IEnumerator PickupCooldownRoutine() {
		_canPickup	= false;

		yield return _waitPickupCooldownTime;

		_canPickup	= true;
	}

  private void OnCollisionEnter(Collision collision) {
    // The hit sound plays at most once per 0.2 s cooldown.
    if(_hitCooldownRoutine == null && gameObject.activeInHierarchy) {
      GameSounds.PostEvent(GameSound.SFX_Mode_CoinHit, gameObject);
      _hitCooldownRoutine = StartCoroutine(HitCooldownRoutine());
    }
  }

  private IEnumerator MoveToPlayerRoutine(CoinCollector cc) {
		_canPickup			= false;
    collider.enabled	= false;
    // Physics stops moving the coin, and the routine moves its transform by hand instead.
    rigidbody.constraints |= RigidbodyConstraints.FreezePosition;

    float timer = 0f;
    while(Vector3.Distance(transform.position, cc.transform.position) > _minCaptureDistance) {
      transform.position += (cc.transform.position - transform.position).normalized * _moveToPlayerSpeed * Time.deltaTime;
      timer += Time.deltaTime;

      yield return null;

			// The check runs after each frame's wait; if the collector has been destroyed, the
			// coin deregisters and is recycled without scoring.
			if(!cc) {
				GameManager.DeregisterObjectiveActor(this);
				gameObject.Recycle();
				yield break;
			}
    }

    _pickupVFXPrefab.Spawn(ObjectPool.instance.transform, transform.position);

    cc.CollectCoin(this);
    Kill(false);
  }

  private IEnumerator DisappearRoutine() {

    yield return _waitLifeBeforeWarningTime;

    Color startColor = _initColor.SetA(1f);
    Color endColor = startColor.SetA(0f);

    float warningTimer = 0f;
    while(warningTimer < _warningTime) {

      // The ramp runs from 1 to 2, so the sine phase runs from 20 to 80 radians. That gives about
      // 9.5 cycles in 4 s, more and more crowded toward the end. Color.Lerp clamps negative sine
      // values to 0, which is full opacity.
      float alpha = (1f + ((warningTimer / _warningTime)));
      float warningAlpha = Mathf.Sin(alpha * (alpha) * _sineRampSpeed);

      _propertyBlock.SetColor("_Color", Color.Lerp(startColor, endColor, warningAlpha));
      _modelRenderer.SetPropertyBlock(_propertyBlock);

      warningTimer += Time.deltaTime;

      yield return null;
    }

    _disappearRoutine = null;

    GameManager.DeregisterObjectiveActor(this);
    gameObject.Recycle();
  }

  private IEnumerator HitCooldownRoutine() {
    yield return _waitHitCooldownTime;
    _hitCooldownRoutine = null;
  }

  private void FixedUpdate() {
    // Clears the move flag each physics step, so only one Move is accepted per step.
    _movedThisFrame = false;
  }

  #region IMovable

	public bool IsNull() {
		// Unity's equality treats a destroyed object as null, and an inactive coin also counts as
		// null here.
		return this == null || !gameObject.activeInHierarchy;
	}

	public bool CanBeMoved() {
		return !_movedThisFrame;
	}

	public void Move(Vector3 offset) {
		rigidbody.position += offset;
		_movedThisFrame = true;
	}

  #endregion

	protected override void ClearRegistration() {
		// Deregistration is skipped if the game manager no longer exists.
		if(GameManager.DoesExist()) {
			GameManager.DeregisterObjectiveActor(this);
		}
		base.ClearRegistration();
	}
}
