/*
 * Inspector-serialized tuning for the ActorPhysics ground check, plus a distance at which
 * navigation treats a node as reached.
 */
using System;
using UnityEngine;

[Serializable]
public class ActorVars
{
    #region Ground Check

    [Header("Ground Check")]
    public float groundCheckRadius = 0.15f;
    public float groundCheckOriginHeightOffset = 0.075f;
    public float groundCheckDistance = 0.1f;
    public LayerMask groundCheckRayLayer;
    public LayerMask groundCheckSphereLayer;
    public float groundCheckDelayTime = 0.15f;

    #endregion Ground Check

    public float navMinDistanceToNode = 0.1f;
}
