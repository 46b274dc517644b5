/*
 * When the object has not moved since the last fixed step and the previous countdown has run out,
 * it sends the material its resting position and the position from two steps back. It then counts
 * _RemainingTime down from _jiggleTime, clamped at zero.
 */
using UnityEngine;

public class MoveJiggle : EvreNix {
	private float _timeRemaining;
	private Vector3 _prevPrevPosition = Vector3.zero;
	private Vector3 _prevPosition = Vector3.zero;
	
	[SerializeField]	
	private float _jiggleTime = .5f;

	private void FixedUpdate() {
		if (Vector3.Distance(transform.position, _prevPosition) < WadeUtils.EPSILON && _timeRemaining <= WadeUtils.EPSILON) {
			renderer.material.SetVector("_Position", transform.position);
			renderer.material.SetVector("_PrevPosition", _prevPrevPosition);
			_timeRemaining = _jiggleTime;
		} else {
			_timeRemaining -= Time.deltaTime;
		}
		_timeRemaining = Mathf.Clamp(_timeRemaining, 0f, float.PositiveInfinity);
		renderer.material.SetFloat("_RemainingTime", _timeRemaining);
		
		_prevPrevPosition = _prevPosition;
		_prevPosition = transform.position;
	}
}
