/*
 * Drives a rover that follows a nav mesh toward the first human player its sensor picks up,
 * reaches its IK arm toward that player and snaps its claws. Update chooses the target and sets
 * _targetArmPos and _playerTargetDist. FixedUpdate moves the rigidbody along the agent's path,
 * then animates the claws, wheels and front axle, settles the chassis on ground found by five
 * downward rays, and eases the arm's IK goal. Steering and wheel spin compare against _prevRight
 * and _prevPos, so those are refreshed only at the end of each FixedUpdate.
 */
using System.Collections.Generic;
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.AI;

public class MoonRover : EvreNix
{
    private bool _hasArmIK;
    private CCDIK _armIK;
    private NavMeshAgent _navAgent;
    private PlayerPhysicsSensor _playerPhysicsSensor;

    [SerializeField] private float _pathCooldownTime = 0.5f;
    private float _lastPathTime;
    [SerializeField] private Transform _chassis;
    [SerializeField] private Transform _frontAxlePivot;
    [SerializeField] private float _frontTireMaxAngle = 5f;
    [SerializeField] private float _tireRotateSpeed = 5f;
    [SerializeField] private Transform[] _tires;
    [SerializeField] private Transform _topClaw;
    [SerializeField] private Transform _bottomClaw;
    private float _playerTargetDist;
    [SerializeField] private float _maxArmDist = 1f;
    [SerializeField] private float _armMoveSpeed = 5f;
    private Vector3 _targetArmPos = Vector3.zero;

    /// <summary>
    /// Probe points in the rover's local space: four corners and the centre, used to sample the
    /// ground under the chassis.
    /// </summary>
    private Vector3[] _groundHitOffsets = new Vector3[]
    {
        new Vector3(-0.3f, 0f, 0.4f),
        new Vector3(0.3f, 0f, 0.4f),
        new Vector3(0f, 0f, 0f),
        new Vector3(-0.3f, 0f, -0.4f),
        new Vector3(0.3f, 0f, -0.4f),
    };
    [SerializeField] private Vector3 _defaultArmOffset = new Vector3(0f, 0.5f, 0.2f);
    [SerializeField] private float _oscillateDist = 0.3f;
    [SerializeField] private float _oscillateSpeedRange = 2f;
    private Vector3 _armLifeRandomSpeed = Vector3.zero;
    [SerializeField] private float _groundOffset = 0.4f;
    [SerializeField] private LayerMask _groundHitLayer = 0;
    [SerializeField] private float _maxClawAngle = 30f;
    [SerializeField] private FloatRange _clawSpeed = new FloatRange(2f, 7f);
    private Vector3 _prevRight = Vector3.zero;
    private Vector3 _prevPos = Vector3.zero;

    /// <summary>
    /// Shared hit buffer for the non-allocating raycasts; each probe can record at most ten hits.
    /// </summary>
    private RaycastHit[] _groundHits = new RaycastHit[10];

    /// <summary>
    /// Caches the child CCDIK. The cached flag uses Unity's object-to-bool conversion, so if no
    /// CCDIK is found the search runs again on the next call.
    /// </summary>
    private CCDIK GetArmIK()
    {
        if (!_hasArmIK)
        {
            _armIK = GetComponentInChildren<CCDIK>();
            _hasArmIK = _armIK;
        }
        return _armIK;
    }

    private void Awake()
    {
        _navAgent = GetComponent<NavMeshAgent>();
        _playerPhysicsSensor = GetComponentInChildren<PlayerPhysicsSensor>();
        // Each wobble axis gets its own speed in [0, _oscillateSpeedRange), so the arm's idle
        // motion differs between rovers.
        _armLifeRandomSpeed = new Vector3(Random.value, Random.value, Random.value) * _oscillateSpeedRange;
    }

    private void OnEnable()
    {
        _targetArmPos = transform.TransformPoint(_defaultArmOffset);
        _prevRight = transform.forward;
        _prevPos = transform.position;
        // The agent still plans and advances nextPosition, but it no longer moves the transform;
        // FixedUpdate moves the rigidbody toward nextPosition instead.
        _navAgent.updatePosition = false;
    }

