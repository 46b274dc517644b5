/*
 * Overrides the rigidbody's computed center of mass in Awake and draws it as a gizmo, with a line
 * from the object's position.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class SetCenterOfMass : EvreNix {
	[SerializeField] private Vector3 _centerOfMass = Vector3.zero;

	private void Awake () {
		rigidbody.centerOfMass = _centerOfMass;
	}

	private void OnDrawGizmosSelected () {
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere(transform.position + _centerOfMass, 0.05f);
		Gizmos.color = Color.white;
		Gizmos.DrawLine(transform.position, transform.position + _centerOfMass);
	}
}
