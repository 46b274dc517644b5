/*
 * Pays coins to a player sausage that strikes this object hard enough, with one payout per hit
 * taken from _hitCoins in order. The object disables itself in Awake when no rigidbody is found.
 * In adventure mode it pays nothing until the tutorial flag is set. That flag is read once in
 * Awake and stays false when no AdventureManager exists.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Coins can be earned by jump-thwacking objects with this class attached.
/// </summary>
public class CoinHit : EvreNix {

  [SerializeField] float _hitCooldownTime = 0.2f;
  [SerializeField] float _minHitForce = 0.5f;

  [SerializeField] int[] _hitCoins = { 1 };

  [SerializeField] bool _infinite;

  [SerializeField] List<Collider> _onlyHitColliders = new List<Collider>();

  float _lastHitTime;
  int _numHits;
  bool _finishedTutorial;

  void Awake() {
    var rb = rigidbody;
    if (!rb) {
      rb = GetComponent<Collider>().attachedRigidbody;
    }

    if (!rb) {
      enabled = false;
    }

    if (Singleton<AdventureManager>.DoesExist()) {
      _finishedTutorial = AdventureManager.Progress.HasKey("HasFinishedTutorial") && AdventureManager.Progress.GetBool("HasFinishedTutorial");
    }
  }

  void OnCollisionEnter(Collision collision) {
    if (SausageSoccerPrefs.adventureMode && !_finishedTutorial) {
      return;
    }

    var rb = collision.rigidbody;
    
    // Unity still sends collision messages to disabled components, so enabled is checked here.
    // This check is what stops payouts after the no-rigidbody or used-up cases.
    if (enabled && Time.time > _lastHitTime + _hitCooldownTime && rb) {
      if (_onlyHitColliders.Count == 0 || _onlyHitColliders.Contains(collision.contacts[0].thisCollider)) {
        var ps = rb.GetComponent<PlayerSausage>();
        if (ps != null) {
          float relativeVelocityMagnitude = collision.relativeVelocity.magnitude;
          if (relativeVelocityMagnitude > _minHitForce) {
            // _numHits indexes the table and then advances, clamped to the last entry. With {3, 2,
            // 1}, hits pay 3, then 2, then 1, and with _infinite every later hit pays 1.
            int coins = _hitCoins[Mathf.Min(_hitCoins.Length - 1, _numHits++)];

            ps.GetPlayer().ChangeHatCoinsFast(coins);

            // Without _infinite, the object stops paying once every entry has been paid out.
            if (!_infinite && _numHits >= _hitCoins.Length) {
              enabled = false;
            }

            _lastHitTime = Time.time;
          }
        }
      }
    }
  }
}
