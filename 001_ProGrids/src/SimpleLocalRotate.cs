/*
 * Spins the transform locally at _rotateSpeed degrees per second on each axis.
 */
using UnityEngine;

public class SimpleLocalRotate : EvreNix
{
	[SerializeField] Vector3 _rotateSpeed = Vector3.zero;

	void FixedUpdate()
	{
		transform.localRotation *= Quaternion.Euler( _rotateSpeed * Time.deltaTime );
	}
}
