/*
 * Draws an afterimage trail made of baked copies of the child skinned mesh. Each copy is placed at
 * a position the object held some fixed steps earlier. Every fixed step, RefreshTrail first
 * rebuilds the copies if their count changed, or rebakes one copy when a cooldown ends. The copies
 * are then moved along the position history, and the history is trimmed.
 */
using System.Collections.Generic;

using UnityEngine;

public class MeshTrail : EvreNix
{
	private SkinnedMeshRenderer _skinnedMesh;
	private List<MeshFilter> _meshTrailIterations = new List<MeshFilter>();
	[SerializeField]
	private int _trailIterations = 5;
	[SerializeField]
	private int _iterationFrameOffset = 10;
	private List<Vector3> _pastPositions = new List<Vector3>();
	[SerializeField]
	private float _updateCooldownTime = 0.4f;
	private float _updateCooldownTimer;
	[SerializeField]
	private Material[] _trailMaterials = new Material[0];
	private Transform _iterationParent;
	
	private void Start()
	{
		this._skinnedMesh = GetComponentInChildren<SkinnedMeshRenderer>();
		if (!this._skinnedMesh)
		{
			// Disabled without a skinned mesh, so FixedUpdate never runs without one.
			base.enabled = false;
			return;
		}
		this._iterationParent = new GameObject("MeshTrail").GetComponent<Transform>();
		// Needs at least one child; GetChild(0) throws otherwise.
		this._iterationParent.SetParent(transform.GetChild(0));
		this._iterationParent.localPosition = Vector3.zero;
		this.RefreshTrail();
	}
	
	private void FixedUpdate()
	{
		this.RefreshTrail();
		for (int i = this._meshTrailIterations.Count - 1; i >= 0; i--)
		{
			// Copy i sits (i+1)*offset steps back. With offset 10, copy 0 uses the position from
			// 10 steps ago and copy 4 from 50. Copies wait until the history is long enough.
			int positionIndex = (i + 1) * this._iterationFrameOffset;
			if (this._pastPositions.Count > positionIndex)
			{
				this._meshTrailIterations[i].GetComponent<Transform>().position = this._pastPositions[positionIndex];
			}
		}
		// Newest position first.
		this._pastPositions.Insert(0, this.transform.position);
		// Keeps count*offset+offset entries. Five copies at offset 10 keep 60, enough to read
		// index 50.
		while (this._pastPositions.Count > this._meshTrailIterations.Count * this._iterationFrameOffset + this._iterationFrameOffset)
		{
			this._pastPositions.Remove(this._pastPositions[this._pastPositions.Count - 1]);
		}
	}
	
	private void RefreshTrail()
	{
		// Any count mismatch, including the first call or an inspector change, destroys and
		// rebuilds all copies.
		if (this._trailIterations != this._meshTrailIterations.Count)
		{
			for (int i = 0; i < this._meshTrailIterations.Count; i++)
			{
				if (this._meshTrailIterations[i])
				{
					Object.Destroy(this._meshTrailIterations[i].gameObject);
				}
			}
			this._meshTrailIterations.Clear();
			for (int j = 0; j < this._trailIterations; j++)
			{
				GameObject meshObj = new GameObject("MeshIter" + j, new[] { typeof(MeshRenderer), typeof(MeshFilter) });
				Transform meshObjTrans = meshObj.GetComponent<Transform>();
				meshObjTrans.SetParent(this._iterationParent);
				meshObjTrans.position = this._skinnedMesh.transform.position;
				meshObjTrans.localRotation = Quaternion.Euler(0f, 180f, 0f);
				MeshRenderer newMeshRenderer = meshObj.GetComponent<MeshRenderer>();
				// Extra copies reuse the last material; with no materials, the material is null.
				int index = Mathf.Clamp(j, 0, this._trailMaterials.Length - 1);
				newMeshRenderer.material = this._trailMaterials.Length > 0 ? this._trailMaterials[index] : null;
				MeshFilter newMeshFilter = meshObj.GetComponent<MeshFilter>();
				this._meshTrailIterations.Add(newMeshFilter);
				newMeshFilter.mesh = new Mesh();
				this._skinnedMesh.BakeMesh(newMeshFilter.mesh);
			}
		}
		else
		{
			// Called from FixedUpdate, so Time.deltaTime here is the fixed step.
			this._updateCooldownTimer += Time.deltaTime;
			if (this._updateCooldownTimer > this._updateCooldownTime)
			{
				// The oldest copy's mesh is recycled into copy 0 and rebaked. With no copies this
				// is null and the loop does nothing.
				Mesh oldestMesh = this._meshTrailIterations.Count > 0 ? this._meshTrailIterations[this._meshTrailIterations.Count - 1].mesh : null;
				for (int i = this._meshTrailIterations.Count - 1; i >= 0; i--)
				{
					if (i == 0)
					{
						this._meshTrailIterations[i].mesh = oldestMesh;
						this._skinnedMesh.BakeMesh(oldestMesh);
					}
					else
					{
						// Meshes shift down the chain, so older copies show older poses and only
						// the first is rebaked, reusing the oldest copy's mesh.
						this._meshTrailIterations[i].mesh = this._meshTrailIterations[i-1].mesh;
					}
				}
				this._updateCooldownTimer = 0f;
			}
		}
	}
}
