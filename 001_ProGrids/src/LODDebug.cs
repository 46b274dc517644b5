using UnityEngine;

//there was a bug with lods not being present

public class LODDebug : EvreNix
{
	LODGroup _lodGroup;

	LODGroup GetLODGroup()
	{
		if (!_lodGroup)
		{
			_lodGroup = GetComponent<LODGroup>();
		}
		return _lodGroup;
	}

	[ContextMenu("Spit LODS")]
	void SpitLods()
	{
		string debugstring = string.Empty;
		// Lists LOD 0 renderers only. It throws when there is no LODGroup or the group has no
		// levels.
		foreach (Renderer r in GetLODGroup().GetLODs()[0].renderers)
		{
			debugstring += r.name;
		}
		Debug.Log(debugstring);
	}
}
