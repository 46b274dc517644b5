/*
 * Each frame, after Update, turns the object to face a fixed world direction with a chosen up
 * vector.
 */
using UnityEngine;

public class LookAtDirection : EvreNix {
	[SerializeField] private Vector3 _forward = Vector3.forward;
	[SerializeField] private Vector3 _up = Vector3.up;

	private void LateUpdate () {
		transform.LookAt(transform.position + _forward, _up);
	}
}
