/*
 * Rolls a physics ball that takes on the team of whichever player hits it and paints that team's
 * color onto nearby surfaces. The collision callbacks find the hitting player, switch the team
 * through SetTeam, and paint toward the contact point. Update casts a fan of short rays on most
 * frames and hands every hit to PaintManager. SetTeam sets the material color and the particle
 * colors, and a grounded check turns the trail particles on and off. A counter shared by Update
 * and the collision callbacks limits collision handling to a few per frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class PaintBall : Ball
{
    /// <summary>
    /// Shared by the grounded check and every PaintRay call; a cast keeps at most 20 hits, and each
    /// cast overwrites the results of the one before.
    /// </summary>
    private readonly RaycastHit[] _rayHits = new RaycastHit[20];
    /// <summary>
    /// Reset at the top of Update and counted up by the collision callbacks, so only
    /// _maxCollisionChecksPerFrame collisions are handled between Updates.
    /// </summary>
    private int _collisionChecksThisFrame;
    private int _maxCollisionChecksPerFrame = 5;
    private float _lastPaintSoundTime;
    private TeamID _teamID = TeamID.None;
    /// <summary>
    /// Entries 0 to 4 point roughly along the velocity and entries 5 to 9 roughly straight down;
    /// Update refills them on each painting frame.
    /// </summary>
    private Vector3[] _paintDirs = new Vector3[10];

    [SerializeField] private ParticleSystem _frontVFX;
    [SerializeField] private ParticleSystem _backVFX;
    [SerializeField] private float _paintSoundCooldownTime = 0.3f;
    [SerializeField] private float _minPaintSoundMovePos = 0.1f;

    private Vector3 _prevPos = Vector3.zero;
    private bool _wasGrounded;
    private float _lastTeamSwapTime;
    private Dictionary<int, Player> _idToPlayerMap = new Dictionary<int, Player>();

    // VFX variables
    private Vector3 _frontVFXOffset = Vector3.zero;
    private ParticleSystem.MainModule _frontMain = new ParticleSystem.MainModule();
    private ParticleSystem.EmissionModule _frontEmission = new ParticleSystem.EmissionModule();
    private Vector3 _backVFXOffset = Vector3.zero;
    private ParticleSystem.MainModule _backMain = new ParticleSystem.MainModule();
    private ParticleSystem.EmissionModule _backEmission = new ParticleSystem.EmissionModule();
    
    [SerializeField] private float _teamSwapCooldownTime = 0.25f; // prevents the ball from swapping colors too fast by mistake.

    protected override void Awake()
    {
        base.Awake();

        _frontMain = _frontVFX.main;
        _backMain = _backVFX.main;
        _frontEmission = _frontVFX.emission;
        _backEmission = _backVFX.emission;
        // These world-space offsets are reapplied in Update, so the emitters keep the same offset
        // from the ball however it rotates.
        _frontVFXOffset = _frontVFX.transform.position - transform.position;
        _backVFXOffset = _backVFX.transform.position - transform.position;

        _prevPos = transform.position;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        SetTeam(TeamID.None);
    }

    private void Update()
    {
        // The reset comes before the early return, so the collision callbacks get a fresh budget
        // even on frames that skip painting.
        _collisionChecksThisFrame = 0;

        // An unteamed ball never paints, and every third frame is skipped to save raycasts.
        if (_teamID == TeamID.None || Time.frameCount % 3 == 0)
        {
            return;
        }

        // track forward motion
        Vector3 forward = rigidbody.velocity.normalized;
        // Example: with forward (0,0,1), right is (1,0,0), so _paintDirs[0] becomes (0.3,0.3,0.7).
        // A ball at rest has zero velocity, so the first five directions collapse to zero and the
        // downward set points straight down.
        Vector3 right = Vector3.Cross(Vector3.up, forward);

        _paintDirs[0] = forward * 0.7f + (Vector3.up + right) * 0.3f;
        _paintDirs[1] = forward * 0.7f + (Vector3.up + -right) * 0.3f;
        _paintDirs[2] = forward * 0.7f + (-Vector3.up + right) * 0.3f;
        _paintDirs[3] = forward * 0.7f + (-Vector3.up + -right) * 0.3f;
        _paintDirs[4] = forward;

        // track downward motion
        _paintDirs[5] = Vector3.down * 0.7f + (forward + right) * 0.3f;
        _paintDirs[6] = Vector3.down * 0.7f + (forward + -right) * 0.3f;
        _paintDirs[7] = Vector3.down * 0.7f + (-forward + right) * 0.3f;
        _paintDirs[8] = Vector3.down * 0.7f + (-forward + -right) * 0.3f;
        _paintDirs[9] = Vector3.down;

        // manage vfx
        bool grounded = Physics.RaycastNonAlloc(transform.position, Vector3.down, _rayHits, transform.localScale.x, (int)Tweakables.Common.commonGroundLayer, QueryTriggerInteraction.Ignore) > 0;
        // Emission is switched only when the grounded state changes, so the trail shows only while
        // the ball is on the ground.
        if (grounded != _wasGrounded)
        {
            _frontEmission.enabled = grounded;
            _backEmission.enabled = grounded;
            _wasGrounded = grounded;
        }

        if (grounded)
        {
            _frontVFX.transform.position = transform.position + _frontVFXOffset;
            _backVFX.transform.position = transform.position + _backVFXOffset;

            _frontVFX.transform.LookAt(_frontVFX.transform.position + forward + Vector3.up / 2f, Vector3.up);
            _backVFX.transform.LookAt(_backVFX.transform.position - forward + Vector3.up / 2f, Vector3.up);
        }


        // raycast for the various direction paint hits
        int numHits = 0;

        // on odd frames, skip the even numbered directions
        // to mix up expensive physics checks over multiple frames
        bool even = Time.frameCount % 2 == 0;

        // Even frames cast all ten rays; odd frames cast only directions 1, 3, 5, 7 and 9.
        for (int d = 0; d < _paintDirs.Length; d++)
        {
            bool dEven = d % 2 == 0;
            if (!even && dEven)
                continue;

            numHits += PaintRay(transform.position, _paintDirs[d]);
        }

        // play paint sound if needed
        bool soundReady = Time.time - _lastPaintSoundTime > _paintSoundCooldownTime;
        // _prevPos moves only when a sound plays, so this measures the distance travelled since
        // the last paint sound.
        bool movedFarEnough = (transform.position - _prevPos).magnitude > _minPaintSoundMovePos;
        if (numHits > 0 && soundReady && movedFarEnough)
        {
            GameSounds.PostEvent(GameSound.SFX_Mode_PaintFloor, gameObject);
            _lastPaintSoundTime = Time.time;
            _prevPos = transform.position;
        }
    }

    /// <summary>
    /// Casts against the paint layer out to 1.5 times the ball's x scale and paints each hit with
    /// brush size 4 for the current team. It returns the hit count so Update can decide whether to
    /// play a sound.
    /// </summary>
    private int PaintRay(Vector3 start, Vector3 direction)
    {
        // cast a ray from this object in a given direction and paint whatever it hits
        int hits = Physics.RaycastNonAlloc(start, direction, _rayHits, transform.localScale.x * 1.5f, (int)Tweakables.GameModes.paintCollisionLayer, QueryTriggerInteraction.Ignore);
        
        if (hits > 0)
        {
            for (int i = 0; i < hits; i++)
            {
                PaintManager.PaintRenderer(_rayHits[i].transform, _rayHits[i], 4, _teamID);
            }
        }

        return hits;
    }

    public void SetTeam(TeamID inTeamID)
    {
        _teamID = inTeamID;

        // An unteamed ball renders white, but the particle colors below are still taken from
        // GetTeamColor.
        renderer.material.SetColor("_Color", _teamID == TeamID.None ? Color.white : Tweakables.Common.GetTeamColor(_teamID));

        // set the VFX color.
        _frontMain.startColor = Tweakables.Common.GetTeamColor(_teamID);
        _backMain.startColor = Tweakables.Common.GetTeamColor(_teamID);

        var frontEmission = _frontVFX.emission;
        frontEmission.enabled = _teamID != TeamID.None;
        var backEmission = _backVFX.emission;
        backEmission.enabled = _teamID != TeamID.None;
    }

    public void HandleCollision(Rigidbody hitRigidbody)
    {
        // find the player owning the hit rigidbody and take on their team.
        if (Time.time - _lastTeamSwapTime > _teamSwapCooldownTime && hitRigidbody)
        { 
            int instanceID = hitRigidbody.GetInstanceID();
            Player hitPlayer = null;
            // The cache is keyed by the rigidbody's instance ID and also stores null results, so
            // GetRigidbodyOwner runs only once per rigidbody.
            bool hadOwner = _idToPlayerMap.TryGetValue(instanceID, out hitPlayer);

            // if we didn't already have an owner, go ahead and find it and cache it
            if (!hadOwner)
            {
                hitPlayer = PlayerManager.GetRigidbodyOwner(hitRigidbody);
                _idToPlayerMap.Add(instanceID, hitPlayer);
            }

            if (hitPlayer)
            {
                TeamID newTeamID = hitPlayer.GetInfo().teamID;
                if (newTeamID != _teamID)
                {
                    SetTeam(newTeamID);
                    _lastTeamSwapTime = Time.time;
                }

                // record that this player has hit the paint ball.
                hitPlayer.GetInfo().UpdateStat(GameStats.PaintBallHits, 1);
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Enter and Stay draw on the same per-frame budget, so a ball touching many colliders does
        // limited work each frame.
        if (_collisionChecksThisFrame < _maxCollisionChecksPerFrame)
        {
            HandleCollision(collision.rigidbody);

            // immediately paint around contact point
            if (_teamID != TeamID.None)
                PaintRay(transform.position, (collision.contacts[0].point - transform.position));
            _collisionChecksThisFrame++;
        }
    }

    private void OnCollisionStay(Collision collision)
    {
        if (_collisionChecksThisFrame < _maxCollisionChecksPerFrame)
        {
            HandleCollision(collision.rigidbody);

            // immediately paint around contact point
            if (_teamID != TeamID.None)
                PaintRay(transform.position, (collision.contacts[0].point - transform.position));
            _collisionChecksThisFrame++;
        }
    }

    private void OnDrawGizmos()
    {
        for (int d = 0; d < _paintDirs.Length; d++)
        {
            // Each direction is normalized and scaled to the paint ray length of 1.5 times the x
            // scale.
            Gizmos.DrawLine(transform.position, (transform.position + _paintDirs[d].normalized * transform.localScale.x * 1.5f));
        }
    }
}
