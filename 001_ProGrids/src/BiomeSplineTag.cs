using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The wander path of a biome. NPCs assigned to the biome stroll up and down it between quests.
/// </summary>
public class BiomeSplineTag : TagBase
{
	[SerializeField]
	private Biome _biome = Biome.None;

	/// <summary>
	/// Left empty, the spline on this object or its children is used.
	/// </summary>
	[SerializeField]
	private BezierSpline _spline;

	public Biome GetBiome()
	{
		return _biome;
	}

	public BezierSpline GetSpline()
	{
		if (!_spline)
		{
			_spline = GetComponentInChildren<BezierSpline>(true);
		}

		return _spline;
	}

	/// <summary>
	/// Returns the first registered spline of the biome, or null when none is enabled.
	/// </summary>
	public static BiomeSplineTag GetBiomeSpline(Biome biome)
	{
		List<BiomeSplineTag> splineTags = TagManager.GetTagList<BiomeSplineTag>();
		for (int i = 0; i < splineTags.Count; i++)
		{
			if (splineTags[i].GetBiome() == biome)
			{
				return splineTags[i];
			}
		}

		return null;
	}
}
