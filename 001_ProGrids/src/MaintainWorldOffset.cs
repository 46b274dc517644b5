/*
 * Keeps this object at the world offset from _offsetTarget that was recorded in Awake, ignoring
 * the target's rotation.
 */
using UnityEngine;

public class MaintainWorldOffset : EvreNix {
	[SerializeField] private Transform _offsetTarget;
	private Vector3 _offset = Vector3.zero;

	private void Awake () {
		_offset = _offsetTarget.position - transform.position;
	}

	private void LateUpdate () {
		transform.position = _offsetTarget.position - _offset;
	}
}
