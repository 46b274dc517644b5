/*
 * Moves a train along a looping Bezier spline that is sampled into a fixed array of points. Each
 * FixedUpdate the head advances a fixed distance along those points and its pose is added to a
 * bounded history. Each following piece copies a pose from further back in that history, so the
 * cars trail the head along the same path. Awake sets up collision ignores, samples the path,
 * places the head and prefills the history.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;

public class Train : EvreNix {
    [SerializeField]
    private BezierSpline _spline;
    [SerializeField]
    private CarryPlatform[] _trainPieces;
    [SerializeField]
    private float _moveSpeed = 5f;
    [Range(0, 1), SerializeField]
    private float _startLocation;
    [SerializeField]
    private int _pathIterations = 1000;
    [SerializeField]
    private int _tailPieceOffset = 20;
    [SerializeField]
    private Collider[] _collidersToIgnore;
    [SerializeField]
    private int _recentPoseCount = 100;
    private int _trainHeadIndex;
    private Vector3[] _pathPoints;
    private List<Vector3> _recentHeadPoses = new List<Vector3>();
    private List<Quaternion> _recentHeadRots = new List<Quaternion>();

    private void Awake() {
        // ignore collisions
        Collider[] trainColliders = GetComponentsInChildren<Collider>(true);
        for (int i = 0; i < trainColliders.Length; i++) {
            for (int j = 0; j < _collidersToIgnore.Length; j++) {
                Physics.IgnoreCollision(trainColliders[i], _collidersToIgnore[j]);
            }
        }

        // Only buildings that exist when Awake runs are covered.
        BreakableBuilding[] breakableBuildings = FindObjectsOfType<BreakableBuilding>();
        for (int i = 0; i < breakableBuildings.Length; i++) {
            Collider[] buildingColliders = breakableBuildings[i].GetComponentsInChildren<Collider>();
            for (int j = 0; j < buildingColliders.Length; j++) {
                for (int h = 0; h < trainColliders.Length; h++) {
                    Physics.IgnoreCollision(buildingColliders[j], trainColliders[h]);
                }
            }
        }

        _pathPoints = new Vector3[_pathIterations];
        for (int i = 0; i < _pathIterations; i++) {
            // t runs from 0 up to (N-1)/N; with 1000 samples the last point is at 0.999, and the
            // path wraps from there back to point 0.
            _pathPoints[i] = _spline.GetPoint((float)i / (float)_pathIterations);
        }

        // Example: a start location of 0.25 with 1000 samples gives index 250; the head is placed
        // there and the index moves on to 251 as its next target.
        _trainHeadIndex = (int)(((float)_pathIterations) * _startLocation);

        _trainPieces[0].transform.position = _pathPoints[_trainHeadIndex++];
        Vector3 forwardVector = _pathPoints[_trainHeadIndex] - _pathPoints[0];
        _trainPieces[0].transform.LookAt(_trainPieces[0].transform.position + forwardVector.normalized);

        // non head pieces follow head
        for (int i = 1; i < _trainPieces.Length; i++) {
            _trainPieces[i].transform.position = _trainPieces[0].transform.position;
            _trainPieces[i].transform.rotation = _trainPieces[0].transform.rotation;
            _trainPieces[i].transform.SetPositionAndRotation(_trainPieces[0].transform.position, _trainPieces[0].transform.rotation);
        }
        
        // because we sample the head pose we need to make sure we have chosen a starting point 
        // so we dont fallback on 0 for the head position and make the train catch up for a bit
        for (int i = 0; i < _recentPoseCount; i++) {
            CalculateNextPose();
        }
    }

    private void FixedUpdate() {

        CalculateNextPose();

        // set remaining pieces
        for (int i = 1; i < _trainPieces.Length; i++) {
            // Piece i copies the pose from _tailPieceOffset * i steps ago. With 100 poses and an
            // offset of 20, piece 1 reads index 79 and piece 2 index 59, while piece 5 would reach
            // -1 and is clamped to the oldest pose, 0.
            int followPoint = _recentHeadPoses.Count - 1 - (_tailPieceOffset * i);
            followPoint = Mathf.Clamp(followPoint, 0, _recentHeadPoses.Count - 1);
            _trainPieces[i].transform.SetPositionAndRotation(_recentHeadPoses[followPoint], _recentHeadRots[followPoint]);
        }
    }

    /// <summary>
    /// Advances the head one fixed step toward its target points, updates _trainHeadIndex, sets the
    /// head pose and records it in the history.
    /// </summary>
    private void CalculateNextPose() {
        
        int iters = _trainHeadIndex;
        
        Vector3 dirToTarget = _pathPoints[iters] - _trainPieces[0].transform.position;

        // Example: a speed of 5 with a 0.02 s fixed step gives 0.1 units to travel this step.
        float dist = _moveSpeed * Time.fixedDeltaTime;
        Vector3 nextPoint = Vector3.zero;
        while (true) {

            // do i need to get more points on the spline
            if (dirToTarget.magnitude < dist) {

                // get more points on the spline
                dist -= dirToTarget.magnitude;
                nextPoint = _pathPoints[iters++];
                if (iters > _pathPoints.Length - 1)
                    iters = 0;
                dirToTarget = _pathPoints[iters] - nextPoint;
            }
            else {

                // The final position is the head's current position plus a full step toward the
                // current target direction.
                Vector3 point = dirToTarget.normalized * _moveSpeed * Time.fixedDeltaTime;
                nextPoint = _trainPieces[0].transform.position + point;
                break;
            }
        }
        _trainHeadIndex = iters;

        int prevIndex = iters - 1;
        if (prevIndex < 0)
            prevIndex = _pathPoints.Length - 1;
        // Facing follows the path segment that ends at the target point, wrapping to the last
        // sample when the target is index 0.
        Vector3 pathDir = _pathPoints[iters] - _pathPoints[prevIndex];

        _trainPieces[0].transform.SetPositionAndRotation(nextPoint, Quaternion.LookRotation(pathDir, Vector3.up));

        _recentHeadPoses.Add(_trainPieces[0].transform.position);
        _recentHeadRots.Add(_trainPieces[0].transform.rotation);
        // Oldest entries are dropped first, keeping both lists the same length and at most
        // _recentPoseCount long.
        while (_recentHeadPoses.Count > _recentPoseCount) {
            _recentHeadPoses.RemoveAt(0);
            _recentHeadRots.RemoveAt(0);
        }
    }

    private void OnDrawGizmosSelected() {
        // Samples exist only after Awake, so nothing is drawn before the scene runs.
        if (_pathPoints != null) {
            for (int i = 0; i < _pathPoints.Length; i++)
                Gizmos.DrawSphere(_pathPoints[i], 0.03f);
        }
    }
}