    private void Update()
    {
        int playerSensedCount = _playerPhysicsSensor.GetSensed().Count;
        if (playerSensedCount > 0)
        {
            Player player = null;
            List<PlayerPhysics> sensed = _playerPhysicsSensor.GetSensed();
            for (int i = 0; i < sensed.Count; i++)
            {
                // Takes the first sensed entry whose player is human and ignores the rest.
                if (sensed[i].GetPlayer().GetInfo().IsHuman())
                {
                    player = sensed[i].GetPlayer();
                    break;
                }
            }

            if (player)
            {
                Vector3 targetPos = player.GetPhysics().transform.position;
                // Limits path requests to one per _pathCooldownTime seconds (0.5 by default) while
                // the player keeps moving.
                if (Time.time - _lastPathTime > _pathCooldownTime)
                {
                    _navAgent.SetDestination(targetPos);
                    _lastPathTime = Time.time;
                }

                Vector3 sausagePos = player.GetPhysics().GetSausage().transform.position;
                // This value is the input to _clawSpeed.Lerp in UpdateClaws, so the player's
                // distance sets how fast the claws snap.
                _playerTargetDist = (sausagePos - transform.position).magnitude * 2f;
                _targetArmPos = sausagePos;
                return;
            }
        }

        // With no human sensed, the arm goes back to its rest point in front of the rover and the
        // claw input is fixed at 2.
        _targetArmPos = transform.TransformPoint(_defaultArmOffset);
        _playerTargetDist = 2f;
    }

    private void FixedUpdate()
    {
        if (_navAgent.enabled)
        {
            // The rigidbody eases toward the agent's position instead of jumping to it. Inside
            // FixedUpdate, Time.deltaTime is the fixed step; at 0.02 s it closes 20% of the gap
            // each step.
            rigidbody.MovePosition(Vector3.Lerp(transform.position, _navAgent.nextPosition, Time.deltaTime * 10f));
        }

        UpdateClaws();
        UpdateAxlePoses();
        UpdateGroundAligment();
        UpdateArmPose();

        _prevRight = transform.right;
        _prevPos = transform.position;
    }

    private void UpdateClaws()
    {
        // Claws open and close between 0 and _maxClawAngle. The two claws turn in opposite
        // directions around local X.
        float angle = Mathf.Abs(Mathf.Sin(Time.time * _clawSpeed.Lerp(_playerTargetDist) * Mathf.PI)) * _maxClawAngle;
        _topClaw.localEulerAngles = Vector3.right * -angle;
        _bottomClaw.localEulerAngles = Vector3.right * angle;
    }

    private void UpdateAxlePoses()
    {
        // Spin comes only from horizontal displacement since the last physics step, so vertical
        // bobbing does not turn the wheels.
        Vector3 velocity = (transform.position - _prevPos).SetY(0f);

        float speed = velocity.magnitude;
        if (speed > Mathf.Epsilon)
        {
            for (int i = 0; i < _tires.Length; i++)
            {
                _tires[i].transform.localRotation *= Quaternion.Euler(speed * _tireRotateSpeed, 0f, 0f);
            }
        }

        // The current forward is compared with the previous right vector. This gives a value in
        // [-1, 1] that is positive when the rover turned right, and it is scaled to at most
        // _frontTireMaxAngle.
        float steerDir = Vector3.Dot(transform.forward, _prevRight);
        Vector3 localAngle = _frontAxlePivot.localEulerAngles;
        // localEulerAngles comes back in [0, 360). Wrapping it to a signed angle stops the Lerp
        // from sweeping the long way; for example, 355 becomes -5 before easing toward the steer
        // angle.
        if (localAngle.y > 180f)
        {
            localAngle.y -= 360f;
        }
        else if (localAngle.y < -180f)
        {
            localAngle.y += 360f;
        }

        localAngle.y = Mathf.Lerp(localAngle.y, (steerDir * _frontTireMaxAngle), Time.deltaTime * 7f);
        _frontAxlePivot.localEulerAngles = localAngle;
    }

