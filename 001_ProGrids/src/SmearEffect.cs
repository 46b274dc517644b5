/*
 * Writes the same smear values as PlayerSmear, but straight to each renderer's material and only
 * for renderers under this object. Start seeds them on active renderers whose material has
 * _SmearPosition. Each FixedUpdate refreshes them and delays the previous position through a
 * queue.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmearEffect : EvreNix {
	[SerializeField]
	private int _frameLag = 1;
	
	private List<Renderer> _smearRends = new List<Renderer>();
	private Queue<Vector3> _recentPositions = new Queue<Vector3>();

	public bool enableSmear = true;

	private void Start() {
		Renderer[] rends = GetComponentsInChildren<Renderer>();
		for (int i = 0; i < rends.Length; ++i) {
			if (rends[i].material.HasProperty("_SmearPosition")) {
				_smearRends.Add(rends[i]);
			}
		}
		for (int i = 0; i < _smearRends.Count; ++i) {
			if (_smearRends[i].gameObject.activeInHierarchy) {
				_smearRends[i].material.SetVector("_PrevSmearPosition", transform.position);
				_smearRends[i].material.SetVector("_SmearPosition", transform.position);
				_smearRends[i].material.SetVector("_PowerupPos", transform.position);
				_smearRends[i].material.SetVector("_HeadUp", transform.up);
			}
		}
		_recentPositions.Enqueue(transform.position);
	}

	private void FixedUpdate() {
		// Every removed position is written, so the oldest kept one, _frameLag+1 steps back, wins.
		// When nothing is removed, _PrevSmearPosition keeps its old value. With smear off, it gets
		// the current position instead.
		while (_recentPositions.Count > _frameLag) {
			Vector3 prev = _recentPositions.Dequeue();
			for (int i = 0; i < _smearRends.Count; ++i) {
				Vector3 prevSmearPosition = enableSmear ? prev : transform.position;
				if (_smearRends[i].gameObject.activeInHierarchy) {
					_smearRends[i].material.SetVector("_PrevSmearPosition", prevSmearPosition);
				}
			}
		}
		for (int i = 0; i < _smearRends.Count; ++i) {
			if (_smearRends[i].gameObject.activeInHierarchy) {
				_smearRends[i].material.SetVector("_SmearPosition", transform.position);
				_smearRends[i].material.SetVector("_PowerupPos", transform.position);
				_smearRends[i].material.SetVector("_HeadUp", transform.up);
			}
		}
		_recentPositions.Enqueue(transform.position);
	}
}
