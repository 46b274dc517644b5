/*
 * Carries a player back to a spawn point. RespawnPlayer switches the player into the Respawn
 * physics state and starts a routine that flies a team-coloured trail along a four-point spline to
 * the spawn point. On arrival the routine shows the bubble over the player, scales the player up
 * with colliders off, and flashes the bubble as a warning. FinishSpawn runs when the hover time
 * runs out, or earlier when something collides with the bubble during the Respawn state. It stops
 * the coroutines, restores colliders, puts the player in the Air state, swaps an NPC input for
 * manual or AI input, and recycles the bubble. OnEnable resets per-use state because pooled
 * bubbles are reused.
 */
using System.Collections.Generic;
using UnityEngine;

//*******************************************************************************
// RESPAWN BUBBLE
// player is like a fart and turns into a bubble that carries them to a respawn point
// (player touches bubble = they respawn)
//*******************************************************************************
public class RespawnBubble : EvreNix
{
    //*******************************************************************************
    // PROPERTIES
    //*******************************************************************************
    
    [SerializeField]
    private Transform _bubbleRoot;
    private Animator _bubbleAnim;

    [SerializeField]
    private ParticleSystem _trailVFX;
    private Transform _trailShadow;
    
    private GoSpline _flySpline;
    private List<Vector3> _splinePoints = new List<Vector3>();
    
    [SerializeField]
    private float _spawnPointOffset = 2f;

    [SerializeField]
    private float _flyToSpawnTime = 3f;
    
    [SerializeField]
    private float _controlledHoverTime = 5f;

    [SerializeField]
    private float _playerHeightOffset = 0.4f;

    [SerializeField]
    private float _scaleUpTime = .3f;

    [SerializeField]
    private AnimationCurve _scaleUpCurve = new AnimationCurve();
    
    /// <summary>
    /// One cached yield instruction is reused by both fixed-step loops instead of allocating a new
    /// one each step.
    /// </summary>
    private WaitForFixedUpdate _waitForFixedUpdate = new WaitForFixedUpdate();

    private Coroutine _respawnRoutine;
    private Coroutine _flashBubbleRoutine;
    private Coroutine _scaleUpRoutine;

    private Player _spawningPlayer;
    /// <summary>
    /// Guards FinishSpawn so a collision and the hover timeout cannot both run it.
    /// </summary>
    private bool _finishedSpawn;

    private Collider[] _playerColliders;
    /// <summary>
    /// Saved enabled flags, collider entries first; FinishSpawn reads rigidbody flags starting at
    /// index _playerColliders.Length.
    /// </summary>
    private List<bool> _prevEnabled = new List<bool>();
    
    private List<Rigidbody> _playerRBs = new List<Rigidbody>();

    [SerializeField]
    private float _warningTime = 3f;

    [SerializeField]
    private float _sineRampSpeed = 5f;
    
    private Gradient _colorGradient = new Gradient();
    /// <summary>
    /// Two colour keys and two alpha keys, refilled on every respawn.
    /// </summary>
    private GradientColorKey[] _colorKeys = new GradientColorKey[2];
    private GradientAlphaKey[] _alphaKeys = new GradientAlphaKey[2];
    
    //*******************************************************************************
    // INITIALIZATION
    //*******************************************************************************

    public Coroutine GetScaleUpRoutine() { return _scaleUpRoutine; }
    
    private void OnEnable()
    {
        // Pooled bubbles are enabled again after Recycle, so scale, coroutine handles and the
        // finished flag are reset for a fresh run.
        transform.localScale = Vector3.one;
        _flashBubbleRoutine = null;
        _respawnRoutine = null;
        _scaleUpRoutine = null;
        _finishedSpawn = false;
    }
    
    private void Awake()
    {
        _trailShadow = _trailVFX.transform.GetChild(0);
        _bubbleAnim = GetComponentInChildren<Animator>();

        // Four control points: start, two curve points and the spawn target; the spline is created
        // once over this list, and the entries are overwritten in place later.
        for ( int i = 0; i < 4; i++ )
            _splinePoints.Add( Vector3.zero );
        _flySpline = new GoSpline(_splinePoints, false);
    }

