/*
 * Serializable grouping of the prefabs, textures and tuning values that the game's UI code reads:
 * widget and text prefabs, hat prefabs, pattern textures, input feedback settings and the option
 * tables for text speed and size.
 */
using UnityEngine;
using UnityEngine.Serialization;
using TMPro;
using System;

[Serializable]
public class GameUIVars
{
    // Game UI
    public WidgetHatSelect hatSelectPrefab;
    public WidgetArenaSelect arenaSelectPrefab;
    /// <summary>
    /// Keeps values saved under the old field name hatProgressPrefab when serialized data is loaded
    /// into hatCoinsPrefab.
    /// </summary>
    [FormerlySerializedAs("hatProgressPrefab")]
    public WidgetHatCoins hatCoinsPrefab;
    public WidgetInteract interactPrefab;
    public WidgetUnlockBook unlockBookPrefab;
    public WidgetTextFollowTarget textFollowPrefab;
    public WidgetTextFollowTarget questNPCPrefab;

    // Hat prefabs
    public HatTag[] hatPrefabs;

    // Patterns
    public Texture2D[] patternTextures;

    // Text
    public TextMeshProUGUI physicsTextPrefab;

    // Game Behavior
    public VibrationData inputVibration;
    public float inputCooldownTime = 0.7f;

    // Options
    public float[] textSpeedOptions = new float[] {0.03f, 0.02f, 0.01f};
    public float[] textSizeModOptions = new float[] {0.85f, 1f, 1.15f};
}
