/*
 * Serializable tuning values for entity movement, combat, turning, jumping and hit reactions, read
 * by EntityPhysics through Tweakables.Entity.
 */
using System;

using UnityEngine;

[Serializable]
public class EntityVars : ActorVars
{
	[Header("Movement")]
	public float moveSpeed = 4.5f;

	public float acceleration = 30f;

	/// <summary>
	/// Used instead of acceleration when input points against the current horizontal velocity.
	/// </summary>
	public float deceleration = 250f;

	/// <summary>
	/// Multiplies acceleration and deceleration while the entity is not grounded.
	/// </summary>
	public float airSpeedFactor = 0.75f;

	public float airFriction = 10f;

	public float groundFriction = 30f;

	public float groundInvoluntaryFriction = 20f;

	public float airInvoluntaryFriction = 20f;

	/// <summary>
	/// Caps the involuntary speed and is the divisor for the control curve's input.
	/// </summary>
	public float maxInvoluntarySpeed = 8f;

	/// <summary>
	/// Negative, so it pulls down; it is scaled by time each step.
	/// </summary>
	public float gravityForce = -20f;

	public Vector3 physicalTerminalVelocity = new Vector3(50f, 50f, 50f);

	[Header("Slide Prevention")]
	public float minSpeedBeforeStopping = 1.3f;

	public float minSlowedTimeBeforeStopping = 0.1f;

	[Header("Combat")]
	public float minHitStunTime = 0.1f;

	public float hitStunTimeMod = 0.8f;

	public AnimationCurve involuntaryVelocityControlCurve = new AnimationCurve();

	[Header("Model Info")]
	public float modelTurnSpeed = 7f;

	public float lookDirIntentionWeight = 0.7f;

	[Header("Jumping")]
	public float jumpForce = 6f;

	public float dashJumpForceMod = 1.3f;

	public float lateJumpTime = 0.17f;

	public float variableJumpTime = 0.2f;

	[Header("Hit React")]
	public float hitReactWallCheckDistance = 0.7f;

	public LayerMask hitReactWallCheckLayer;
}
