/*
 * Makes a bush bounce when a player hiding in it presses anything. The trigger callbacks keep
 * _players as the players whose rigidbodies are inside. Update starts one BounceRoutine at a time
 * when any of those players has input. The routine clears _bounceRoutine when it finishes, so the
 * next input can start another bounce.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class HideBush : EvreNix {

  [SerializeField] float _bounceHeight = 1.2f;
  [SerializeField] float _bounceCount = 3f;
  [SerializeField] float _bounceTime = 0.4f;
  [SerializeField] AnimationCurve _bounceScaleCurve = new AnimationCurve();

  Coroutine _bounceRoutine;

  List<Player> _players = new List<Player>();

  Vector3 _initScale = Vector3.zero;

  void Awake() {
    _initScale = transform.localScale;
  }

  void Update() {
    if (_bounceRoutine == null) {
      for (int a = 0, iMax = _players.Count; a < iMax; ++a) {
        if (_players[a].GetInput().AnyInput()) {
          _bounceRoutine = StartCoroutine(BounceRoutine());
          break;
        }
      }
    }
  }

  IEnumerator BounceRoutine() {
    Vector3 startScale = transform.localScale;

    // Runs _bounceCount cycles of _bounceTime each. With a fractional count such as 2.5, the loop
    // still runs 3 times.
    for (int a = 0; a < _bounceCount; a++) {
      float timer = 0f;
      while (timer < _bounceTime) {
        timer += Time.deltaTime;
        // alpha rises from 0 to 1 and back to 0 over each cycle. Once the timer overshoots, the
        // sine turns negative and Lerp's clamp returns startScale exactly.
        float alpha = Mathf.Sin((timer / _bounceTime) * Mathf.PI);

        Vector3 endScale = _initScale;
        // The curve is sampled at overall progress. For example, halfway through the second of 3
        // cycles gives (0.5 + 1) / 3 = 0.5, which sets how far that peak stretches toward
        // _bounceHeight times the initial height.
        endScale.y = Mathf.Lerp(endScale.y, endScale.y * _bounceHeight, _bounceScaleCurve.Evaluate((timer / _bounceTime + a) / _bounceCount));

        transform.localScale = Vector3.Lerp(startScale, endScale, alpha);
        yield return null;
      }
    }

    _bounceRoutine = null;
  }

  void OnTriggerEnter(Collider other) {
    var rb = other.attachedRigidbody;
    if (rb) {
      var player = PlayerManager.GetRigidbodyOwner(rb);
      // The Contains check keeps each player listed only once.
      if (player && !_players.Contains(player)) {
        _players.Add(player);
      }
    }
  }

  void OnTriggerExit(Collider other) {
    var rb = other.attachedRigidbody;
    if (rb) {
      var player = PlayerManager.GetRigidbodyOwner(rb);
      if (player && _players.Contains(player)) {
        _players.Remove(player);
      }
    }
  }
}
