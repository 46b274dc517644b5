/*
 * Merges the meshes of all child renderers into one mesh on this object's filter from a context
 * menu, and deactivates the source children. A second menu command destroys the merged mesh.
 */
using LinqTools;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public class ChildCombine : EvreNix
{
	[ContextMenu("Combine Children")]
	private void BakeShadowMesh()
	{
		// The root is moved to the origin for the bake so the children's localToWorld matrices
		// come out relative to this object. The pose is restored at the end.
		var pos = transform.position;
		var rot = transform.rotation;
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;
		meshFilter.mesh = null;

		var filters = GetComponentsInChildren<Renderer>().Where(r => r.transform != transform).Select(r => r.GetComponent<MeshFilter>()).ToList();
		var combines = new CombineInstance[filters.Count];

		for (var i = 0; i < combines.Length; i++)
		{
			// Each source mesh is copied, so the combine works on copies rather than on the shared
			// assets.
			combines[i].mesh = Instantiate(filters[i].sharedMesh);
			combines[i].transform = filters[i].transform.localToWorldMatrix;
			filters[i].gameObject.SetActive(false);
		}

		meshFilter.sharedMesh = new Mesh();
		meshFilter.sharedMesh.CombineMeshes(combines);
		transform.position = pos;
		transform.rotation = rot;
	}

	[ContextMenu("Clear Mesh")]
	private void ClearShadowMesh()
	{
		if (meshFilter.sharedMesh)
		{
			DestroyImmediate(meshFilter.sharedMesh);
		}
	}
}
