/*
 * At start, turns off physics collisions between this object's collider and each listed collider.
 */
using UnityEngine;

public class Car : EvreNix
{
	[SerializeField] private Collider[] _ignoreColliders;
	
	private void Start()
	{
		for (var i = 0; i < _ignoreColliders.Length; i++)
		{
			Physics.IgnoreCollision(collider, _ignoreColliders[i]);
		}
	}
}
