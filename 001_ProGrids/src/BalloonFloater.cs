/*
 * Makes a balloon trail a rigidbody a few physics steps behind it and bob on a sine wave above it.
 * It draws a straight string from the balloon to the target and pushes the target upward while
 * ground lies within reach below. Each FixedUpdate first moves the balloon toward the oldest
 * recorded target position. It then trims the history to the lag length and raycasts for ground,
 * and finally records the target's current position and rotation. Without a target, Start disables
 * the component; FixedUpdate instead destroys the object.
 */
using System.Collections.Generic;
using UnityEngine;

public class BalloonFloater : EvreNix
{
    [SerializeField]
    private Rigidbody _followTarget;
    [SerializeField]
    private float _heightOffset = 0.5f;
    [SerializeField]
    private float _floatOffsetScale = 5f;
    private float _floatOffset;
    [SerializeField]
    private float _floatSpeed = 0.5f;
    [SerializeField]
    private float _floatHeight = 0.3f;

    private List<Vector3> _recentTargetPoses = new List<Vector3>();
    private List<Quaternion> _recentTargetRots = new List<Quaternion>();
    [SerializeField]
    private int _targetFollowLagFrames = 4;
    [SerializeField]
    private float _moveSpeed = 0.1f;

    private LineRenderer _stringLine;
    [SerializeField]
    private int _numStringPositions = 10;
    private Vector3[] _stringPositions;
    
    [SerializeField]
    private float _floatForce = 5f;
    [SerializeField]
    private float _groundCheckDist = 2f;
    [SerializeField]
    private LayerMask _groundCheckLayer = new LayerMask();
    private Collider _followCollider;

    //*******************************************************************************
    // INITIALIZATION
    //*******************************************************************************

    private void Start()
    {
        // Random phase from 0 to _floatOffsetScale, so balloons spawned together do not bob in
        // sync.
        _floatOffset = Random.value * _floatOffsetScale;
        _stringLine = GetComponent<LineRenderer>();
        // The string point count is fixed here; changing the field later does not resize the
        // array.
        _stringPositions = new Vector3[ _numStringPositions ];
        _stringLine.positionCount = _stringPositions.Length;

        if ( !_followTarget )
            this.enabled = false;
        else
            _followCollider = _followTarget.GetComponentInChildren<Collider>();
    }

    public void SetFollowTarget( Rigidbody inFollowTarget )
    {
        _followTarget = inFollowTarget;
        _followCollider = _followTarget.GetComponent<Collider>();
        this.enabled = true;
    }
    
    //*******************************************************************************
    // UPDATE
    //*******************************************************************************

    private void FixedUpdate()
    {
        if ( _followTarget  )
        {
            // Following the oldest recorded position delays the balloon by about
            // _targetFollowLagFrames physics steps; on the first step it falls back to the live
            // position.
            Vector3 followPos = _recentTargetPoses.Count > 0 ?
                _recentTargetPoses.First() : _followTarget.position;
            Vector3 toBalloonPos = followPos + Vector3.up * _heightOffset;
            toBalloonPos.y +=  Mathf.Sin ( ( Time.time + _floatOffset ) * _floatSpeed ) * _floatHeight;
            Vector3 toBalloon = toBalloonPos - this.transform.position;

            // The step grows with squared distance: 2 units away, with speed 0.1 and a 0.02 s
            // step, move is 0.1 × 0.02 × 4 = 0.008. Large gaps therefore close quickly, and the
            // balloon eases in when near.
            float move = _moveSpeed * Time.deltaTime * toBalloon.sqrMagnitude;
            this.transform.position += toBalloon.normalized * move;
            
            UpdateString( toBalloonPos );
            
            // delayed follow from target
            while ( _recentTargetPoses.Count > _targetFollowLagFrames )
            {
                // Both history lists are trimmed together, so their indices stay paired.
                _recentTargetPoses.RemoveAt( 0 );
                _recentTargetRots.RemoveAt( 0 );
            }

            // float balloon
            _followCollider.enabled = false;
            // The target's own collider is turned off around this ray so the downward cast from
            // its position cannot hit it. Lift is added only while ground is within
            // _groundCheckDist, so the target hovers instead of climbing without limit.
            if ( Physics.Raycast( _followTarget.position, -Vector3.up,
                _groundCheckDist, (int)_groundCheckLayer.value ) )
                _followTarget.velocity += Vector3.up * _floatForce * Time.deltaTime;
            _followCollider.enabled = true;
            
            // record position and rotation
            _recentTargetPoses.Add( _followTarget.position );
            _recentTargetRots.Add( _followTarget.rotation );
        }
        else
            Destroy( this.gameObject );
    }
    
    //*******************************************************************************
    // MISC
    //*******************************************************************************
    
    private void UpdateString( Vector3 targetPos )
    {
        if ( _stringPositions.Length != _stringLine.positionCount )
            _stringLine.positionCount = _stringPositions.Length;

        var toTarget = _followTarget.position - transform.position;
        int lastIdx = _stringPositions.Length - 1;
        for ( int i = 0; i < _stringPositions.Length; i++ )
            _stringPositions[ i ] = transform.position + toTarget.normalized * i * toTarget.magnitude / lastIdx; 
        _stringLine.SetPositions( _stringPositions );
    }
}
