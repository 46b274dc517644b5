using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Tuning for the body controller, edited in the inspector as part of a parent object.
/// </summary>
[Serializable]
public class BodyControllerVars
{
    public float swingSpeedScaleMod = 0.55f;
    public float bodyColliderScale = 0.21f;
    public float bodyPartDrag = 3f;
    public float maxHeadScaleAdditive = 0.5f;
    public float maxJointOffset = 1f;
}

[Serializable]
public class PlayerAIVars
{
    public LayerMask wallCheckLayer;
    public float aiCameraWeightMod = 0.6f;
    public float humanCameraWeightMod = 2.5f;
}

/// <summary>
/// Player vars should only differ between the controllable and npc player.
/// Anything that differs between characters belongs in the Player Physics State.
/// </summary>
[Serializable]
public class PlayerVars : EntityVars
{
    public PhysicMaterial buttPhysicsMaterial;
    public PhysicMaterial bodyPhysicsMaterial;
    public ActorVars poundPhysicsSettings;

    public float variableJumpForce = 0.3f;
    public float jumpCooldownTime = 0.15f;

    public VibrationData scoreVibration;
    public VibrationData pickupVibration;

    public float minRayMoveDist = 0.05f;

    public AnimationCurve runAnimSpeedCurve = new AnimationCurve();

    [Header("Combat pt II")]
    [FormerlySerializedAs("damageRatingToHitForceMap")]
    public AnimationCurve headHitForceMap = new AnimationCurve();

    public float headHitRawForceMod = 5f;
    public float headHitRawTorqueMod = 3f;
    public float headHitCooldownTime = 0.1f;
    public float headHitUpForce = 0.4f;
    public float hitReactVFXHeightOffset = 0.2f;
    
    public VibrationData hitReactVibration;

    /// <summary>
    /// Whole-number damage applied when a player falls off the map.
    /// </summary>
    public int fallOffMapDamage = 20;

    public VibrationData deathRattle;

    [Header("Pound")]
    public float poundFallSpeed = 30f;
    /// <summary>
    /// Upper cap paired with poundFallSpeed, so it is expected to be at least that value.
    /// </summary>
    public float maxPoundFallSpeed = 50f;
    public LayerMask poundHitLayer;
    public VibrationData poundLandVibration;
    public float minPoundGroundDist = 0.3f;
    public float poundLandedRecoverTime = 1.4f;
    public float poundPushRadius = 2f;
    /// <summary>
    /// Sampled over distance inside poundPushRadius to scale the pound push.
    /// </summary>
    public AnimationCurve poundFalloffCurve = new AnimationCurve();
    public float poundUpForce = 0.2f;
    public float poundPushForce = 20f;
    public float poundPushRawForceMod = 5f;
    public float poundPushRawTorqueMod = 3f;

    [Header("Dash")]
    public float groundDashTime = 0.1f;
    public float airDashTime = 0.12f;
    public float dashSpeed = 6f;
    public float dashCooldownTime = 0.5f;

    public float afterSpawnInvulnerabilityTime = 1f;

    public float groundDashHitForce = 12f;
    public float airDashHitForce = 7f;
    public float dashHitCooldownTime = 0.3f;
    public float dashHitUpForce = 1f;
    public float dashEndVFXTime = 0.15f;
    public float dashModelTurnSpeed = 2f;
    public float dashHitReactTime = 0.3f;

    public float dashPushRawForceMod = 5f;
    public float dashPushRawTorqueMod = 3f;

    public VibrationData dashStartVibration;
    public VibrationData dashHitVibration;
    public VibrationData dashJumpVibration;
    public VibrationData dashPoundVibration;

    /// <summary>
    /// Kept in 0 to 1 by the inspector range, so it reads as a blend weight for the dash hit
    /// direction.
    /// </summary>
    [Range(0f, 1f)]
    public float dashHitIntentionWeight = 0.7f;

    [Header("Respawn")]
    public float respawnHoverSpeedMod = 0.5f;

    /// <summary>
    /// Adjusts how much the player will be pushed by a mobile touch in their
    /// direction of travel.
    /// </summary>
    public float touchPushSideForce = 10f;
    /// <summary>
    /// Adjusts how much the player will be pushed by a mobile touch in a
    /// direction of the z-axis.
    /// </summary>
    public float touchPushDepthForce = 10f;
    /// <summary>
    /// The screen distance from the center of the player spawner that is required
    /// for a mobile touch to affect a respawn.
    /// </summary>
    public float touchMinScreenDist = 0.2f;

    /// <summary>
    /// A distance in world units from the lead player on the overworld that allows a respawn.
    /// </summary>
    public float overworldDistFromLeadToRespawn = 20f;
}
