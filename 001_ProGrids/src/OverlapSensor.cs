/*
 * Tracks components of type T on rigidbodies that overlap a sphere or box shape taken from this
 * object's own collider, which is disabled and used only for its shape. Each sensing pass runs
 * from Update or FixedUpdate, chosen by _updateMode, or from a direct SenseTs call. A pass
 * compares the overlapping colliders with those of the previous pass. It fires SensedCallback for
 * each newly found T and UnsensedCallback for each T whose collider has left.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class OverlapSensor<T> : EvreNix where T : Component {
	private enum ColliderType {
		Sphere, Box
	}
	[SerializeField] private LayerMask _layer = (LayerMask)0;
	[SerializeField] private UpdateMode _updateMode = UpdateMode.FixedUpdate;
	private bool _initialized = false;
	private ColliderType _colliderType = ColliderType.Sphere;

	protected List<T> _sensedTs = new List<T>();
	private Dictionary<int, T> _idToSensedMap = new Dictionary<int, T>();
	/// <summary>
	/// This is a fixed buffer, so a single pass sees at most 20 overlapping colliders.
	/// </summary>
	private Collider[] _overlapColliders = new Collider[20];

	/// <summary>
	/// Both default to empty delegates, so they can be invoked without null checks.
	/// </summary>
	public Action<T> SensedCallback = (T t) => { };
	public Action<T> UnsensedCallback = (T t) => { };

	private List<Collider> _prevColliders = new List<Collider>();
	private List<Collider> _currentColliders = new List<Collider>();

	public List<T> GetSensed () {
		// Drops destroyed or inactive entries from the list without firing UnsensedCallback and
		// without touching _idToSensedMap.
		for (int i = 0; i < _sensedTs.Count; i++) {
			if (_sensedTs[i] == null || !_sensedTs[i].gameObject.activeInHierarchy) {
				_sensedTs.RemoveAt(i--);
			}
		}

		return _sensedTs;
	}

	private void Awake () {
		if (!_initialized) {
			Initialize();
		}
	}

	private void Initialize () {
		sphereCollider = GetComponent<SphereCollider>();
		if (sphereCollider) {
			_colliderType = ColliderType.Sphere;
			sphereCollider.enabled = false;
		} else {
			boxCollider = GetComponent<BoxCollider>();
			if (boxCollider) {
				Debug.LogError("Switch in Unity 5.6.4p2 crashes sometimes when using OverlapBoxNonAlloc, so this is deprecated for us", this);
				_colliderType = ColliderType.Box;
				boxCollider.enabled = false;
			} else {
				// With neither a SphereCollider nor a BoxCollider, the sensor disables itself.
				enabled = false;
			}
		}
		_initialized = true;
	}

	protected virtual T GetT (Rigidbody attachedRB) {
		return attachedRB.GetComponent<T>();
	}

	private void Update () {
		if (_updateMode == UpdateMode.Update) {
			SenseTs();
		}
	}

	private void FixedUpdate () {
        if (_updateMode == UpdateMode.FixedUpdate) {
            SenseTs();
        }
	}

	public List<T> SenseTs () {
		if (!_initialized) {
			Initialize();
		}

		int numOverlaps = 0;
		switch (_colliderType) {
		case ColliderType.Sphere:
			// The radius is scaled by localScale.x only.
			numOverlaps = Physics.OverlapSphereNonAlloc(
				transform.position + sphereCollider.center, sphereCollider.radius * transform.localScale.x,
				_overlapColliders, _layer);
			break;
		case ColliderType.Box:
			// size is a full extent; after scaling by localScale it is halved to give the half
			// extents.
			Vector3 faultHalfExtents = boxCollider.size;
			faultHalfExtents.Scale(transform.localScale);
			numOverlaps = Physics.OverlapBoxNonAlloc(
				transform.position + transform.rotation * boxCollider.center, faultHalfExtents * 0.5f, _overlapColliders, transform.rotation, _layer);
			break;
		}

		_currentColliders.Clear();
		for (int i = 0; i < numOverlaps; i++) {
			if (_overlapColliders[i].attachedRigidbody) {
				_currentColliders.Add(_overlapColliders[i]);
			}
		}

		for (int i = 0; i < _currentColliders.Count; i++) {
			Collider col = _currentColliders[i];
			int instanceID = col.GetInstanceID();
			T t;
			// The map is keyed by collider instance ID, so two colliders on one rigidbody add the
			// same T twice. A null GetT result is not recorded, so that collider is tried again on
			// the next pass.
			if (!_idToSensedMap.TryGetValue(instanceID, out t)) {
				t = GetT(col.attachedRigidbody);
				if (t != null) {
					_sensedTs.Add(t);
					_idToSensedMap.Add(instanceID, t);
					SensedCallback(t);
				}
			}
		}

		for (int i = 0; i < _prevColliders.Count; i++) {
			Collider col = _prevColliders[i];
			if (!_currentColliders.Contains(col)) {
				int instanceID = col.GetInstanceID();
				T t;
				if (_idToSensedMap.TryGetValue(instanceID, out t)) {
					_sensedTs.Remove(t);
					_idToSensedMap.Remove(instanceID);
					UnsensedCallback(t);
				}
			}
		}

		_prevColliders.Clear();
		_prevColliders.AddRange(_currentColliders);

		return _sensedTs;
	}

	private void OnDisable () {
		// Empties the list from the end, firing UnsensedCallback for each entry.
		for (int i = _sensedTs.Count - 1; i >= 0; i--) {
			T t = _sensedTs[i];
			_sensedTs.RemoveAt(i);
			UnsensedCallback(t);
		}
		_idToSensedMap.Clear();
	}
}
