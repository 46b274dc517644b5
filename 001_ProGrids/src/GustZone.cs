/*
 * Pushes everything inside its box along its local up axis each physics step, harder toward the
 * top of the box. Actor physics and plain rigidbodies reported by the two sensors each get the
 * push once per step, tracked in _affectedRBs. Sensed players that are not in the air state are
 * switched to it. A sound is started on enable and stopped on disable.
 */
using System.Collections.Generic;
using Fabric;
using UnityEngine;

[RequireComponent(typeof(ActorPhysicsSensor), typeof(RigidbodySensor), typeof(BoxCollider))]
public class GustZone : EvreNix
{
    private ActorPhysicsSensor _actorPhysicsSensor;

    private RigidbodySensor _rigidbodySensor;

    /// <summary>
    /// Rigidbodies already pushed this step. The list is cleared at the start of each step, so a
    /// body sensed by both sensors is pushed only once.
    /// </summary>
    private List<Rigidbody> _affectedRBs = new List<Rigidbody>();

    [SerializeField]
    private FloatRange _forceRange = new FloatRange(20f, 35f);

    private void Awake()
    {
        _actorPhysicsSensor = GetComponent<ActorPhysicsSensor>();
        _rigidbodySensor = GetComponent<RigidbodySensor>();
    }

    private void OnEnable()
    {
        GameSounds.PostEvent(GameSound.SFX_Misc_GustZone, base.gameObject);
    }

    private void FixedUpdate()
    {
        _affectedRBs.Clear();
        List<ActorPhysics> sensed = _actorPhysicsSensor.GetSensed();
        for (int i = 0; i < sensed.Count; i++)
        {
            ActorPhysics actorPhysics = sensed[i];
            // Several sensed actors may share one rigidbody, and only the first one pushes it.
            if (!_affectedRBs.Contains(actorPhysics.rigidbody))
            {
                EnactForces(actorPhysics.rigidbody);
            }
            PlayerPhysics playerPhysics = actorPhysics as PlayerPhysics;
            // This state check runs even when the rigidbody was already pushed this step.
            if ((bool)playerPhysics && !playerPhysics.IsInState(PhysicsStateType.Air))
            {
                playerPhysics.ChangeState(PhysicsStateType.Air, null);
            }
        }
        List<Rigidbody> sensed2 = _rigidbodySensor.GetSensed();
        for (int j = 0; j < sensed2.Count; j++)
        {
            if (!_affectedRBs.Contains(sensed2[j]))
            {
                EnactForces(sensed2[j]);
            }
        }
    }

    private void EnactForces(Rigidbody rb)
    {
        Vector3 vector = transform.InverseTransformPoint(rb.position);
        // t runs from 0 at the bottom face of the box to 1 at the top, clamped. Example: with a
        // box height of 4 and the body at local y = 1, t = 0.75, which picks a value three
        // quarters of the way from 20 to 35 under the default range.
        float t = Mathf.InverseLerp((0f - boxCollider.size.y) * 0.5f, boxCollider.size.y * 0.5f, vector.y);
        float num = _forceRange.Lerp(t);
        // Scaling by the fixed timestep applies the push as an acceleration added straight to
        // velocity, regardless of mass.
        rb.velocity += transform.up * num * Time.fixedDeltaTime;
        _affectedRBs.Add(rb);
    }

    private void OnDisable()
    {
        GameSounds.PostEvent(GameSound.SFX_Misc_GustZone, EventAction.StopSound, base.gameObject);
    }

    private void OnDrawGizmos()
    {
        Vector3 vector = transform.position + boxCollider.center;
        // Half the box height in world units, so the arrow spans from the bottom to the top of the
        // box.
        Vector3 vector2 = transform.up * boxCollider.size.y * 0.5f * transform.localScale.y;
        Vector3 pointerAtPoint = vector + vector2;
        Vector3 pointingTowardsPoint = vector - vector2;
        Gizmos.color = Color.magenta;
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube(boxCollider.center, boxCollider.size);
        GizmosImmediate.DrawArrow(pointingTowardsPoint, pointerAtPoint, null, 0f);
        Gizmos.color = Gizmos.color.SetA(0.1f);
        Gizmos.DrawCube(boxCollider.center, boxCollider.size);
    }
}