    private void UpdateGroundAligment()
    {
        int hitCount = 0;
        int groundedCount = 0;
        Vector3 alignPoint = Vector3.zero;
        Vector3 alignNormal = Vector3.zero;


        // Each probe adds a fifth of its hit point and normal.
        float weight = 1f / _groundHitOffsets.Length;
        for (int i = 0; i < _groundHitOffsets.Length; i++)
        {
            // Rays start 0.5 above each probe and reach 2 units down, so they find ground from 0.5
            // above to 1.5 below the probe.
            Vector3 rayStart = transform.TransformPoint(_groundHitOffsets[i]) + Vector3.up * 0.5f;
            hitCount = Physics.RaycastNonAlloc(rayStart, Vector3.down, _groundHits, 2f, _groundHitLayer);
            if (hitCount > 0)
            {
                RaycastHit nearest = _groundHits.GetNearestTo(rayStart, hitCount);

                Gizmos.color = Color.white;
                GizmosImmediate.DrawLine(nearest.point, nearest.point + nearest.normal);
                GizmosImmediate.DrawSphere(nearest.point, 0.05f);

                alignPoint += nearest.point * weight;
                alignNormal += nearest.normal * weight;
                groundedCount++;
            }
        }

        // Rescales the sums so only the probes that hit make up the average.
        if (groundedCount > 0)
        {
            // Example: if 3 of 5 probes hit, rescale is 5/3, which turns each 0.2 weight into 1/3.
            float rescale = _groundHitOffsets.Length / (float)groundedCount;
            alignPoint *= rescale;
            alignNormal *= rescale;
        }

        Gizmos.color = Color.red;
        GizmosImmediate.DrawLine(alignPoint, alignPoint + alignNormal);
        GizmosImmediate.DrawSphere(alignPoint, 0.05f);

        if (groundedCount > 0)
        {
            // Lifts the chassis off the averaged ground point along the averaged normal by
            // _groundOffset.
            alignPoint += alignNormal * _groundOffset;
        }
        else
        {
            // With no ground under any probe, the chassis eases back to the rover's own position
            // and stands upright.
            alignPoint = transform.position;
            alignNormal = Vector3.up;
        }

        GizmosImmediate.DrawSphere(alignPoint, 0.05f);

        Quaternion alignRotatoin = _chassis.rotation;
        // Faces the rover's forward with the ground normal as up. The yaw is then replaced with
        // the rover's own yaw, so the ground only sets the chassis pitch and roll.
        alignRotatoin = Quaternion.LookRotation(transform.forward, alignNormal);
        Vector3 eulerAngles = alignRotatoin.eulerAngles;
        eulerAngles.y = transform.eulerAngles.y;
        alignRotatoin.eulerAngles = eulerAngles;

        Vector3 chassisNewPos = Vector3.Lerp(_chassis.position, alignPoint, Time.deltaTime * 12f);
        Quaternion chassisNewRot = Quaternion.Lerp(_chassis.rotation, alignRotatoin, Time.deltaTime * 12f);

        _chassis.SetPositionAndRotation(chassisNewPos, chassisNewRot);
    }

    private void UpdateArmPose()
    {
        Vector3 wobbleOffset = Vector3.zero;
        wobbleOffset.x = Mathf.Cos(Time.time * _armLifeRandomSpeed.x);
        wobbleOffset.y = Mathf.Sin(Time.time * _armLifeRandomSpeed.y);
        wobbleOffset.z = Mathf.Sin(Time.time * _armLifeRandomSpeed.z);
        // The target is clamped to within _maxArmDist of the rover origin, and the wobble is then
        // added in the rover's local axes with each axis within ±_oscillateDist.
        Vector3 tgt = transform.position + Vector3.ClampMagnitude(_targetArmPos - transform.position, _maxArmDist);
        tgt += transform.TransformVector(_oscillateDist * wobbleOffset);
        Vector3 dir = tgt - GetArmIK().solver.IKPosition;
        // Moves a fraction Time.deltaTime * _armMoveSpeed of the remaining gap (10% at 0.02 s and
        // speed 5). The Min stops it from passing the target if that fraction goes over 1.
        float dist = Mathf.Min(dir.magnitude, Time.deltaTime * _armMoveSpeed * dir.magnitude);
        GetArmIK().solver.IKPosition += dir.normalized * dist;
    }

    /// <summary>
    /// Repeats UpdateArmPose's target maths to draw the current IK goal in red and the wobbling
    /// target in green.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red.SetA(0.3f);
        Gizmos.DrawSphere(GetArmIK().solver.IKPosition, 0.3f);

        Vector3 wobbleOffset = Vector3.zero;
        wobbleOffset.x = Mathf.Cos(Time.time * _armLifeRandomSpeed.x);
        wobbleOffset.y = Mathf.Sin(Time.time * _armLifeRandomSpeed.y);
        wobbleOffset.z = Mathf.Sin(Time.time * _armLifeRandomSpeed.z);
        Vector3 tgt = transform.position + Vector3.ClampMagnitude(_targetArmPos - transform.position, _maxArmDist);
        tgt += transform.TransformVector(_oscillateDist * wobbleOffset);
        Gizmos.color = Color.green.SetA(0.3f);
        Gizmos.DrawSphere(tgt, 0.3f);
    }
}
