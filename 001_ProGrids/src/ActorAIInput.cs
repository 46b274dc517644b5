/*
 * Base class for AI input. Subclasses write _leftStickVec, and GetLeftStick returns it unchanged
 * whatever cameraRelative is. Start creates the NavMeshPath, so it must run before GetMoveTarget
 * reads that path's corners into a fixed 20-slot buffer.
 */
using UnityEngine;
using UnityEngine.AI;

public class ActorAIInput : ActorInput  {
    protected NavMeshPath _navMeshPath;
    protected Vector3? _lastValidTargetPos;
    protected Vector3[] _navMeshCorners = new Vector3[20];
    protected Vector3 _targetLeftStickVec = Vector3.zero;

    protected Vector2 _leftStickVec = Vector2.zero;

    public override Vector2 GetLeftStick(bool cameraRelative) {
        return _leftStickVec;
    }

    protected virtual void Start() {
        _navMeshPath = new NavMeshPath();
    }

    public virtual void Reset() {
        _leftStickVec = Vector2.zero;
    }

    /// <summary>
    /// Returns the first corner after corner 0 that lies farther than navMinDistanceToNode from
    /// corner 0, so corners hugging the start are skipped. With fewer than two corners, or none far
    /// enough, targetPos comes back unchanged. At most 20 corners are considered.
    /// </summary>
    protected Vector3 GetMoveTarget(Vector3 targetPos) {
        _navMeshPath.GetCornersNonAlloc(_navMeshCorners);
        int numCorners = _navMeshPath.GetCornersNonAlloc(_navMeshCorners);
        if (numCorners >= 2) {
            for (int i = 1; i < numCorners; i++) {
                if ((_navMeshCorners[0] - _navMeshCorners[i]).magnitude > Tweakables.Player.navMinDistanceToNode) {
                    targetPos = _navMeshCorners[i];
                    break;
                }
            }
        }

        return targetPos;
    }

    protected virtual void OnDrawGizmos() {
        if (_navMeshPath == null) {
            return;
        }

        for (int i = 0; i < _navMeshPath.corners.Length; i++) {
            // The colour fades from green at the first corner toward red at the last, so the
            // drawing shows the order of the path.
            Gizmos.color = Color.Lerp(Color.green, Color.red, (float)i / _navMeshPath.corners.Length);
            Gizmos.DrawSphere(_navMeshPath.corners[i], 0.5f);
            if (i > 0) {
                Gizmos.DrawLine(_navMeshPath.corners[i], _navMeshPath.corners[i - 1]);
            }
        }
    }
}
