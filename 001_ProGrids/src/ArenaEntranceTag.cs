using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks the overworld entrance of a biome's arena, so quests can send players to it.
/// </summary>
public class ArenaEntranceTag : TagBase
{
	[SerializeField]
	private Biome _biome = Biome.None;

	public Biome GetBiome()
	{
		return _biome;
	}

	/// <summary>
	/// Returns the first registered entrance of the biome, or null when none is enabled.
	/// </summary>
	public static ArenaEntranceTag GetTag(Biome biome)
	{
		List<ArenaEntranceTag> entrances = TagManager.GetTagList<ArenaEntranceTag>();
		for (int i = 0; i < entrances.Count; i++)
		{
			if (entrances[i].GetBiome() == biome)
			{
				return entrances[i];
			}
		}

		return null;
	}
}
