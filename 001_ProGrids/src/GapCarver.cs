/*
 * Sizes a NavMeshObstacle to fill the distance ahead of the object up to the nearest wall, so
 * navmesh agents route around that gap. While the object moves, it casts a forward ray of up to 10
 * units against _wallCheckLayer. On a hit, the obstacle is stretched along its local Z to the hit
 * point and set to carve; otherwise it is turned off.
 */
using UnityEngine;
using UnityEngine.AI;

public class GapCarver : EvreNix
{
    private bool _hasNavMeshObstacle;

    private NavMeshObstacle _navMeshObstacle;

    private bool _evenFrameRays;

    [SerializeField]
    private LayerMask _wallCheckLayer = (LayerMask)0;

    private Vector3 _initSize = Vector3.zero;

    [SerializeField]
    private Vector3 _edgeSize = Vector3.zero;

    private RaycastHit[] _hitInfos = new RaycastHit[20];

    private Vector3 _prevPosition = Vector3.zero;

    /// <summary>
    /// Fetches the NavMeshObstacle lazily and caches it, retrying the lookup while none has been
    /// found.
    /// </summary>
    public NavMeshObstacle GetNavMeshObstacle()
    {
        if (!_hasNavMeshObstacle)
        {
            _navMeshObstacle = GetComponent<NavMeshObstacle>();
            _hasNavMeshObstacle = (bool)_navMeshObstacle;
        }
        return _navMeshObstacle;
    }

    private void Awake()
    {
        // The result of WadeUtils.RSign decides whether this object casts on even frames only or
        // on every step.
        _evenFrameRays = WadeUtils.RSign() > 0f;
        _initSize = GetNavMeshObstacle().size;
    }

    private void FixedUpdate()
    {
        bool flag = Time.frameCount % 2 == 0;
        // With _evenFrameRays set, rays run only on even frame counts; otherwise they run every
        // physics step.
        if (flag || !_evenFrameRays)
        {
            // Skips the raycast while the object has not moved since the last cast.
            if (Vector3.Distance(_prevPosition, transform.position) > WadeUtils.EPSILON)
            {
                int num = Physics.RaycastNonAlloc(transform.position, transform.forward, _hitInfos, 10f, _wallCheckLayer, QueryTriggerInteraction.Ignore);
                _hitInfos[0] = _hitInfos.GetNearestTo(transform.position, num);
                if (num > 0 && (_hitInfos[0].point - transform.position).magnitude > 0.02f)
                {
                    GetNavMeshObstacle().enabled = true;
                    Vector3 vector = _hitInfos[0].point - transform.position;
                    // Example: a wall hit 4 units ahead puts the obstacle centre at z = 2 and its
                    // Z size at 4, before _edgeSize is added.
                    GetNavMeshObstacle().center = WadeUtils.SetZ(GetNavMeshObstacle().center, vector.magnitude / 2f);
                    GetNavMeshObstacle().size = WadeUtils.SetZ(_initSize, vector.magnitude);
                    GetNavMeshObstacle().size += _edgeSize;
                    GetNavMeshObstacle().carveOnlyStationary = false;
                    GetNavMeshObstacle().carving = true;
                }
                else
                {
                    GetNavMeshObstacle().enabled = false;
                    GetNavMeshObstacle().carving = false;
                }
            }
            _prevPosition = transform.position;
        }
    }
}
