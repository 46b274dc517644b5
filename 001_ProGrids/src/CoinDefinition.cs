/*
 * Describes a coin tier by scale, material and score. The three static tiers are bronze (0.9, 1
 * point), silver (1.0, 3 points) and gold (1.1, 5 points).
 */
using UnityEngine;

public struct CoinDefinition {

  /// <summary>
  /// These are built when the struct is first used, so coinLevelMaterials needs entries 0 to 2 by
  /// then.
  /// </summary>
  private static readonly CoinDefinition bronze = new CoinDefinition(0.9f, Tweakables.GameModes.coinLevelMaterials[0], 1);
  private static readonly CoinDefinition silver = new CoinDefinition(1.0f, Tweakables.GameModes.coinLevelMaterials[1], 3);
  private static readonly CoinDefinition gold = new CoinDefinition(1.1f, Tweakables.GameModes.coinLevelMaterials[2], 5);

  public float scale;
  public Material material;
  public int scoreValue;

  public CoinDefinition(float inScale, Material inMaterial, int inScoreValue) {
    scale = inScale;
    material = inMaterial;
    scoreValue = inScoreValue;
  }

  public static CoinDefinition Bronze { get { return bronze; } }
  public static CoinDefinition Silver { get { return silver; } }
  public static CoinDefinition Gold { get { return gold; } }

}