    //*******************************************************************************
    // EVENTS
    //*******************************************************************************
    
    public void RespawnPlayer( Player player, SpawnPoint spawnPoint )
    {
        // Restarting cancels a run already in progress on this bubble, so two routines never move
        // it at once.
        if ( _respawnRoutine != null )
            StopCoroutine(_respawnRoutine);
        _spawningPlayer = player;
        _respawnRoutine = StartCoroutine( RespawnPlayerRoutine( spawnPoint ) );
    }

    public void FinishSpawn()
    {
        // prevent collision / trigger from calling this method more than once
        if (_finishedSpawn)
            return;
        
        _finishedSpawn = true;

        // respawned player at spawnBubblePos so start falling
        if ( _spawningPlayer )
        {
            // stop scale up coroutine if it was called early from collision event
            if (_respawnRoutine != null)
                StopCoroutine(_respawnRoutine);
            // If scale-up is still running, the colliders were disabled and not yet restored, so
            // their saved flags are put back here.
            if ( _scaleUpRoutine != null )
            {
                StopCoroutine( _scaleUpRoutine );
                for ( int i = 0; i < _playerColliders.Length; i++ )
                    _playerColliders[ i ].enabled = _prevEnabled[ i ];
                for ( int i = 0; i < _playerRBs.Count; i++ )
                    _playerRBs[ i ].isKinematic = _prevEnabled[ i + _playerColliders.Length ];
                _bubbleAnim.SetBool("Idle", true);

            }
             
            if (_flashBubbleRoutine != null)
                StopCoroutine( _flashBubbleRoutine );
            _respawnRoutine = null;
            _scaleUpRoutine = null;
            _flashBubbleRoutine = null;
            
            // The player is moved to a local and the field cleared first, so later collisions find
            // no spawning player and do not call FinishSpawn again.
            var player = _spawningPlayer;
            _spawningPlayer = null;
            
            player.GetPhysics().transform.SetParent( null );
            player.GetPhysics().transform.localScale = Vector3.one;
            player.GetPhysics().GetBody().enabled = false;
            player.GetPhysics().GetBody().enabled = true;
            player.GetPhysics().ChangeState( PhysicsStateType.Air );
            
            // if player is still using a PlayerNPCInput, since they're no longer
            // in "Respawning" state any more, swap back to PlayerManualInput/AIOverworld
            if ( player.GetInput() is PlayerNPCInput )
            {
                // The four lens settings are read before the NPC input is destroyed, then applied
                // to the replacement input, so control settings carry over.
                var fullControlLens = player.GetInput().fullControlLens;      
                var topControlLens = player.GetInput().topControlLens;      
                var bottomControlLens = player.GetInput().bottomControlLens;      
                var flipSticksLens = player.GetInput().flipSticksLens;      
                Destroy( player.GetInput() );
                PlayerInput newInput =  player.GetInfo().IsHuman()
                    ? player.GetPhysics().AddComponent<PlayerManualInput>()
                    : player.GetPhysics().AddComponent<PlayerAIOverworld>();
                newInput.fullControlLens = fullControlLens;
                newInput.topControlLens = topControlLens;
                newInput.bottomControlLens = bottomControlLens;
                newInput.flipSticksLens = flipSticksLens;
            }
        }
        
        // recycle self
        gameObject.Recycle( );
    }

    //*******************************************************************************
    // GENERAL
    //*******************************************************************************

