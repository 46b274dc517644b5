/*
 * Feeds smear shaders the current position, the up vector and a lagged earlier position through
 * one shared MaterialPropertyBlock. Start collects renderers whose material has _SmearPosition,
 * taken from under a parent PlayerPhysics if one exists and from this object otherwise, and seeds
 * every value with the start position. Each FixedUpdate takes the lagged position from a queue and
 * pushes the new one.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerSmear : EvreNix {
	[SerializeField]
	private int _frameLag = 1;
	
	private MaterialPropertyBlock _materialPropertyBlock;
	private List<Renderer> _smearRends = new List<Renderer>();
	private Queue<Vector3> _recentPositions = new Queue<Vector3>();

	public bool enableSmear = true;

	private void Start() {
		_materialPropertyBlock = new MaterialPropertyBlock();
		
		Renderer[] rends = null;
		PlayerPhysics physics = GetComponentInParent<PlayerPhysics>();
		if (physics) {
			rends = physics.GetComponentsInChildren<Renderer>();
		} else {
			rends = GetComponents<Renderer>();
		}
		
		for (int i = 0; i < rends.Length; ++i) {
			if (rends[i].material.HasProperty("_SmearPosition")) {
				_smearRends.Add(rends[i]);
			}
		}
		for (int i = 0; i < _smearRends.Count; ++i) {
			if (_smearRends[i].gameObject.activeInHierarchy) {
				_smearRends[i].GetPropertyBlock(_materialPropertyBlock);
				_materialPropertyBlock.SetVector("_PrevSmearPosition", transform.position);
				_materialPropertyBlock.SetVector("_SmearPosition", transform.position);
				_materialPropertyBlock.SetVector("_PowerupPos", transform.position);
				_materialPropertyBlock.SetVector("_HeadUp", transform.up);
				_smearRends[i].SetPropertyBlock(_materialPropertyBlock);
			}
		}
		_recentPositions.Enqueue(transform.position);
	}

	private void FixedUpdate() {
		Vector3? prev = null;
		// The queue holds _frameLag entries plus the one added each step, so the last entry
		// removed is _frameLag+1 steps old. With lag 1: Start stores s, step 1 removes nothing and
		// keeps the seeded value, step 2 gets s, and step 3 gets step 1's position.
		while (_recentPositions.Count > _frameLag) {
			prev = _recentPositions.Dequeue();
		}
		for (int i = 0; i < _smearRends.Count; ++i) {
			if (_smearRends[i].gameObject.activeInHierarchy) {
				_smearRends[i].GetPropertyBlock(_materialPropertyBlock);
				if (prev != null) {
					// With smear off, both positions match, so no trail is drawn.
					Vector3 prevSmearPosition = enableSmear ? (Vector3)prev : transform.position;
					_materialPropertyBlock.SetVector("_PrevSmearPosition", prevSmearPosition);
				}
				_materialPropertyBlock.SetVector("_SmearPosition", transform.position);
				_materialPropertyBlock.SetVector("_PowerupPos", transform.position);
				_materialPropertyBlock.SetVector("_HeadUp", transform.up);
				_smearRends[i].SetPropertyBlock(_materialPropertyBlock);
			}
		}
		_recentPositions.Enqueue(transform.position);
	}
}
