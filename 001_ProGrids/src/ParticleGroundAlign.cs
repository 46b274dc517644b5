/*
 * Steers live particles so they travel along the ground beneath the particle system's shape.
 * GenerateField, run from the context menu, raycasts down from an _iterations × _iterations grid
 * over the shape's XZ scale and stores the points. Update then maps each particle into that grid
 * through GetAlignedPos. It turns the particle's velocity toward the result while keeping its
 * speed.
 */
using UnityEngine;
using Vectrosity;

[ExecuteInEditMode]
public class ParticleGroundAlign : EvreNix {
	private bool _hasPS = false;
	private ParticleSystem _ps = null;
	/// <summary>
	/// The lookup is cached once a ParticleSystem is found; a missing one is looked up again on
	/// every access.
	/// </summary>
	private ParticleSystem _PS {
		get {
			if (!_hasPS) {
				_ps = GetComponent<ParticleSystem>();
				_hasPS = _ps != null;
			}
			return _ps;
		}
	}

	/// <summary>
	/// Update handles at most 100 particles.
	/// </summary>
	private ParticleSystem.Particle[] _particles = new ParticleSystem.Particle[100];
	private Vector3[] _vectorField = new Vector3[0];
	private int _iterations = 25;

	[ContextMenu("Generate Field")]
	private void GenerateField () {
		RaycastHit hit = new RaycastHit();
		LayerMask mask = 1 << LayerMask.NameToLayer("Default");

		_vectorField = new Vector3[_iterations * _iterations];

		for (int i = 0; i < _iterations * _iterations; i++) {
			Vector3 pos = new Vector3(-_PS.shape.scale.x / 2, 0f, -_PS.shape.scale.z / 2);
			// Column is i % _iterations and row is i / _iterations: with 25 iterations and scale
			// 10, points start at -5 and step by 0.4.
			pos.x += (float)(i % _iterations) / (float)_iterations * _PS.shape.scale.x;
			pos.z += Mathf.Floor((float)(i / _iterations)) / (float)_iterations * _PS.shape.scale.z;
			pos = transform.TransformPoint(pos);
			if (Physics.Raycast(pos, Vector3.down, out hit, Mathf.Infinity, mask)) {
				pos = hit.point;
			}
			

			_vectorField[i] = pos;
		}
	}

	private void Update () {
		int numAlive = _PS.GetParticles(_particles);
		for (int i = 0; i < numAlive; i++) {
			Vector3 desiredPos = GetAlignedPos(_particles[i].position);
			_particles[i].velocity = (desiredPos - _particles[i].position).normalized * _particles[i].velocity.magnitude;
		}
		_PS.SetParticles(_particles, numAlive);
	}

	private Vector3 GetAlignedPos (Vector3 worldPos) {

		Vector3 localPos = transform.InverseTransformPoint(worldPos);
		// Maps local x and z from [-scale/2, scale/2] to [0, 1]: scale.x 10 and x 2.5 give 0.5,
		// then 0.25, then 0.75, which is column 18.75 of 25.
		localPos.x /= _PS.shape.scale.x / 2f;
		localPos.z /= _PS.shape.scale.z / 2f;
		localPos *= 0.5f;
		localPos.x += 0.5f;
		localPos.z += 0.5f;

		int fieldIndex = Mathf.FloorToInt(localPos.z * _iterations) * _iterations + (int)(localPos.x * _iterations);
		// This is the cell one row and one column on; past the end of the field it falls back to
		// the same cell.
		int fieldIndex02 = fieldIndex + (_iterations + 1);

		if (fieldIndex >= 0 && fieldIndex < _vectorField.Length) {
			if (fieldIndex02 >= _vectorField.Length) { 
				fieldIndex02 = fieldIndex;
			}
			Vector3 pos01 = _vectorField[fieldIndex];
			Vector3 pos02 = _vectorField[fieldIndex02];
			Vector3 newPos = pos01;
			float x = localPos.x * _iterations;
			float z = localPos.z * _iterations;
			newPos.x = Mathf.Lerp(pos01.x, pos02.x, x - (int)x);
			newPos.y = Mathf.Lerp(pos01.y, pos02.y, 0.5f);
			newPos.z = Mathf.Lerp(pos01.z, pos02.z, z - (int)z);
			return newPos;
		}
		return Vector3.zero;
	}

	private void OnDrawGizmosSelected () {
		for (int i = 0; i < _vectorField.Length; i++) {
			Gizmos.DrawSphere(_vectorField[i], 0.1f);
		}
		int iterations = 100;
		for (int i = 0; i < iterations; i++) {
			if (i > 50) continue;
			Vector3 pos = Quaternion.Euler(-Vector3.up * ((float)i / (float)iterations) * 360f) * Vector3.right;
			pos.Scale(_PS.shape.scale / 2f);
			pos = transform.TransformPoint(pos);
			Gizmos.color = Color.blue;
			Gizmos.DrawSphere(pos, 0.3f);
			Gizmos.color = Color.green;
			pos = GetAlignedPos(pos);
			Gizmos.DrawSphere(pos, 0.3f);
		}
	}
}