    private System.Collections.IEnumerator RespawnPlayerRoutine( SpawnPoint spawnPoint )
    {
        // Starts from the player's position; the Respawn state receives this bubble through its
        // params.
        transform.position = _spawningPlayer.transform.position;
        _spawningPlayer.GetPhysics().ChangeState( PhysicsStateType.Respawn,
            new PlayerRespawnStateParams( this ) );

        // change color
        var colorOverLifetime = _trailVFX.colorOverLifetime;
        var colorLifeGradient = colorOverLifetime.color;
        colorLifeGradient.mode = ParticleSystemGradientMode.Gradient;
        colorOverLifetime.color = colorLifeGradient;
        // The trail fades from the team colour to a tint 0.3 lighter, with alpha 0.15 at 30% of
        // particle lifetime down to 0 at the end.
        _colorKeys[ 0 ].color = Tweakables.Common.GetTeamColor( _spawningPlayer.GetInfo().teamID );
        _colorKeys[ 0 ].time = 0f;
        _colorKeys[ 1 ].color = _colorKeys[ 0 ].color + Color.white * 0.3f;
        _colorKeys[1].time = 1f;
        _alphaKeys[0].alpha = 0.15f;
        _alphaKeys[0].time = 0.3f;
        _alphaKeys[1].alpha = 0f;
        _alphaKeys[1].time = 1f;
        
        _colorGradient.SetKeys( _colorKeys, _alphaKeys );
        colorOverLifetime.color = _colorGradient;
        
        _trailShadow.gameObject.SetActive(true);
        _trailVFX.Play();
        
        // hide bubble since only trail VFX remains
        _bubbleRoot.gameObject.SetActive(false);
        
        // spline-based movement from current position to spawn point
        var respawnPos = spawnPoint.transform.position + Vector3.up * _spawnPointOffset;
        var toRespawn = respawnPos - transform.position;
        // The range spans from half the travel distance behind the start to half beyond the
        // target, leaving room for curved paths.
        var spawnRange = new Vec3Range( transform.position - toRespawn * 0.5f, respawnPos + toRespawn * 0.5f );
        _splinePoints[ 0 ] = transform.position;
        _splinePoints[ 1 ] = spawnRange.Random;
        // Overwrites the random value just assigned, so the first curve point comes from the range
        // midpoint with its Y taken from max.y.
        _splinePoints[1] = spawnRange.Midpoint.SetY(spawnRange.max.y);

        // try to randomize curvature of spline
        int numTries = 0;
        Vector3 otherCurvePos = spawnRange.Random;
        // Draws up to 100 samples for a second curve point at least 3 units from the first; if
        // none qualifies, the last sample is used anyway.
        while ( numTries++ < 100 && Vector3.Distance( otherCurvePos, _splinePoints[1] ) < 3f )
            otherCurvePos = spawnRange.Random;
        _splinePoints[2] = otherCurvePos;
        
        // Advances by fixedDeltaTime once per fixed step, so a 3 s flight at a 0.02 s step takes
        // 150 steps, while the normalized time runs from 0 to 1 along the path.
        var flyToSpawnTimer = 0f;
        while ( flyToSpawnTimer < _flyToSpawnTime )
        {
            // Ends the flight early if the player object has been destroyed.
            if (!_spawningPlayer)
                yield break;
            // The end point is refreshed each step, so a spawn point that moves during the flight
            // is still reached.
            _splinePoints[ 3 ] = spawnPoint.transform.position + Vector3.up * _spawnPointOffset;
            _flySpline?.buildPath();
            flyToSpawnTimer += Time.fixedDeltaTime;
            var normalizedTime = flyToSpawnTimer / _flyToSpawnTime;   
            this.transform.position = _flySpline.getPointOnPath( normalizedTime );
            // Drags the player's physics body along with the bubble.
            _spawningPlayer.GetPhysics().transform.position = transform.position;
            yield return _waitForFixedUpdate;
        }
        _spawningPlayer.GetPhysics().transform.SetParent( null );
        _spawningPlayer.GetPhysics().gameObject.SetActive( true );

        // Zeroing every contained body's velocity stops momentum from before the flight carrying
        // into the drop.
        var containedRBs = _spawningPlayer.GetPhysics().GetContainedRBs();
        for (int i = 0; i < containedRBs.Length; i++)
            containedRBs[i].velocity = Vector3.zero;
        
        _trailShadow.gameObject.SetActive(false);
        _trailVFX.Stop( true );
        _bubbleRoot.gameObject.SetActive(true);
        _bubbleAnim.SetBool("Idle", false);
        // Parenting keeps the bubble at _playerHeightOffset above the player during the hover.
        this.transform.SetParent(_spawningPlayer.GetPhysics().transform);
        this.transform.localPosition = Vector3.up * _playerHeightOffset;
        _scaleUpRoutine = StartCoroutine( ScaleUpRoutine() );
        _flashBubbleRoutine = StartCoroutine( FlashBubbleRoutine() );
        GameSounds.PostEvent( GameSound.SFX_Misc_BubblePop, gameObject );
        
        // wait for bubble to reach apex height
        var startTime = Time.time;
        // The hover lasts _controlledHoverTime from the bubble pop; a collision can end it sooner
        // through FinishSpawn.
        while ( Time.time - startTime < _controlledHoverTime )
            yield return null;
        
        FinishSpawn();

        _respawnRoutine = null;
    }

