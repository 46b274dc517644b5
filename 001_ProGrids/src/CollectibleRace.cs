/*
 * Runs a timed race in which collectibles appear one at a time along a spline and must all be
 * gathered before _raceTime runs out. StartRace begins RaceRoutine, which spawns the first pickup
 * and then waits. Each OnPickup spawns the next pickup further along the path. Once _numPickups
 * have been collected, FinishRace stops the timer, pays _hatProgress coins to everyone who
 * collected at least one, and destroys the race. If the wait ends first, the race destroys itself
 * with a deny sound and gives no reward.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CollectibleRace : EvreNix {
  [SerializeField] int _numPickups = 10;
  [SerializeField] float _raceTime = 8f;
  [SerializeField] BezierSpline _collectiblePath;
  [SerializeField] int _hatProgress = 5;
  [SerializeField] float _groundOffsetDist = 1.3f;

  List<Player> _participantPlayers = new List<Player>();
  int _numCollected;

  List<CollectiblePickup> _activeCollectibles = new List<CollectiblePickup>();

  RaycastHit[] _rayHits = new RaycastHit[10];
  PoundButton _button;

  Coroutine _raceRoutine;

  void Awake() {
    _button = GetComponentInChildren<PoundButton>(true);
  }

  public void StartRace() {
    // A second call while the race is running does nothing.
    if (_raceRoutine == null) {
      _raceRoutine = StartCoroutine(RaceRoutine());
    }
  }

  void OnPickup(CollectiblePickup pickup, Player player) {
    _activeCollectibles.Remove(pickup);
    pickup.Recycle();

    if (!_participantPlayers.Contains(player)) {
      _participantPlayers.Add(player);
    }
    
    // The spawn fraction is the collected count divided by (_numPickups - 1). With 10 pickups the
    // first sits at 0 and collecting the n-th brings the next at n/9, so the last pickup lands at
    // the spline's end (9/9).
    if (++_numCollected == _numPickups) {
      FinishRace();
    } else {
      SpawnPickup((float) _numCollected / (_numPickups - 1));
    }

    // Unsubscribes so a recycled pickup does not call back into this race.
    pickup.PickupCallback -= OnPickup;
  }

  void SpawnPickup(float alpha) {
    var spawnPos = _collectiblePath.GetPoint(alpha);

    spawnPos = GetGroundPos(spawnPos);

    var pickup = Tweakables.Common.collectiblePrefab.Spawn(transform, spawnPos);
    pickup.PickupCallback += OnPickup;
    _activeCollectibles.Add(pickup);
  }

  Vector3 GetGroundPos(Vector3 spawnPos) {
    // Casts straight down against the ground layer, skipping triggers, and keeps the hit nearest
    // the path point, because RaycastNonAlloc returns hits in no guaranteed order. At most 10 hits
    // fit in _rayHits. The result sits _groundOffsetDist above that ground, and with no hit the
    // spline point is returned unchanged.
    int numHits = Physics.RaycastNonAlloc(spawnPos, Vector3.down, _rayHits, Mathf.Infinity, Tweakables.Common.commonGroundLayer, QueryTriggerInteraction.Ignore);
    if (numHits > 0) {
      int closestIdx = 0;
      float closestDSqr = Mathf.Infinity;
      for (int a = 0; a < numHits; a++) {
        float dSqr = (_rayHits[a].point - spawnPos).sqrMagnitude;
        if (dSqr < closestDSqr) {
          closestIdx = a;
          closestDSqr = dSqr;
        }
      }

      spawnPos = _rayHits[closestIdx].point + Vector3.up * _groundOffsetDist;
    }

    return spawnPos;
  }

  void FinishRace() {
    if (_raceRoutine != null) {
      StopCoroutine(_raceRoutine);
    }

    for (int a = 0; a < _participantPlayers.Count; a++) {
      _participantPlayers[a].ChangeHatCoinsFast(_hatProgress);
    }

    GameSounds.PostEvent(GameSound.SFX_Misc_LootBoxJingle, gameObject);
    Tweakables.VFX.bubblePop.Spawn(ObjectPool.instance.transform, _button.transform.position);

    Destroy(gameObject);
  }

  IEnumerator RaceRoutine() {
    SpawnPickup(0f);

    // _raceTime bounds the whole race, not each pickup. FinishRace stops this routine, so the code
    // below runs only on timeout.
    yield return new WaitForSeconds(_raceTime);

    GameSounds.PostEvent2D(GameSound.SFX_UI_Deny);
    Tweakables.VFX.bubblePop.Spawn(ObjectPool.instance.transform, _button.transform.position);

    // Each pickup still waiting gets a pop effect at its position.
    for (int a = 0; a < _activeCollectibles.Count; a++) {
      Tweakables.VFX.bubblePop.Spawn(ObjectPool.instance.transform, _activeCollectibles[a].transform.position);
    }

    Destroy(gameObject);
  }

  void OnDrawGizmosSelected() {
    if (_collectiblePath != null) {
      // Previews every spawn point with the same fraction formula and ground snap that the race
      // uses.
      for (int a = 0; a < _numPickups; a++) {
        var spawnPos = _collectiblePath.GetPoint(((float) a) / (_numPickups - 1));
        spawnPos = GetGroundPos(spawnPos);
        Gizmos.DrawSphere(spawnPos, 0.3f);
      }
    }
  }
}
