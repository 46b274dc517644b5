/*
 * Holds game-mode tuning values that the coin, cloud and collector code reads through
 * Tweakables.GameModes.
 */
using UnityEngine;

public partial class Tweakables {

  /// <summary>
  /// The Inspector headers only label groups, so the coin and cloud settings sit under the Sumo
  /// header.
  /// </summary>
  [System.Serializable]
  public class GameModeVars {

    [Header("Soccer")]
    public GameObject soccerBallPrefab;
    public FloatRange soccerSuddenDeathBallSpawnTimeRange = new FloatRange(4, 6);
    public AnimationCurve ballAttentionCurve = new AnimationCurve();
    public float ballAttentionScale = 20;

    [Header("Coinz")]
    public Coin coinPrefab;
    public ParticleSystem cashCritterVFX;
    public Material goldCritterMat;
    /// <summary>
    /// CoinDefinition reads indices 0, 1 and 2 for bronze, silver and gold.
    /// </summary>
    public Material[] coinLevelMaterials;
    public GameObject crownPrefab;
    public CashCloud cashCloudPrefab;

    [Header("Capture The Flag")]
    public GameObject flagPrefab;
		public ActorVars flagPhysicsVars;

    [Header("Paint")]
    public GameObject paintBallPrefab;
    public ParticleSystem paintStompVFX;
    public ParticleSystem paintSmackVFX;

    [Header("Sumo")]
    public float sumoSpawnLockTime = 0.5f;
    public AnimationCurve bombExplodeFalloffCurve = new AnimationCurve();
    public float bombExplodeForce = 25;
    public float bombExplodeRange = 3f;
    public float goldCrabChance = 0.3f;
    public float goldBugChance = 0.15f;

    /// <summary>
    /// Multiplies damage taken into the coin value dropped, with the result truncated to an
    /// integer.
    /// </summary>
    public float coinzDamageToCoinNumFactor = 1.5f;
    public FloatRange hitLaunchVerticalForceRange = new FloatRange(8f, 12f);
    public FloatRange hitLaunchHorizontalForceRange = new FloatRange(2f, 4f);
    public FloatRange spinForceRange = new FloatRange(2f, 5f);

    /// <summary>
    /// Scales spline speed into how far along the path each movement target sits.
    /// </summary>
    public float cloudSplineDelta = 0.1f;
    public float cloudFollowCooldownTime = 3f;
    /// <summary>
    /// Units per second, applied once per physics step as a fixed step toward each target.
    /// </summary>
    public float cloudMoveSpeed = 0.1f;
    public float cloudCameraFocusWeight = 1f;
    /// <summary>
    /// Total coin-spawn time per burst, with a random pause from the micro range between coins.
    /// </summary>
    public float cloudCoinMacroDropTime = 3f;
    public FloatRange cloudCoinMicroDropRange = new FloatRange(0.2f, 0.5f);
    public float cloudCoinDropCooldownTime = 2f;
    public FloatRange cloudLaunchVerticalForceRange = new FloatRange(8f, 12f);
    public float cloudLookLerpSpeed = 7f;

    public AnimationCurve flagAttentionCurve = new AnimationCurve();
    public float flagAttentionScale = 20;

    public LayerMask paintCollisionLayer = 0;
    public float paintHitMaxDistance = 2f;
    public float paintHitRadius = 1f;
    public Color[] paintVFXColors = new Color[4];
  }
}
