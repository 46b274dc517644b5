/*
 * Base for ball critters that walk on a NavMesh. It exposes ground-probe settings that physics
 * states read: ray start at the rigidbody's centre of mass, probe distance and layer, NavMesh
 * attach radius and return duration. ReturnToNavMeshRoutine eases the rigidbody from its ball pose
 * onto the nearest NavMesh point over _fromBallTime. It samples around _groundCheckHits[0], so
 * that buffer must have been filled by an earlier raycast. Gizmos draw the agent's current path.
 */
using System.Collections;
using LinqTools;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;

public abstract class GroundBallCritter : BallCritter
{
    /// <summary>
    /// Caches whether a NavMeshAgent was found; a failed lookup is retried on the next call.
    /// </summary>
    private bool _hasNavMeshAgent;

    [SerializeField]
    [Header("Ground Recover")]
    private float _groundCheckDistance = 1.5f;

    [SerializeField]
    protected LayerMask _groundCheckLayer;

    [SerializeField]
    [FormerlySerializedAs("_exitBallTime")]
    private float _fromBallTime = 0.7f;

    [SerializeField]
    protected float _maxNavMeshAttachDist = 0.5f;

    protected RaycastHit[] _groundCheckHits = new RaycastHit[10];
    protected NavMeshHit _navHit = new NavMeshHit();

    protected NavMeshAgent _navMeshAgent;
    private Vector3[] _navMeshCorners = new Vector3[10];

    protected WaitForFixedUpdate _waitForFixedUpdate;

    protected override void Awake()
    {
        base.Awake();
        _waitForFixedUpdate = new WaitForFixedUpdate();
    }

    public NavMeshAgent GetNavAgent()
    {
        if (!_hasNavMeshAgent)
        {
            _navMeshAgent = GetComponent<NavMeshAgent>();
            _hasNavMeshAgent = _navMeshAgent;
        }
        return _navMeshAgent;
    }

    public float GetGroundCheckDistance()
    {
        return _groundCheckDistance;
    }

    public LayerMask GetGroundCheckLayer()
    {
        return _groundCheckLayer;
    }

    public float GetFromBallTime()
    {
        return _fromBallTime;
    }

    public float GetMaxNavMeshAttachDist()
    {
        return _maxNavMeshAttachDist;
    }

    public Vector3 GetGroundRayStartPos()
    {
        return rigidbody.worldCenterOfMass;
    }

    public IEnumerator ReturnToNavMeshRoutine()
    {
        // Area mask 1 limits sampling to NavMesh area 0; if no point lies within
        // _maxNavMeshAttachDist, the routine ends without moving.
        if (NavMesh.SamplePosition(_groundCheckHits[0].point, out _navHit, _maxNavMeshAttachDist, 1))
        {
            Vector3 startPos = transform.position;
            Quaternion startRot = transform.rotation;
            // Flattening forward keeps the heading but stands the body upright; if it faces
            // straight up or down, the current rotation is kept.
            Vector3 lookDir = WadeUtils.SetY(transform.forward, 0).normalized;
            Quaternion endRot = lookDir == Vector3.zero ? transform.rotation : Quaternion.LookRotation(lookDir, Vector3.up);
            float timer = 0f;
            while (timer < _fromBallTime)
            {
                timer += Time.fixedDeltaTime;
                float alpha = timer / _fromBallTime;
                rigidbody.rotation = Quaternion.Lerp(startRot, endRot, alpha);
                // The target is the NavMesh point raised by the agent's baseOffset, and Lerp
                // clamps alpha once the timer passes _fromBallTime.
                rigidbody.position = Vector3.Lerp(startPos, _navHit.position + Vector3.up * GetNavAgent().baseOffset, alpha);
                yield return _waitForFixedUpdate;
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (GetNavAgent() && GetNavAgent().enabled)
        {
            // Fills up to ten corners; slots past the path's end keep earlier values.
            GetNavAgent().path.GetCornersNonAlloc(_navMeshCorners);
            // Treats corners at the world origin as empty slots and counts the rest.
            int numCorners = _navMeshCorners.Where(c => c.magnitude > WadeUtils.EPSILON).Count();
            for (int i = 0; i < numCorners; i++)
            {
                // The first segment runs from the critter to the first corner.
                if (i == 0)
                {
                    Gizmos.DrawLine(transform.position, _navMeshCorners[i]);
                }
                else
                {
                    Gizmos.DrawLine(_navMeshCorners[i - 1], _navMeshCorners[i]);
                }
                Gizmos.DrawSphere(_navMeshCorners[i], 0.3f);
            }
        }
    }
}
