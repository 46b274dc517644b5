using UnityEngine;

/// <summary>
/// The barrier in front of a biome. The overworld hides it once the biome is open: by adventure
/// day, or by the biomes the game save has unlocked.
/// </summary>
public class BiomeGate : TagBase
{
	[SerializeField]
	private Biome _biome = Biome.None;

	public Biome GetBiome()
	{
		return _biome;
	}
}
