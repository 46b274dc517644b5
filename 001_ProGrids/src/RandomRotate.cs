/*
 * Spins the object about a random vector chosen in Awake; shorter random vectors spin more slowly.
 */
using UnityEngine;
using System;

public class RandomRotate : EvreNix {
	[SerializeField] private float _rotateSpeed = 5f;
	private Vector3 _rotationVec = Vector3.zero;

	private void Awake () {
		_rotationVec = UnityEngine.Random.insideUnitSphere;
	}

	private void FixedUpdate () {
		transform.rotation *= Quaternion.Euler(_rotationVec * _rotateSpeed * Time.deltaTime);
	}
}