    private System.Collections.IEnumerator ScaleUpRoutine()
    {
        // grab ref to player colliders and disable them
        _prevEnabled.Clear();
        // Colliders stay off while the player grows; their prior states are recorded so they are
        // restored as they were rather than forced on.
        _playerColliders = _spawningPlayer.GetPhysics().GetBody().GetColliders();
        for ( int i = 0; i < _playerColliders.Length; i++ )
        {
            _prevEnabled.Add( _playerColliders[ i ].enabled );
            _playerColliders[ i ].enabled = false;
        }
        
        // The target scale is the player's current scale, grown from zero.
        var endScale = _spawningPlayer.GetPhysics().transform.transform.localScale;
        var scaleUpTimer = 0f;
        while ( scaleUpTimer < _scaleUpTime )
        {
            scaleUpTimer += Time.fixedDeltaTime;
            var alpha = _scaleUpCurve.Evaluate( scaleUpTimer / _scaleUpTime );
            // LerpUnclamped lets curve values above 1 push the scale past endScale.
            _spawningPlayer.GetPhysics().transform.localScale = Vector3.LerpUnclamped( Vector3.zero, endScale, alpha );
            yield return _waitForFixedUpdate;
        }
        
        for ( int i = 0; i < _playerColliders.Length; i++ )
            _playerColliders[ i ].enabled = _prevEnabled[ i ];
        _bubbleAnim.SetBool("Idle", true);
        _scaleUpRoutine = null;
    }

    private System.Collections.IEnumerator FlashBubbleRoutine()
    {
        var startTime = Time.time;
        // Flashing starts after hover time minus warning time: with 5 s and 3 s, the bubble stays
        // solid for 2 s and flashes for the last 3 s.
        var flashTime = _controlledHoverTime - _warningTime;

        while ( Time.time - startTime < flashTime )
            yield return null;
        
        var warningTimer = 0f;
        while ( warningTimer < _warningTime )
        {
            // alpha runs from 1 to 2 and its cube from 1 to 8, so with ramp speed 5 the sine
            // argument sweeps 5 to 40. The bubble therefore blinks faster as the warning runs out,
            // shown only while the sine exceeds 0.1.
            var alpha = 1f + (warningTimer / _warningTime);
            var warningAlpha = Mathf.Sin( alpha * alpha * alpha * _sineRampSpeed );
            _bubbleRoot.gameObject.SetActive( warningAlpha > 0.1f );
            warningTimer += Time.deltaTime;
            yield return null;
        }
        // Leaves the bubble hidden once the warning ends.
        _bubbleRoot.gameObject.SetActive(false);
        _flashBubbleRoutine = null;
    }
    
    //*******************************************************************************
    // COLLISIONS
    //*******************************************************************************

    private void OnCollisionEnter(Collision other)
    {
        // Ends the respawn only while the player is still in the Respawn state; once FinishSpawn
        // clears _spawningPlayer, further collisions do nothing.
        if ( _spawningPlayer != null && _spawningPlayer.GetPhysics().IsInState( PhysicsStateType.Respawn ) )
            FinishSpawn();
    }
}
