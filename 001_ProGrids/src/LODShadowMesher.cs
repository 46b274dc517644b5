/*
 * Editor context-menu actions that give child LOD objects one combined shadow-only mesh instead of
 * per-LOD shadows. Baking turns off shadow casting on every LOD renderer and merges copies of the
 * meshes from each group's first LOD, placed by their local-to-world matrices, into this object's
 * mesh; clearing turns those shadows back on and destroys the combined mesh.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class LODShadowMesher : EvreNix
{
	[ContextMenu("Bake Shadow Mesh")]
	private void BakeShadowMesh()
	{
		renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
		meshFilter.mesh = null;

		var lodGroups = GetComponentsInChildren<LODGroup>(true);
		foreach (var lodGroup in lodGroups)
		{
			foreach (var lod in lodGroup.GetLODs())
			{
				foreach (var lodRenderer in lod.renderers)
				{
					lodRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				}
			}
		}

		// Uses only the first LOD level of each group.
		var lodMeshFilters = Enumerable.ToList<MeshFilter>(lodGroups.SelectMany((LODGroup lg) => lg.GetLODs().First().renderers).Select((Renderer r) => r.GetComponent<MeshFilter>()));

		CombineInstance[] combine = new CombineInstance[lodMeshFilters.Count];
		for (int i = 0; i < combine.Length; i++)
		{
			// Instantiate copies each shared mesh, so combining leaves the source meshes
			// untouched.
			combine[i].mesh = Instantiate(lodMeshFilters[i].sharedMesh);
			combine[i].transform = lodMeshFilters[i].transform.localToWorldMatrix;
		}

		meshFilter.sharedMesh = new Mesh();
		meshFilter.sharedMesh.CombineMeshes(combine);

		gameObject.isStatic = true;
	}

	[ContextMenu("Clear Shadow Mesh")]
	private void ClearShadowMesh()
	{
		var lodGroups = GetComponentsInChildren<LODGroup>(true);
		foreach (var lodGroup in lodGroups)
		{
			foreach (var lod in lodGroup.GetLODs())
			{
				foreach (var lodRenderer in lod.renderers)
				{
					lodRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
				}
			}
		}

		if (meshFilter.sharedMesh)
		{
			DestroyImmediate(meshFilter.sharedMesh);
		}
	}
}
