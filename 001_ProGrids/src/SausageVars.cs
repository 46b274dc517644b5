/*
 * Groups serialized tuning values for a sausage body: hit materials, wiggle forces, hit force
 * curves and caps, and velocity and sound limits, all set in the inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class SausageVars
{
    [Header("Hit Materials")]
    public PhysicMaterial[] softHitMaterials;
    public PhysicMaterial[] hardHitMaterials;
    public PhysicMaterial waterHitMaterial;

    [Header("Wiggling")]
    public float xWiggleForce = 400f;
    public float zWiggleForce = 400f;
    public float positiveYForce = 400f;
    /// <summary>
    /// Upward and downward wiggle forces are separate, so by default the push up (400) is stronger
    /// than the push down (230).
    /// </summary>
    public float negativeYForce = 230f;
    
    [Header("Combat")]
    public AnimationCurve upHitForceScaleCurve = new AnimationCurve();
    public AnimationCurve forwardHitForceScaleCurve = new AnimationCurve();
    public float upHitForceMax = 100f;
    public float forwardHitForceMax = 150f;
    public VibrationData bodyCollisionVibration;
    
    [Header("Limits")]
    public float maxScaleVelocity = 50f;
    public float maxMoveVelocity = 7f;
    public AnimationCurve hitSoundVolumeCurve = new AnimationCurve();
    public float maxHitVelocity = 0.1f;
    public float hitSoundCooldownTime = 0.3f;
}
