/*
 * A pickup that bobs and spins in place. When a player's body touches its trigger, it reports the
 * collecting player through PickupCallback, plays a pop effect and sound, and destroys itself.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class CollectiblePickup : EvreNix {

  [SerializeField] float _hoverHeight = 0.5f;
  [SerializeField] float _hoverSpeed = 1.7f;
  [SerializeField] float _rotateSpeed = 30f;

  public System.Action<CollectiblePickup, Player> PickupCallback = delegate { };
  
  Vector3 _initPos = Vector3.zero;

  void Start() {
    StartCoroutine(HoverRoutine());
  }

  System.Collections.IEnumerator HoverRoutine() {
    // The base position is captured once, when the routine starts, so the bob always centres on
    // where the pickup stood at Start.
    _initPos = transform.position;

    while (true) {
      // The offset swings between -_hoverHeight and +_hoverHeight around that base.
      float heightOffset = _hoverHeight * Mathf.Sin(_hoverSpeed * WadeUtils.TAU * Time.time);

      transform.position = _initPos + Vector3.up * heightOffset;
      transform.rotation *= Quaternion.Euler(0f, _rotateSpeed * Time.deltaTime, 0f);

      yield return null;
    }
  }

  void OnTriggerEnter(Collider other) {
    var otherRb = other.attachedRigidbody;
    if (otherRb) {
      // The player is found either directly on the rigidbody or through a PlayerBodyPiece on it.
      var playerPhysics = otherRb.GetComponent<PlayerPhysics>();
      if (!playerPhysics) {
        var playerBodyPiece = otherRb.GetComponent<PlayerBodyPiece>();
        if (playerBodyPiece) {
          playerPhysics = playerBodyPiece.GetPhysics();
        }
      }

      if (playerPhysics) {
        // The callback runs before Destroy, so handlers still see a live pickup.
        PickupCallback.Invoke(this, playerPhysics.GetPlayer());


        Tweakables.VFX.bubblePop.Spawn(ObjectPool.instance.transform, transform.position);
        GameSounds.PostEvent(GameSound.SFX_Misc_MinorSuccess, gameObject);

        Destroy(gameObject);
      }
    }
  }
}
