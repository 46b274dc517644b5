/*
 * Floats a present after the lead player and bobs the child present up and down. A NavMeshAgent
 * plans the path, while this script moves the transform itself.
 */
using UnityEngine;
using UnityEngine.AI;

public class FloatingPresent : EvreNix {

  private NavMeshAgent _navAgent;
  [SerializeField] private Transform _present;

  private float _lastDestinationTime;
  private Vector3 _presentInitLocalPos = Vector3.zero;

  [SerializeField] private float _hoverHeight = 0.35f;
  [SerializeField, Tooltip("Half bob time")] private float _hoverTime = 0.5f;

  private Vector3 _lastDestinationPos = Vector3.zero;
  [SerializeField] private float _destinationCooldownTime = 0.5f;

  private void Awake() {
    _navAgent = GetComponent<NavMeshAgent>();
    // With updatePosition off, the agent only simulates; FixedUpdate copies its nextPosition onto
    // the transform.
    _navAgent.updatePosition = false;
    _presentInitLocalPos = _present.localPosition;
  }

  private void FixedUpdate() {
    Player leadPlayer = PlayerManager.GetLeadPlayer();
    if( leadPlayer ) {
      // The path is recomputed only when the player has moved more than 0.1 horizontally from the
      // last destination and the cooldown has passed.
      if( WadeUtils.SetY(leadPlayer.transform.position - _lastDestinationPos, 0f).magnitude > 0.1f && Time.time - _lastDestinationTime > _destinationCooldownTime ) {
        _navAgent.SetDestination(leadPlayer.transform.position);
        _lastDestinationPos = leadPlayer.transform.position;
        _lastDestinationTime = Time.time;
      }
    }

    transform.position = _navAgent.nextPosition;
    // The bob has amplitude _hoverHeight and a period of 2 / _hoverTime seconds, so the default
    // 0.5 gives a 4-second full cycle.
    _present.localPosition = _presentInitLocalPos + Vector3.up * Mathf.Sin( Time.time * Mathf.PI * _hoverTime ) * _hoverHeight;
  }
}
