/*
 * Moves its transform through the waypoints in order at a fixed speed. After the last waypoint it
 * either loops back to the first or disables itself.
 */
using UnityEngine;

public class MoveOnPath : EvreNix
{
    [SerializeField]
    private Transform[] _waypoints;

    [SerializeField]
    private bool _loop;

    [SerializeField]
    private float _speed = 5f;

    private int _currentWaypointIndex;

    private void Awake()
    {
        if (_waypoints.Length <= 0)
        {
            // Disabling here stops FixedUpdate from indexing an empty array.
            base.enabled = false;
        }
    }

    private void FixedUpdate()
    {
        Vector3 vector = _waypoints[_currentWaypointIndex].position - transform.position;
        // The step is capped at the remaining distance, so it never overshoots. Example: speed 5
        // and a 0.02 second step allow 0.1 units; with 0.05 left, it moves 0.05 and lands on the
        // waypoint.
        transform.position += vector.normalized * Mathf.Min(_speed * Time.deltaTime, vector.magnitude);
        if (Vector3.Distance(transform.position, _waypoints[_currentWaypointIndex].position) < WadeUtils.EPSILON)
        {
            _currentWaypointIndex++;
            if (_currentWaypointIndex >= _waypoints.Length)
            {
                if (_loop)
                {
                    _currentWaypointIndex = 0;
                }
                else
                {
                    base.enabled = false;
                }
            }
        }
    }
}
